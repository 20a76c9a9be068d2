/*
 * Runs the goodie shop, where the player picks a slot, previews that slot's goodies, and selects,
 * unselects or buys one. SelectSlot loads the slot's goodies into currentList and points
 * goodieIndex at the active one. UpdateWindow then redraws the slot icons, the labels and the buy
 * button, and previews the choice on the selector's sprite; SelectItem acts on that choice.
 * UpdateWindow, SelectItem and ResetSlot read selected and currentList, so a slot must be selected
 * first. In portrait the scene panels slide toward the selector and the balloon flips around it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

public class GoodieShopScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
	private const string emptySlotSprite = "inventory_slot";
	private const string filledSlotSprite = "inventory_slotfilled";
	private const string selectedSlotSprite = "inventory_slot_selected";
	private const string buttonBgGreen = "window_button_green";
	private const string buttonBgRed = "window_button_red";

	[SerializeField]
	private UILabel titleLabel;
	[SerializeField]
	private UILabel description;
	[SerializeField]
	private UILabel buyButtonLabel;
	[SerializeField]
	private JalririaSimpleButton buyButton;
	[SerializeField]
	private List<SlotRefHelper> slots;
	[SerializeField]
	private UISprite selectedSlotHighlight;
	[SerializeField]
	private UISprite balloon;
	[SerializeField]
	private UISprite tail;
	[SerializeField]
	private GameObject _closeButton;
	[SerializeField]
	private GameObject controllerBG;
	[SerializeField]
	private UILabel _buyLabel;

	/// <summary>
	/// A selector's position in this list at registration is the index its hover delegate later
	/// passes to Highlight.
	/// </summary>
	private List<GoodieSelector> allSelectors = new List<GoodieSelector>();
	/// <summary>
	/// Set by SelectSlot and read by most methods below, so it must be set before they run.
	/// </summary>
	private GoodieSelector selected;
	private List<Goodie> currentList;
	/// <summary>
	/// Indexes currentList, while slotIndex indexes allSelectors.
	/// </summary>
	private int goodieIndex = 0;
	private int slotIndex = 0;
	/// <summary>
	/// Callback handed in by SelectSlot; StopHighlight runs it once before replacing it.
	/// </summary>
	private Action endHighlight = null;
	/// <summary>
	/// Restores the sprite name the selected selector had before its preview; cleared whenever a
	/// change is kept.
	/// </summary>
	private Action cancelGoodieChange = null;
	/// <summary>
	/// Stays null until Start runs, which is why each portrait move checks it.
	/// </summary>
	private List<Transform> bgs;

	public void RegisterSelector(GoodieSelector selector)
	{
		allSelectors.Add(selector);

		var button = selector.gameObject.AddComponent<JalririaSimpleButton>();
		// Count - 1 is the index this selector just took in allSelectors.
		button.SetMouseOverEnterDelegate("Highlight", this, allSelectors.Count - 1);
		button.SetMouseOverLeftDelegate("RemoveHighlight", this);
		// The collider stays off until OnEnable, so hovering only works while the shop is open.
		button.Collider.enabled = false;
	}

	public void UnregisterSelector(GoodieSelector selector)
	{
		allSelectors.Remove(selector);
		UnityEngine.Object.Destroy(selector.gameObject.GetComponent<JalririaSimpleButton>());
	}

	void Start()
	{
		// Set up all Screens that we move with the baloon in portrait mode
		bgs = new List<Transform>
		{
			ScreenHelper.Instance.GetScreen("Panel-Scene").transform,
			ScreenHelper.Instance.GetScreen("Panel-Background").transform
		};
	}

	void OnEnable()
	{
		GoodieManager.Instance.RefreshList();

		GoodieSelector goodieSelector = (GoodieSelector)ScreenHelper.Instance.GetScreen("Panel-Scene").GetComponentInChildren<GoodieSelector>();
		goodieSelector.OnClick();

		JalririaResolutionChange.ResolutionChanged.Listen(ScreenResolutionChanged);

		JalririaInputManager.RegisterListener(this);
		
		// Turns hover back on for every selector that registered while the shop was closed.
		allSelectors.ForEach(X => X.GetComponent<JalririaSimpleButton>().Collider.enabled = true);
		
		OnControllerChange();
	}

	void OnDisable()
	{
		allSelectors.ForEach(X => X.GetComponent<JalririaSimpleButton>().Collider.enabled = false);
		// Slides the panels back to x 0 at once, then runs the pending highlight end and sprite
		// undo, so nothing from this visit remains when the shop closes.
		ResetBackground();
		StopHighlight(null);
		CancelGoodieChange(null);
		JalririaResolutionChange.ResolutionChanged.Unlisten(ScreenResolutionChanged);
		ControllerSelector.Instance.Close();
		JalririaInputManager.UnregisterListener(this);
	}

	public void Close()
	{
		ResetSlot();
		ScreenHelper.Instance.Trigger(PanelStates.Back);
	}

	public void OnControllerChange()
	{
		// In controller mode the mouse buttons are hidden and the gamepad-styled label with its
		// background is shown instead.
		NGUITools.SetActive(buyButton.gameObject, !MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(_closeButton, !MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(controllerBG, MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(_buyLabel.gameObject, MasterManager.Instance.controllerPanels);
	}

	public void OnKeyPress(string evt, bool isPressed)
	{
		switch (evt)
		{
			case "Previous":
				GoLeft();
				break;
			case "Next":
				GoRight();
				break;
			case "Accept / Confirm":
				SelectItem();
				break;
			case "Cancel / Close":
				Close();
				break;
			default:
				return;
		}
		MediaLibrary.Instance.PlayTapSound();
	}
	
	public void OnAxisMovement(string evt, Vector2 movement)
	{
		switch (evt)
		{
			case "leftstick":
				// Builds the gamepad selector lazily, from the slot buttons UpdateWindow enabled,
				// starting at goodieIndex; SelectSlot and SelectItem close it, so it gets rebuilt
				// on the next stick move.
				if (!ControllerSelector.Instance.Initialized)
				{
					var buttons = slots.ConvertAll(x => x.GetComponent<JalririaSimpleButton>());
					ControllerSelector.Instance.Init(false, false, goodieIndex, buttons.FindAll(x => x.IsEnabled).ToArray());
				}

				ControllerSelector.Instance.Move(movement);
				break;
		}
	}

	public void GoLeft()
	{
		// Reverts the current slot to its saved goodie before moving on, then wraps: with 4
		// selectors, slotIndex goes 0 to -1 to 3.
		ResetSlot();
		slotIndex--;
		if (slotIndex < 0)
			slotIndex = allSelectors.Count - 1;
		allSelectors[slotIndex].OnClick();
	}

	public void GoRight()
	{
		ResetSlot();
		slotIndex++;
		if (slotIndex >= allSelectors.Count)
			slotIndex = 0;
		allSelectors[slotIndex].OnClick();
	}

	public void GoodieIndexToRight()
	{
		// Wraps around; with 3 goodies, index 2 goes to 0, and going left from 0 gives 2.
		goodieIndex++;
		if (goodieIndex >= currentList.Count)
			goodieIndex = 0;
		UpdateWindow();
	}

	public void GoodieIndexToLeft()
	{
		goodieIndex--;
		if (goodieIndex < 0)
			goodieIndex = currentList.Count - 1;
		UpdateWindow();
	}

	public void SelectGoodieIndex(int index)
	{
		goodieIndex = index;
		UpdateWindow();
	}

	public void SelectSlot(GoodieSelector selector, Action endHighlight)
	{
		// Ends the previous slot's highlight and stores the new one, so only one end callback is
		// pending at a time.
		ControllerSelector.Instance.Close();
		StopHighlight(endHighlight);
		selected = selector;
		// Works on a copy, so dropping Nothing-type entries leaves the manager's list untouched.
		currentList = new List<Goodie>(GoodieManager.Instance.GetGoodiesForSlot(selected.slot));
		currentList.RemoveAll(X => X.stats.type == ItemAttributeType.Nothing);
		slotIndex = allSelectors.FindIndex(x => x == selector);
		var activeGoodie = GoodieManager.Instance.GetActiveGoodieForSlot(selected.slot);
		// Matches the active goodie by name; when no entry matches, the list opens on its first
		// goodie.
		goodieIndex = currentList.FindIndex(X => X.name == activeGoodie.name);
		if (goodieIndex < 0)
			goodieIndex = 0;
		// Undoes the previous slot's preview, then captures this slot's sprite before UpdateWindow
		// replaces it.
		CancelGoodieChange(selector);
		UpdateWindow();
	}

	private void StopHighlight(Action newDelegate)
	{
		// A null argument only ends the current highlight.
		if (endHighlight != null)
			endHighlight();
		endHighlight = newDelegate;
	}

	private void CancelGoodieChange(GoodieSelector selector)
	{
		// The old undo runs before a new one is captured, so a selector is restored before another
		// is recorded.
		if (cancelGoodieChange != null)
		{
			cancelGoodieChange();
			cancelGoodieChange = null;
		}

		if (selector != null)
		{
			var oldSpriteName = selector.sprite.spriteName;
			// The closure keeps the sprite name from this moment and restores it whenever
			// cancelGoodieChange is invoked.
			cancelGoodieChange = () =>
			{
				selector.sprite.spriteName = oldSpriteName;
			};
		}
	}

	public void ResetSlot()
	{
		var previouslyActiveGoodie = GoodieManager.Instance.GetActiveGoodieForSlot(selected.slot);
		// If the saved goodie cannot be re-activated, the slot falls back to its default goodie.
		// Both branches drop the pending undo and redraw the selector with UpdateGoodieSprite.
		var clothingActivated = GoodieManager.Instance.SetGoodieActive(previouslyActiveGoodie);
		if (clothingActivated)
		{
			cancelGoodieChange = null;
			StopHighlight(null);
			selected.UpdateGoodieSprite();
		}
		else
		{
			var defaultGoodie = GoodieManager.Instance.GetDefaultGoodieForSlot(selected.slot);
			GoodieManager.Instance.SetGoodieActive(defaultGoodie);
			cancelGoodieChange = null;
			StopHighlight(null);
			selected.UpdateGoodieSprite();
		}
	}

	public void SelectItem()
	{
		var currentGoodie = currentList[goodieIndex];
		var activeGoodie = GoodieManager.Instance.GetActiveGoodieForSlot(selected.slot);
		// Confirming the goodie that is already active unselects it, then re-clicks the selector
		// to reload the slot.
		if (currentGoodie == activeGoodie)
		{
			GoodieManager.Instance.DeactivateGoodieForSlot(selected.slot);
			cancelGoodieChange = null;
			StopHighlight(null);
			selected.UpdateGoodieSprite();
			selected.OnClick();
			ControllerSelector.Instance.Close();
		}
		else if (GoodieManager.Instance.IsGoodieUnlocked(currentGoodie))
		{
			// Saves and clears the undo only if activation succeeded, so a successful preview
			// stays on the selector.
			var goodieValid = GoodieManager.Instance.SetGoodieActive(currentGoodie);
			if (goodieValid)
			{
				SaveManager.Instance.SaveSharedToDisk();
				cancelGoodieChange = null;
				UpdateWindow();
			}
		}
		else
		{
			// A locked goodie goes through the asynchronous purchase popup instead.
			StartCoroutine(ConfirmPurchase(currentGoodie));
		}
	}

	private void Highlight(int i)
	{
		// Hovering a selector shows its slot's active goodie, but only when the slot has a default
		// and the active goodie differs from it.
		var newGoodie = GoodieManager.Instance.GetActiveGoodieForSlot(allSelectors[i].slot);
		var defaultGoodie = GoodieManager.Instance.GetDefaultGoodieForSlot(allSelectors[i].slot);
		if (defaultGoodie == null || defaultGoodie == newGoodie)
			return;

		description.text = newGoodie.TranslatedDescription;

		if (!JalririaResolutionChange.IsLandscape() && bgs != null)
			MoveBackground(false, 0.5f);

		AdjustBalloon(JalririaResolutionChange.IsLandscape());
	}

	public void HighlightCurrent(int i)
	{
		// An out-of-range i leaves the description as it was but still repositions the background
		// and the balloon.
		if (i < currentList.Count)
		{
			Goodie highlightedGoodie = currentList[i];
			Goodie defaultGoodie = GoodieManager.Instance.GetDefaultGoodieForSlot(currentList[i].slot);
			
			if (defaultGoodie == null || defaultGoodie == highlightedGoodie)
				return;

			description.text = highlightedGoodie.TranslatedDescription;
		}

		if (!JalririaResolutionChange.IsLandscape() && bgs != null)
			MoveBackground(false, 0.5f);
		
		AdjustBalloon(JalririaResolutionChange.IsLandscape());
	}

	public void RemoveHighlight()
	{
		// Goes back to the description of the goodie chosen with goodieIndex.
		Goodie newGoodie = currentList[goodieIndex];
		description.text = newGoodie.TranslatedDescription;

		if (!JalririaResolutionChange.IsLandscape() && bgs != null)
			MoveBackground(false, 0.5f);
		
		AdjustBalloon(JalririaResolutionChange.IsLandscape());
	}

	private System.Collections.IEnumerator ConfirmPurchase(Goodie goodie)
	{
		var question = Language.Get("Enchanter_BuyItem", "Interface");
		// Fills the [item] and [X] placeholders using NGUI colour tags, where [-] ends the colour,
		// e.g. a price of 1500 passes through Helper.NumberToHuman.
		question = question.Replace("[item]", "[22AA22]" + goodie.TranslatedName + "[-]");
		question = question.Replace("[X]", "[F0D209][icon_gold][000000]" + Helper.NumberToHuman(goodie.price) + "[-]");
		
		var options = new Popup.QuestionOptions();
		var popup = PopupQuestion.Show(options.Title(Language.Get("Enchanter_BuyItem_Title")).Message(question));
		// Suspends until the popup reports an answer.
		yield return StartCoroutine(popup.Result.Wait);
		
		if (popup.Result.Value.data.yes)
		{
			// Unlocks only if the gold could be spent; SelectItem then runs again to act on the
			// newly bought goodie.
			if (GameManager.Instance.SpendGold(goodie.price))
			{
				UnlockGoodie(goodie);
				SelectItem();
				UpdateWindow();
			}
			else
				Helper.ShowGetMoreGoldQuestion(Language.Get("Furnishing_OutOfGold", "Interface"));
		}
	}

	private void UnlockGoodie(Goodie goodie)
	{
		// Records the name in the shared save, counts the stat, and writes the save to disk at
		// once.
		SaveManager.Instance.SharedSave.Goodies.UnlockedGoodies.Add(goodie.name);
		StatsCenter.UnlockedGoodie(goodie);
		SaveManager.Instance.SaveSharedToDisk();
	}

	private void UpdateWindow()
	{
		// The goodie chosen by goodieIndex, not necessarily the one equipped.
		Goodie activeGoodie = currentList[goodieIndex];

		int i = 0;
		// Walks the slot widgets and currentList together with one counter. With 3 goodies and 5
		// slots, slots 0 to 2 get icons, and the inner loop ends with i at 3 and 4 for slots 3 and
		// 4, so they are drawn empty and disabled.
		foreach (var slot in slots)
		{
			while (currentList.Count > i)
			{
				Goodie current = currentList[i];
				if (current.stats.type != ItemAttributeType.Nothing)
				{
					slot.foreground.spriteName = current.iconName;
					slot.background.GetComponent<JalririaSimpleButton>().IsEnabled = true;
					// Only the chosen goodie's slot gets the selected background, and the
					// highlight sprite moves onto it.
					if (current == activeGoodie)
					{
						slot.background.spriteName = selectedSlotSprite;
						selectedSlotHighlight.transform.localPosition = slot.background.transform.localPosition;
					}
					else
					{
						slot.background.spriteName = filledSlotSprite;
					}
					break;
				}
				i++;
			}
			if (currentList.Count <= i)
			{
				slot.background.spriteName = emptySlotSprite;
				slot.foreground.spriteName = Helper.EmptySprite;
				slot.background.GetComponent<JalririaSimpleButton>().IsEnabled = false;
			}
			i++;
		}

		titleLabel.text = GoodieManager.Instance.GetDefaultGoodieForSlot(activeGoodie.slot).TranslatedName;
		description.text = activeGoodie.TranslatedDescription;
		
		// The button reads Unselect (red) for the active goodie, Select (green) for an unlocked
		// one, or the price otherwise; the gamepad label mirrors that text.
		if (GoodieManager.Instance.IsGoodieActive(activeGoodie))
		{
			buyButtonLabel.text = Language.Get("Furniture_Unselect");
			_buyLabel.text = "[icon_gamepad_a] " + buyButtonLabel.text;
			buyButton.ButtonSprite.spriteName = buttonBgRed;
		}
		else if (GoodieManager.Instance.IsGoodieUnlocked(activeGoodie))
		{
			buyButtonLabel.text = Language.Get("Furniture_Select");
			_buyLabel.text = "[icon_gamepad_a] " + buyButtonLabel.text;
			buyButton.ButtonSprite.spriteName = buttonBgGreen;
		}
		else
		{
			buyButtonLabel.text = Language.GetWithParams("Shop_BuyButton_Buy", activeGoodie.price);
			_buyLabel.text = "[icon_gamepad_a] " + buyButtonLabel.text;
			buyButton.ButtonSprite.spriteName = buttonBgGreen;
		}
		
		// This preview is what cancelGoodieChange later reverts.
		selected.sprite.spriteName = activeGoodie.spriteName;
		selected.sprite.MakePixelPerfect();

		if (!JalririaResolutionChange.IsLandscape() && bgs != null)
		{
			MoveBackground(false, 0.5f);
		}

		AdjustBalloon(JalririaResolutionChange.IsLandscape());
	}

	private void AdjustBalloon(bool landscape)
	{
		var clothingPosition = selected.transform.localPosition;
		// In portrait the balloon sits beside the selector, on whichever side faces the centre.
		// Otherwise it goes below when y > 0, in portrait or for a centred selector in landscape,
		// and above in all other cases. For example, in landscape x 120 and y 50 lead to the
		// Bottom pivot.
		if (clothingPosition.x > 0 && !landscape)
		{
			balloon.pivot = UIWidget.Pivot.Left;
			balloon.transform.localPosition = new Vector3(-balloon.width / 2, 0);
			tail.transform.localPosition = new Vector3(2, 5, 0);
			tail.transform.localRotation = Quaternion.Euler(new Vector3(0, 0f, 0f));
		}
		else if (clothingPosition.x < 0 && !landscape)
		{
			balloon.pivot = UIWidget.Pivot.Right;
			balloon.transform.localPosition = new Vector3(balloon.width / 2, 0);
			tail.transform.localPosition = new Vector3(-2, 5, 0);
			tail.transform.localRotation = Quaternion.Euler(new Vector3(0, 0f, 180f));
		}
		else if (clothingPosition.y > 0 && (!landscape || (landscape && clothingPosition.x == 0f)))
		{
			balloon.pivot = UIWidget.Pivot.Top;
			balloon.transform.localPosition = new Vector3(1, -9);
			tail.transform.localPosition = new Vector3(0, -2, 0);
			tail.transform.localRotation = Quaternion.Euler(new Vector3(0, 0f, -90f));
		}
		else
		{
			balloon.pivot = UIWidget.Pivot.Bottom;
			balloon.transform.localPosition = new Vector3(1, 37);
			tail.transform.localPosition = new Vector3(0, 2, 0);
			tail.transform.localRotation = Quaternion.Euler(new Vector3(0, 0f, 90f));
		}
	}

	private void ResetBackground()
	{
		MoveBackground(true, 0);
	}

	private void MoveBackground(bool landscape, float time)
	{
		foreach (var bg in bgs)
		{
			var x = 0f;
			// Landscape keeps every panel at x 0. Portrait slides the panels by -x, where x is the
			// selector's position clamped to 304 beyond the screen edges as seen in this
			// transform's local space.
			if (!landscape)
			{
				var goodiePosition = selected.transform.localPosition;
				x = Mathf.Clamp(goodiePosition.x, -304.0f - transform.InverseTransformPoint(Camera.main.ViewportToWorldPoint(new Vector3(0, 0.5f))).x,
				                                  304.0f - transform.InverseTransformPoint(Camera.main.ViewportToWorldPoint(new Vector3(1, 0.5f))).x);
			}
			// Tweens in local space over time seconds; a time of 0, as from ResetBackground and
			// resolution changes, makes the move instant.
			iTween.MoveTo(bg.gameObject, iTween.Hash(
				"x", -x, "time", time, "easetype", iTween.EaseType.easeInOutSine, "islocal", true));
		}
	}

	private void ScreenResolutionChanged()
	{
		// On a switch to landscape, this snaps the panels back to centre.
		MoveBackground(JalririaResolutionChange.IsLandscape(), 0);
		AdjustBalloon(JalririaResolutionChange.IsLandscape());
	}

	public void ResetWindow()
	{
		// Puts every registered slot back on its default goodie and redraws it, without saving.
		foreach (var selector in allSelectors)
		{
			GoodieManager.Instance.SetGoodieActive(GoodieManager.Instance.GetDefaultGoodieForSlot(selector.slot));
			selector.UpdateGoodieSprite();
		}
	}
}
