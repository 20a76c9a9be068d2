/*
 * Builds and runs a per-player screen for picking a usable item from the shared inventory and
 * applying it. OnEnable rebuilds the list, sizes the scroll thumb, clones the opening screen's
 * button as a close button and registers for input. Clicking an enabled row starts
 * SelectItemCoroutine, which sets selectedItem and, after a yes/no popup where needed, raises
 * confirmedUseItem. The UseItem coroutine, while running, polls that flag, then resolves target
 * directly or by listening for choosePlayer/chooseMonster messages that fill target through
 * _ChoosePlayer/_ChooseMonster. Cancel clears the selection, stops this component's coroutines and
 * triggers the Back panel state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerUseItemScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
	[HideInInspector]
	public int playerIndex;
	[SerializeField]
	private GameObject _listItemPrefab;
	[SerializeField]
	private GameObject _nest;
	[SerializeField]
	private GameObject _bg;
	[SerializeField]
	private UIScrollView _scrollView;
	[SerializeField]
	private UISlider _slider;
	private GameObject _closeButton;
	private Character target;
	private bool confirmedUseItem;
	private Item selectedItem;
	[SerializeField]
	private UICenterOnChild _centerOn;

	public UIWidget SliderThumb
	{
		get
		{
			return this._slider.thumb.GetComponent<UIWidget>();
		}
	}

	/// <summary>
	/// Insets the foreground's bottom and top anchors by half the thumb height, e.g. a 40-unit
	/// thumb gives offsets 20 and -20, then resets the slider to 0 and forces a redraw.
	/// </summary>
	private void UpdateForegroundAnchors(float thumbSize)
	{
		float num = 0.5f * thumbSize;
		this._slider.foregroundWidget.bottomAnchor.Set(0f, num);
		this._slider.foregroundWidget.topAnchor.Set(1f, -num);
		this._slider.foregroundWidget.ResetAndUpdateAnchors();
		this._slider.value = 0f;
		this._slider.ForceUpdate();
	}

	private void OnEnable()
	{
		// Old rows are removed first so re-enabling does not stack duplicates; num2 is the local y
		// of the next row and grows by 38 per usable item, giving 0, 38, 76 and so on.
		this._nest.transform.DestroyAllChildren();
		int num = -1;
		int num2 = 0;
		// Only Usable items get a row; other inventory keys are skipped without advancing the
		// offset.
		foreach (Item current in GameManager.Instance.itemInventory.Keys)
		{
			if (current.ItemType != ItemType.Usable)
			{
				continue;
			}
			num++;
			GameObject gameObject = UnityEngine.Object.Instantiate(this._listItemPrefab) as GameObject;
			gameObject.transform.parent = this._nest.transform;
			gameObject.transform.localPosition = new UnityEngine.Vector3(0f, (float)num2, 0f);
			gameObject.transform.localScale = UnityEngine.Vector3.one;
			// Lets drags that start on a row scroll the list.
			gameObject.AddComponent<UIDragScrollView>().scrollView = this._scrollView;
			UseItemListPrefab component = gameObject.GetComponent<UseItemListPrefab>();
			component.SetItem(current);
			// Rows that fail the rule get DisableSprite and no click handler, so they stay listed
			// but cannot be chosen. In battle a resurrect item is blocked only while no player is
			// dead; any other usable item is clickable.
			if (MasterManager.Instance.IsInBattleMode)
			{
				if (current.GetIntAttribute(ItemAttributeType.Resurrect) > 0 && GameManager.Instance.DeadPlayers() == 0)
				{
					component.DisableSprite();
				}
				else
				{
					UIEventListener.Get(component.gameObject).onClick += new UIEventListener.VoidDelegate(this.SelectItem);
				}
			}
			else if (!MasterManager.Instance.IsInBattleMode && current.UsableOutsideBattle)
			{
				// Outside battle the item must match this player's state: resurrect items only for
				// a dead player, non-resurrect items only for a living one.
				if ((!GameManager.Instance.players[this.playerIndex].isDead && current.GetIntAttribute(ItemAttributeType.Resurrect) > 0) || (GameManager.Instance.players[this.playerIndex].isDead && current.GetIntAttribute(ItemAttributeType.Resurrect) <= 0))
				{
					component.DisableSprite();
				}
				else
				{
					UIEventListener.Get(component.gameObject).onClick += new UIEventListener.VoidDelegate(this.SelectItem);
				}
			}
			else
			{
				// Not in battle and not usable outside battle, so the row is always disabled.
				component.DisableSprite();
			}
			num2 += 38;
		}
		// Thumb height scales with the visible fraction of the list, clamped to 16..view height.
		// With view 200, twelve rows give num2 456, ratio about 0.44 and height 87; four rows give
		// 152 and 263, clamped to 200. With no rows num2 is 0, the float division gives infinity
		// and the clamp yields the full view height.
		float y = this._scrollView.GetComponent<UIPanel>().GetViewSize().y;
		float num3 = y / (float)num2;
		int num4 = (int)Mathf.Clamp(num3 * y, 16f, y);
		this.SliderThumb.height = num4;
		this.SliderThumb.Update();
		this.UpdateForegroundAnchors((float)num4);
		this._scrollView.ResetPosition();
		// The close button is cloned once from the screen that opened this one, placed over the
		// original button, and its click handler replaced by one calling Cancel; later enables
		// only move it. It then becomes the selected UI object.
		if (MasterManager.Instance.IsInBattleMode)
		{
			GameObject screen = ScreenHelper.Instance.GetScreen("Panel-PlayerBattle");
			PlayerBattleScreen component2 = screen.GetComponent<PlayerBattleScreen>();
			if (this._closeButton == null)
			{
				this._closeButton = (UnityEngine.Object.Instantiate(component2.useItemsButton.gameObject) as GameObject);
				this._closeButton.transform.SetParentKeepingLocalScale(base.transform);
				this._closeButton.transform.position = component2.useItemsButton.transform.position;
				UnityEngine.Object.Destroy(this._closeButton.GetComponent<JalririaSimpleButton>());
				this._closeButton.AddComponent<JalririaSimpleButton>().SetClickDelegate("Cancel", this, new object[0]);
			}
			else
			{
				this._closeButton.transform.position = component2.useItemsButton.transform.position;
			}
			UICamera.selectedObject = this._closeButton;
		}
		else
		{
			GameObject screen2 = ScreenHelper.Instance.GetScreen("Panel-PlayerSheet");
			PlayerSheet component3 = screen2.GetComponent<PlayerSheet>();
			if (this._closeButton == null)
			{
				this._closeButton = (UnityEngine.Object.Instantiate(component3.useItemButton) as GameObject);
				this._closeButton.transform.SetParentKeepingLocalScale(base.transform);
				this._closeButton.transform.position = component3.useItemButton.transform.position;
				UnityEngine.Object.Destroy(this._closeButton.GetComponent<JalririaSimpleButton>());
				this._closeButton.AddComponent<JalririaSimpleButton>().SetClickDelegate("Cancel", this, new object[0]);
			}
			else
			{
				this._closeButton.transform.position = component3.useItemButton.transform.position;
			}
			UICamera.selectedObject = this._closeButton;
		}
		// ActivateChilds touches _closeButton, so it must run after the block above.
		this.ActivateChilds(true);
		// OnAxisMovement initializes the selector from this list's buttons whenever it is not
		// initialized.
		ControllerSelector.Instance.Close(false);
		JalririaInputManager.RegisterListener(this);
	}

	private void OnDisable()
	{
		ControllerSelector.Instance.Close(false);
		JalririaInputManager.UnregisterListener(this);
	}

	public void OnControllerChange()
	{
	}

	/// <summary>
	/// Known events play the tap sound after their case runs; unknown ones return early and stay
	/// silent.
	/// </summary>
	public void OnKeyPress(string evt, bool isPressed)
	{
		string text = evt;
		switch (text)
		{
		case "Accept / Confirm":
			ControllerSelector.Instance.Select(false);
			break;
		case "Cancel / Close":
		case "Action2":
		{
			PlayerChooseTarget component = ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>();
			// While a target is being picked for a selected item, back cancels the target chooser;
			// otherwise it closes this screen.
			if (this.selectedItem != null && component.gameObject.activeInHierarchy)
			{
				component.Cancel();
			}
			else
			{
				this.Cancel(null);
			}
			break;
		}
		case "Consumables":
			if (MasterManager.Instance.IsInBattleMode)
			{
				this.Cancel(null);
			}
			break;
		// In battle these keys close this screen and forward the same key to the battle screen, so
		// they act as if pressed there.
		case "Attack":
		case "Skill #1":
		case "Skill #2":
		case "Skill #3":
		case "Shield / Cover":
		case "Chicken":
			if (MasterManager.Instance.IsInBattleMode)
			{
				PlayerBattleScreen screen = ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle");
				if (screen != null)
				{
					this.Cancel(null);
					screen.OnKeyPress(evt, isPressed);
				}
			}
			break;
		default:
			return;
		}
		MediaLibrary.Instance.PlayTapSound();
	}

	/// <summary>
	/// Only the left stick is handled. In battle with an item selected, movement drives the battle
	/// screen's target selector; otherwise it moves the list selection.
	/// </summary>
	public void OnAxisMovement(string evt, Vector2 movement)
	{
		string text = evt;
		if (text != null && text == "leftstick")
		{
			if (MasterManager.Instance.IsInBattleMode && this.selectedItem != null)
			{
				PlayerBattleScreen screen = ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle");
				if (screen != null)
				{
					screen.OnAxisMovement(evt, movement);
				}
			}
			else
			{
				if (!ControllerSelector.Instance.Initialized)
				{
					List<JalririaSimpleButton> list = new List<JalririaSimpleButton>(this._scrollView.GetComponentsInChildren<JalririaSimpleButton>());
					ControllerSelector.Instance.Init(false, true, 0, list.ToArray());
				}
				ControllerSelector.Instance.Move(movement);
				// The list re-centres on the selection only when it lies inside the scroll view
				// and the scrollbar thumb's collider is enabled.
				if (ControllerSelector.Instance.CurrentSelection != null && ControllerSelector.Instance.CurrentSelection.transform.IsChildOf(this._scrollView.transform) && this._scrollView.verticalScrollBar.thumb.collider.enabled)
				{
					this._centerOn.CenterOn(ControllerSelector.Instance.CurrentSelection.transform);
				}
			}
		}
	}

	/// <summary>
	/// Resets the flag, then waits a frame at a time for SelectItemCoroutine to set
	/// confirmedUseItem, ending quietly if this object is deactivated first.
	/// </summary>
	public IEnumerator UseItem()
	{
		this.confirmedUseItem = false;
		while (!this.confirmedUseItem)
		{
			if (!base.gameObject.activeSelf)
			{
				yield break;
			}
			yield return null;
		}
		// NoTarget uses no target; TargetSelf, or any item outside battle, targets this player;
		// other types in battle go to the chooser below.
		if (this.selectedItem.TargetType == ItemTargetType.NoTarget)
		{
			this.target = null;
		}
		else if (this.selectedItem.TargetType == ItemTargetType.TargetSelf || !MasterManager.Instance.IsInBattleMode)
		{
			this.target = GameManager.Instance.players[this.playerIndex];
		}
		else
		{
			// Listens for the message matching the target type, dims monsters for enemy targeting,
			// hides this list and the battle bar, then polls each frame until a handler sets
			// target or the chooser panel is deactivated.
			PlayerBattleScreen pbs = ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle");
			ItemTargetType itemTargetType = this.selectedItem.TargetType;
			this.target = null;
			if (itemTargetType == ItemTargetType.TargetEnemies)
			{
				Messenger.Listen("chooseMonster", base.gameObject);
				GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(true);
				pbs.ChangeControllerSelectorPosition(PlayerBattleScreen.SelectorMode.Enemies, false);
			}
			else
			{
				Messenger.Listen("choosePlayer", base.gameObject);
				pbs.ChangeControllerSelectorPosition(PlayerBattleScreen.SelectorMode.Party, false);
			}
			this.ActivateChilds(false);
			MasterManager.Instance.showPlayerSheet = false;
			PlayerChooseTarget pctScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>();
			pctScreen.SetupForItem(this.selectedItem);
			pbs.bar.SetActive(false);
			while (this.target == null)
			{
				if (!pctScreen.gameObject.activeSelf)
				{
					break;
				}
				yield return 1;
			}
			// Cleanup runs on either exit: chooser hidden, listening stopped, player sheet and
			// this list shown again.
			pctScreen.gameObject.SetActive(false);
			if (itemTargetType == ItemTargetType.TargetEnemies)
			{
				Messenger.StopListen("chooseMonster", base.gameObject);
			}
			else
			{
				Messenger.StopListen("choosePlayer", base.gameObject);
			}
			MasterManager.Instance.showPlayerSheet = true;
			this.ActivateChilds(true);
		}
		// Any path that leaves target null ends here: the selection is dropped, dimming undone
		// and, if the panel is still in UseItem state, this screen closes and the player's
		// StartUseItem is invoked after 0.1 s.
		if (this.target == null)
		{
			this.selectedItem = null;
			GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(false);
			if (ScreenHelper.Instance.CurrentPanelState == PanelStates.UseItem)
			{
				this.Cancel(null);
				PlayerCharacter component = GameManager.Instance.players[this.playerIndex] as PlayerCharacter;
				component.Invoke("StartUseItem", 0.1f);
			}
			yield break;
		}
		// Applies the item from this player to target, flags the player as having used an item,
		// refreshes the sheet, saves characters only outside battle, then closes.
		this.selectedItem.UseItem(GameManager.Instance.players[this.playerIndex], this.target, true);
		GameManager.Instance.players[this.playerIndex].GetComponent<PlayerCharacter>().usedItem = true;
		PlayerSheet.UpdateScreen();
		if (!MasterManager.Instance.IsInBattleMode)
		{
			SaveManager.Instance.SaveCharacters();
		}
		this.Cancel(null);
		yield break;
	}

	/// <summary>
	/// Hides or shows the visible parts while this object stays active, so its coroutines keep
	/// running during target choice.
	/// </summary>
	private void ActivateChilds(bool activate)
	{
		this._nest.SetActive(activate);
		this._bg.SetActive(activate);
		this._slider.gameObject.SetActive(activate);
		this._closeButton.SetActive(activate);
	}

	/// <summary>
	/// StartCoroutine cannot run on an inactive object, so it is reactivated first.
	/// </summary>
	private void SelectItem(GameObject sender)
	{
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(true);
		}
		base.StartCoroutine(this.SelectItemCoroutine(sender));
	}

	/// <summary>
	/// In battle, items not targeting self are confirmed at once because target choice follows;
	/// self-targeted ones and all items outside battle ask a yes/no question, and no clears the
	/// selection.
	/// </summary>
	private IEnumerator SelectItemCoroutine(GameObject sender)
	{
		this.selectedItem = sender.GetComponent<UseItemListPrefab>().item;
		if (MasterManager.Instance.IsInBattleMode && this.selectedItem.TargetType != ItemTargetType.TargetSelf)
		{
			this.confirmedUseItem = true;
		}
		else
		{
			string title;
			string question;
			LanguageHelper.QuestionUseItem(this.selectedItem, out title, out question);
			Popup.QuestionOptions o = new Popup.QuestionOptions();
			PopupQuestion popup = PopupQuestion.Show(o.Title(title).Message(question));
			yield return base.StartCoroutine(popup.Result.Wait);
			if (popup.Result.Value.data.yes)
			{
				this.confirmedUseItem = true;
			}
			else
			{
				this.selectedItem = null;
			}
		}
		yield break;
	}

	/// <summary>
	/// A negative index, or a resurrect item aimed at a living player, leaves target null, so
	/// UseItem keeps waiting while the chooser is open.
	/// </summary>
	public void _ChoosePlayer(MessageChoosePlayer msg)
	{
		if (msg.index >= 0)
		{
			if (this.selectedItem.GetIntAttribute(ItemAttributeType.Resurrect) > 0 && !GameManager.Instance.players[msg.index].isDead)
			{
				this.target = null;
			}
			else
			{
				this.target = GameManager.Instance.players[msg.index];
			}
		}
		else
		{
			this.target = null;
		}
	}

	/// <summary>
	/// A negative index leaves target null; otherwise the monster at that index becomes the target.
	/// </summary>
	public void _ChooseMonster(MessageChooseMonster msg)
	{
		if (msg.index >= 0)
		{
			MonsterManager monsterManager = GameManager.Instance.monsterManager;
			this.target = monsterManager.GetMonster(msg.index);
		}
		else
		{
			this.target = null;
		}
	}

	/// <summary>
	/// StopAllCoroutines ends SelectItemCoroutine and any other coroutine started on this component
	/// before the Back trigger leaves the panel.
	/// </summary>
	public void Cancel(GameObject sender = null)
	{
		this.selectedItem = null;
		base.StopAllCoroutines();
		ScreenHelper.Instance.Trigger(PanelStates.Back);
	}
}
