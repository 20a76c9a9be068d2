/*
 * Drives one quest as a Unity component: it builds the quest's dialogue from localization keys
 * derived from the object's name, tracks the quest's state and progress, and reacts when the party
 * arrives somewhere or finishes a fight. A state change goes through the questState setter, which
 * raises the alert, shows the matching chat when the quest turns active, and saves. When a chat or
 * battle dialogue ends, control comes back through UpdateQuestState, which offers options, starts
 * a forced battle, or opens the quest panel. Battles run as coroutines that feed monsters to the
 * monster manager and then set the state from the outcome. PopulateChat must run, through Startup
 * or Restartup, before any chat or battle is shown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// One component per quest object; its name without a trailing clone suffix is the prefix of every
/// localization key it reads.
/// </summary>
public class Quest : MonoBehaviour {

	public bool initialChatOver;
	public QuestType questType;
	public Quest previousQuest;
	public bool isCampaignQuest;
	public bool doNotMakeTravelRolls;

	public string what;
	public bool whatInMonstersThatDrop;
	public int howMany;
	public QuestPlaces _originPlaceName;
	public QuestPlaces _wherePlaceName;			// this is where the monster lives
	public QuestPlaces _deliveryPlaceName;		// Travel: where to return to; Slay: place to return to for the reward; Deliver: place to deliver to
	public List<AdditionalDialogue> additionalDialogues;
	#region Battle stuffs
	/// <summary>
	/// Fixed enemy list for Battle and CutScene fights; HasBossBattle looks only at the first
	/// entry.
	/// </summary>
	public List<Character> battle;
	/// <summary>
	/// When set and battle is not empty, the first UpdateQuestState after the initial chat starts
	/// QuestBattle at wherePlaceName instead of opening the quest panel.
	/// </summary>
	[SerializeField] bool _forceBattleAfterInitialChat;
	/// <summary>
	/// One Battle per wave; PopulateChat builds one set of battle chats for each entry in this
	/// list, in the same order.
	/// </summary>
	public List<Battle> waves;
	public bool OrCheck;
	#endregion

	#region Quest requirements
	public List<Quest> preRequisites;
	public List<SecretEncounter> sePreRequisites;
	public List<string> monstermanualPreRequisites;
	public string magazineArticlePreRequisite;
	#endregion

	public Quest followUp;
	public List<Quest> followUpOptions;
	public Item prizeItem;
	public int prizeItemCount = 1;
	public string UnlockRecipe;
	public bool keepCollectedItems;
	public List<string> monstersThatDrop;
	public Quest markAlsoAsDone;
	public bool CantWinFight;
	public bool hideInQuestMenu;
	public bool DoNotCountToCompleted;

	public int ManualLevel;

	[Tooltip("This quest takes place after the main campaign has been completed (NewGame+-ish)")]
	public bool afterCampaign;

	/// <summary>
	/// Backing field; assigning through questState also alerts and saves, and assigning here
	/// directly does neither.
	/// </summary>
	[HideInInspector]	public QuestState _questState;
	[HideInInspector]	public Place deliveryPlace;
	[HideInInspector]	public Place where;

	private bool _questAlert;

	private Character _monster;

	#region Chat
	// PC version chats will first try to translate as _PC , if fails, will revert to default
	List<Chat> _chatInitial = new List<Chat>();
	/// <summary>
	/// Shown when the state becomes failed; a teleport in one of its lines goes to _teleportLose.
	/// </summary>
	List<Chat> _chatFailed = new List<Chat>();
	List<Chat> _chatMiddle = new List<Chat>(); // gives item (prompts cut scene)
	List<Chat> _chatEnd = new List<Chat>();	// finishing quest (prompts cut scene) 

	// chats for battle monologues
	List<List<Chat>> _chatBattleStart = new List<List<Chat>>();
	/// <summary>
	/// Outer lists hold one entry per wave for Waves quests, and otherwise a single entry;
	/// QuestBattle copies an entry into the public properties below.
	/// </summary>
	List<List<Chat>> _chatBattleQuarterHP = new List<List<Chat>>();
	List<List<Chat>> _chatBattleHalfHP = new List<List<Chat>>();

	/// <summary>
	/// Set from the lists above before each fight; NormalQuestBattle and BattleWaves read the start
	/// chat from the current quest.
	/// </summary>
	public List<Chat> chatBattleQuarterHP { get; set; }
	public List<Chat> chatBattleHalfHP { get; set; }
	public List<Chat> chatBattleStart { get; set; }


	string _storyInitialSpeaker = "Master";
	string _storyFailedSpeaker = "Master";
	string _storyMiddleSpeaker = "Master";
	string _storyEndSpeaker = "Master";

	/// <summary>
	/// Paired lists: a place name and the zero-based line on which it fires, queued in line order
	/// and consumed from the front by TeleportParty.
	/// </summary>
	List<string> _teleportInitial = new List<string>();
	string _teleportLose = string.Empty;
	List<string> _teleportWin = new List<string>();
	/// <summary>
	/// Each entry is a line number minus one, taken from PopulateChatType.
	/// </summary>
	List<int> _teleportInitialIndex = new List<int>();
	int _teleportLoseIndex = 0;
	List<int> _teleportWinIndex = new List<int>();
	#endregion

	/// <summary>
	/// True while a battle start dialogue is on screen; the battle coroutines poll it, and EndChat
	/// clears it.
	/// </summary>
	bool _inChat;

	public bool EndChatShown;
	/// <summary>
	/// Refreshed on every enable, not only when the quest starts.
	/// </summary>
	public DateTime startTime;
	[HideInInspector] public int numPartyDeaths;

	#region Story
	string _storyInitial = string.Empty;
	string _storyFailed = string.Empty;
	string _storyMiddle = string.Empty;
	string _storyEnd = string.Empty;
	#endregion

	public bool justgot { get; set; }
	public CAMPAIGN _campaign;

	//Gets the right language inside the sheet set on workchart.
	private string sheet {
		// The three expansion campaigns read fixed sheet names; any other value uses the name of
		// the game's current campaign.
		get {
			if (_campaign == CAMPAIGN.expansion1)
				return "Expansion1";
			if (_campaign == CAMPAIGN.expansion2)
				return "Expansion2";
			if (_campaign == CAMPAIGN.expansion3)
				return "Expansion3";
			return GameManager.Instance.currentCampaign.name;
		}
	}

	/// <summary>
	/// Progress count; the CurrentHowMany setter clamps it to howMany.
	/// </summary>
	private int _currentHowMany;

	/// <summary>
	/// Unsubscribing first keeps TeleportParty from being attached twice when the object is enabled
	/// again.
	/// </summary>
	void OnEnable() {
		OnDisable();

		startTime = DateTime.UtcNow;
		ChatManager.Instance.ChatUpdated += TeleportParty;
	}

	void OnDisable()
	{
		ChatManager.Instance.ChatUpdated -= TeleportParty;
	}

	public void OnDestroy()
	{
		Debug.Log("Quest Destroyed");
	}

	/// <summary>
	/// Setting true starts a coroutine that plays the gain-gold sound once the background panel is
	/// showing; setting false starts nothing.
	/// </summary>
	public bool questAlert
	{
		get { return _questAlert; }
		set
		{
			if (value)
				StartCoroutine(QuestUpdateAlert());

			_questAlert = value;
		}
	}

	/*Quest names are taken from the localization sheet and paired with their right description text.*/
	public string questName
	{
		// On PC a _Title_PC key is used when it resolves, since a result containing "#!#" is
		// treated as a missing key; otherwise the plain _Title key is used.
		get
		{
			if (GameManager.Instance.IsPC && !Language.Get(QuestNameId() + "_Title_PC", sheet).Contains("#!#"))
				return Language.Get(QuestNameId() + "_Title_PC", sheet);

			return Language.Get(QuestNameId() + "_Title", sheet);
		}
	}
	/// <summary>
	/// Same PC-first fallback as questName, with _Description keys.
	/// </summary>
	public string questDescription
	{
		get
		{
			if (GameManager.Instance.IsPC && !Language.Get(QuestNameId() + "_Description_PC", sheet).Contains("#!#"))
				return Language.Get(QuestNameId() + "_Description_PC", sheet);

			return Language.Get(QuestNameId() + "_Description", sheet);
		}
	}

	/// <summary>
	/// Tries in turn a DynamicDescriptions entry for what, a monster name, an item name (both using
	/// howMany to pick the form), the quest's _What key, and finally the raw what string.
	/// </summary>
	public string WhatTranslated
	{
		get
		{
			string retValue = Language.Get(what, "DynamicDescriptions");
			
			if (!retValue.Contains("#!#"))
				return retValue;
			
			
			var m = GameLibrary.Instance.GetMonster(what);
			if (m != null)
				return m.CharacterName(howMany);
			
			var i = GameLibrary.Instance.GetItem(what, true);
			if (i != null)
				return i.ItemName(howMany);
			
			retValue = Language.Get(QuestNameId() + "_What", sheet);
			return retValue.Contains("#!#") ? what : retValue;
		}
	}
	public string originPlaceName
	{
		get { return _originPlaceName.ToString(); }
	}
	public string wherePlaceName
	{
		get { return _wherePlaceName.ToString(); }
	}
	public string deliveryPlaceName
	{
		get { return _deliveryPlaceName.ToString(); }
	}

	/// <summary>
	/// True when the quest has an _Option key; UpdateQuestState then builds the option balloons
	/// from _Option_1, _Option_2 and so on.
	/// </summary>
	public bool hasOption
	{
		get
		{
			string myString = Language.Get(QuestNameId() + "_Option", sheet);
			return !myString.Contains("#!#");
		}
	}

	/// <summary>
	/// Loaded lazily and cached, only for Slay quests with a non-empty what; the setter replaces
	/// the cached value.
	/// </summary>
	public Character monster
	{
		get
		{
			if (_monster == null && what.Length > 0 && hasMonster)
				_monster = GameLibrary.Instance.GetMonster(what);

			return _monster;
		}
		set { _monster = value; }
	}

	/// <summary>
	/// Looked up again on every read, with no caching.
	/// </summary>
	public Item item
	{
		get { return GameLibrary.Instance.GetItem(what, false); }
	}

	/// <summary>
	/// The order matters: the state is stored first so that the alert and the chat see the new
	/// value, and the save runs last. Turning active also clears initialChatOver, so the initial
	/// chat plays again.
	/// </summary>
	public QuestState questState
	{
		get { return _questState; }
		set
		{
			_questState = value;
			questAlert = true;

			if (_questState == QuestState.active)
			{
				initialChatOver = false;
				ShowChatAndUpdateQuestState();
			}

			SaveManager.Instance.SaveCurrentQuest();
		}
	}

	/// <summary>
	/// Only blocks a CutScene quest that is not complete while a chat is open and its initial chat
	/// has not finished; every other quest type always passes.
	/// </summary>
	public bool AllowQuestProceed
	{
		get { return questType != QuestType.CutScene || questState == QuestState.complete || !ChatManager.Instance.IsInChat || initialChatOver; }
	}

	/// <summary>
	/// In active, the first call teleports to the origin and shows the initial chat, and later
	/// calls go straight to UpdateQuestState. States with no case of their own, such as the option
	/// menu, also go straight there.
	/// </summary>
	public void ShowChatAndUpdateQuestState()
	{
		switch (_questState)
		{
			case QuestState.active:
				if (!AllowQuestProceed)
					return;

				if (initialChatOver)
					StartCoroutine(UpdateQuestState());
				else
				{
					Teleport(originPlaceName);
					ShowChat(_chatInitial);
				}

				break;
			case QuestState.active2:
				ShowChat(_chatMiddle);
				break;
			case QuestState.complete:
				EndChatShown = true;
				ShowChat(_chatEnd);
				break;
			case QuestState.failed:
				ShowChat(_chatFailed);
				break;
			default:
				//Option menu
				StartCoroutine(UpdateQuestState());
				break;
		}
	}

	/// <summary>
	/// An empty or null chat list skips the chat step and advances the quest at once, so quests
	/// without dialogue still move on.
	/// </summary>
	void ShowChat(List<Chat> chat)
	{
		if (chat != null && chat.Count > 0)
			ChatManager.Instance.AddChat(chat, gameObject);
		else
			StartCoroutine(UpdateQuestState());
	}

	/// <summary>
	/// In active2, falls back to the initial story when no middle story was loaded; failed and any
	/// unlisted state use the failed story.
	/// </summary>
	public string Story
	{
		get
		{
			switch (questState)
			{
				case QuestState.active:
					return _storyInitial;
				case QuestState.active2:
					return _storyMiddle.Length > 0 ? _storyMiddle : _storyInitial;
				case QuestState.complete:
					return _storyEnd;
				default:
					return _storyFailed;
			}
		}
	}

	/// <summary>
	/// Mirrors Story, so the speaker always belongs to the story text that is returned.
	/// </summary>
	public string StorySpeaker
	{
		get
		{
			switch (questState)
			{
				case QuestState.active:
					return _storyInitialSpeaker;
				case QuestState.active2:
					return _storyMiddle.Length > 0 ? _storyMiddleSpeaker : _storyInitialSpeaker;
				case QuestState.complete:
					return _storyEndSpeaker;
				default:
					return _storyFailedSpeaker;
			}
		}
	}

	#region Battle related stuff
	/// <summary>
	/// True when the first battle entry is elite or has isKopp2Boss set; BossMonster returns that
	/// entry or null.
	/// </summary>
	public bool HasBossBattle { get { return (battle.Count > 0 && battle[0] != null && ((battle[0] as MonsterCharacter).isKopp2Boss || battle[0].isElite)); } }
	public Character BossMonster { get { return !HasBossBattle ? null : battle[0]; } }
	#endregion

	#region Rewards
	/// <summary>
	/// Reward multipliers by quest type; every type not named here gets 0.
	/// </summary>
	public float increaseGold
	{
		get { return questType == QuestType.Collect ? 0.5f : 0f; }
	}
	public float increaseExperience
	{
		get { return questType == QuestType.Slay ? 0.5f : 0f; }
	}
	public float increaseChanceItem
	{
		get { return questType == QuestType.Rescue || questType == QuestType.Deliver ? 1 : 0f; }
	}
	public float increaseChanceEquip
	{
		get { return questType == QuestType.Escort ? 1 : 0f; }
	}
	#endregion

	#region Type querying
	/// <summary>
	/// CutScene counts as a battle quest here, and typeDescription also shows it with the Battle
	/// text.
	/// </summary>
	public bool hasBattle
	{
		get { return questType == QuestType.Battle || questType == QuestType.CutScene; }
	}
	public bool hasWaves
	{
		get { return questType == QuestType.Waves; }
	}
	public bool hasWhat
	{
		get { return questType == QuestType.Deliver || questType == QuestType.Escort || questType == QuestType.Rescue; }
	}
	public bool hasMonster
	{
		get { return questType == QuestType.Slay; }
	}
	public bool hasItem
	{
		get { return questType == QuestType.Collect || questType == QuestType.Craft; }
	}
	public bool hasHowMany
	{
		get { return questType == QuestType.Collect || questType == QuestType.Slay || questType == QuestType.Craft; }
	}
	#endregion

	/// <summary>
	/// Values above howMany are clamped: with howMany 5, assigning 7 stores 5. Each assignment
	/// saves the quest.
	/// </summary>
	public int CurrentHowMany
	{
		get { return _currentHowMany; }
		set
		{
			_currentHowMany = Mathf.Min(value, howMany);
			SaveManager.Instance.SaveCurrentQuest();
		}
	}

	public string typeDescription
	{
		get
		{
			return questType == QuestType.CutScene ? Language.Get("Quest_Description_" + QuestType.Battle, "Interface") : Language.Get("Quest_Description_" + questType, "Interface");
		}
	}

	/// <summary>
	/// (60 + levelAvg² × 15) × (1 + experienceOnQuests) × _questXpModifier, rounded. With levelAvg
	/// 4, a bonus of 0 and a modifier of 1: 60 + 240 = 300.
	/// </summary>
	public int experienceGained
	{
		get { return Mathf.RoundToInt((60 + (GameManager.Instance.levelAvg * GameManager.Instance.levelAvg * 15)) * (1 + GameManager.Instance.experienceOnQuests) * MasterManager.Instance._questXpModifier); }
	}

	/// <summary>
	/// Mathf.RoundToInt rounds halves to even, so a levelAvg of 3 gives 4.5, which becomes 4.
	/// </summary>
	public int goldGained
	{
		get { return Mathf.RoundToInt(GameManager.Instance.levelAvg * 1.5f); }
	}

	/// <summary>
	/// Credits quests always move the party at start; Dungeon quests do so only when the current
	/// place object has a Dungeon component.
	/// </summary>
	public bool TeleportToWhereAtStart
	{
		get
		{
			switch (questType)
			{
				case QuestType.Credits:
					return true;
				case QuestType.Dungeon:
					return GameManager.Instance.placeGO.GetComponent<Dungeon>() != null;
				default:
					return false;
			}
		}
	}


	/*Quest startup is called when the quest is initiliazed and bonus enter cutscene canvas.*/
	public void Startup()
	{
		// Logs the misconfiguration and carries on.
		if (previousQuest != null && previousQuest == followUp) { Debug.LogError("PreviousQuest same as FollowUpQuest"); }

		// Chats must exist before the state turns active below, because that assignment shows
		// _chatInitial at once.
		PopulateChat();

		where = GameLibrary.Instance.GetPlace(wherePlaceName);
		// Places are resolved before the teleport further down, which reads where.name.
		deliveryPlace = GameLibrary.Instance.GetPlace(deliveryPlaceName);
		// Progress is reset before activation, and the save triggered by the setter records the
		// zero.
		CurrentHowMany = 0;
		questState = QuestState.active;

		if (!string.IsNullOrEmpty(UnlockRecipe))
			GameManager.Instance.AddRecipeUnlocked(UnlockRecipe);

		// Counts items already held, so a Collect or Craft quest can be satisfied at once.
		UpdateCollectibleCount();
		StatsCenter.StartedQuest(this);

		if(TeleportToWhereAtStart)
			GameManager.Instance.ChangePlace(where.name, true, questType == QuestType.Dungeon);

		if (questType == QuestType.Credits)
			StartCoroutine(SaveManager.Instance.OpenCreditsDelayed());
	}

	/// <summary>
	/// Used when an existing quest is resumed: chats and places are rebuilt, while state and
	/// progress are left as they are.
	/// </summary>
	public void Restartup()
	{
		PopulateChat();

		where = GameLibrary.Instance.GetPlace(wherePlaceName);
		deliveryPlace = GameLibrary.Instance.GetPlace(deliveryPlaceName);

		// Reassigning active replays the setup chat of an Option quest.
		if (questType == QuestType.Option)
		{
			questState = QuestState.active; // show setup
		}

		// An outro cutscene quest that is still active restarts its cutscene.
		if (questType == QuestType.CutScene && what == "outro" && questState == QuestState.active)
		{
			GameManager.Instance.StartCutScene(CutsceneManager.Instance.Outro());
		}

		if (questType == QuestType.Credits)
			StartCoroutine(SaveManager.Instance.OpenCreditsDelayed());
	}

	/// <summary>
	/// Recounts from the inventory instead of adding to the old value; only Collect and Craft
	/// quests count items.
	/// </summary>
	public void UpdateCollectibleCount()
	{
		if (!hasItem)
			return;

		// Each += below goes through the clamping, saving setter.
		CurrentHowMany = 0;

		// Adds the counts of every inventory entry that matches item.
		foreach (KeyValuePair<Item, int> kvp in GameManager.Instance.itemInventory)
		{
			if (kvp.Key == item)
				CurrentHowMany += kvp.Value;
		}

		//If we have at least the amount needed and player did satisfy the quest item requirement.
		//Flag it so we can know later that player did get it and turn it into a bool.
		if (!justgot)
		{
			// justgot is latched once here and never cleared in this class; Update needs it before
			// it completes at the delivery place.
			if (CurrentHowMany >= howMany)
				justgot = true;
		}
	}

	private void TeleportParty(int i)
	{
		if (questState == QuestState.active)
		{
			// Only the front entry is checked, so queued teleports fire in line order and each
			// fires once, then is removed.
			if (_teleportInitial.Count > 0 && GameLibrary.Instance.PlaceIsValid(_teleportInitial[0]) && i == (_chatInitial.Count - _teleportInitialIndex[0]))
			{
				Teleport(_teleportInitial[0]);
				_teleportInitial.RemoveAt(0);
				_teleportInitialIndex.RemoveAt(0);
			}
		}
		else if (questState == QuestState.complete)
		{
			if (_teleportWin.Count > 0 && GameLibrary.Instance.PlaceIsValid(_teleportWin[0]) && i == (_chatEnd.Count - _teleportWinIndex[0]))
			{
				Teleport(_teleportWin[0]);
				_teleportWin.RemoveAt(0);
				_teleportWinIndex.RemoveAt(0);
			}
		}
		else if (questState == QuestState.failed)
		{
			// The lose teleport is a single value and is not removed, so it can fire again on a
			// later matching event.
			if (_teleportLose.Length > 0 && GameLibrary.Instance.PlaceIsValid(_teleportLose) && i == (_chatFailed.Count - _teleportLoseIndex))
			{
				Teleport(_teleportLose);
			}
		}
	}

	/// <summary>
	/// The common continuation after a chat ends or when the quest is shown again without one.
	/// </summary>
	public IEnumerator UpdateQuestState()
	{
		// During a battle start dialogue, this only releases the wait loop in the battle coroutine
		// and does nothing else.
		if (_inChat)
		{
			EndChat();
			yield break;
		}

		// Captured before initialChatOver is set, so a forced battle starts only after the initial
		// chat.
		questAlert = false;
		bool wasInitialChat = !initialChatOver;
		initialChatOver = true;

		SaveManager.Instance.SaveCurrentQuest();




		// Options are shown only in active2, and only when neither a follow-up quest nor any
		// follow-up options are set.
		if ((hasOption && followUp == null && questState == QuestState.active2) || (hasOption && (followUpOptions == null || followUpOptions.Count == 0) && questState == QuestState.active2))
		{
			// Keys are numbered from 1 and read until one is missing or empty; the balloon gets
			// the options in that order.
			var index = 1;
			var nextQuestOption = Language.Get(QuestNameId() + "_Option_" + index, sheet);
			// The fakeoptions flag comes from the text of the plain _Option key.
			var fakeoptions = Language.Get(QuestNameId() + "_Option", sheet).Contains("[fakeoption]");
			var balloonOptions = new List<string>();

			while (!nextQuestOption.Contains("#!#"))
			{
				if (nextQuestOption == string.Empty)
					break;
			    balloonOptions.Add(nextQuestOption);
				index++;
				nextQuestOption = Language.Get(QuestNameId() + "_Option_" + index, sheet);
			}

			ChatBalloonOption.Create(balloonOptions, fakeoptions: fakeoptions);
			yield break;
		}

		// An Option quest with no option text completes directly and opens the quest menu.
		if (!hasOption && followUp == null && questState == QuestState.active2 && questType == QuestType.Option)
		{
			QuestCompleteAndDelivered();
			ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
			yield break;
		}

		// Waits for the whole battle before this coroutine ends.
		if (wasInitialChat && _forceBattleAfterInitialChat && battle.Count > 0)
			yield return StartCoroutine(QuestBattle(wherePlaceName));
		else if (MasterManager.Instance.IsInBattleMode && CantWinFight && questState == QuestState.active2)
		{
			// A fight that cannot be won, reached in active2 while in battle mode, ends the quest
			// as complete instead of failed.
			GameManager.Instance.monsterManager.Reset();
			QuestCompleteAndDelivered();
			ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
		}
		else
 			ScreenHelper.Instance.GetScreen("Panel-Quest").SetActive(true);
	}

	/// <summary>
	/// Both flags passed to ChangePlace are fixed here, unlike in Startup, where the last one
	/// depends on the quest type.
	/// </summary>
	private void Teleport(string place)
	{
		GameManager.Instance.ChangePlace(place, true, false);
	}

	/// <summary>
	/// Compared against the current place by name, as a plain string.
	/// </summary>
	public bool IsAtDestination
	{
		get { return PlaceEqualsCurrentPlace(wherePlaceName); }
	}
	public bool IsAtDeliveryPlace
	{
		get { return PlaceEqualsCurrentPlace(deliveryPlaceName); }
	}
	public bool IsAtOrigin
	{
		get { return PlaceEqualsCurrentPlace(originPlaceName); }
	}

	/// <summary>
	/// Exact, case-sensitive string comparison.
	/// </summary>
	private bool PlaceEqualsCurrentPlace(string place)
	{
		return place == GameManager.Instance.Place;
	}

	/// <summary>
	/// In active the party should head for where; in active2 for the delivery place; in any other
	/// state, nowhere.
	/// </summary>
	public bool ShouldTravel
	{
		get
		{
			switch (_questState)
			{
				case QuestState.active:
					return !IsAtDestination;
				case QuestState.active2:
					return !IsAtDeliveryPlace;
				default:
					return false;
			}
		}
	}

	public bool NeedsMoreSlaying
	{
		get { return (questType == QuestType.Slay && _currentHowMany < howMany); }
	}

	/// <summary>
	/// With howMany 5 and progress 2 this gives 3; the clamped setter keeps it from going below 0
	/// when howMany is not negative.
	/// </summary>
	public int RemainingObjectives
	{
		get { return howMany - _currentHowMany; }
	}

	/// <summary>
	/// Starts the quest's fight, if any, and returns whether one was started. Escort and Deliver
	/// fight wherever the party is, and the rest only at where.
	/// </summary>
	public bool PlaceHasBattle(string place)
	{
		// Battles only happen while the quest is in active.
		if (questState != QuestState.active)
			return false;

		// The destination check uses the current place, not the place argument.
		var atDestination = IsAtDestination;

		switch (questType)
		{
			case QuestType.Battle:
			case QuestType.Waves:
				// Clears the monster manager before QuestBattle fills it.
				if (atDestination)
				{
					GameManager.Instance.monsterManager.Reset();
					StartCoroutine(QuestBattle(place));
				}
				return atDestination;
			case QuestType.Escort:
			case QuestType.Deliver:
				StartCoroutine(QuestBattle(place));
				return true;
			case QuestType.Rescue:
				if (atDestination)
					StartCoroutine(QuestBattle(place));
				return atDestination;
		}

		return false;
	}

	/// <summary>
	/// Called when the party reaches a place; returns true when the quest took over the arrival
	/// with a battle, a cutscene or a completion.
	/// </summary>
	public bool ArrivingAt(string place)
	{
		if (questState != QuestState.active)
			return false;

		var atDestination = IsAtDestination;
		// Compared against place, unlike atDestination, which uses the current place.
		var atDelivery = place == deliveryPlaceName;

		// Travel: reaching where moves to active2 unless it is also the delivery place and a
		// follow-up exists, in which case the quest completes at once. Reaching only the delivery
		// place with a follow-up also completes.
		if (questType == QuestType.Travel)
		{
			if (atDestination)
			{
				if (!atDelivery || followUp == null)
				{
					questState = QuestState.active2;
					questAlert = true;
				}
				else
					QuestCompleteAndDelivered();
				return true;
			}
			else
			{
				if (atDelivery && followUp != null)
				{
					QuestCompleteAndDelivered();
					return true;
				}
			}
		}
		else if (questType == QuestType.Battle || questType == QuestType.Waves || questType == QuestType.Rescue)
		{
			// Battle, Waves and Rescue fight only at their destination.
			if (atDestination)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		else if (questType == QuestType.Deliver || questType == QuestType.Escort)
		{
			// Escort and Deliver fight on every arrival while active.
			StartCoroutine(QuestBattle(place));
			return true;
		}
		else if (questType == QuestType.Slay || questType == QuestType.Collect || questType == QuestType.Craft)
		{
			// Count-based quests only raise the alert here; Update moves them on.
			if (atDestination)
				questAlert = true;
		}
		else if (questType == QuestType.Bribe)
		{
			if (atDestination)
			{
				// For Bribe quests howMany is the gold price, paid in full on arrival or else the
				// quest fails.
				if (GameManager.Instance.CanAfford(howMany))
				{
					GameManager.Instance.SpendGold(howMany);
					QuestCompleteAndDelivered();
                    return true;
				}
				else
				{
					Popup.AlertOptions options = new Popup.AlertOptions();
					PopupAlert.Show(options.Title(Language.Get("Quest_Bribe_NotEnoughGold_Title","Interface")).Message(Language.Get("Quest_Bribe_NotEnoughGold", "Interface")));
					// Failing the quest through the setter also shows the failed chat.
					questState = QuestState.failed;
					questAlert = true;
				}
			}
		}
		else if (questType == QuestType.CutScene)
		{
			// The what string picks a cutscene; an unknown value logs an error, yet the arrival is
			// still reported as handled.
			if (atDestination)
			{
				if (what == "tutorial")
				{
					GameManager.Instance.StartCutScene(CutsceneManager.Instance.TutorialFight());
				}
				else if (what == "pkfight")
				{
					GameManager.Instance.StartCutScene(CutsceneManager.Instance.PKFight());
				}
				else if (what == "outro")
				{
					GameManager.Instance.StartCutScene(CutsceneManager.Instance.Outro());
				}
				else if (what == "paradoxlogin")
				{
					GameManager.Instance.StartCutScene(CutsceneManager.Instance.ParadoxLogIn());
				}
                else if (what == "unlockexpansion1")
                {
                    GameManager.Instance.StartCutScene(CutsceneManager.Instance.UnlockExpansion1());
                } 
                else if (what == "unlockexpansion2")
                {
                    GameManager.Instance.StartCutScene(CutsceneManager.Instance.UnlockExpansion2());
                }
				else
					Debug.LogError("Cutscene quest prefab error. Check prefab "+name+" or implement cutscene script.");
				return true;
			}
		}
		else if (questType == QuestType.Option)
		{
			// Option quests advance to active2 on any arrival and show the middle chat, but still
			// return false.
			questState = QuestState.active2;
			ShowChatAndUpdateQuestState();
		}

		return false;
	}

	/// <summary>
	/// Ends the wait in NormalQuestBattle and BattleWaves.
	/// </summary>
	public void EndChat()
	{
		_inChat = false;
	}

	#region Battles
	/// <summary>
	/// Runs one quest fight by type, then sets the state from the result. The battle chat lists
	/// must be filled by PopulateChat beforehand, because index 0 is read unconditionally.
	/// </summary>
	public IEnumerator QuestBattle(string arrivingAt)
	{
		// Availability is restored on every path that reaches the end, including the early exit
		// for unhandled types.
		MasterManager.Instance.IsAvailable = false;

		// For Waves quests this index walks the battle chat lists in step with waves; other types
		// use only entry 0.
		int battleindex = 0;

		// assign the battle chats
		chatBattleStart = _chatBattleStart[battleindex];
		// Chats are assigned before the popup so the battle start dialogue is ready when the fight
		// begins.
		chatBattleHalfHP = _chatBattleHalfHP[battleindex];
		chatBattleQuarterHP = _chatBattleQuarterHP[battleindex];

		// Each branch waits for the player to dismiss the alert popup before the fight starts.
		if (questType == QuestType.Battle)
		{
			Popup.AlertOptions options = new Popup.AlertOptions();
			PopupAlert popup = PopupAlert.Show(options.Title(Language.Get("Quest_BeingAttacked_Title","Interface")).Message(Language.Get("Quest_BeingAttacked", "Interface")));
			yield return StartCoroutine(popup.Result.Wait);

			yield return StartCoroutine(NormalQuestBattle());
		}
		else if (questType == QuestType.Escort || questType == QuestType.Deliver)
		{
			Popup.AlertOptions options = new Popup.AlertOptions();
			PopupAlert popup = PopupAlert.Show(options.Title(Language.Get("Quest_BeingAttacked_Title", "Interface")).Message(Language.Get("Quest_BeingAttacked_Escort", "Interface").Replace("[item]", WhatTranslated)));
			yield return StartCoroutine(popup.Result.Wait);

			// Escort and Deliver fights are random encounters, not the battle list.
			yield return StartCoroutine(BattleManager.Instance.RandomEncounter(string.Empty, 0.6f));
		}
		else if (questType == QuestType.Rescue)
		{

			// Rescue fights only at where; elsewhere no fight runs, and the outcome check below
			// still runs.
			if (arrivingAt == wherePlaceName)
			{
				var alertText = Language.Get("Quest_BeingAttacked_Rescue", "Interface");
				// [X] becomes the number of monster entries at the place, and [item] the
				// translated what.
				alertText = alertText.Replace("[X]", GameLibrary.Instance.GetPlace(arrivingAt).GetMonsters().Count.ToString());
				alertText = alertText.Replace("[item]", WhatTranslated);
				Popup.AlertOptions options = new Popup.AlertOptions();
				PopupAlert popup = PopupAlert.Show(options.Title(Language.Get("Quest_BeingAttacked_Title", "Interface")).Message(alertText));
				yield return StartCoroutine(popup.Result.Wait);

				yield return StartCoroutine(RescueQuestBattle(arrivingAt));
			}
		}
		else if(questType == QuestType.Waves)
		{
            // Waves run in list order, and each waits for its popup and its battle.
            foreach (Battle wave in waves)
            {
				// assign the battle chats for each wave
				chatBattleStart = _chatBattleStart[battleindex];
				chatBattleHalfHP = _chatBattleHalfHP[battleindex];
				chatBattleQuarterHP = _chatBattleQuarterHP[battleindex];

				Popup.AlertOptions options = new Popup.AlertOptions();
				PopupAlert popup = PopupAlert.Show(options.Title(Language.Get("Quest_BeingAttacked_Title", "Interface")).Message(Language.Get("Quest_BeingAttacked", "Interface")));
				yield return StartCoroutine(popup.Result.Wait);
				yield return StartCoroutine(BattleWaves(wave));

				// Fleeing or a fully dead party stops the remaining waves, and WonLastFight below
				// then reflects the last wave fought.
				if (MasterManager.Instance.runFromBattle || GameManager.Instance.PlayersAlive() < 1)
					break;

				// Moves on to the next wave's chats.
				battleindex++;
			}
		}
        else
        {
            // Other quest types have no fight here: availability is restored and the state is left
            // unchanged.
            MasterManager.Instance.IsAvailable = true;
            yield break;
        }

		// Wait for next background to stop changing before deciding what to do next / showing final chat (so final chat background should match the monsters in battle)
		while (DrawBackground.ChangingBackground)
			yield return null;

		// A win away from where leaves the state as it is; any loss fails the quest.
		if (BattleManager.Instance.WonLastFight)
		{
			if (arrivingAt == wherePlaceName)
			{
				// A win at where completes the quest when it is also the delivery place and a
				// follow-up exists, and otherwise moves to active2.
				if (arrivingAt == deliveryPlaceName && followUp != null)
					QuestCompleteAndDelivered();
				else
					questState = QuestState.active2;
			}
		}
		else
			questState = QuestState.failed;

		// Released only after the state change above, which may already have shown a chat.
		MasterManager.Instance.IsAvailable = true;
	}

	/// <summary>
	/// Loads the fixed battle list, shows the start dialogue if there is one, then runs the battle.
	/// </summary>
	private IEnumerator NormalQuestBattle()
	{
		// Clears earlier monsters so only this quest's list is fought.
		GameManager.Instance.monsterManager.Reset();

		int positionIndex = 0;
		foreach (Character monster in battle)
		{
			GameManager.Instance.monsterManager.AddMonster(monster);
			++positionIndex;
		}

		// Positions are refreshed once, after every monster has been added.
		GameManager.Instance.monsterManager.UpdateAllPositions(true);

		ScreenHelper.Instance.Trigger(PanelStates.Background);

		bool questHasBattleStartDialog = false; // check if quest has a battle start dialog. if so, show it.


		// Reads the start chat of GameManager's current quest, not this instance's.
		if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.chatBattleStart != null && GameManager.Instance.CurrentQuest.chatBattleStart.Count > 0)
			questHasBattleStartDialog = true;

		
		if (questHasBattleStartDialog)
		{
			MasterManager.Instance.inBattleChat = true;
			ChatManager.Instance.AddChat(GameManager.Instance.CurrentQuest.chatBattleStart, gameObject);
            _inChat = true;

			// Polls every 0.1 s until EndChat clears _inChat, which UpdateQuestState does when the
			// chat hands control back.
			while (_inChat)
			{
				yield return new WaitForSeconds(0.1f);
			}

			MasterManager.Instance.inBattleChat = false;
		}

		// Waits for the whole battle to finish.
		yield return StartCoroutine(BattleManager.Instance.BattleMode(true)); // Battle popup.
	}

	/// <summary>
	/// Runs one fight for each monster entry listed at the place, then completes the quest, whether
	/// or not the fights were won.
	/// </summary>
	public IEnumerator RescueQuestBattle(string arrivingAt)
	{
		MasterManager.Instance.IsAvailable = true;
		GameManager.Instance.monsterManager.Reset();
		Place battlePlace = GameLibrary.Instance.GetPlace(arrivingAt);

		// Monsters are fought one type at a time; the reset in the loop clears the previous
		// fight's monsters.
		foreach (Character monster in battlePlace.GetMonsters())
		{
			GameManager.Instance.monsterManager.Reset();

			// Elite and isKopp2Boss monsters appear alone; others appear as 2 or 3 copies, since
			// the integer Random.Range excludes its upper bound.
			int amount = (monster.isElite || (monster as MonsterCharacter).isKopp2Boss) ? 1 : UnityEngine.Random.Range(2, 4);
			for (int i = 0; i < amount; ++i)
                GameManager.Instance.monsterManager.AddMonster(monster);

            yield return StartCoroutine(BattleManager.Instance.BattleMode(true));
		}

		// Completion is set before QuestBattle checks the outcome.
		QuestCompleteAndDelivered();
	}

	/// <summary>
	/// Same sequence as NormalQuestBattle, but with one wave's monster list.
	/// </summary>
	private IEnumerator BattleWaves(Battle b)
    {
		GameManager.Instance.monsterManager.Reset();

		// Checked before the monsters are added; it uses the chats QuestBattle assigned for this
		// wave.
		bool questHasBattleStartDialog = GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.chatBattleStart != null && GameManager.Instance.CurrentQuest.chatBattleStart.Count > 0;

		int positionIndex = 0;
		foreach (Character monster in b.battle)
		{
			GameManager.Instance.monsterManager.AddMonster(monster);
			++positionIndex;
		}

		GameManager.Instance.monsterManager.UpdateAllPositions(true);

		ScreenHelper.Instance.Trigger(PanelStates.Background);

		if (questHasBattleStartDialog)
		{
			MasterManager.Instance.inBattleChat = true;
			ChatManager.Instance.AddChat(GameManager.Instance.CurrentQuest.chatBattleStart, gameObject);
			_inChat = true;

			while (_inChat)
			{
				yield return new WaitForSeconds(0.1f);
			}

			MasterManager.Instance.inBattleChat = false;
			questHasBattleStartDialog = false;
		}

		yield return StartCoroutine(BattleManager.Instance.BattleMode(true)); // Battle popup.
	}
	#endregion

	#region Updates
	/// <summary>
	/// Polled every frame: once an active Slay, Collect or Craft quest reaches its count, it moves
	/// on.
	/// </summary>
	private void Update()
	{
		// check if quest is a slay, collect or craft quest. if so, check if progress has been met to advance.
		if (questType == QuestType.Slay || questType == QuestType.Collect || questType == QuestType.Craft)
		{
			if (questState == QuestState.active)
			{
				if (CurrentHowMany >= howMany)
				{
					// Completes directly only at the delivery place with a follow-up and justgot
					// latched; otherwise the quest moves to active2, which stops this check.
					if (deliveryPlace.placeName == GameManager.Instance.Place && followUp != null && justgot == true)
					{
						QuestCompleteAndDelivered();
					}
					else
						questState = QuestState.active2;
				}
			}
		}
	}
	#endregion

	/// <summary>
	/// Setting complete shows the end chat and saves before the items are taken.
	/// </summary>
	public void QuestCompleteAndDelivered()
	{
		questState = QuestState.complete;

		// Removes howMany items one call at a time, unless the quest keeps them.
		if ((questType == QuestType.Collect || questType == QuestType.Craft) && !keepCollectedItems)
			for (int i = 0; i < howMany; ++i)
				GameManager.Instance.RemoveItemFromInventory(item);

		// Background animations are keyed by the object's name.
		GameManager.Instance.placeGO.EnableQuestDependedBgAnimation(name);
	}

	/// <summary>
	/// Waits a frame at a time until the background panel shows, so the sound is not played over
	/// another panel.
	/// </summary>
	IEnumerator QuestUpdateAlert()
	{
		while (ScreenHelper.Instance.CurrentPanelState != PanelStates.Background)
			yield return 1;

		MediaLibrary.Instance.PlayGainGoldSound();
	}

	//Populates the player dialogue before the quest is active.
	//Gets the correct localization strings from sheet.
	#region initiate Quest dialogue

	public void PopulateChat()
	{
		// Fills every chat list from the localization sheet; Startup and Restartup call it before
		// the state is set.
		Debug.Log("Populate Chat for : " + QuestNameId());

		// Additional dialogues load their own lines first, so they can be merged below.
		foreach (var ad in additionalDialogues)
			ad.PopulateChatType(sheet);

		PopulateChatType(_chatInitial, "Initial", sheet, ref _storyInitial, ref _storyInitialSpeaker);
		// Additional dialogues come from GameManager's current quest and are appended to a chat
		// only when enabled and when their key contains this quest's id and chat type.
		foreach (AdditionalDialogue ad in GameManager.Instance.CurrentQuest.additionalDialogues)
		{
			if (ad.UseAdditionalDialogue && ad.localizationKey.Contains(QuestNameId() + "_Initial"))
				ad.AddAdditionalDialogue(_chatInitial);
		}

		PopulateChatType(_chatMiddle, "Middle", sheet, ref _storyMiddle, ref _storyMiddleSpeaker);
		foreach (AdditionalDialogue ad in GameManager.Instance.CurrentQuest.additionalDialogues)
		{
			if (ad.UseAdditionalDialogue && ad.localizationKey.Contains(QuestNameId() + "_Middle"))
				ad.AddAdditionalDialogue(_chatMiddle);
		}

		PopulateChatType(_chatEnd, "End", sheet, ref _storyEnd, ref _storyEndSpeaker);
		foreach (AdditionalDialogue ad in GameManager.Instance.CurrentQuest.additionalDialogues)
		{
			if (ad.UseAdditionalDialogue && ad.localizationKey.Contains(QuestNameId() + "_End"))
				ad.AddAdditionalDialogue(_chatEnd);
		}

		// Only the failed chat stores its teleport in _teleportLose and _teleportLoseIndex.
		PopulateChatType(_chatFailed, "Failed", sheet, ref _storyFailed, ref _storyFailedSpeaker, ref _teleportLose, ref _teleportLoseIndex);

		// Battle chat lists are appended to, not cleared, so one set is added per call.
		if (questType != QuestType.Waves)
		{
			List<Chat> _tempStartHP = new List<Chat>();
			List<Chat> _tempHalfHP = new List<Chat>();
			List<Chat> _tempQuarterHP = new List<Chat>();

			// The same lose-teleport refs are passed here, so a teleport in a battle line
			// overwrites the lose teleport.
			PopulateChatType(_tempStartHP, "BattleStart", sheet, ref _teleportLose, ref _teleportLoseIndex);
			PopulateChatType(_tempHalfHP, "BattleHalfHP", sheet, ref _teleportLose, ref _teleportLoseIndex);
			PopulateChatType(_tempQuarterHP, "BattleQuarterHP", sheet, ref _teleportLose, ref _teleportLoseIndex);

			_chatBattleStart.Add(_tempStartHP);
			_chatBattleHalfHP.Add(_tempHalfHP);
			_chatBattleQuarterHP.Add(_tempQuarterHP);
		}
        else
        {
			// Wave keys are numbered from 1: Wave1_BattleStart, Wave2_BattleStart and so on,
			// matching the order of waves.
			for(int i = 0; i < waves.Count; i++)
            {
				List<Chat> _tempWaveStartHP = new List<Chat>();
				List<Chat> _tempWaveHalfHP = new List<Chat>();
				List<Chat> _tempWaveQuarterHP = new List<Chat>();

				// Each wave gets its own list, even when its keys are missing, so indexing by wave
				// stays aligned.
				PopulateChatType(_tempWaveStartHP, "Wave"+(i+1)+"_BattleStart", sheet, ref _teleportLose, ref _teleportLoseIndex);
				PopulateChatType(_tempWaveHalfHP, "Wave" + (i + 1) + "_BattleHalfHP", sheet, ref _teleportLose, ref _teleportLoseIndex);
				PopulateChatType(_tempWaveQuarterHP, "Wave" + (i + 1) + "_BattleQuarterHP", sheet, ref _teleportLose, ref _teleportLoseIndex);

				_chatBattleStart.Add(_tempWaveStartHP);
				_chatBattleHalfHP.Add(_tempWaveHalfHP);
				_chatBattleQuarterHP.Add(_tempWaveQuarterHP);
			}
        }
	}

	/// <summary>
	/// Convenience overload: teleport data goes to throwaway locals and no story text is read.
	/// </summary>
	public void PopulateChatType(List<Chat> list, string chatType, string sheetname, int index = 1)
	{
		var teleportPlace = 0;
		var teleportIndex = string.Empty;
		PopulateChatType(list, chatType, sheetname, ref teleportIndex, ref teleportPlace, index);
	}

	/// <summary>
	/// Reads chat lines and story text, and discards the teleport data.
	/// </summary>
	public void PopulateChatType(List<Chat> chatList, string chatType, string sheetname, ref string storyString, ref string storySpeaker)
	{
		var teleportPlace = 0;
		var teleportIndex = string.Empty;
		PopulateChatType(chatList, chatType, sheetname, ref storyString, ref storySpeaker, ref teleportIndex, ref teleportPlace);
	}

	/// <summary>
	/// Builds the lines, then reads the summary story from the plain type key, preferring the PC
	/// key on PC.
	/// </summary>
	public void PopulateChatType(List<Chat> chatList, string chatType, string sheetname, ref string storyString, ref string storySpeaker, ref string teleportPlace, ref int teleportIndex)
	{
		PopulateChatType(chatList, chatType, sheetname, ref teleportPlace, ref teleportIndex);
		string type = "_" + chatType;

		string pcType = type + "_PC";
		string st = Language.Get(QuestNameId() + type, sheetname);

		// When the key is missing, storyString and storySpeaker keep their previous values, such
		// as "Master" or empty.
		if (!st.Contains("#!#"))
		{
			if (GameManager.Instance.IsPC && !Language.Get(QuestNameId() + pcType, sheetname).Contains("#!#"))
				st = Language.Get(QuestNameId() + pcType, sheetname);

			storyString = st;
			// The speaker comes from the LanguageCode.AA value of the plain key, even when the PC
			// text was used.
			storySpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + type, sheetname);
		}
	}

	/// <summary>
	/// Reads numbered lines baseKey_1, baseKey_2, and so on from index, turning each into a Chat,
	/// until a number has neither a plain key nor, on PC, a PC key.
	/// </summary>
	public void PopulateChatType(List<Chat> list, string chatType, string sheetname, ref string teleportPlace, ref int teleportIndex, int index = 1)
	{
		string baseKey = QuestNameId() + "_" + chatType;

		// Without the base key the list is left as it is, including any earlier lines.
		if (!Language.Get(baseKey, sheetname).Contains("#!#"))
		{
			// Cleared so repeated population does not duplicate lines.
			list.Clear();

			var i = index;
			while (true)
			{
				// f marks that the plain key exists, and pc that a PC key exists on a PC build.
				var f = true;
				var pc = GameManager.Instance.IsPC;

				var key = baseKey + "_" + i;
				if (Language.Get(key, sheetname).Contains("#!#"))
					f = false;

				// On PC an existing PC key replaces the plain one for every column read below.
				if (GameManager.Instance.IsPC)
				{
					var pcKey = baseKey + "_" + i + "_PC";
					if (Language.Get(pcKey, sheetname).Contains("#!#"))
						pc = false;
					else
						key = pcKey;
				}

				// A gap in the numbering ends the chat, so later numbers are ignored.
				if (!f && !pc)
					break;

				// Column values are read with the LanguageCode members shown; their use follows
				// below.
				var npcSprite = Language.GetFromCache(LanguageCode.AA, key, sheetname);
				var speaker = Language.GetFromCache(LanguageCode.AB, key, sheetname);

				var teleport = Language.GetFromCache(LanguageCode.AS, key, sheetname);
				// Initial and End teleports are queued per line; any other chat type keeps only
				// the last teleport found.
				if (!teleport.Contains("#!#") && teleport.Length > 0)
				{
					if (chatType == "Initial")
					{
						_teleportInitial.Add(teleport);
						_teleportInitialIndex.Add(i - 1);
					}
					else if (chatType == "End")
					{
						_teleportWin.Add(teleport);
						_teleportWinIndex.Add(i - 1);

					}
					else
					{
						// Line number minus one, which is the zero-based position TeleportParty
						// compares against.
						teleportPlace = teleport;
						teleportIndex = (i - 1);
					}
				}

				var mood = Language.GetFromCache(LanguageCode.AY, key, sheetname);

				var query = string.Empty;

				// -1 means no sprite; a player speaker or codes 5 to 11 replace it.
				int? spriteIndex = -1;

				// For a player line, variants are keys suffixed with a party member's lowercase
				// name; one is picked at random and its player key becomes the sprite index.
				// Without variants the plain key is used.
				if (speaker == "1")
				{
					List<string> players = new List<string>();
					List<int> keys = new List<int>();

					foreach (var kvp in GameManager.Instance.players)
					{
						var str = key + "_" + kvp.Value.CharacterName(1).ToLower();
						if (Language.Get(str, sheetname).Contains("#!#"))
							continue;
						players.Add(str);
						keys.Add(kvp.Key);
					}

					if (players.Count >= 1)
					{
						// Picks one of the party members that have a variant line.
						var rnd = players.GetRandomIndex();

						query = players[rnd];
						spriteIndex = keys[rnd];
					}
					else
					{
						// The plain key is used and the sprite index stays -1.
						query = key;
					}
				}
				else
				{
					query = key;
				}

				Chat chat = new Chat();
				chat.key = query;
				chat.sheet = sheetname;

				// Codes 0 to 4 pick a speaker; 5 to 11 are monster lines with sprite indexes 0 to
				// 6, so code 7 gives index 2. Any other code leaves the Chat's default speaker.
				switch (speaker)
				{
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
					// Each sprite index is the code minus 5.
					case "5":
						spriteIndex = 0;
						chat.speaker = Speaker.Monster; break;
					case "6":
						spriteIndex = 1;
						chat.speaker = Speaker.Monster; break;
					case "7":
						spriteIndex = 2;
						chat.speaker = Speaker.Monster; break;
					case "8":
						spriteIndex = 3;
						chat.speaker = Speaker.Monster; break;
					case "9":
						spriteIndex = 4;
						chat.speaker = Speaker.Monster; break;
					case "10":
						spriteIndex = 5;
						chat.speaker = Speaker.Monster; break;
					case "11":
						spriteIndex = 6;
						chat.speaker = Speaker.Monster; break;
				}

				chat.NPCSprite = npcSprite;
				// spriteIndex is never null here, since it starts at -1.
				chat.index = spriteIndex.Value;

				// A missing or empty mood column leaves the mood null.
				if (!mood.Contains("#!#") && mood.Length > 0)
					chat.mood = DungeonMasterAnimationController.Instance.StringToMood(mood);
				else
					chat.mood = null;

				list.Add(chat);
				i++;
			}

		}
	}

	/*Gets the credit lines from the sheet for the end game quest.*/
	public static void GetCreditRoll(string questname, EndingScreen.CreditRollData rollData, int index, string sheetname)
	{
		// Fills rollData for one numbered credit block; when the block key is missing, rollData is
		// left untouched.
		var baseKey = questname + "_CreditRoll_" + index;
		if (!Language.Get(baseKey, sheetname).Contains("#!#"))
		{
			rollData.Title = Language.Get(baseKey + "_Title", sheetname);

			// Replaces any earlier names rather than adding to them.
			rollData.Names = new List<string>();
			var i = 1;
			// Reads Name_1, Name_2 and so on, preferring PC keys on PC, until a number has no key
			// at all.
			while (true)
			{
				var f = true;
				var pc = GameManager.Instance.IsPC;

				var key = baseKey + "_Name_" + i;
				if (Language.Get(key, sheetname).Contains("#!#"))
					f = false;

				if (GameManager.Instance.IsPC)
				{
					var pcKey = key + "_PC";
					if (Language.Get(pcKey, sheetname).Contains("#!#"))
						pc = false;
					else
						key = pcKey;
				}

				if (!f && !pc)
					break;

				// Reads the text again with whichever key won, PC or plain.
				rollData.Names.Add(Language.Get(key, sheetname));
				i++;
			}
		}
	}
	#endregion

	public string QuestNameId()
	{
		// Strips a trailing "(clone)" (7 characters) so an instantiated copy uses the same
		// localization keys as its prefab, e.g. "Quest12(clone)" becomes "Quest12". The match
		// ignores case, so a name ending in "(Clone)" is stripped too.
		return !gameObject.name.EndsWith("(clone)", StringComparison.OrdinalIgnoreCase) ? gameObject.name : gameObject.name.Substring(0, gameObject.name.Length - 7);
	}

}
