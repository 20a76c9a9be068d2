/*
 * Turns gameplay notifications into queued analytics events and uploads them in batches. Each
 * handler adds an ordered dictionary of string pairs, with a timestamp and event name, to one
 * persisted JsonTemplate queue. Update starts an upload once the queue grows past the batch size.
 * Pausing and resuming close and open a session, writing exit or start events and saving the queue
 * to PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System;

public class PrilalioTelemetry : MonoBehaviour
{
	/// <summary>
	/// Serves as both batch size and trigger. Uploads start at 21 queued events and send the oldest
	/// 20.
	/// </summary>
	const int MaxEventsInOneUpload = 20;
	
	public const string UpsightAppToken = "YOUR_UPSIGHT_APP_TOKEN";
	public const string UpsightAppSecret = "YOUR_UPSIGHT_APP_SECRET";
	public const string UpsightAnalyticsKey = "YOUR_UPSIGHT_ANALYTICS_KEY";
	public const string GCMProjectNum = "YOUR_GCM_PROJECT_NUMBER";
	
	// Session id, regenerated whenever the game starts or resumes
	static string sessionId;
	/// <summary>
	/// Set on each resume and used on pause to compute the session length.
	/// </summary>
	static DateTime sessionStarted;
	
	// Holds unsent telemetry events. Saved to PlayerPrefs when pausing the game.
	protected JsonTemplate queuedTelemetry;

	/// <summary>
	/// Read from the Version text asset in Awake and used in the meta event and the template's game
	/// field.
	/// </summary>
	static string cachedVersion;
	
	/// <summary>
	/// Update starts a new coroutine every frame while the queue is over the limit, so this flag
	/// keeps only one upload in flight.
	/// </summary>
	bool uploadRunning = false;
	/// <summary>
	/// Makes only the first start_game event after Awake report load type "1"; later resumes report
	/// "0".
	/// </summary>
	bool firstRun = true;
	
	/// <summary>
	/// Loads the saved queue, reads the version, then runs Init, which opens the first session
	/// through the resume path of OnApplicationPause.
	/// </summary>
	void Awake()
	{
		queuedTelemetry = JsonTemplate.Load();

		TextAsset versionFile = Resources.Load<TextAsset>("Version");
		cachedVersion = versionFile.text;

		Init();
	}

	protected virtual void Init()
	{
		OnApplicationPause(false);
	}

	/// <summary>
	/// Subscribes to the same 21 static events that OnDisable removes, so a disabled component
	/// stops receiving them.
	/// </summary>
	void OnEnable()
	{
		StatsCenter.UsedConsumableEvent        += StatsCenter_UsedConsumableEvent;
		StatsCenter.StartedQuestEvent          += StatsCenter_StartedQuestEvent;
		StatsCenter.EndedQuestEvent            += StatsCenter_EndedQuestEvent;
		StatsCenter.OpenedPlayersHandbookEvent += StatsCenter_OpenedPlayersHandbookEvent;
		StatsCenter.VideoShareEvent            += StatsCenter_VideoShareEvent;
		StatsCenter.TwitterLinkOpenedEvent     += StatsCenter_TwitterLinkOpenedEvent;
		StatsCenter.MagazineAccessedEvent      += StatsCenter_MagazineAccessedEvent;
		StatsCenter.BestiaryAccessedEvent      += StatsCenter_BestiaryAccessedEvent;
		StatsCenter.SkillUpgradedEvent         += StatsCenter_SkillUpgradedEvent;
		StatsCenter.CreatedBattleEvent         += StatsCenter_CreatedBattleEvent;
		StatsCenter.BattleOverEvent            += StatsCenter_BattleOverEvent;
		StatsCenter.StartedDungeonEvent        += StatsCenter_StartedDungeonEvent;
		StatsCenter.EndedDungeonEvent          += StatsCenter_EndedDungeonEvent;
		StatsCenter.BoughtItemEvent            += StatsCenter_BoughtItemEvent;
		StatsCenter.BoughtConsumableIAPEvent   += StatsCenter_BoughtConsumableIAPEvent;
		StatsCenter.CraftItemSucceededEvent    += StatsCenter_CraftItemSucceededEvent;
		StatsCenter.CraftItemFailedEvent       += StatsCenter_CraftItemFailedEvent;
		StatsCenter.SearchedEvent              += StatsCenter_SearchedEvent;
		StatsCenter.FirstGameStartEvent        += StatsCenter_FirstGameStartEvent;
		StatsCenter.RegisteredForParadoxAccountEvent   += StatsCenter_RegisteredForParadoxAccountEvent;
		StatsCenter.LoggedInToParadoxAccountEvent      += StatsCenter_LoggedInToParadoxAccountEvent;
	}

	void OnDisable()
	{
		StatsCenter.UsedConsumableEvent -= StatsCenter_UsedConsumableEvent;
		StatsCenter.StartedQuestEvent          -= StatsCenter_StartedQuestEvent;
		StatsCenter.EndedQuestEvent            -= StatsCenter_EndedQuestEvent;
		StatsCenter.OpenedPlayersHandbookEvent -= StatsCenter_OpenedPlayersHandbookEvent;
		StatsCenter.VideoShareEvent            -= StatsCenter_VideoShareEvent;
		StatsCenter.TwitterLinkOpenedEvent     -= StatsCenter_TwitterLinkOpenedEvent;
		StatsCenter.MagazineAccessedEvent      -= StatsCenter_MagazineAccessedEvent;
		StatsCenter.BestiaryAccessedEvent      -= StatsCenter_BestiaryAccessedEvent;
		StatsCenter.SkillUpgradedEvent         -= StatsCenter_SkillUpgradedEvent;
		StatsCenter.CreatedBattleEvent         -= StatsCenter_CreatedBattleEvent;
		StatsCenter.BattleOverEvent            -= StatsCenter_BattleOverEvent;
		StatsCenter.StartedDungeonEvent        -= StatsCenter_StartedDungeonEvent;
		StatsCenter.EndedDungeonEvent          -= StatsCenter_EndedDungeonEvent;
		StatsCenter.BoughtItemEvent            -= StatsCenter_BoughtItemEvent;
		StatsCenter.BoughtConsumableIAPEvent   -= StatsCenter_BoughtConsumableIAPEvent;
		StatsCenter.CraftItemSucceededEvent    -= StatsCenter_CraftItemSucceededEvent;
		StatsCenter.CraftItemFailedEvent       -= StatsCenter_CraftItemFailedEvent;
		StatsCenter.SearchedEvent              -= StatsCenter_SearchedEvent;
		StatsCenter.FirstGameStartEvent        -= StatsCenter_FirstGameStartEvent;
		StatsCenter.RegisteredForParadoxAccountEvent   -= StatsCenter_RegisteredForParadoxAccountEvent;
		StatsCenter.LoggedInToParadoxAccountEvent      -= StatsCenter_LoggedInToParadoxAccountEvent;
	}
	
	/// <summary>
	/// Records group level and quest id; the video id is not stored.
	/// </summary>
	void Everyplay_UploadDidComplete(int videoId)
	{
		queuedTelemetry.AddEventWithExtras("Video_Share_Uploaded", new string[] { "grouplvl", GroupLevel, "questid", QuestId });
	}
		
	#region Event capturing code
	
	/// <summary>
	/// The event name and fields depend on whether battle mode is in the screen history stack.
	/// </summary>
	void StatsCenter_UsedConsumableEvent(Item item)
	{
		if (ScreenHelper.Instance.HistoryStackIncludes(PanelStates.BattleMode))
		{
			queuedTelemetry.AddEventWithExtras("Consumable_Battle", new string[] { "grouplvl", GroupLevel, "questid", QuestId, "consumable", item.name, "location", GameManager.Instance.Place });
		}
		else
		{
			queuedTelemetry.AddEventWithExtras("Consumable_Outside", new string[] { "consumable", item.name });
		}
	}
	
	/// <summary>
	/// Only gold packs produce an event; other purchases are ignored.
	/// </summary>
	void StatsCenter_BoughtConsumableIAPEvent(PurchasableItem item)
	{
		if (InAppDetails.IsGoldPurchase(item.Id))
		{
			queuedTelemetry.AddEventWithExtras("Gold_Purchase", new string[] { "packid", item.Id, "currency", item.isoCurrencySymbol, "price", item.priceInLocalCurrency.ToString(), "goldamount", InAppDetails.HowMuchGoldFor(item.Id).ToString() });
		}
	}
	
	void StatsCenter_BoughtItemEvent(Item item)
	{
		// The item name fills both the id and the name field, and the shop is always "1".
		queuedTelemetry.AddEventWithExtras("Purchase", new string[] { "itemid", item.name, "itemname", item.name, "shop", "1", "price", item.PriceWithDiscounts.ToString() });
	}
	
	void StatsCenter_EndedDungeonEvent(bool succeeded)
	{
		queuedTelemetry.AddEventWithExtras("Dungeon_End", new string[] { "grouplvl", GroupLevel, "dungeonid", GameManager.Instance.Place, "outcome", succeeded == false ? "Defeat" : "Victory" });
	}
	
	void StatsCenter_StartedDungeonEvent()
	{
		queuedTelemetry.AddEventWithExtras("Dungeon_Start", new string[] { "grouplvl", GroupLevel, "dungeonid", GameManager.Instance.Place });
	}
	
	void StatsCenter_BattleOverEvent()
	{
		// The outcome comes from the battle manager's last-fight result at the time the event
		// fires.
		queuedTelemetry.AddEventWithExtras("Battle_Outcome", new string[] { "grouplvl", GroupLevel, "enemylvl", EnemyAvgLevel, "outcome", BattleManager.Instance.WonLastFight == false ? "Defeat" : "Victory", "questid", QuestId });
	}
	
	void StatsCenter_CreatedBattleEvent()
	{
		queuedTelemetry.AddEventWithExtras("Custom_Battle", new string[] { "grouplvl", GroupLevel, "enemylvl", EnemyAvgLevel, "location", GameManager.Instance.Place});
	}
	
	void StatsCenter_SkillUpgradedEvent(Skill skill, PlayerCharacter character)
	{
		// Class and character name are joined with a slash, for example "Warrior/Hero".
		queuedTelemetry.AddEventWithExtras("Skill_Upgrade", new string[] { "grouplvl", GroupLevel, "skill", skill.name, "class/char", character.characterClass.name + "/" + character.name, "level", skill.level.ToString() });
	}
	
	void StatsCenter_BestiaryAccessedEvent()
	{
		queuedTelemetry.AddEventWithExtras("Bestiary_Accessed", new string[] { "grouplvl", GroupLevel, "questid", QuestId, "page", ScreenHelper.Instance.GetScreen<MonsterManualScreen>("Panel-MonsterManual").ShowingMonster() });
	}
	
	void StatsCenter_MagazineAccessedEvent()
	{
		queuedTelemetry.AddEventWithExtras("TORVATRA_Accessed", new string[0]);
	}
	
	void StatsCenter_TwitterLinkOpenedEvent(string link)
	{
		queuedTelemetry.AddEventWithExtras("Twitter_Click", new string[] { "grouplvl", GroupLevel, "link", link });
	}
	
	void StatsCenter_VideoShareEvent()
	{
	    queuedTelemetry.AddEventWithExtras("Video_Share", new string[] { "grouplvl", GroupLevel, "questid", QuestId });
	}
	
	void StatsCenter_OpenedPlayersHandbookEvent()
	{
		queuedTelemetry.AddEventWithExtras("Player_Handbook", new string[] { "grouplvl", GroupLevel, "questid", QuestId, "page", ScreenHelper.Instance.GetScreen<PlayersHandbook>("Panel-PlayersHandbook").CurrentPage() });
	}
	
	/// <summary>
	/// Uses AddEvent, so unlike most events it has no lifetime-played pair; the wipe count comes
	/// from the current quest.
	/// </summary>
	void StatsCenter_EndedQuestEvent(Quest obj)
	{
		queuedTelemetry.AddEvent("Quest_End", new string[] { "sessionid", SessionId, "wipecount", GameManager.Instance.CurrentQuest.numPartyDeaths.ToString(), "questtime", QuestTime, "questid", QuestId });
	}
	
	/// <summary>
	/// Queues four events. The party list is split over two events, slots 1 to 3 and 4 to 5, and
	/// missing slots are empty strings. With 4 players, char5 is empty; a sixth player is not
	/// recorded.
	/// </summary>
	void StatsCenter_StartedQuestEvent(Quest obj)
	{
		queuedTelemetry.AddEventWithExtras("Quest_Start", new string[] { "grouplvl", GroupLevel, "questid", QuestId });
		            queuedTelemetry.AddEvent("Quest_Event", new string[] { "sessionid", SessionId, "eventtype", obj.questType.ToString(), "questtime", QuestTime, "questid", QuestId });

		// generate party
		var players = new List<string>();
		foreach (Character player in GameManager.Instance.players.Values)
		{
			var characterString = player.name + " " + player.characterRace.name + " " + player.characterClass.name;
		    players.Add(characterString);
		}

	    // The group id is the campaign's party-change count, so both party events carry the same
	    // value.
	    var groupid = SaveManager.Instance.CampaignSave.NumPartyChanges.ToString();
		queuedTelemetry.AddEventWithExtras("Quest_Party_1", new string[] { "groupid", groupid, "char1", players.Count > 0 ? players[0] : string.Empty, "char2", players.Count > 1 ? players[1] : string.Empty, "char3", players.Count > 2 ? players[2] : string.Empty });
		queuedTelemetry.AddEventWithExtras("Quest_Party_2", new string[] { "groupid", groupid, "char4", players.Count > 3 ? players[3] : string.Empty, "char5", players.Count > 4 ? players[4] : string.Empty, "questid", QuestId });
	}
	
	/// <summary>
	/// Shares the event name with successful crafting and tells it apart by an empty treasure;
	/// knownRecipe is not recorded.
	/// </summary>
	void StatsCenter_CraftItemFailedEvent(bool knownRecipe, int cost)
	{
		queuedTelemetry.AddEventWithExtras("Crafting", new string[] { "location", GameManager.Instance.Place, "treasure", string.Empty, "price", cost.ToString() });
	}
	
	void StatsCenter_CraftItemSucceededEvent(Item item, bool knownRecipe, int cost)
	{
		queuedTelemetry.AddEventWithExtras("Crafting", new string[] { "location", GameManager.Instance.Place, "treasure", item.name, "price", cost.ToString() });
	}
	
	void StatsCenter_SearchedEvent(string treasure)
	{
		queuedTelemetry.AddEventWithExtras("Searching", new string[] { "grouplvl", GroupLevel, "treasure", treasure, "location", GameManager.Instance.Place, "price", SearchScreen.SearchCost.ToString() });
	}
	
	void StatsCenter_LoggedInToParadoxAccountEvent()
	{
		// Add login event for returning Paradox Account users
	    queuedTelemetry.AddEvent("login", new string[] { "sessionid", sessionId });
	}
	
	void StatsCenter_RegisteredForParadoxAccountEvent()
	{
		// Add login event for new Paradox Account users
		queuedTelemetry.AddEvent("create_account", new string[] { });
	}

	void StatsCenter_FirstGameStartEvent()
	{
		// First game start, log event
		queuedTelemetry.AddEvent("first_launch", new string[] { });
	}
	
	/// <summary>
	/// The check is strictly greater than, so exactly 20 queued events wait for one more.
	/// </summary>
	void Update()
	{
		if (queuedTelemetry.data.Count > MaxEventsInOneUpload)
			StartCoroutine(UploadCoroutine());
	}

	/// <summary>
	/// Copies the oldest events into a fresh header template and waits for the upload result. Sent
	/// events are removed and the queue saved only on success; on failure they stay queued and the
	/// next frame retries. Events added during the upload are appended at the end, so removing from
	/// the front drops only the ones sent.
	/// </summary>
	protected virtual IEnumerator UploadCoroutine()
	{
		// already running
		if (uploadRunning)
		{
			yield break;
		}
		
		uploadRunning = true;
		
		// When started from Update this is always 20; the Min keeps the range valid for a smaller
		// queue.
		int howMany = System.Math.Min(MaxEventsInOneUpload, queuedTelemetry.data.Count);
		var json = GetFilledTemplate();
		json.data.AddRange(queuedTelemetry.data.GetRange(0, howMany));
		var rval = new AsyncValue<bool>();
		yield return StartCoroutine(ParadoxAccountManager.Instance.UploadEvent(json, rval));
		if (rval.data)
		{
			queuedTelemetry.data.RemoveRange(0, howMany);
			queuedTelemetry.Save();
		}
		
		uploadRunning = false;
	}	

	#endregion

	// For telemetry and Kontagent
	void OnApplicationPause(bool isBeingPaused)
	{
		// Pausing stops the analytics session, queues exit_game and saves the queue, so unsent
		// events survive if the app is closed.
		if (isBeingPaused)
		{
			KontagentBinding.stopSession();
			// Session length is in whole seconds; 95.7 s after the session started records "95".
			queuedTelemetry.AddEvent("exit_game", new string[] { "session-length", ((int)(DateTime.UtcNow - sessionStarted).TotalSeconds).ToString(), "sessionid", sessionId });
			queuedTelemetry.Save();
		}
		else
		{
			// Every resume starts a new session id, and later events carry it.
			sessionId = Guid.NewGuid().ToString();
			sessionStarted = DateTime.UtcNow;

			// Upload start_game event
		    queuedTelemetry.AddEvent("start_game", new string[] { "sessionid", sessionId, "loadtype", firstRun ? "1" : "0" });
		    // game-language falls back to "English" when no preference is saved.
		    queuedTelemetry.AddEvent("meta", new string[] { "game-language", SaveManager.Instance.SharedSave.LanguagePreference ?? "English", "os-language", Application.systemLanguage.ToString(), "os-version", SystemInfo.operatingSystem, "kopp-version", cachedVersion, "platform", Application.platform.ToString() });
			firstRun = false;

			// "Application opened" for Upsight
			Upsight.requestAppOpen();

			// "Application opened" for Kontagent
			KontagentBinding.startSession(UpsightAnalyticsKey, false);
			KontagentBinding.sendDeviceInformation(null);
		}
	}

	#region Telemetry cruncher

	/// <summary>
	/// Same millisecond format that AddEvent uses, with no time-zone suffix.
	/// </summary>
	string FormatTimestamp(DateTime time)
	{
		return time.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff");
	}

	/// <summary>
	/// Builds an event-free header. universe and steamid are set only on iOS and Android and stay
	/// null elsewhere. userid is the account id, or empty when there is no shared save or the id is
	/// null.
	/// </summary>
	static JsonTemplate GetFilledTemplate()
	{
		var accountid = SaveManager.Instance.SharedSave == null ? null : SaveManager.Instance.SharedSave.ParadoxAccount.Id;

		var emptyJsonTemplate = new JsonTemplate();
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			emptyJsonTemplate.universe = "ios";
			emptyJsonTemplate.steamid = SystemInfo.deviceUniqueIdentifier;
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			emptyJsonTemplate.universe = "android";
			emptyJsonTemplate.steamid = SystemInfo.deviceUniqueIdentifier;
		}
		
		if (accountid != null)
		{
			emptyJsonTemplate.userid = accountid;
		}
		else
		{
			emptyJsonTemplate.userid = string.Empty;
		}

		emptyJsonTemplate.devicetype = SystemInfo.deviceType.ToString();
		emptyJsonTemplate.deviceid = SystemInfo.deviceUniqueIdentifier;
		emptyJsonTemplate.game = "kopp2_" + cachedVersion;
		return emptyJsonTemplate;
	}

	static string LifeTimePlayed { get { return SaveManager.Instance.SharedSave.LifeTimePlayed.ToString(); } }
	static string SessionId { get { return sessionId; } }
	static string GroupLevel { get { return GameManager.Instance.levelAvg.ToString(); } }
	/// <summary>
	/// Empty when no quest is active, as is QuestTime below, which gives whole seconds since the
	/// quest started.
	/// </summary>
	static string QuestId { get { var quest = GameManager.Instance.CurrentQuest; return quest != null ? GameManager.Instance.CurrentQuest.name : string.Empty; } }
	static string QuestTime { get { var quest = GameManager.Instance.CurrentQuest; return quest != null ? ((int)(DateTime.UtcNow - GameManager.Instance.CurrentQuest.startTime).TotalSeconds).ToString() : string.Empty; } }
	
	/// <summary>
	/// Integer average of all monster levels, so levels 3, 4 and 6 give 13 / 3 = 4. With no
	/// monsters the divisor becomes 1 and the result is "0".
	/// </summary>
	static string EnemyAvgLevel
	{
		get
		{
			int level = 0;
			
			var monsters = GameManager.Instance.monsterManager.GetAllMonsters(true);
			foreach (var monster in monsters)
				level += monster.Level;
			
			level /= monsters.Count <= 0 ?  1 : monsters.Count;
			return level.ToString();
		}
	}
	#endregion

	/// <summary>
	/// Serialized form of one upload and of the saved queue: header fields plus a data list of
	/// events. The debug delegate is excluded from the JSON.
	/// </summary>
	public class JsonTemplate
	{
		public string universe;
		public string userid;
		public string game;
		public string steamid;
		public string devicetype;
		public string deviceid;
		
		public List<OrderedDictionary> data = new List<OrderedDictionary>();
		
		[Newtonsoft.Json.JsonIgnore]
		public Action<OrderedDictionary> eventAddedDelegate; // For debugging
		
		/// <summary>
		/// values is a flat key/value list. A trailing odd value is dropped, so {"a","1","b"} adds
		/// only a=1. A repeated key throws in OrderedDictionary.Add. The timestamp is UTC.
		/// </summary>
		public void AddEvent(string eventName, params string[] values)
		{
			var array = new OrderedDictionary();
			array.Add("timestamp", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff"));
			array.Add("event", eventName);
			for (int i = 0; i < values.Length - 1; i += 2)
			{
				array.Add(values[i], values[i+1]);
			}
			
            // don't send empty events
            if (array.Count > 0)
			    data.Add(array);
			
			// for debugging events
			if (eventAddedDelegate != null)
				eventAddedDelegate(array);
		}
		
		/// <summary>
		/// Puts the session id and lifetime-played pairs first, so a two-item values array becomes
		/// six items.
		/// </summary>
		public void AddEventWithExtras(string eventName, params string[] values)
		{
			var arrayWExtras = new string[values.Length + 4];
			arrayWExtras[0] = "sessionid";
			arrayWExtras[1] = SessionId;
			arrayWExtras[2] = "lifetimeplayed";
			arrayWExtras[3] = LifeTimePlayed.ToString();
			values.CopyTo(arrayWExtras, 4);
			
			AddEvent(eventName, arrayWExtras);
		}
		
		/// <summary>
		/// Stores the whole template, header and queued events, under one PlayerPrefs key.
		/// </summary>
		public void Save()
		{
			var jsonString = ParadoxAccountManager.JsonTemplateToString(this);
			PlayerPrefs.SetString("TelemetryEvents", jsonString);
		}
		
		/// <summary>
		/// A missing or empty entry gives a fresh header. A parse failure is logged and also gives
		/// a fresh header, so the stored events are dropped.
		/// </summary>
		public static JsonTemplate Load()
		{
			var json = PlayerPrefs.GetString("TelemetryEvents", null);
			if (string.IsNullOrEmpty(json))
				return GetFilledTemplate();
			
			JsonTemplate rval;
			
			try {
				rval = ParadoxAccountManager.StringToJsonTemplate(json);
			}
			catch (Exception ex) {
				Debug.LogError(ex);
				rval = GetFilledTemplate();
			}
			
			return rval;
		}
	}

}
