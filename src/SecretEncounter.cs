/*
 * Runs a scripted multi-stage encounter as a state machine driven by chat. Startup loads localized
 * text and sets the state to Initial. UpdateQuestStateCo then queues the chat for the current
 * stage through ChatManager, or calls ChatEnded directly when the stage has no lines. ChatEnded
 * advances either the encounter state or the current sub-encounter's state, then calls
 * UpdateQuestState again. Sub-encounters run in list order through subIndex, each resolving by
 * battle, dice roll, choice balloon or outright success, followed by a reward or penalty. After
 * the last one the state moves through Middle and End, and QuestCompleteAndDelivered records
 * completion, grants prizeItem and destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using JalririaDebug;
using System.Xml.Serialization;
using System;
using CompanyNameConst.Main;

/// <summary>
/// Describes what the encounter requires of the party; only the ItemInInventory type is acted on
/// here, where a correct riddle answer removes amount copies of the item named What from the
/// inventory.
/// </summary>
[System.Serializable]
public class TriggerSe
{
	public SecretEncounterTriggerType seTriggerType;
	public string What;
	public int amount;
}

public class SecretEncounter : MonoBehaviour
{
	public TriggerSe secretTrigger;
	[HideInInspector]public bool done;	
	public string place;
	[HideInInspector]public bool initialChatOver;
	public string secretEncounterName;

	/// <summary>
	/// RequirementsOK needs topLevel strictly above this, so with 5 a top level of 6 qualifies and
	/// 5 does not.
	/// </summary>
	[SerializeField] private int _minLevel;
	[SerializeField]private Quest _requiredQuest;

	/// <summary>
	/// Filled by PopulateChat from the "SecretEncounters" sheet; a stage with no key keeps its
	/// previous text.
	/// </summary>
	[HideInInspector]public string storyInitial;
	[HideInInspector]public string storyMiddle;
	[HideInInspector]public string storyEnd;
	[HideInInspector]public string storyFailed;

	/// <summary>
	/// Replaced by the AA column of the matching story key when that key exists.
	/// </summary>
	string storyInitialSpeaker = "Master";
	string storyMiddleSpeaker = "Master";
	string storyEndSpeaker = "Master";
	string storyFailedSpeaker = "Master";

	[HideInInspector]public SecretEncounterState _questState;
	[HideInInspector]public bool completed;
	
	/// <summary>
	/// Encounter-level chat per stage, rebuilt by PopulateChatType and queued by
	/// UpdateQuestStateCo.
	/// </summary>
	List<Chat> chatInitial = new List<Chat>();
	
	List<Chat> chatMiddle = new List<Chat>();
	
	List<Chat> chatEnd = new List<Chat>();
	
	List<Chat> chatFailed = new List<Chat>();
	
	public bool CanFail;
	public List<SubSecretEncounter> subEncounters;
	
	public Item prizeItem;
	/// <summary>
	/// Written by the SetSuccess callback during the dice roll and read once the roll coroutine has
	/// finished.
	/// </summary>
	int rollsuccesses;
	[HideInInspector] public bool itemDropped;
	
	/// <summary>
	/// Index into subEncounters; it reaches Count once every sub-encounter is over, and the Ongoing
	/// code checks against Count before using currentSubEncounter.
	/// </summary>
	public int subIndex {get;set;}
	
	/// <summary>
	/// The List indexer throws when subIndex is at or past Count.
	/// </summary>
	public SubSecretEncounter currentSubEncounter
	{
		get
		{
			return subEncounters[subIndex];
		}
	}

	/// <summary>
	/// Example: with _minLevel 3 and topLevel 4, this is true when no quest is required or the
	/// quest's name is in CompletedQuests.
	/// </summary>
	public bool RequirementsOK {get{
			return GameManager.Instance.topLevel > _minLevel && (_requiredQuest == null || SaveManager.Instance.CampaignSave.CompletedQuests.Contains(_requiredQuest.name));}}
	
	/// <summary>
	/// Optionally moves the party to place, loads all text, and restarts at the first
	/// sub-encounter; the questState setter then saves and schedules the first update.
	/// </summary>
	public void Startup()
	{
		if (!string.IsNullOrEmpty(place))
		{
			GameManager.Instance.ChangePlace(place, true, false);
		}
		PopulateChat();
		subIndex = 0;
		questState = SecretEncounterState.Initial;
	}

	/// <summary>
	/// Reloads localized text only, leaving subIndex and all states as they are.
	/// </summary>
	public void ReStartUp()
	{
		PopulateChat();
	}
	
	/// <summary>
	/// Every assignment saves the encounter; only Initial also schedules an update, so ChatEnded
	/// calls UpdateQuestState itself after other transitions.
	/// </summary>
	public SecretEncounterState questState
	{
		
		get
		{
			return _questState;
		}
		
		set
		{
			_questState = value;
			if (_questState == SecretEncounterState.Initial)
			{
				UpdateQuestState();
			}
			SaveManager.Instance.SaveSecretEncounter();
		}
	}



	/// <summary>
	/// Middle falls back to the initial text when storyMiddle is empty; any state not tested here,
	/// Ongoing included, returns storyFailed.
	/// </summary>
	public string Story
	{
		get
		{
			if (questState == SecretEncounterState.Initial)
				return storyInitial;
			
			if (questState == SecretEncounterState.Middle)
				return storyMiddle.Length > 0 ? storyMiddle : storyInitial;
			
			if (questState == SecretEncounterState.End)
				return storyEnd;

			return storyFailed;
		}
	}
	
	/// <summary>
	/// Uses the same state tests and fallback as Story, so the speaker always matches the text
	/// returned.
	/// </summary>
	public string StorySpeaker
	{
		get
		{
			if (questState == SecretEncounterState.Initial)
				return storyInitialSpeaker;
			
			if (questState == SecretEncounterState.Middle)
				return storyMiddle.Length > 0 ? storyMiddleSpeaker : storyInitialSpeaker;
			
			if (questState == SecretEncounterState.End)
				return storyEndSpeaker;

			return storyFailedSpeaker;
		}
	}
	
	/// <summary>
	/// Callback handed to the dice screen through SetNumber.
	/// </summary>
	void SetSuccess(int successes)
	{
		rollsuccesses = successes;
	}
	
	/// <summary>
	/// Refreshes the encounter panel if it is already showing; otherwise switches to it.
	/// </summary>
	void ActivateSecretEncounterScreen()
	{
		if (ScreenHelper.Instance.CurrentPanelState == PanelStates.SecretEncounter)
			ScreenHelper.Instance.GetScreen<SecretEncounterScreen>("Panel-SecretEncounter").UpdateState();
		else
			ScreenHelper.Instance.Trigger(PanelStates.SecretEncounter);
	}
	
	/// <summary>
	/// Holds the running UpdateQuestStateCo; while it is non-null, UpdateQuestState drops new
	/// requests.
	/// </summary>
	IEnumerator _updateQuestate;
	
	/// <summary>
	/// Performs one step of the state machine per call; each branch changes a state and calls
	/// UpdateQuestState to play the next chat or to come back here.
	/// </summary>
	public IEnumerator ChatEnded()
	{

		// UpdateQuestStateCo starts this coroutine before clearing _updateQuestate, so waiting
		// here lets the field clear; otherwise the UpdateQuestState calls below would be dropped.
		while (_updateQuestate != null)
		{
			yield return null;
		}

		// The setter saves but does not schedule an update for Ongoing, so the explicit call is
		// needed.
		if (questState == SecretEncounterState.Initial)
		{
			initialChatOver = true;
			questState = SecretEncounterState.Ongoing;
			UpdateQuestState();
		}
		else if (questState == SecretEncounterState.Ongoing)
		{
			if (subIndex < subEncounters.Count)
			{
				// Moving to Ongoing makes UpdateQuestStateCo call ChatEnded straight away, so
				// resolution follows the sub-encounter's opening chat without further input.
				if (currentSubEncounter.encounterState == SubEncounterState.Initial)
				{
					currentSubEncounter.encounterState = SubEncounterState.Ongoing;
					UpdateQuestState();
				}
				else if (currentSubEncounter.encounterState == SubEncounterState.Ongoing)
				{
					if (currentSubEncounter.secretEncounterType == SecretEncounterType.Battle)
					{
						// The monster manager is cleared before and after so only this
						// sub-encounter's monsters take part in the battle.
						GameManager.Instance.monsterManager.Reset();
						foreach (Character m in currentSubEncounter.monsters)
						{
							GameManager.Instance.monsterManager.AddMonster(m);
						}
						GameManager.Instance.monsterManager.UpdateAllPositions(true);
						yield return StartCoroutine(BattleManager.Instance.BattleMode(true));
						GameManager.Instance.monsterManager.Reset();
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.AttributeRoll)
					{
						// Any positive success count passes; zero fails.
						RollPartyDicesScreen rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>("Panel-RollPartyDices");
						rollScreen.SetColliderActive();
						rollScreen.SetNumber(SetSuccess, currentSubEncounter.rollType, -1);
						yield return StartCoroutine(rollScreen.RollPartyDices(null, 0.4f, false, true));
						int rand = rollsuccesses;
						if (rand > 0)
						{
							currentSubEncounter.encounterState = SubEncounterState.Success;
						}
						else
						{
							currentSubEncounter.encounterState = SubEncounterState.Failed;
						}
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.Treasure)
					{
						currentSubEncounter.encounterState = SubEncounterState.Success;
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.Riddle)
					{
						// Riddle: amount holds the index of the correct option in chatOptions.
						List<string> balloonOptions = new List<string>();
						foreach (Chat s in currentSubEncounter.chatOptions)
						{
							balloonOptions.Add(s.Text);
						}
						ChatBalloonOption chatballoon = ChatBalloonOption.Create(balloonOptions, true, false);
						// Waits one frame before polling; _selection stays -1 until the player
						// picks an option.
						yield return new WaitForSeconds(Time.deltaTime);
						while (chatballoon._selection == -1)
						{
							yield return 0;
						}
						if (chatballoon._selection == currentSubEncounter.amount)
						{
							chatballoon.Destroy();
							if (secretTrigger.seTriggerType == SecretEncounterTriggerType.ItemInInventory)
							{
								for (int i = 0; i < secretTrigger.amount; i++)
								{
									GameManager.Instance.RemoveItemFromInventory(GameLibrary.Instance.GetItem(secretTrigger.What, false));
								}
							}
							currentSubEncounter.encounterState = SubEncounterState.Success;
						}
						else
						{
							// Clearing the prize is permanent, so a later correct answer on a
							// retry gives no reward.
							currentSubEncounter.prizeItem = string.Empty;
							chatballoon.Destroy();
							currentSubEncounter.encounterState = SubEncounterState.Failed;
						}

					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.Jackpot)
					{
						currentSubEncounter.encounterState = SubEncounterState.Success;
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.Dungeon)
					{
						currentSubEncounter.encounterState = SubEncounterState.Success;
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.Options)
					{
						// Every choice succeeds here. The chosen index picks which success chat
						// plays, and only index amount keeps the prize; for example, with amount
						// 2, picking 0 clears prizeItem and plays chatOptionSuccesses[0].
						List<string> balloonOptions = new List<string>();
						foreach (Chat s in currentSubEncounter.chatOptions)
						{
							balloonOptions.Add(s.Text);
						}
						ChatBalloonOption chatballoon = ChatBalloonOption.Create(balloonOptions, true, false);
						yield return new WaitForSeconds(Time.deltaTime);
						while (chatballoon._selection == -1)
						{
							yield return 0;
						}
						if (chatballoon._selection != -1)
						{
							if(chatballoon._selection != currentSubEncounter.amount)
							{
								currentSubEncounter.prizeItem = string.Empty;
							}
							// The selection must lie within chatOptionSuccesses, which
							// PopulateOptionsSuccesses builds from the sheet.
							currentSubEncounter.chatSuccess = currentSubEncounter.chatOptionSuccesses[chatballoon._selection];
							if (gameObject.name.Contains("SE04_Genie") && chatballoon._selection == 3)
							{
								SaveManager.Instance.CampaignSave.PinkTroglodytes = true;
							}
						chatballoon.Destroy();
							currentSubEncounter.encounterState = SubEncounterState.Success;
						}
						
					}
					else
					{
						currentSubEncounter.encounterState = SubEncounterState.Success;
					}
					// Plays the success or failure chat for the outcome just set.
					UpdateQuestState();
				}
				else if (currentSubEncounter.encounterState == SubEncounterState.Success)
				{
					// The reward is given before moving to SuccessOver and saving; the next pass
					// then advances subIndex.
					yield return StartCoroutine(GiveReward());
					currentSubEncounter.encounterState = SubEncounterState.SuccessOver;
					SaveManager.Instance.SaveSecretEncounter();
					UpdateQuestState();
				}
				else if (currentSubEncounter.encounterState == SubEncounterState.Failed)
				{
					
					if (subIndex < subEncounters.Count)
					{
						// amount is also the penalty size, applied per alive player for HP or MP
						// damage, or once as gold. On a riddle the same value is the correct
						// option index.
						if (currentSubEncounter.penalty == Penalty.Damage)
						{
							GameManager.Instance.GetAlivePlayers().ForEach(delegate(Character X) {
								X.ApplyDamage(currentSubEncounter.amount, string.Empty, false, false);
							});
						}
						else if (currentSubEncounter.penalty == Penalty.DamageMP)
						{
							GameManager.Instance.GetAlivePlayers().ForEach(delegate(Character X) {
								X.DamageMP(currentSubEncounter.amount);
							});
						}
						else if (currentSubEncounter.penalty == Penalty.LoseGold)
						{
							GameManager.Instance.SpendGold(currentSubEncounter.amount);
						}
						
						// Without a retry, the failed sub-encounter is marked over so the
						// encounter carries on; with one, it restarts from its opening chat.
						if (!currentSubEncounter.CanTryAgain)
						{
							currentSubEncounter.encounterState = SubEncounterState.SuccessOver;
							SaveManager.Instance.SaveSecretEncounter();
						}
						else
						{
							currentSubEncounter.encounterState = SubEncounterState.Initial;
							currentSubEncounter.initialChatOver = false;
						}
					}
					
					UpdateQuestState();
				}
				else if (currentSubEncounter.encounterState == SubEncounterState.SuccessOver)
				{
					// Once subIndex reaches Count, UpdateQuestStateCo calls back here and the else
					// branch moves on to Middle.
					subIndex++;
					UpdateQuestState();
				}
				
			}
			else
			{
				questState = SecretEncounterState.Middle;
				UpdateQuestState();
			}
		}
		
		else if (questState == SecretEncounterState.Middle)
		{
			questState = SecretEncounterState.End;
			UpdateQuestState();
		}
		else if (questState == SecretEncounterState.End)
		{
			QuestCompleteAndDelivered();
		}
		else if (questState == SecretEncounterState.Failed)
		{
			// With no retry, the encounter is abandoned and its object destroyed. Otherwise the
			// current sub resets and the encounter returns to Initial; because initialChatOver
			// stays true, the intro chat is skipped and play goes straight back to Ongoing.
			if (!currentSubEncounter.CanTryAgain)
			{
				MasterManager.Instance.inSecretEncounter = false;
				GameManager.Instance.currentSecretEncounter = null;
				// Unity defers Destroy until the end of the frame, so the save on the next line
				// still runs.
				Destroy(this.gameObject);
				SaveManager.Instance.SaveSecretEncounter();
			}
			else
			{
				currentSubEncounter.initialChatOver = false;
				currentSubEncounter.encounterState = SubEncounterState.Initial;
				questState = SecretEncounterState.Initial;
				ScreenHelper.Instance.Trigger(PanelStates.Background);
			}
		}
		yield return 0;
	}
	
	/// <summary>
	/// prizeItem holds a tag and a number, a plain item name, or nothing. For example, "[XP][150]"
	/// becomes "[150]" after the tag is removed and 150 after the brackets are removed; int.Parse
	/// throws if anything other than digits remains.
	/// </summary>
	IEnumerator GiveReward()
	{
		if (currentSubEncounter.prizeItem.Contains("[XP]"))
		{
			int amount = int.Parse(currentSubEncounter.prizeItem.Replace("[XP]", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty));
			// The bonus is floored, so with a passive bonus of 0.1, 150 XP adds 15 and 165 is
			// distributed.
			int playerCharacterBonus = Mathf.FloorToInt(amount * GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupXPBonus, false));
			List<VictoryScreen.Bonus> listBonusXp = new List<VictoryScreen.Bonus>();
			listBonusXp.Add(new VictoryScreen.Bonus("Victory_PartyGroupBonus", playerCharacterBonus));
			yield return StartCoroutine(VictoryScreen.ShowAsync(amount, listBonusXp, 0, null, null, VictoryType.Battle, VictoryJingle.Quest));
			GameManager.Instance.DistributeExp(amount + playerCharacterBonus);
		}
		else if (currentSubEncounter.prizeItem.Contains("[Gold]"))
		{
			int amount = int.Parse(currentSubEncounter.prizeItem.Replace("[Gold]", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty));
			// The base gold is scaled by GoldPct and rounded before character gold bonuses are
			// computed from it.
			amount = Mathf.RoundToInt(amount * Helper.GoldPct);
			int totalGoldItemBonusAmount;
			Helper.CalculateCharacterGoldBonuses(amount, out totalGoldItemBonusAmount);
			List<VictoryScreen.Bonus> goldBonuses = new List<VictoryScreen.Bonus>();
			goldBonuses.Add(new VictoryScreen.Bonus("Victory_GoldItemBonus", totalGoldItemBonusAmount));
			yield return StartCoroutine(VictoryScreen.ShowAsync(0, null, amount, goldBonuses, null, VictoryType.Treasure, VictoryJingle.Quest));
			GameManager.Instance.GainGold(amount + totalGoldItemBonusAmount, false);
		}
		else if (string.IsNullOrEmpty(currentSubEncounter.prizeItem))
		{
			yield return null;
		}
		else
		{
			// Any other text is treated as an item name, shown in a popup, then added to the
			// inventory.
			Item dropItem = GameLibrary.Instance.GetItem(currentSubEncounter.prizeItem, false);
			yield return StartCoroutine(DropItem(dropItem));
			yield return null;

			GameManager.Instance.AddItemToInventory(dropItem, 1);

			StatsCenter.PartyGainedNewItem(dropItem, 1);
		}
		yield return null;
	}
	
	/// <summary>
	/// Shows a found-item popup with the item's name and sprite and waits until the player
	/// dismisses it.
	/// </summary>
	public IEnumerator DropItem(Item dropItem)
	{
		itemDropped = false;
		Popup.AlertOptions a = new Popup.AlertOptions();
		PopupAlert popup = PopupAlert.Show(a.Title(Language.Get("TravelResult_FoundItem", "Interface")).Message(Language.Get("TravelResult_FoundItem_DialogMsg") + " " + dropItem.ItemName(1)).ItemSpriteName(dropItem.SpriteName));
		yield return StartCoroutine(popup.Result.Wait);
	}
	
	/// <summary>
	/// Records completion in the save under QuestNameId and clears the manager references before
	/// delivery, so the encounter counts as done even while the victory screen is still showing.
	/// </summary>
	public void QuestCompleteAndDelivered()
	{
		completed = true;
		SaveManager.Instance.CampaignSave.SecretEncountersCompleted.Add(QuestNameId());
		GameManager.Instance.currentSecretEncounter = null;
		MasterManager.Instance.inSecretEncounter = false;
		SaveManager.Instance.SaveSecretEncounter();
		StartCoroutine(HandleQuestDelivery());
	}
	
	/// <summary>
	/// Grants prizeItem if set, shows it on the victory screen, then restores place music, destroys
	/// the object and returns to the master menu.
	/// </summary>
	IEnumerator HandleQuestDelivery()
	{
		List<Item> dropItems = new List<Item>();
		if (prizeItem != null)
		{
			dropItems.Add(prizeItem);
			GameManager.Instance.AddItemToInventory(prizeItem, 1);

			StatsCenter.PartyGainedNewItem(prizeItem, 1);
		}
		yield return StartCoroutine(VictoryScreen.ShowAsync(0, null, 0, null, dropItems, VictoryType.SecretEncounter, VictoryJingle.Quest));
		MediaLibrary.Instance.PlayMusicFromPlace(true);
		Destroy(this.gameObject);
		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
	}

	
	/// <summary>
	/// Starts a state update only when none is running; overlapping requests are ignored.
	/// </summary>
	public void UpdateQuestState()
	{

		if (_updateQuestate == null){
			_updateQuestate = UpdateQuestStateCo();
			StartCoroutine(_updateQuestate);
		}
	}

	/// <summary>
	/// Contains no yield return, so it runs to completion inside StartCoroutine. Each stage either
	/// queues its chat with this gameObject or, when there is nothing to say, calls ChatEnded
	/// directly.
	/// </summary>
	private IEnumerator UpdateQuestStateCo()
	{
		if (questState==SecretEncounterState.Initial){
			// Set after the intro chat has played, and still set on a retry, so the intro plays
			// only once.
			if (initialChatOver){
				StartCoroutine(ChatEnded());
			}else{
				if (chatInitial.Count > 0)
				{
					// Once done is true, a later Initial pass that has intro lines queues nothing
					// and does not call ChatEnded.
					if (!done)
						ChatManager.Instance.AddChat(chatInitial, gameObject);
					
					done = true;
				}
				else
				{
					StartCoroutine(ChatEnded());
				}
			}
		}else if (questState==SecretEncounterState.Ongoing){
			// Past the last sub-encounter; the field is cleared here because yield break skips the
			// final line.
			if (subEncounters.Count <= subIndex){
				StartCoroutine(ChatEnded());
				_updateQuestate = null;
				yield break;
			}
			if (currentSubEncounter.encounterState==SubEncounterState.Initial){
				if (currentSubEncounter.chatOngoing.Count > 0)
				{
					ChatManager.Instance.AddChat(currentSubEncounter.chatOngoing, gameObject);
				}
				else
				{
					
					StartCoroutine(ChatEnded());
				}
			}else if (currentSubEncounter.encounterState==SubEncounterState.Ongoing){
				StartCoroutine(ChatEnded());
			}else if (currentSubEncounter.encounterState==SubEncounterState.Success){
				if (currentSubEncounter.chatSuccess.Count > 0)
				{
					ChatManager.Instance.AddChat(currentSubEncounter.chatSuccess, gameObject);
				}
				else
				{
					StartCoroutine(ChatEnded());
				}
			}else if (currentSubEncounter.encounterState==SubEncounterState.Failed){
				if (currentSubEncounter.chatFailed.Count > 0)
					ChatManager.Instance.AddChat(currentSubEncounter.chatFailed, gameObject);
				else
					StartCoroutine(ChatEnded());
			}else{
				StartCoroutine(ChatEnded());
			}
		}else if (questState==SecretEncounterState.Middle){
			if (chatMiddle.Count > 0)
				ChatManager.Instance.AddChat(chatMiddle, gameObject);
			else
				StartCoroutine(ChatEnded());
		}else if (questState==SecretEncounterState.End){
			if (chatEnd.Count > 0)
				ChatManager.Instance.AddChat(chatEnd, gameObject);
			else
				StartCoroutine(ChatEnded());
		}else if (questState==SecretEncounterState.Failed){
			if (chatFailed.Count > 0)
				ChatManager.Instance.AddChat(chatFailed, gameObject);
			else
				StartCoroutine(ChatEnded());
		}
		_updateQuestate = null;
	}
	
	/// <summary>
	/// Keys are QuestNameId plus a suffix in the "SecretEncounters" sheet, and text containing
	/// "#!#" is treated as a missing key. Sub-encounters are numbered from 1, giving keys such as
	/// Ongoing_1 and Ongoing_1_Option.
	/// </summary>
	public void PopulateChat()
	{
		Debug.Log("Populate Chat for : " +  QuestNameId());
		string sheet = "SecretEncounters";
		string tempText = Language.Get(QuestNameId() + "_Title", sheet);
		if (!tempText.Contains("#!#"))
			secretEncounterName = tempText;
		PopulateChatType(chatInitial, "Initial");
		tempText = Language.Get(QuestNameId() + "_Initial", sheet);
		if (!tempText.Contains("#!#"))
		{
			storyInitial = tempText;
			storyInitialSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_Initial", sheet, false);
		}
		
		int index = 1;
		foreach (SubSecretEncounter s in subEncounters)
		{
			PopulateChatType(s.chatOngoing, "Ongoing_" + index);
			PopulateChatType(s.chatOptions, "Ongoing_" + index + "_Option");
			PopulateChatType(s.chatSuccess, "Ongoing_" + index + "_Success");
			PopulateChatType(s.chatFailed, "Ongoing_" + index + "_Failed");
			
			if(s.secretEncounterType == SecretEncounterType.Options) {
				PopulateOptionsSuccesses(ref s.chatOptionSuccesses, "Ongoing_" + index + "_Option");
			}
			index++;
		}
		
		PopulateChatType(chatMiddle, "Middle");
		tempText = Language.Get(QuestNameId() + "_Middle", sheet);
		if (!tempText.Contains("#!#"))
		{
			storyMiddle = tempText;
			storyMiddleSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_Middle", sheet, false);
		}
		
		PopulateChatType(chatEnd, "End");
		tempText = Language.Get(QuestNameId() + "_End", sheet);
		if (!tempText.Contains("#!#"))
		{
			storyEnd = tempText;
			storyEndSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_End", sheet, false);
		}
		
		PopulateChatType(chatFailed, "Failed");
		tempText = Language.Get(QuestNameId() + "_Failed", sheet);
		if (!tempText.Contains("#!#"))
		{
			storyFailed = tempText;
			storyFailedSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_Failed", sheet, false);
		}
	}
	
	/// <summary>
	/// Always replaces the list. It probes "&lt;name&gt;_Ongoing_2_Option_1", then _2 and so on
	/// until a key is missing. For each option n found, it loads lines
	/// "&lt;name&gt;_Ongoing_2_Option_n_1", "_n_2" and so on as that option's success chat.
	/// </summary>
	public void PopulateOptionsSuccesses(ref List<List<Chat>> optionChats, string chatType)
	{
		optionChats = new List<List<Chat>>();
		string sheet = "SecretEncounters";
		int textIndex = 1;
		
		while(true) {
			string tempText1 = Language.Get(QuestNameId() + "_" + chatType + "_" + textIndex, sheet);
			if (tempText1.Contains("#!#"))
				break;
			
			List<Chat> chats = new List<Chat>();
			PopulateChatType(chats, chatType + "_" + textIndex);
			optionChats.Add(chats);
			textIndex++;
		}
	}
	
	/// <summary>
	/// Convenience overload that discards the teleport outputs.
	/// </summary>
	public void PopulateChatType(List<Chat> list, string chatType)
	{
		int i= 0;
		string newTeleportPlace = string.Empty;
		PopulateChatType(list, chatType, ref newTeleportPlace, ref i);
	}
	
	public void ChatUpdated(int i)
	{
	}
	
	public void PopulateChatType(List<Chat> list, string chatType, ref string teleportPlace, ref int teleportIndex)
	{
		string sheet = "SecretEncounters";
		string tempText1 = Language.Get(QuestNameId() + "_" + chatType + "_1", sheet);
		if (!tempText1.Contains("#!#"))
		{
			list.Clear();
			int textIndex = 1;
			while (true)
			{
				string textId = QuestNameId() + "_" + chatType + "_" + textIndex;
				if (Language.Get(textId, sheet).Contains("#!#") )
					break;
				string textSpeakerAA = Language.GetFromCache(LanguageCode.AA, textId, sheet, false);
				string textSpeakerAB = Language.GetFromCache(LanguageCode.AB, textId, sheet, false);
				string tempText3 = Language.GetFromCache(LanguageCode.AS, textId, sheet, false);
				if (!tempText3.Contains("#!#") && tempText3.Length > 0)
				{
					teleportPlace = tempText3;
					teleportIndex = textIndex - 1;
				}
				string tempText4 = Language.GetFromCache(LanguageCode.AY, textId, sheet, false);
				string textKey = string.Empty;
				int monsterIndex = -1;
				// Speaker code "1" picks a random player who has a variant key of the form textId
				// + "_" + lowercased character name; that player's key becomes the chat index.
				// With no variant, the base line is used.
				if (textSpeakerAB == "1")
				{
					var possibleText = new List<string>();
					var playerIndex = new List<int>();
					foreach (KeyValuePair<int, Character> kvp in GameManager.Instance.players)
					{
						string tempText = textId + "_" + kvp.Value.CharacterName(1).ToLower();
						if (!Language.Get(tempText, sheet).Contains("#!#"))
						{
							possibleText.Add(tempText);
							playerIndex.Add(kvp.Key);
						}
					}
					if (possibleText.Count >= 1)
					{
						int rand = possibleText.GetRandomIndex();
						textKey = possibleText[rand];
						monsterIndex = playerIndex[rand];
					}
					else
					{
						textKey = textId;
					}
				}
				else
				{
						textKey = textId;
				}
				Chat chat = new Chat();
				
				chat.sheet = sheet;
				chat.key = textKey;
				var parsedSpeaker = textSpeakerAB;
				switch(parsedSpeaker) {
					case "0":
						chat.speaker = Speaker.Master;
						break;
					case "1":
						chat.speaker = Speaker.Player;
						break;
					case "2":
						chat.speaker = Speaker.Monster;
						break;
					case "3":
						chat.speaker = Speaker.NPCLeft;
						break;
					case "4":
						chat.speaker = Speaker.NPCRight;
						break;
					// Codes 6 to 12 select monster index 0 to 6; for example, "8" gives a Monster
					// speaker with index 2. Codes 4 and 5 both map to NPCRight, and unknown codes
					// leave the speaker at its default.
					case "6":
						monsterIndex = 0;
						chat.speaker = Speaker.Monster;
						break;
					case "7":
						monsterIndex = 1;
						chat.speaker = Speaker.Monster;
						break;
					case "8":
						monsterIndex = 2;
						chat.speaker = Speaker.Monster;
						break;
					case "9":
						monsterIndex = 3;
						chat.speaker = Speaker.Monster;
						break;
					case "10":
						monsterIndex = 4;
						chat.speaker = Speaker.Monster;
						break;
					case "11":
						monsterIndex = 5;
						chat.speaker = Speaker.Monster;
						break;
					case "12":
						monsterIndex = 6;
						chat.speaker = Speaker.Monster;
						break;
					case "5":
						chat.speaker = Speaker.NPCRight;
						break;
					default:
						break;
				}
				
				
				chat.NPCSprite = textSpeakerAA;
				chat.index = monsterIndex;

				if (!tempText4.Contains("#!#") && tempText4.Length > 0)
				{
					chat.mood = DungeonMasterAnimationController.Instance.StringToMood(tempText4);
				}
				else
				{
					chat.mood = null;
				}
				
				
				list.Add(chat);
				textIndex++;
			}
		}
		else
		{
			// Logs the missing first key.
			Debug.Log(QuestNameId() + "_" + chatType + "_1");
		}
	}
	
	/// <summary>
	/// Strips the 7-character "(Clone)" suffix that Instantiate adds, so "Foo(Clone)" and "Foo"
	/// share the same text keys and save entry.
	/// </summary>
	public string QuestNameId()
	{
		if (!gameObject.name.EndsWith("(Clone)"))
		{
			return gameObject.name;
		}
		return gameObject.name.Substring(0, gameObject.name.Length - 7);
	}
	
	/// <summary>
	/// One stage of the encounter. amount serves as the correct option index for Riddle and Options
	/// and as the penalty size; prizeItem is parsed by GiveReward, and the chat lists are filled by
	/// PopulateChat.
	/// </summary>
	[System.Serializable]
	public class SubSecretEncounter
	{
		public SecretEncounterType secretEncounterType;
		public bool initialChatOver;
		
		public string prizeItem;
		public List<Character> monsters;
		public AttributeRollType rollType;
		
		[HideInInspector]public List<Chat> chatOngoing;
		
		[HideInInspector]public List<Chat> chatOptions;
		
		[HideInInspector]public List<Chat> chatSuccess;
		
		[HideInInspector]public List<Chat> chatFailed;
		
		[HideInInspector]public List<List<Chat>> chatOptionSuccesses;
		
		public Penalty penalty;
		public int amount;
		public bool CanTryAgain;
		public SubEncounterState encounterState;
	}
}
