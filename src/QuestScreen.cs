/*
 * Shows the quest panel when it is enabled. It reads the current quest from the game manager and
 * either hands off straight to a chat, a follow-up quest or a reward sequence, or fills in the
 * title, description and buttons for the quest's state. OnEnable picks the path by quest state.
 * The Handle methods set the description and, through SetupButton, the accept button's text, its
 * click target and the method name that the controller's confirm key invokes by name. The public
 * methods Travel, Battle, Dungeon, Crafting, Restart and ReChooseFollowUp are click targets that
 * switch panels through the screen helper. The screen registers for input only if it is still
 * active after OnEnable, and it unregisters in OnDisable, which also destroys any story balloon.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class QuestScreen : MonoBehaviour, IInputListener, IInputKeyListener
{
	[SerializeField]
	private UILabel _descriptionLabel;
	[SerializeField]
	private UILabel _titleLabel;
	[SerializeField]
	private JalririaSimpleButton _closeButton;
	[SerializeField]
	private JalririaSimpleButton _acceptButton;
	[SerializeField]
	private JalririaSimpleButton _abandonButton;
	[SerializeField]
	private GameObject _controllerBG;
	[SerializeField]
	private GameObject _buttonsBG;
	[SerializeField]
	private UILabel _closeLabel;
	[SerializeField]
	private UILabel _acceptLabel;
	[SerializeField]
	private UILabel _abandonLabel;
	private enum LocKey
	{
		Continue,
		Restart,
		Travel,
		Battle,
	}
	/// <summary>
	/// Story balloon created in OnEnable when the quest has a speaker; OnDisable resets the mood
	/// and destroys it, so each activation starts with no balloon.
	/// </summary>
	ChatBalloon _chatBalloon;
	/// <summary>
	/// When set, the next OnEnable hides the screen at once and clears the flag, so it suppresses
	/// only a single showing.
	/// </summary>
	public bool handbook;
	/// <summary>
	/// Computed near the end of OnEnable; it also gates the controller's Action2 key, so abandoning
	/// can't run from the controller while the button is hidden.
	/// </summary>
	private bool hideAbandonButton;

	/// <summary>
	/// Sets the accept button's localized text and click handler, and stores funcName in
	/// controllerFuncName for the confirm key; funcName has to name a method of this class, such as
	/// Travel or Restart.
	/// </summary>
	private void SetupButton(JalririaSimpleButton button, string funcName, LocKey locKey)
	{
		_acceptButton.Label.text = Language.Get(GetLocKey(locKey), "Interface");
		_acceptButton.SetClickDelegate(funcName, this);
		controllerFuncName = funcName;
	}

	/// <summary>
	/// Maps a LocKey to its key in the Interface table; any value outside the four cases yields an
	/// empty key.
	/// </summary>
	private string GetLocKey(LocKey key)
	{
		switch (key)
		{
			case LocKey.Continue:
			{
				return "Quest_Continue_Button";
			}
			case LocKey.Restart:
			{
				return "Quest_Restart_Button";
			}
			case LocKey.Travel:
			{
				return "Quest_Travel_Button";
			}
			case LocKey.Battle:
			{
				return "Quest_Battle_Button";
			}
			default:
			{
				return string.Empty;
			}
		}
	}

	/// <summary>
	/// The controller backgrounds are synced first; tutorial or handbook mode hides the screen
	/// before the quest is read, and a quest in state None closes it before any other quest field
	/// is used.
	/// </summary>
	private void OnEnable()
	{
		OnControllerChange();
		if (GameManager.Instance.IsInTutorial || handbook)
		{
			if (handbook) handbook = false;
			gameObject.SetActive(false);
			return;
		}
		Show(true);
		Quest currQuest = GameManager.Instance.CurrentQuest;
		if (currQuest.questState == QuestState.None)
		{
			Close();
			return;
		}
		// alert is false for a Restart quest even if its alert flag is set; delivered needs all
		// three of Complete, being at the delivery place and justgot.
		bool alert = currQuest.questAlert && currQuest.questState != QuestState.Restart;
		bool delivered = currQuest.questState == QuestState.Complete && currQuest.IsAtDeliveryPlace && currQuest.justgot;
		bool hasStory = currQuest.StorySpeaker != string.Empty;
		bool hasFollowUp = currQuest.followUp != null;
		_titleLabel.text = currQuest.questName;
		if (alert)
		{
			// An alerting quest that is at its destination or not yet complete skips the panel and
			// goes straight to its chat; a complete quest away from its destination falls through
			// to the normal panel.
			if (currQuest.IsAtDestination || currQuest.questState != QuestState.Complete)
			{
				gameObject.SetActive(false);
				currQuest.ShowChatAndUpdateQuestState();
				return;
			}
		}
		if (delivered)
		{
			gameObject.SetActive(false);
			// A quest with options is not marked delivered here; one without options is marked
			// complete and delivered before its chat is shown.
			if (!currQuest.hasOption)
			{
				currQuest.QuestCompleteAndDelivered();
			}
			currQuest.ShowChatAndUpdateQuestState();
			return;
		}
		// Buttons start hidden, and each Handle method that needs them turns them back on, so
		// paths that close or hand off show none.
		EnableButtons(false);
		if (hasStory)
		{
			ChatBalloon.Options chatOptions = new ChatBalloon.Options();
			chatOptions.text = currQuest.Story;
			chatOptions.showNextButton = false;
			// The master and player both use the master sprite's world position raised by 0.15
			// units; any other speaker is drawn as an NPC, counted as an enemy unless its name
			// contains npc, and placed by the NPC screen's offset.
			if (currQuest.StorySpeaker == "Master" || currQuest.StorySpeaker == "Player")
			{
				chatOptions.target = MasterManager.Instance.MasterSpriteWorldPos + new Vector3(0, 0.15f, 0);
			}
			else
			{
				bool isEnemy = !currQuest.StorySpeaker.Contains("npc");
				chatOptions.npcSprite = currQuest.StorySpeaker;
				chatOptions.initial = true;
				chatOptions.isEnemy = isEnemy;
				chatOptions.target = ScreenHelper.Instance.GetScreen("Panel-Npc").GetComponent<NPCscreen>().GetNpcOffset(currQuest.StorySpeaker, chatOptions.isEnemy);
			}
			_chatBalloon = ChatBalloon.Create(chatOptions);
		}
		switch (currQuest.questState)
		{
			case QuestState.InProgress:
			{
				HandleQuestInProgress(currQuest);
				break;
			}
			case QuestState.Complete:
			{
				HandleQuestComplete(currQuest);
				break;
			}
			case QuestState.OptionWindow:
			{
				// An option quest whose end chat hasn't been shown is set back to Complete and
				// returns with no buttons; otherwise the quest, plus markAlsoAsDone if set, is
				// recorded as completed before advancing or paying out.
				if (currQuest.hasOption && !currQuest.EndChatShown)
				{
					currQuest.questState = QuestState.Complete;
					return;
				}
				GameManager.Instance.AddQuestCompleted(currQuest.name);
				StatsCenter.EndedQuest(currQuest);
				if (currQuest.markAlsoAsDone != null)
				{
					GameManager.Instance.AddQuestCompleted(currQuest.markAlsoAsDone.name);
				}
				if (hasFollowUp)
				{
					HandleQuestAdvance(currQuest);
					SaveManager.Instance.SaveCurrentQuest();
				}
				else
				{
					// Only the content is hidden and the GameObject stays active, because Unity
					// stops a component's coroutines when its GameObject is deactivated.
					Show(false);
					StartCoroutine(HandleQuestDelivery(currQuest));
				}
				return;
			}
			case QuestState.Fail:
			{
				HandleQuestFailure(currQuest);
				break;
			}
			case QuestState.Restart:
			{
				HandleQuestRestart();
				break;
			}
			default:
			{
				// Any other state is treated as arrival: the quest is told the current place and
				// the screen closes.
				currQuest.ArrivingAt(GameManager.Instance.Place);
				Close();
				return;
			}
		}
		// Abandon is hidden for the campaign's initial quest, and for a quest with no previous
		// quest whose origin place isn't shown on the map.
		hideAbandonButton = (GameManager.Instance.currentCampaign.initialQuest.name == currQuest.name) || (currQuest.previousQuest == null && !GameLibrary.Instance.GetPlace(currQuest.originPlaceName).showOnMap);
		_abandonButton.gameObject.SetActive(!hideAbandonButton);
		_abandonLabel.gameObject.SetActive(!hideAbandonButton);
		// Registers only if no path above deactivated the screen; OnDisable unregisters.
		if (gameObject.activeInHierarchy) JalririaInputManager.RegisterListener(this);
	}

	public void OnControllerChange()
	{
		_controllerBG.SetActive(MasterManager.Instance.controllerPanels);
		_buttonsBG.SetActive(!MasterManager.Instance.controllerPanels);
	}

	/// <summary>
	/// Confirm clicks the accept button if it is active, else invokes the stored name when only the
	/// accept label shows; Cancel closes; Action2 abandons unless hidden. Each of these three keys
	/// plays the tap sound even when nothing else ran, while other keys return silently.
	/// </summary>
	public void OnKeyPress(string evt, bool isPressed)
	{
		switch (evt)
		{
			case "Accept / Confirm":
			{
				if (_acceptButton.isActiveAndEnabled)
				{
					_acceptButton.OnClick();
				}
				else if (_acceptLabel.gameObject.activeSelf)
				{
					// A zero delay calls the method named by the last SetupButton call on this
					// component.
					Invoke(controllerFuncName, 0f);
				}
				break;
			}
			case "Cancel / Close":
			{
				Close();
				break;
			}
			case "Action2":
			{
				if (!hideAbandonButton)
				{
					Abandon();
				}
				break;
			}
			default:
			{
				return;
			}
		}
		MediaLibrary.Instance.PlayTapSound();
	}

	private void HandleQuestAdvance(Quest currQuest)
	{
        // Unity's Instantiate adds a clone suffix to the name, so the prefab's name is restored
        // before the quest becomes current; the screen is hidden before Startup, and the caller
        // saves afterwards.
        Quest followup = ((GameObject)GameObject.Instantiate(currQuest.followUp.gameObject)).GetComponent<Quest>();
		followup.name = currQuest.followUp.name;
		GameManager.Instance.CurrentQuest = followup;
		gameObject.SetActive(false);
		followup.Startup();
	}

	/// <summary>
	/// Pays out a finished quest with no follow-up: items, then XP and gold summed over the whole
	/// chain, then the victory screen, place music and, after the campaign's end quest, the
	/// campaign-complete panel, before destroying the quest and closing.
	/// </summary>
	private IEnumerator HandleQuestDelivery(Quest currQuest)
	{
		List<Item> dropItems = new List<Item>();

		// A fixed prize adds prizeItemCount copies to the inventory and one drop entry per copy,
		// so a count of 3 lists the item three times on the victory screen.
		if (currQuest.prizeItem)
		{
			int amount = currQuest.prizeItemCount;
			GameManager.Instance.AddItemToInventory(currQuest.prizeItem, amount);

			StatsCenter.PartyGainedNewItem(currQuest.prizeItem, amount);

			for (int i = 0; i < amount; ++i)
				dropItems.Add(currQuest.prizeItem);
		}
		else
		{
            Random.seed = (int)Time.timeSinceLevelLoad;
			// One roll is tested against both chances: with increaseChanceEquip 0.3 and
			// increaseChanceItem 0.5, a dice of 0.2 gives both rewards, 0.4 gives only the trinket
			// or usable, and 0.6 gives neither.
			float dice = Random.Range(0f, 1f);
			if (dice < currQuest.increaseChanceEquip)
			{
				dropItems.Add(GameManager.Instance.GiveRandomRewardItem(DropType.Equipment, GameManager.Instance.levelAvg, false));
			}

			if (dice < currQuest.increaseChanceItem)
			{
				dropItems.Add(GameManager.Instance.GiveRandomRewardItem(DropType.Trinket | DropType.Usable, GameManager.Instance.levelAvg, false));
			}
		}

		int xp = currQuest.experienceGained;
		int gold = currQuest.goldGained;

		// Walks back through previousQuest adding each earlier quest's rewards; for a chain worth
		// 10, 20 and then 30 gold, the current quest's 30 plus 20 and 10 gives 60.
		Quest followUp = currQuest.previousQuest;
		while (followUp != null)
		{
			xp += followUp.experienceGained;
			gold += followUp.goldGained;
			followUp = followUp.previousQuest;
		}
		// The chain gold is scaled by GoldPct and rounded; the item bonus is computed from this
		// scaled total and paid on top of it.
		gold = Mathf.RoundToInt(gold * Helper.GoldPct);
		int totalGoldItemBonusAmount;
		Helper.CalculateCharacterGoldBonuses(gold, out totalGoldItemBonusAmount);
		List<VictoryScreen.Bonus> goldBonuses = new List<VictoryScreen.Bonus>();
		goldBonuses.Add(new VictoryScreen.Bonus("Victory_GoldItemBonus", totalGoldItemBonusAmount));

		// The group bonus is floored and placed in the victory screen's XP bonus list; for
		// example, a factor of 0.1 on 95 XP gives 9.
		int playerCharacterBonus = Mathf.FloorToInt(xp * GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupXPBonus));
		List<VictoryScreen.Bonus> listBonusXp = new List<VictoryScreen.Bonus>();
		listBonusXp.Add(new VictoryScreen.Bonus("Victory_PartyGroupBonus", playerCharacterBonus));

		// XP and gold are granted, and the quest cleared and saved, before the victory screen
		// waits, so a quit during it neither loses the rewards nor pays them again.
		GameManager.Instance.DistributeExp(xp);
		GameManager.Instance.GainGold(gold + totalGoldItemBonusAmount, false);
		GameManager.Instance.CurrentQuest = null;
		SaveManager.Instance.SaveCurrentQuest();

		yield return StartCoroutine(VictoryScreen.ShowAsync(xp, listBonusXp, gold, goldBonuses, dropItems, VictoryType.Quest, VictoryJingle.Quest));
		MediaLibrary.Instance.PlayMusicFromPlace(true);

		// The campaign-complete panel opens when this quest's name matches the current campaign's
		// end quest.
		if (currQuest.name == GameManager.Instance.currentCampaign.endQuest.name)
		{
			int index = 0;
			foreach (Campaign campaign in GameLibrary.Instance.campaigns)
			{
				++index;
				if (campaign == GameManager.Instance.currentCampaign)
				{
					break;
				}
			}
			ScreenHelper.Instance.GetScreen("Panel-CampaignComplete").SetActive (true);
		}

		// The quest object is destroyed only after the victory screen, because currQuest is read
		// up to this point.
		Destroy(currQuest.gameObject);
		Close();
	}

	/// <summary>
	/// Offers a way back: re-choose the branch if the previous quest had more than one follow-up
	/// option, restart at the delivery place or destination, or else travel, the same choice
	/// UpdateStartButton makes.
	/// </summary>
	private void HandleQuestFailure(Quest currQuest)
	{
		_descriptionLabel.text = Language.Get("Quest_Description_Restart", "Interface");
		EnableButtons(true);
		if (currQuest.previousQuest != null && currQuest.previousQuest.followUpOptions != null && currQuest.previousQuest.followUpOptions.Count > 1)
		{
			SetupButton(_acceptButton, "ReChooseFollowUp", LocKey.Continue);
            _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        }
		else if (currQuest.IsAtDeliveryPlace)
		{
			SetupButton(_acceptButton, "Restart", LocKey.Continue);
            _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        }
		else if (currQuest.IsAtDestination)
		{
			SetupButton(_acceptButton, "Restart", LocKey.Continue);
            _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        }
		else
		{
			SetupButton(_acceptButton, "Travel", LocKey.Travel);
            _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        }
	}

	private void HandleQuestComplete(Quest currQuest)
	{
		// At the delivery place the chat takes over; anywhere else the panel asks the player to
		// travel to the delivery place.
		if (currQuest.IsAtDeliveryPlace)
		{
			currQuest.ShowChatAndUpdateQuestState();
			return;
		}
		ShowTravelWindow(currQuest.deliveryPlace);
	}

	private void ShowTravelWindow(Place deliveryPlace)
	{
		// The place name is wrapped in colour markup and replaces the [place] marker; the place is
		// also recorded as visited under its object name each time this prompt is built.
		_descriptionLabel.text = Language.Get("Quest_Description_Deliver_Details", "Interface").Replace("[place]", "[00CC00]" + deliveryPlace.placeName + "[-]");
		EnableButtons(true);
		SetupButton(_acceptButton, "Travel", LocKey.Travel);
        _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        GameManager.Instance.AddPlaceVisited(((Object)deliveryPlace).name);
	}

	/// <summary>
	/// Away from the destination the player is asked to travel; there, a travel quest finishes at
	/// once, while dungeon, craft, battle and collect quests get a description and an accept
	/// button, and any other kind counts as arrival.
	/// </summary>
	private void HandleQuestInProgress(Quest currQuest)
	{
		if (!currQuest.IsAtDestination)
		{
			ShowTravelWindow(currQuest.where);
			return;
		}
		if (currQuest.questType == QuestType.Travel)
		{
			// The state is set before the chat runs, so ShowChatAndUpdateQuestState sees Complete
			// when follow-up options exist and OptionWindow when there are none.
			currQuest.questState = (currQuest.followUpOptions != null && currQuest.followUpOptions.Count > 0) ? QuestState.Complete : QuestState.OptionWindow;
			Close();
			currQuest.ShowChatAndUpdateQuestState();
			return;
		}
		if (currQuest.questType == QuestType.Dungeon)
		{
			string text = "Quest_Description_Dungeon";
			string newDescription = Language.Get(text, "Interface");
			_descriptionLabel.text = newDescription;
			EnableButtons(true);
            SetupButton(_acceptButton, "Dungeon", LocKey.Continue);
            _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        }
		else if (currQuest.questType == QuestType.Craft)
		{
			string text = "Quest_Description_Craft_Details";
			string finalDescription = Language.Get(text, "Interface").Replace("[X]", "[00CC00]" + currQuest.RemainingObjectives + "[-]");
			finalDescription = finalDescription.Replace("[item]", "[00CC00]" + currQuest.item.ItemName(1) + "[-]");
			_descriptionLabel.text = finalDescription;
			EnableButtons(true);
			// Accept appears only where the place has crafting; close and abandon stay on either
			// way.
			_acceptButton.gameObject.SetActive(GameManager.Instance.placeGO.elements.haveCrafting);
			_acceptLabel.gameObject.SetActive(GameManager.Instance.placeGO.elements.haveCrafting);
			if (GameManager.Instance.placeGO.elements.haveCrafting)
			{
                SetupButton(_acceptButton, "Crafting", LocKey.Continue);
                _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
            }
        }
		else if (currQuest.hasMonster || currQuest.hasItem)
		{
			bool isMonster = currQuest.hasMonster;
			string locKey = isMonster ? "Quest_Description_Battle_Details" : "Quest_Description_Collect_Details";
			// RemainingObjectives fills [X] and is also passed as the count to the monster or item
			// name.
			string finalDescription = Language.Get(locKey, "Interface").Replace("[X]", "[00CC00]" + currQuest.RemainingObjectives + "[-]");
			if (isMonster)
			{
				finalDescription = finalDescription.Replace("[monster]", "[00CC00]" + currQuest.monster.CharacterName(currQuest.RemainingObjectives) + "[-]");
			}
			else
			{
				finalDescription = finalDescription.Replace("[item]", "[00CC00]" + currQuest.item.ItemName(currQuest.RemainingObjectives) + "[-]");
			}
			_descriptionLabel.text = finalDescription;
			EnableButtons(true);
			// Battle and collect quests both need canBattle at the current place before the accept
			// button shows.
			_acceptButton.gameObject.SetActive(GameManager.Instance.placeGO.elements.canBattle);
			_acceptLabel.gameObject.SetActive(GameManager.Instance.placeGO.elements.canBattle);
			if (GameManager.Instance.placeGO.elements.canBattle)
			{
                SetupButton(_acceptButton, "Battle", LocKey.Battle);
                _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
            }
        }
		else
		{
			currQuest.ArrivingAt(GameManager.Instance.Place);
			Close();
		}
	}

	private void HandleQuestRestart()
	{
		_descriptionLabel.text = Language.Get("Quest_Description_Restart", "Interface");
		EnableButtons(true);
		SetupButton(_acceptButton, "Restart", LocKey.Continue);
        _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
    }

	/// <summary>
	/// Toggles the three buttons and their controller labels together; OnEnable re-hides abandon
	/// afterwards where needed.
	/// </summary>
	private void EnableButtons(bool enabled)
	{
		_closeButton.gameObject.SetActive(enabled);
		_abandonButton.gameObject.SetActive(enabled);
		_acceptButton.gameObject.SetActive(enabled);

		_closeLabel.gameObject.SetActive(enabled);
		_abandonLabel.gameObject.SetActive(enabled);
		_acceptLabel.gameObject.SetActive(enabled);
	}
	/// <summary>
	/// Deactivating runs OnDisable cleanup before the background panel state is triggered.
	/// </summary>
	public void Close()
	{
		gameObject.SetActive(false);
		ScreenHelper.Instance.Trigger(PanelStates.Background);
	}

	public void Travel()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Map);
	}

	public void Battle()
	{
		ScreenHelper.Instance.Trigger(PanelStates.CreateBattleMenu);
	}

	public void Dungeon()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Dungeon);
	}

    public void Crafting()
    {
        if (GameManager.Instance.IsPC)
        {
            ScreenHelper.Instance.Trigger(PanelStates.CraftingWide);
        }
        else
        {
            ScreenHelper.Instance.Trigger(PanelStates.Crafting);
        }
    }

	public void Restart()
	{
		GameManager.Instance.CurrentQuest.Startup();
		ScreenHelper.Instance.Trigger(PanelStates.Background);
	}

	/// <summary>
	/// Discards the current follow-up, unmarks the previous quest as completed and recreates it
	/// from its prefab so its branch can be chosen again; after Restartup, an in-progress quest
	/// closes the panel and any other state shows its prompt here.
	/// </summary>
	public void ReChooseFollowUp()
	{
		Quest oldFollowUp = GameManager.Instance.CurrentQuest;
		// Unity defers Destroy to the end of the frame, so oldFollowUp's previousQuest stays
		// readable below.
		Destroy(oldFollowUp.gameObject);

		GameManager.Instance.RemoveQuestCompleted(oldFollowUp.previousQuest.name);
		Quest followup = ((GameObject)GameObject.Instantiate(oldFollowUp.previousQuest.gameObject)).GetComponent<Quest>();
		followup.name = oldFollowUp.previousQuest.name;
		GameManager.Instance.CurrentQuest = followup;
		GameManager.Instance.CurrentQuest.Restartup();
		if (GameManager.Instance.CurrentQuest.questState == QuestState.InProgress)
		{
			Close();
		}
		else
		{
			HandleQuestInProgress(GameManager.Instance.CurrentQuest);
		}
	}

	/// <summary>
	/// Hides the content and asks for confirmation; AbandonQuest then abandons through the master
	/// manager, or shows the panel again if declined.
	/// </summary>
	public void Abandon()
	{
		Show(false);
		string message = Language.Get("QuestDone_Abandon_Confirm", "Interface") + " [11AA00]" + GameManager.Instance.CurrentQuest.questName + " [-]?";
		Popup.QuestionOptions questOptions = new Popup.QuestionOptions();
		PopupQuestion.Show(
			questOptions.Title(Language.Get("QuestDone_Abandon_Confirm_Title", "Interface"))
			.Message(message).SetDelegate(AbandonQuest));
	}

	/// <summary>
	/// Only the first child is toggled, so this GameObject and its coroutines stay alive, and the
	/// controller backgrounds are re-synced.
	/// </summary>
	public void Show(bool visible)
	{
		transform.GetChild(0).gameObject.SetActive(visible);
		OnControllerChange();
	}

	/// <summary>
	/// Rebuilds the accept button with the same rules as HandleQuestFailure, without touching the
	/// description or the visibility of any button.
	/// </summary>
	public void UpdateStartButton()
	{
		Quest currQuest = GameManager.Instance.CurrentQuest;
		if (currQuest.previousQuest != null && currQuest.previousQuest.followUpOptions != null && currQuest.previousQuest.followUpOptions.Count > 1)
		{
			SetupButton(_acceptButton, "ReChooseFollowUp", LocKey.Continue);
            _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        }
		else if (currQuest.IsAtDeliveryPlace)
		{
			SetupButton(_acceptButton, "Restart", LocKey.Continue);
            _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        }
		else if (currQuest.IsAtDestination)
		{
			SetupButton(_acceptButton, "Restart", LocKey.Continue);
            _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        }
		else
		{
			SetupButton(_acceptButton, "Travel", LocKey.Travel);
            _acceptLabel.text = "[icon_gamepad_a] " + _acceptButton.Label.text;
        }
	}

	void AbandonQuest(bool abandon)
	{
		if (abandon)
			MasterManager.Instance.AbandonQuest();
		else
			Show(true);
	}


	private void OnDisable()
	{
		if (_chatBalloon != null)
		{
			DungeonMasterAnimationController.Instance.ChangeMoodToDefault();
			_chatBalloon.Destroy();
			_chatBalloon = null;
		}
		JalririaInputManager.UnregisterListener(this);
	}

	/// <summary>
	/// Method name run by the confirm key when only the accept label shows; each SetupButton call
	/// overwrites it.
	/// </summary>
	private string controllerFuncName;
}
