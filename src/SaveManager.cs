/*
 * Loads, holds and writes the game's saves: one shared save, kept in a static field and read in
 * Awake with a fallback to a temporary file, and at most one loaded campaign save at a time.
 * Callers change the in-memory saves and then call SaveSharedToDisk or SaveCampaignToDisk, which
 * only raise dirty flags. A coroutine started in OnEnable writes the flagged saves at the end of
 * each frame, while pause and quit write both saves at once. ContinueSavedGame rebuilds the
 * running game (items, characters, quest, secret encounter, place) from a campaign save, and the
 * Save* methods turn that game state back into save objects. PrintDatapaths moves saves found in a
 * fixed internal Android folder into the normal save location, and asks the player which set to
 * keep when both places hold a shared save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SaveData;
using UnityEngine;
using System.IO;

public class SaveManager : MonoBehaviour
{
	/// <summary>
	/// Campaign file name pattern, formatted with the slot index in CreateNewSave, so index 1 gives
	/// "slot-1.sav".
	/// </summary>
	private const string SaveNameFormat = "slot-{0}.sav";
	/// <summary>
	/// The number of campaign slots (slot-0.sav to slot-2.sav).
	/// </summary>
	public const int MAX_SAVE_SLOTS = 3;
	/// <summary>
	/// Static, so the shared save outlives any one instance. It stays null if Awake stops at the
	/// version check, and ReplaceSaves swaps it for another object.
	/// </summary>
	private static SaveData.General sharedSave;
	/// <summary>
	/// Dirty flag set by SaveSharedToDisk and cleared only after a successful write, so a failed
	/// write is retried on the next frame.
	/// </summary>
	private static bool shouldSaveShared = false;
	/// <summary>
	/// Dirty flag for the campaign save. ReallySaveCampaignToDisk leaves it set while no campaign
	/// is loaded, so the checker keeps retrying until one is.
	/// </summary>
	private static bool shouldSaveCampaign = false;
	/// <summary>
	/// Null until ContinueSavedGame or CreateNewSave assigns it, and null again after UnloadSave.
	/// Most Save* methods return early when it is null.
	/// </summary>
	private SaveData.Campaign campaignSave;
	/// <summary>
	/// This class only ever sets the flag to true: in Awake and after every real disk write.
	/// </summary>
	private static bool SaveHasChanged_;
	/// <summary>
	/// Static and only set to true, by CustomizeNewSharedSave, when the shared save being loaded is
	/// a fresh one.
	/// </summary>
	public static bool FirstBoot = false;
	/// <summary>
	/// Once true, PrintDatapaths returns at once, so the folder migration runs at most once per
	/// instance.
	/// </summary>
	private bool DirectoryCheckDone;

	/// <summary>
	/// Single shared instance returned by ItemToItemModel for a null item, instead of a new model
	/// each time.
	/// </summary>
	private static SaveData.Item SaveDataNullItem = SaveData.Item.NullItem;

	public static bool SaveHasChanged
	{
		get
		{
			return SaveHasChanged_;
		}
		set
		{
			SaveHasChanged_ = value;
		}
	}

	/// <summary>
	/// Assigned in Awake before any load, so it points to this instance even if Awake later stops
	/// at the version check.
	/// </summary>
	public static SaveManager Instance { get; private set; }

	void Awake ()
	{
		// Two 16-byte buffers, the initialization vector and the key, are handed to InitCrypto
		// before the first file read below.
		byte[] iv = new byte[16];
		byte[] key = new byte[16];
		FileFunctions.InitCrypto(iv, key);
		Instance = this;
		// Load the shared save from disk
		SaveData.General save = null;
		try {
			// Load from normal place
			save = FileFunctions.ReadFromFile<SaveData.General>("shared.sav");
		} catch (Exception e) {
			Debug.Log (e.ToString ());
		}

		// Falls back to temp.bin only when shared.sav failed to read or came back null. Exceptions
		// are logged, not rethrown.
		if (save == null) {
			// Load from temp save
			try {
				save = FileFunctions.ReadFromFile<SaveData.General>("temp.bin");
			} catch (Exception e) {
				Debug.Log (e.ToString ());
			}
		}

		// When neither file loads, a new shared save is built. It is given the normal file name so
		// that later writes go to shared.sav.
		if (save == null) {
			save = new SaveData.General ();
			save.fileName = "shared.sav";
		}

		// Saves with a compatibility version above 16 are refused. The popup quits the app when
		// dismissed, and the early return leaves sharedSave unset and skips the language switch.
		if (save.CompabilityVersion > 16) {
			Popup.AlertOptions options = new Popup.AlertOptions ();
			PopupAlert.Show (options.Title (Language.Get ("Error_SaveVersionNewer_Title", "Interface")).Message (Language.Get ("Error_SaveVersionNewer", "Interface")).ManualDestruction ().SetDelegate (delegate(bool okclick) {
				UnityEngine.Application.Quit ();
			}));
			return;
		}
			
		// Handle the first boot of a fresh save
		CustomizeNewSharedSave(save);

		// Assign the new save to the sharedSave object
		sharedSave = save;

		// Mark the save as changed
		SaveHasChanged = true;

		// Assign Language on Launch
		string languagePreference = sharedSave.LanguagePreference;
		// Maps the stored preference string to a language code. Any other value, including null,
		// falls through to English.
		if (languagePreference == "French") {
			Language.SwitchLanguage (LanguageCode.FR);
		} else if (languagePreference == "Spanish") {
			Language.SwitchLanguage (LanguageCode.ES);
		} else if (languagePreference == "Italian") {
			Language.SwitchLanguage (LanguageCode.IT);
		} else if (languagePreference == "German") {
			Language.SwitchLanguage (LanguageCode.DE);
		} else if (languagePreference == "Portuguese_Brazil") {
			Language.SwitchLanguage (LanguageCode.PT_BR);
		} else if (languagePreference == "Russian") {
			Language.SwitchLanguage (LanguageCode.RU);
		} else {
			Language.SwitchLanguage (LanguageCode.EN);
		}
	}

	void CustomizeNewSharedSave (SaveData.General save) {
		// Only a save still flagged as first boot is handled. The flag is cleared in memory so
		// that the next written shared save no longer counts as fresh.
		if (!save.FirstBoot) return;

		// Raised a frame later: it is called from Awake, before the telemetry that listens for it
		// (and reads this manager in its own Awake) is enabled.
		this.DelayedAction (StatsCenter.FirstGameStart);
		FirstBoot = true;
		save.FirstBoot = false;
	}


	/// <summary>
	/// Clears the five save files from the fixed internal Android folder and then copies the
	/// persistentDataPath versions into it. Deleting first matters because File.Copy without
	/// overwrite throws when the destination exists.
	/// </summary>
	public void CreateFalseSaves () {
		string nameshared = "shared.sav";
		string nameslot0 = "slot-0.sav";
		string nameslot1 = "slot-1.sav";
		string nameslot2 = "slot-2.sav";
		string nametemp = "temp.bin";

		string internalAndroidPath = "/data/data/com.ixreno.kopp2/files";
		string filepath = internalAndroidPath + "/" + nameshared;
		string filepath2 = Application.persistentDataPath + "/" + nameshared;

		// Delete the saves in the internal app save folder.
		FileFunctions.DeleteFileWithPath(nameshared, internalAndroidPath);
		FileFunctions.DeleteFileWithPath(nameslot0, internalAndroidPath);
		FileFunctions.DeleteFileWithPath(nameslot1, internalAndroidPath);
		FileFunctions.DeleteFileWithPath(nameslot2, internalAndroidPath);
		FileFunctions.DeleteFileWithPath(nametemp, internalAndroidPath);

		// Copied without an existence check, so shared.sav must exist under persistentDataPath or
		// this throws. The slot and temp files below are only copied when present.
		System.IO.File.Copy (filepath2, filepath);

		filepath2 = Application.persistentDataPath + "/" + nameslot0;
		filepath = internalAndroidPath + "/" + nameslot0;
		if (System.IO.File.Exists (filepath2)) {
			System.IO.File.Copy (filepath2, filepath);
		}

		filepath2 = Application.persistentDataPath + "/" + nameslot1;
		filepath = internalAndroidPath + "/" + nameslot1;
		if (System.IO.File.Exists (filepath2)) {
			System.IO.File.Copy (filepath2, filepath);
		}

		filepath2 = Application.persistentDataPath + "/" + nameslot2;
		filepath = internalAndroidPath + "/" + nameslot2;
		if (System.IO.File.Exists (filepath2)) {
			System.IO.File.Copy (filepath2, filepath);
		}

		filepath2 = Application.persistentDataPath + "/" + nametemp;
		filepath = internalAndroidPath + "/" + nametemp;
		if (System.IO.File.Exists (filepath2)) {
			System.IO.File.Copy (filepath2, filepath);
		}
	}

	/// <summary>
	/// Coroutine that migrates saves from the fixed internal Android folder into the folder
	/// FileFunctions uses, showing popups and waiting on them. Every exit path sets
	/// DirectoryCheckDone.
	/// </summary>
	public IEnumerator PrintDatapaths () {
		if (DirectoryCheckDone) {
			yield break;
		}
		string internalAndroidPath = "/data/data/com.ixreno.kopp2/files";
		// Nothing to migrate when the persistent data path is the internal folder itself. The
		// lowercase comparisons make the match ignore case.
		if (internalAndroidPath == Application.persistentDataPath || internalAndroidPath.ToLower() == Application.persistentDataPath.ToLower() || internalAndroidPath.ToLowerInvariant() == Application.persistentDataPath.ToLowerInvariant()) {
			DirectoryCheckDone = true;
			yield break;
		}

		string nameshared = "shared.sav";
		string nameslot0 = "slot-0.sav";
		string nameslot1 = "slot-1.sav";
		string nameslot2 = "slot-2.sav";
		string nametemp = "temp.bin";

		string filepath = internalAndroidPath + "/" + nameshared;
		// Compares the parent folders of the two shared-save paths by their full names, which also
		// catches equal folders written in different forms. A null parent on either side ends the
		// check.
		DirectoryInfo saveDirectory = new DirectoryInfo(filepath).Parent;
		string filepath2 = Application.persistentDataPath + "/" + nameshared;
		DirectoryInfo saveDirectory2 = new DirectoryInfo(filepath2).Parent;
		if (saveDirectory != null && saveDirectory2 != null) {
			if (saveDirectory.FullName == saveDirectory2.FullName) {
				DirectoryCheckDone = true;
				yield break;
			}
		} else {
			DirectoryCheckDone = true;
			yield break;
		}

		// The "found" flags describe the internal folder and the "has" flags the normal save
		// folder. Slot names 0 to 2 map to slot1 to slot3 in the variable names.
		bool foundsharedsave = System.IO.File.Exists (internalAndroidPath + "/" + nameshared);
		bool foundslot1save = System.IO.File.Exists (internalAndroidPath + "/" + nameslot0);
		bool foundslot2save = System.IO.File.Exists (internalAndroidPath + "/" + nameslot1);
		bool foundslot3save = System.IO.File.Exists (internalAndroidPath + "/" + nameslot2);

		bool hassharedsave = System.IO.File.Exists (FileFunctions.FilePath(nameshared));
		bool hasslot1save = System.IO.File.Exists (FileFunctions.FilePath(nameslot0));
		bool hasslot2save = System.IO.File.Exists (FileFunctions.FilePath(nameslot1));
		bool hasslot3save = System.IO.File.Exists (FileFunctions.FilePath(nameslot2));

		SaveFileCollection savecollection1 = new SaveFileCollection ();
		SaveFileCollection savecollection2 = new SaveFileCollection ();

		// Both folders hold a shared save. The player is shown both sets and picks one, and the
		// other set is lost.
		if (foundsharedsave == true && hassharedsave != false) {
			SaveData.General save1 = null;
			SaveData.General save2 = null;
			try {
				save1 = FileFunctions.ReadFromFile<SaveData.General>(nameshared);
				save2 = FileFunctions.ReadFromWrongPath<SaveData.General>(nameshared, internalAndroidPath);
			}
			catch (Exception e) {
				Debug.Log (e.ToString ());
			}
			// If either shared save fails to read, nothing is deleted or replaced and the check
			// ends.
			if (save1 != null && save2 != null) {
				savecollection1.general = save1;
				savecollection2.general = save2;
				savecollection1.campaigns = new List<SaveData.Campaign> ();
				savecollection2.campaigns = new List<SaveData.Campaign> ();

				if (hasslot1save == true) {
					savecollection1.campaigns.Add (FileFunctions.ReadFromFile<SaveData.Campaign>(nameslot0));
				}
				if (hasslot2save == true) {
					savecollection1.campaigns.Add (FileFunctions.ReadFromFile<SaveData.Campaign>(nameslot1));
				}
				if (hasslot3save == true) {
					savecollection1.campaigns.Add (FileFunctions.ReadFromFile<SaveData.Campaign>(nameslot2));
				}

				if (foundslot1save == true) {
					savecollection2.campaigns.Add (FileFunctions.ReadFromWrongPath<SaveData.Campaign>(nameslot0, internalAndroidPath));
				}
				if (foundslot2save == true) {
					savecollection2.campaigns.Add (FileFunctions.ReadFromWrongPath<SaveData.Campaign>(nameslot1, internalAndroidPath));
				}
				if (foundslot3save == true) {
					savecollection2.campaigns.Add (FileFunctions.ReadFromWrongPath<SaveData.Campaign>(nameslot2, internalAndroidPath));
				}

				Popup.QuestionOptions confirmationoptions = new Popup.QuestionOptions ();
				// The answer buttons: "Current" (OK) and "Original" (Cancel).
				PopupQuestion confirmation = PopupQuestion.Show (confirmationoptions.Title ("Conflicting Savegames Found").OkButtonText ("Current").CancelButtonText ("Original").LargePanel);
				GameObject questiongo = confirmation.gameObject;
				// The detail labels are found by their child path Window/detail bg cloud (or
				// detail bg local)/saved, campaigns and gold, so renaming these prefab children
				// breaks this step. The campaign label receives the slot count and 3, for example
				// 2 and 3.
				questiongo.transform.FindChild ("Window").FindChild ("detail bg cloud").FindChild ("saved").GetComponent<UILabel> ().text = save1.LastPlayedTime.ToString();
				questiongo.transform.FindChild ("Window").FindChild ("detail bg cloud").FindChild ("campaigns").GetComponent<UILabel> ().text = Language.GetWithParams ("CloudSave_Conflict_SaveSlots", savecollection1.campaigns.Count, MAX_SAVE_SLOTS);
				questiongo.transform.FindChild ("Window").FindChild ("detail bg cloud").FindChild ("gold").GetComponent<UILabel> ().text = Language.GetWithParams ("CloudSave_Conflict_Gold", save1.Gold);
				questiongo.transform.FindChild ("Window").FindChild ("detail bg local").FindChild ("saved").GetComponent<UILabel> ().text = save2.LastPlayedTime.ToString();
				questiongo.transform.FindChild ("Window").FindChild ("detail bg local").FindChild ("campaigns").GetComponent<UILabel> ().text = Language.GetWithParams ("CloudSave_Conflict_SaveSlots", savecollection2.campaigns.Count, MAX_SAVE_SLOTS);
				questiongo.transform.FindChild ("Window").FindChild ("detail bg local").FindChild ("gold").GetComponent<UILabel> ().text = Language.GetWithParams ("CloudSave_Conflict_Gold", save2.Gold);

				// Nothing is deleted until the player has answered. Afterwards the internal-folder
				// files are removed whatever the choice.
				yield return base.StartCoroutine (confirmation.Result.Wait);
				FileFunctions.DeleteFileWithPath(nameshared, internalAndroidPath);
				FileFunctions.DeleteFileWithPath(nameslot0, internalAndroidPath);
				FileFunctions.DeleteFileWithPath(nameslot1, internalAndroidPath);
				FileFunctions.DeleteFileWithPath(nameslot2, internalAndroidPath);
				FileFunctions.DeleteFileWithPath(nametemp, internalAndroidPath);
				// A "yes" answer (the "Current" button) keeps the collection read from the
				// internal folder. Any other answer keeps the one from the normal save folder.
				if (confirmation.Result.Value.data.yes) {
					ReplaceSaves (savecollection2);
				} else {
					ReplaceSaves (savecollection1);
				}
			} else {
				DirectoryCheckDone = true;
				yield break;
			}

			// Reached only after a replacement in the conflict branch. The player gets 1000 gold
			// after closing the apology popup.
			Popup.AlertOptions goldoptions = new Popup.AlertOptions ();
			PopupAlert goldalert = PopupAlert.Show (goldoptions.Title("Compensation").Message("We are very sorry for your inconvenience and have added a few gold coins to your account as an apology."));
			yield return base.StartCoroutine (goldalert.Result.Wait);
			GameManager.Instance.GainGold (1000, false);
		}

		// Only the internal folder holds a shared save, so its set is moved over without asking.
		// If it cannot be read, nothing is changed.
		if (foundsharedsave == true && hassharedsave == false) {
			SaveData.General save2 = null;
			try {
				save2 = FileFunctions.ReadFromWrongPath<SaveData.General>(nameshared, internalAndroidPath);
			}
			catch (Exception e) {
				Debug.Log (e.ToString ());
			}
			if (save2 != null) {
				savecollection2.general = save2;
				savecollection2.campaigns = new List<SaveData.Campaign> ();

				if (foundslot1save == true) {
					savecollection2.campaigns.Add (FileFunctions.ReadFromWrongPath<SaveData.Campaign>(nameslot0, internalAndroidPath));
				}
				if (foundslot2save == true) {
					savecollection2.campaigns.Add (FileFunctions.ReadFromWrongPath<SaveData.Campaign>(nameslot1, internalAndroidPath));
				}
				if (foundslot3save == true) {
					savecollection2.campaigns.Add (FileFunctions.ReadFromWrongPath<SaveData.Campaign>(nameslot2, internalAndroidPath));
				}

				FileFunctions.DeleteFileWithPath(nameshared, internalAndroidPath);
				FileFunctions.DeleteFileWithPath(nameslot0, internalAndroidPath);
				FileFunctions.DeleteFileWithPath(nameslot1, internalAndroidPath);
				FileFunctions.DeleteFileWithPath(nameslot2, internalAndroidPath);
				FileFunctions.DeleteFileWithPath(nametemp, internalAndroidPath);

				ReplaceSaves (savecollection2);
			}
		}

		DirectoryCheckDone = true;
	}


	/// <summary>
	/// Both loops restart on every enable, which is how the periodic disk write and the play-time
	/// tracking begin.
	/// </summary>
	void OnEnable ()
	{

		StartCoroutine(ShouldSaveToDiskChecker());

		// Start the LastTimePlayed Loop
		StartCoroutine(UpdateLastTimePlayed());
	}

	public SaveData.General SharedSave
	{
		get { return sharedSave; }
	}

	public SaveData.Campaign CampaignSave
	{
		get { return campaignSave; }
	}
			
	/// <summary>
	/// On each pass it waits a frame, skips while no shared save exists, posts one chat line,
	/// stamps the last-played time, waits 10 seconds and adds 10 to the lifetime total.
	/// </summary>
	IEnumerator UpdateLastTimePlayed()
	{
		while (true) {
			// First wait one frame to give a chance to the Save to get loaded
			yield return null;

			// Check if the SaveData is still there
			if (sharedSave == null) continue;

			// TimeSpan.Days counts only whole days: a gap of 8 days gives 8 > 7 and the "not
			// playing for long" chat, while 7 days and 23 hours gives 7 and the "playing again"
			// chat. After the first pass the stamp is recent, so later passes take the second
			// branch.
			if ((DateTime.UtcNow - sharedSave.LastPlayedTime).Days > 7) {
				ChatManager.Instance.RandomChat (ChatCategory.NotPlayingForLongTime, 1);
			} else {
				ChatManager.Instance.RandomChat (ChatCategory.StartPlayingAgain, 1);
			}
			sharedSave.LastPlayedTime = DateTime.Now;
			yield return new WaitForSeconds(10);
			sharedSave.LifeTimePlayed += 10;

		}
	}
		
	#region Saving Quest Specific Stuff

	/// <summary>
	/// Both flags live on the campaign save and need a loaded campaign. Each set queues a campaign
	/// write.
	/// </summary>
	public bool IntroShown
	{
		get { return campaignSave.IntroShown; }
		set {
			campaignSave.IntroShown = value;
			Instance.SaveCampaignToDisk ();
		}
	}

	public bool TutorialShown
	{
		get { return campaignSave.TutorialShown; }
		set {
			campaignSave.TutorialShown = value;
			Instance.SaveCampaignToDisk ();
		}
	}

	/// <summary>
	/// Snapshots the running quest into a new SaveData.Quest and queues a campaign write. With no
	/// running quest, the stored quest is cleared instead.
	/// </summary>
	public void SaveCurrentQuest()
	{
		if (campaignSave == null) return;

		if (GameManager.Instance.CurrentQuest == null) {
			campaignSave.CurrentQuest = null;
			Instance.SaveCampaignToDisk ();
			return;
		}

		Quest questController = GameManager.Instance.CurrentQuest;

		SaveData.Quest quest = new SaveData.Quest ();
		quest.Name = questController.name;
		quest.State = questController.questState;
		quest.Alert = questController.questAlert;
		quest.InitialChatOver = questController.initialChatOver;
		quest.StartTime = questController.startTime;
		quest.NumPartyDeaths = questController.numPartyDeaths;

		// CurrentHowMany is stored only for quests that use it; otherwise the field keeps its
		// default.
		if (questController.hasHowMany) {
			quest.CurrentHowMany = questController.CurrentHowMany;
		}
		campaignSave.CurrentQuest = quest;
		Instance.SaveCampaignToDisk ();
	}

	/// <summary>
	/// Order matters: the delivery place is read before CurrentQuest is cleared. SaveCurrentQuest
	/// then writes the cleared quest together with the New Game+ flag.
	/// </summary>
	public void PrepareCurrentSaveForNGPlus()
	{
		campaignSave.Place = GameManager.Instance.CurrentQuest.deliveryPlaceName;

		// The end quest of the campaign is marked completed here, because nulling CurrentQuest
		// below ends it without its normal completion.
		if (GameManager.Instance.CurrentQuest.name == GameManager.Instance.currentCampaign.endQuest.name) {
			GameManager.Instance.AddQuestCompleted (GameManager.Instance.CurrentQuest.name);
		}
		GameManager.Instance.CurrentQuest = null;
		campaignSave.NewGamePlusAvailable = true;
		SaveCurrentQuest ();

		StatsCenter.GameCompleted ();
	}

	#endregion

	#region Saving Encounter Specific Stuff

	/// <summary>
	/// Saves the current states secret encounter.
	/// Should be called every time a new secret encounter is started / the GameManager.Instance.currentSecretEncounter is set to a non null value
	/// </summary>
	public void SaveSecretEncounter()
	{
		if (campaignSave == null) {
			return;
		}
		if (GameManager.Instance.currentSecretEncounter != null) {

			SecretEncounter encounterController = GameManager.Instance.currentSecretEncounter;
			// The stored encounter object is reused when present and created only when missing.
			SaveData.SecretEncounter encounter = campaignSave.CurrentSecretEncounter;
			if (encounter == null) {
				campaignSave.CurrentSecretEncounter = new SaveData.SecretEncounter ();
				encounter = campaignSave.CurrentSecretEncounter;
			}

			encounter.Name = encounterController.QuestNameId ();
			encounter.State = encounterController.questState;
			encounter.InitialChatOver = encounterController.initialChatOver;
			encounter.SubEncounterIndex = encounterController.subIndex;
			// A sub-encounter state is stored only for an index inside the list. Otherwise the
			// previously stored state stays as it was.
			if (encounterController.subIndex < encounterController.subEncounters.Count)
			{
				encounter.SubEncounterState = encounterController.subEncounters[encounterController.subIndex].encounterState;
			}
		} else {
			// With no running encounter, the stored one is cleared so that loading starts none.
			campaignSave.CurrentSecretEncounter = null;
		}
		Instance.SaveCampaignToDisk ();
	}

	#endregion

	#region Saving Dungeons

	/// <summary>
	/// Saves current state of the dungeon
	/// To do that the current dungeon must be in the GameManger.Instance.placeGO
	/// Used also when the dungeon is not an active quest dungeon
	/// </summary>
	public void SaveCurrentDungeon()
	{
		if (campaignSave == null) {
			return;
		}
		// A snapshot is taken only when the current place object carries a Dungeon component. A
		// campaign write is queued in either case.
		if (GameManager.Instance.placeGO.GetComponent<Dungeon>() != null)
		{
			Dungeon currentdungeon = GameManager.Instance.placeGO.GetComponent<Dungeon>();
			SaveData.Dungeon dungeon = new SaveData.Dungeon();
			dungeon.PlaceName = GameManager.Instance.Place;
			dungeon.RoomIndex = currentdungeon.roomIndex;
			dungeon.FloorIndex = currentdungeon.floorIndex;
			dungeon.ShowMap = currentdungeon.showMap;
			dungeon.TrapRemoved = currentdungeon.trapsRemoved;
			dungeon.IsQuestDungeon = currentdungeon.IsQuestDungeon;
			dungeon.Floors = new List<SaveData.DungeonFloor>();
			foreach (var floor in currentdungeon.floors)
			{
				SaveData.DungeonFloor dungeonfloor = new SaveData.DungeonFloor();
				dungeonfloor.floorIndex = floor.floorIndex;
				// Copied into a new list so that later changes to the live floor do not change the
				// snapshot.
				dungeonfloor.visitedRooms = new List<int>(floor.visitedRooms);
				dungeonfloor.rooms = new List<SaveData.DungeonRoom>();
				foreach (var room in floor.rooms)
				{
					SaveData.DungeonRoom dungeonroom = new SaveData.DungeonRoom();
					dungeonroom.roomId = room.roomId;
					dungeonroom.roomSize = room.roomSize;
					dungeonroom.isEntrance = room.isEntrance;
					dungeonroom.iconPosX = room.iconPos.x;
					dungeonroom.iconPosY = room.iconPos.y;
					dungeonroom.doorIconX = room.doorIcon.x;
					dungeonroom.doorIconY = room.doorIcon.y;
					dungeonroom.roomType = room.roomType;
					dungeonroom.rotateIcon = room.rotateIcon;
					dungeonroom.rotateDoor = room.rotateDoor;
					dungeonroom.showdoor = room.showdoor;
					dungeonroom.ownCells = room.ownCells;
					dungeonroom.nearbyRooms = new List<int>();
					// Neighbouring rooms are stored by roomId rather than by reference, so the
					// model holds only plain values.
					foreach (var nearby in room.nearbyRooms)
					{
						dungeonroom.nearbyRooms.Add(nearby.roomId);
					}
					dungeonroom.dungeonEvents = new List<SaveData.DungeonEvent>();
					foreach (var dungeonevent in room.dungeonEvents)
					{
						SaveData.DungeonEvent DE = new SaveData.DungeonEvent();
						// Enum fields are stored as ints, so reordering those enums changes what
						// old saves mean.
						DE.dungeonEventType = (int)dungeonevent.dungeonEventType;
						DE.DECID = dungeonevent.DECID;
						DE.source = (int)dungeonevent.source;
						DE.stacked = dungeonevent.stacked;
						dungeonroom.dungeonEvents.Add(DE);
					}
					dungeonfloor.rooms.Add(dungeonroom);
				}
				dungeon.Floors.Add(dungeonfloor);
			}
			CampaignSave.CurrentDungeon = dungeon;
		}
		Instance.SaveCampaignToDisk ();
	}
	#endregion

	#region Saving Items

	/// <summary>
	/// Writes "name:count:charm:enchantment", for example "Sword:2::3" for two uncharmed items at
	/// enchantment 3. A null item gives null.
	/// </summary>
	public string ItemToString(Item item, int count)
	{
		if (item == null) return null;
		string charmstring = item.CharmItem != null ? item.CharmItem.name : string.Empty;
		return string.Format("{0}:{1}:{2}:{3}", item.name, count, charmstring, item.EnchantmentLevel);
	}

	/// <summary>
	/// Inverse of ItemToString. An empty or null string gives null with count 0.
	/// </summary>
	public Item StringToItem(string itemStr, out int count)
	{
		count = 0;
		if (string.IsNullOrEmpty(itemStr))
		{
			return null;
		}

		string[] splt = itemStr.Split(':');

		// A bare name counts as 1, so "Sword" gives count 1, while "Sword:5" gives 5. int.Parse
		// throws on a non-numeric count, and the count is set even when the name is unknown.
		count = splt.Length == 1 ? 1 : int.Parse(splt[1]);

		if (GameLibrary.Instance.dicItem.ContainsKey(splt[0]))
		{
			Item item = GameLibrary.Instance.GetItem(splt[0]);
			int enchantment = 0;
			if (splt.Length > 3) int.TryParse(splt[3], out enchantment);
			// "Sword:2::3" splits into four parts: the charm is empty but enchantment 3 is above
			// 0, so a modified copy is made. With two or three parts and no charm, the library
			// item is returned as is.
			if ((splt.Length > 2 && splt[2].Length > 0) || enchantment > 0)
			{
				item = item.GetCopyWithModifiers(splt[2], enchantment);
			}
			return item;
		}

		return null;
	}

	/// <summary>
	/// Rebuilds the inventory and stash lists from the live dictionaries, only while a campaign is
	/// loaded. It does not queue a disk write itself.
	/// </summary>
	public void SaveItems ()
	{
		if (GameManager.Instance != null && GameManager.Instance.IsCampaignLoaded)
		{
			ReplaceItemModelList(GameManager.Instance.itemInventory, campaignSave.Inventory);
			ReplaceItemModelList(GameManager.Instance.itemStash, campaignSave.Stash);
		}
	}

	/// <summary>
	/// Clears the list in place rather than replacing it, so the campaign save keeps the same list
	/// object.
	/// </summary>
	void ReplaceItemModelList (Dictionary<Item, int> dict, List<SaveData.Item> list)
	{
		list.Clear ();
		foreach (var kvp in dict) {
			list.Add (ItemToItemModel (kvp.Key, kvp.Value));
		}
	}

	static SaveData.Item ItemToItemModel (Item item, int count)
	{
		if (item == null)
		{
			return SaveDataNullItem;
		}

		SaveData.Item itemModel = new SaveData.Item ();
		itemModel.Name = item.name;
		itemModel.Charm = item.CharmItem == null ? null : item.CharmItem.name;
		itemModel.EnchantmentLevel = item.EnchantmentLevel;
		itemModel.Quantity = count;
		return itemModel;
	}

	/// <summary>
	/// Looks the name up in the item library. A missing model, an empty name or an unknown name
	/// gives null with count 0, so callers that need count &gt; 0 skip it.
	/// </summary>
	static Item ItemModelToItem (SaveData.Item itemModel, out int count)
	{
		count = 0;
		if (itemModel == null || string.IsNullOrEmpty(itemModel.Name))
		{
			return null;
		}

		if (GameLibrary.Instance.dicItem.ContainsKey (itemModel.Name)) {
			Item o = GameLibrary.Instance.GetItem (itemModel.Name);
			count = itemModel.Quantity;
			// A modified copy is made only when a charm or enchantment is stored. A plain entry
			// returns what GetItem gives.
			if (itemModel.Charm != null || itemModel.EnchantmentLevel != 0) {
				o = o.GetCopyWithModifiers (itemModel.Charm, itemModel.EnchantmentLevel);
			}
			return o;
		}
		return null;
	}

	static Item ItemModelToItem (SaveData.Item itemModel)
	{
		int count;
		return ItemModelToItem (itemModel, out count);
	}
	#endregion

	#region Saving Characters

	/// <summary>
	/// Rebuilds the table and tavern character lists, only while a campaign is loaded. It does not
	/// queue a disk write.
	/// </summary>
	public void SaveCharacters ()
	{
		if (GameManager.Instance != null && GameManager.Instance.IsCampaignLoaded)
		{
			ReplaceCharacterModelList(GameManager.Instance.players.Values, campaignSave.TableCharacters);
			ReplaceCharacterModelList(GameManager.Instance.tavernPlayers, campaignSave.TavernCharacters);
		}
	}

	void ReplaceCharacterModelList (IEnumerable<Character> characters, List<SaveData.Character> list)
	{
		list.Clear ();
		foreach (var character in characters) {
			SaveData.Character characterModel = new SaveData.Character ();
			characterModel.CharacterName = character.name;
			characterModel.RaceName = character.characterRace.name;
			characterModel.ClassName = character.characterClass.name;
			characterModel.Level = character.Level;
			characterModel.Health = character.hpTarget;
			characterModel.Energy = character.mpTarget;
			characterModel.XP = character.experience;
			characterModel.Position = character.Position;
			foreach (var item in character.EquippedItems) {
				if (item == null) {
					continue;
				}
				// Shields are stored with weapons. Equipped items of any other type are not saved.
				switch (item.ItemType) {
				case ItemType.Weapon:
				case ItemType.Shield:
					characterModel.Weapons.Add(ItemToItemModel(item, 1));
					break;
				case ItemType.Armor:
					characterModel.Armor.Add(ItemToItemModel(item, 1));
					break;
				case ItemType.Trinket:
					characterModel.Trinkets.Add(ItemToItemModel(item, 1));
					break;
				}
			}
			// Skill levels are stored in skill-list order. CharacterFromCharacterModel maps them
			// back by position onto the class's skills.
			foreach (var sk in character.skills) {
				characterModel.SkillLevels.Add (sk.level);
			}
			characterModel.IsDead = character.isDead;
			list.Add (characterModel);
		}
	}

	#endregion

	/// <summary>
	/// Rebuilds the running game from the campaign save in slot index and records that slot as last
	/// played. The campaign must exist: a missing slot gives a null save that is dereferenced
	/// below.
	/// </summary>
	public void ContinueSavedGame (int index)
	{
		MasterManager.Instance.IsAvailable = true;

		SaveData.Campaign tempCampaignSave = GetCampaignSave (index);

		// Update Shared Save
		sharedSave.LastPlayedSaveGameIndex = index;
		Instance.SaveSharedToDisk ();

		// Load Game Library Data
		GameManager.Instance.currentCampaign = GameLibrary.Instance.campaigns.Find (X => X.campaignName == tempCampaignSave.CampaingName);

		// An unknown campaign name falls back to the first campaign in the library.
		if (GameManager.Instance.currentCampaign == null)
		{
			GameManager.Instance.currentCampaign = GameLibrary.Instance.campaigns[0];
		}

		// Load Items
		ReplaceItemDictWithItemModelList (GameManager.Instance.itemStash, tempCampaignSave.Stash);
		// The stash is loaded first because inventory entries beyond PartyInventory.numSlots are
		// added to the stash. Loading the stash afterwards would clear that overflow.
		ReplaceItemDictWithItemModelList (GameManager.Instance.itemInventory, tempCampaignSave.Inventory, PartyInventory.numSlots, GameManager.Instance.itemStash);

		// Add default unlocked recipes
		foreach (string recipe in CraftRecipeStorage.Instance.GetDefaultUnlocks ())
		{
			// Default recipes are merged into the save without duplicates, so a recipe added to
			// the defaults later also reaches old saves.
			if (!tempCampaignSave.UnlockedRecipes.Contains (recipe))
			{
				tempCampaignSave.UnlockedRecipes.Add (recipe);
			}
		}

		// Load Characters
		foreach (SaveData.Character cM in tempCampaignSave.TableCharacters)
		{
			Character c = CharacterFromCharacterModel (cM);
			// Table characters are keyed by their saved Position. Two characters with the same
			// Position make Add throw.
			GameManager.Instance.players.Add (c.Position, c);
			foreach (Skill sk in c.skills)
			{
				if (sk.PermanentEffect && sk.level > 0)
				{
					sk.CreatePermanentVisualEffect();
				}
			}
		}

		// Load Tavern Characters
		foreach (SaveData.Character cM in tempCampaignSave.TavernCharacters)
		{
			Character c = CharacterFromCharacterModel (cM);
			GameManager.Instance.tavernPlayers.Add (c);
			// Tavern characters are shifted 1000 units along x after they are created.
			c.transform.Translate (1000f, 0f, 0f);
		}

		// The master is disabled only when the current quest is C6MQ01_Battle_FollowUp and the
		// save's IsMasterEnabled is false. With no quest or any other quest, it is enabled.
		GameManager.Instance.IsMasterEnabled = tempCampaignSave.CurrentQuest == null || (tempCampaignSave.CurrentQuest.Name != "C6MQ01_Battle_FollowUp" || tempCampaignSave.IsMasterEnabled);
		// Assigned before the quest and encounter are restored because SaveCurrentQuest and
		// SaveSecretEncounter return early while campaignSave is null.
		campaignSave = tempCampaignSave;

		// Load Quest
		// We should only load the quest if is has been started, aka when temp.InitialQuestCompleted == true

		if (tempCampaignSave.CurrentQuest != null		//Current quest is present AND...
			&& tempCampaignSave.InitialQuestCompleted)	//The initial quest is completed
		{
			SaveData.Quest q = tempCampaignSave.CurrentQuest;
			QuestState st = q.State;
			Quest quest = GameLibrary.Instance.GetQuest (q.Name);

			// A stored quest missing from the library is dropped, and the cleared state is written
			// back.
			if (quest == null)
			{
				GameManager.Instance.CurrentQuest = null;
				SaveCurrentQuest ();
			}
			else
			{
				GameManager.Instance.CurrentQuest = ((GameObject)Instantiate (quest.gameObject)).GetComponent<Quest> ();
				GameManager.Instance.CurrentQuest.name = quest.name;
				// The state and chat flag are set before Restartup so that it starts from them.
				// Alert, start time and death count are applied after it.
				GameManager.Instance.CurrentQuest._questState = st;
				GameManager.Instance.CurrentQuest.initialChatOver = q.InitialChatOver;
				GameManager.Instance.CurrentQuest.Restartup ();
				GameManager.Instance.CurrentQuest.questAlert = true;
				GameManager.Instance.CurrentQuest.startTime = q.StartTime;
				GameManager.Instance.CurrentQuest.numPartyDeaths = q.NumPartyDeaths;

				if (GameManager.Instance.CurrentQuest.hasHowMany)
				{
					GameManager.Instance.CurrentQuest.CurrentHowMany = q.CurrentHowMany;
				}
			}
		}
		else
		{
			GameManager.Instance.CurrentQuest = null;
		}

		// Load Secret Encounter
		if (tempCampaignSave.CurrentSecretEncounter != null) {
			SaveData.SecretEncounter e = tempCampaignSave.CurrentSecretEncounter;
			// A stored encounter missing from the library is cleared and saved the same way as a
			// missing quest.
			SecretEncounter encounter = GameLibrary.Instance.GetSecretEncounter (e.Name);
			if (encounter != null)
			{
				SecretEncounter encounterController = ((GameObject)(Instantiate (encounter.gameObject))).GetComponent<SecretEncounter>();
				encounterController._questState = e.State;
				encounterController.initialChatOver = e.InitialChatOver;
				encounterController.subIndex = e.SubEncounterIndex;
				if (encounterController.subIndex < encounterController.subEncounters.Count)
				{
					encounterController.subEncounters [encounterController.subIndex].encounterState = e.SubEncounterState;
				}
				MasterManager.Instance.inSecretEncounter = true;
				GameManager.Instance.currentSecretEncounter = encounterController;
				encounterController.ReStartUp ();
			}
			else
			{
				GameManager.Instance.currentSecretEncounter = null;
				SaveSecretEncounter ();
			}
		} else {
			GameManager.Instance.currentSecretEncounter = null;
		}

		// Load the monster manual
		MonsterManual.Load();

		TORVATRA_PurchaseHandler.RestorePurchases ();

		// Load Place
		ScreenHelper.Instance.Trigger (PanelStates.Background);

		// setup free chairs.
		GameManager.Instance.SetChairColliders (true);
		GameManager.Instance.EnableAvailableChairs (false);
		// GUI
		HUD.UpdatePlayerHudVisibility ();

		// The first unmet step wins: the intro cutscene if not shown, else the throne room with a
		// full heal for the tutorial, else the saved place.
		if (tempCampaignSave.IntroShown == false)
		{
			GameManager.Instance.StartCutScene (CutsceneManager.Instance.Intro ());
		} else if (tempCampaignSave.TutorialShown == false) {
			GameManager.Instance.ChangePlace ("Place_ThroneRoom");
			List<Character> list = new List<Character> (GameManager.Instance.players.Values);
			list.ForEach (x => x.FullHeal ());
		} else {
			// Repairs run only on saves past the tutorial, before the saved place is entered.
			CheckIfTrollQuestIsInFailedState ();
			if (GameManager.Instance.IsExpansion1Unlocked)
			{
				CheckIfKimonoRecipeNotGranted ();
			}

			GameManager.Instance.ChangePlace (tempCampaignSave.Place);
			MediaLibrary.Instance.PlayMusicFromPlace (true);
			// The end-screen place opens the credits; every other place opens the master menu.
			// Both open after a delay.
			if (GameManager.Instance.placeGO.name == "Place_EndScreen")
			{
				StartCoroutine(OpenCreditsDelayed());
			}
			else
			{
				StartCoroutine(OpenMasterMenuDelayed());
			}
			KoPP2Achievements.ConfirmAchievementsGranted ();
		}
	}

	/// <summary>
	/// A slay quest marked completed with neither follow-up completed and no running quest is taken
	/// back off the completed list. The same rule is applied to E2C5MQ01.
	/// </summary>
	private void CheckIfTrollQuestIsInFailedState()
	{
		//Is he in the right state?
		if (GameManager.Instance.CurrentQuest == null && GameManager.Instance.IsQuestCompleted("C1MQ10_Slay")
			&& !GameManager.Instance.IsQuestCompleted("C1MQ10_Slay_FollowUpOption1") && !GameManager.Instance.IsQuestCompleted("C1MQ10_Slay_FollowUpOption2"))
		{
			GameManager.Instance.RemoveQuestCompleted("C1MQ10_Slay");
		}
		if (GameManager.Instance.CurrentQuest == null && GameManager.Instance.IsQuestCompleted("E2C5MQ01")
			&& !GameManager.Instance.IsQuestCompleted("E2C5MQ01_FollowOption1") && !GameManager.Instance.IsQuestCompleted("E2C5MQ01_FollowOption2"))
		{
			GameManager.Instance.RemoveQuestCompleted("E2C5MQ01");
		}
	}

	private void CheckIfKimonoRecipeNotGranted()
	{
		// if the player already completed discovery, grant the kimono, if it's missing
		Place orientingVillage = GameLibrary.Instance.GetPlace("Place_OrientingVillage");
		if (orientingVillage != null) {
			List<Secret> secrets = orientingVillage.secrets;
			Secret story = secrets.Find (x => x.Parameter == "Kimono");
			// Grants the recipe when the clues found in the village reach the secret's success
			// rate and the recipe is not yet unlocked. The secret whose Parameter is "Kimono" must
			// exist in that place's list.
			if (GameManager.Instance.GetCluesFound (orientingVillage) >= story.SuccessRate && !campaignSave.UnlockedRecipes.Contains ("Kimono")) {
				GameManager.Instance.AddRecipeUnlocked ("Kimono");
			}
		}
	}

	/// <summary>
	/// Instantiates the character prototype by name and rebuilds race, class, skills, equipment and
	/// stats from the model. The result must be a PlayerCharacter for the sprite update.
	/// </summary>
	static Character CharacterFromCharacterModel (SaveData.Character cM)
	{
		Character proto = GameLibrary.Instance.GetPlayerByName (cM.CharacterName);
		GameObject characterGO = (GameObject)Instantiate (proto.gameObject);
		characterGO.name = proto.name;
		Character c = characterGO.GetComponent<Character> ();
		c.characterRace = GameLibrary.Instance.GetRaceByName (cM.RaceName);
		c.characterClass = GameLibrary.Instance.GetClassByName (cM.ClassName);
		c.Level = cM.Level;
		c.skills = new List<Skill> ();
		// One skill object is created per class skill, in class order, and parented to the
		// character. Passive skills with a condition get their own condition copy, which is added
		// to the critical conditions.
		foreach (Skill protoSK in c.characterClass.skills) {
			GameObject skillGO = (GameObject)Instantiate (protoSK.gameObject);
			Skill sk = skillGO.GetComponent<Skill> ();
			skillGO.transform.parent = c.transform;
			c.skills.Add (sk);
			sk.caster = c;
			skillGO.name = protoSK.name;

			if (sk.IsPassive && sk.condition != null) {
				sk.condition = Instantiate (sk.condition) as Condition;
				sk.condition.gameObject.transform.parent = c.transform;
				sk.condition.skill = sk;
				c.criticalConditions.Add (sk.condition);
			}
		}
		// Saved levels are applied by index, so saving and loading must both follow the class
		// skill order. More saved levels than class skills make the indexer throw.
		if (cM.SkillLevels != null) {
			int i = 0;
			foreach (int lvl in cM.SkillLevels) {
				c.skills [i].level = lvl;
				i++;
			}
		}
		// Equipment is initialized before any item is equipped. Trinkets are equipped first, then
		// weapons, then armor.
		c.Equipment.Init (c);
		EquipItemsInList (c, cM.Trinkets);
		EquipItemsInList (c, cM.Weapons);
		EquipItemsInList (c, cM.Armor);

		// Current HP and MP start equal to their saved targets.
		c.hpTarget = cM.Health;
		c.hp = c.hpTarget;
		c.mpTarget = cM.Energy;
		c.mp = c.mpTarget;
		c.experience = cM.XP;
		c.isDead = cM.IsDead;
		c.Position = cM.Position;

		(c as PlayerCharacter).UpdateSprites ();
		return c;
	}

	static void EquipItemsInList (Character c, List<SaveData.Item> items)
	{
		foreach (SaveData.Item i in items) {
			Item item = ItemModelToItem (i);
			if(item!=null)
				c.Equipment.EquipItem (item);
		}
	}

	/// <summary>
	/// Clears dict and refills it from the models, skipping unknown items and counts of zero or
	/// less. A negative maxItems means no limit; otherwise entries after the first maxItems go to
	/// afterLimitDict.
	/// </summary>
	void ReplaceItemDictWithItemModelList (Dictionary<Item, int> dict, List<SaveData.Item> list, int maxItems = -1, Dictionary<Item, int> afterLimitDict = null)
	{
		dict.Clear ();
		foreach (var itemModel in list) {
			// Each entry has its own try, so one bad entry, such as a key already in the
			// dictionary, is logged and skipped while the rest still load.
			try
			{
				int count;
				Item i = ItemModelToItem (itemModel, out count);
				if (i != null && count > 0) {
					if (dict.Count < maxItems || maxItems < 0) {
						dict.Add (i, count);
					} else {
						afterLimitDict.Add (i, count);
					}
				}
			}
			catch(Exception e){
				Debug.LogError (e);
			}
		}
	}

	/// <summary>
	/// Waits half a second and then for any background change to finish. The menu opens only if the
	/// master is still available.
	/// </summary>
	IEnumerator OpenMasterMenuDelayed ()
	{
		yield return new WaitForSeconds (0.5F);
		while (DrawBackground.ChangingBackground) {
			yield return null;
		}

		if (MasterManager.Instance.IsAvailable) {
			ScreenHelper.Instance.Trigger (PanelStates.DungeonMasterMenu);
		}
	}

	public IEnumerator OpenCreditsDelayed ()
	{
		yield return new WaitForSeconds (0.5F);
		while (DrawBackground.ChangingBackground) {
			yield return null;
		}

		if (MasterManager.Instance.IsAvailable) {
			ScreenHelper.Instance.Trigger (PanelStates.Credits);
		}
	}

	public bool HasMagazineContentBeenProvisioned(string id)
	{
		// Returns true while no campaign is loaded, so content counts as provisioned until a
		// campaign exists.
		return campaignSave == null || campaignSave.MagazineContentProvisioned.Contains(id);
	}

	public void SetMagazineContentProvisioned(string id)
	{
		// Adds the id once. The change reaches disk only with the next campaign write.
		if(!campaignSave.MagazineContentProvisioned.Contains(id))
			campaignSave.MagazineContentProvisioned.Add(id);
	}

	private IEnumerator ShouldSaveToDiskChecker()
	{
		while (true)
		{
			// Writes wait until the end of the frame, so several save requests in one frame
			// produce a single write.
			yield return new WaitForEndOfFrame();

			/*
			 * Normally we wouldn't have to try-catch this -- in most if not all cases
			 * it's better to let the exception be thrown.
			 * 
			 * In this case, however, we want the saving to continue running; we don't
			 * want an error in saving to prevent gameplay (and subsequent saving) from
			 * continuing, so we just sweep it under the rug.
			 */
			try {
				// The campaign is written before the shared save. If the campaign write throws,
				// the shared write is skipped this frame and both are retried on the next.
				if (shouldSaveCampaign) {
					ReallySaveCampaignToDisk ();
				}

				if (shouldSaveShared) {
					ReallySaveSharedToDisk ();
				}
			} catch (Exception) {
			}
		}
	}

	/// <summary>
	/// Normally only marks the shared save dirty. forceImmediate writes it at once and clears the
	/// flag.
	/// </summary>
	public void SaveSharedToDisk(bool forceImmediate = false)
	{
		shouldSaveShared = true;
		if (forceImmediate) {
			ReallySaveSharedToDisk ();
		}
	}

	public void SaveCampaignToDisk(bool forceImmediate = false)
	{
		shouldSaveCampaign = true;
		if (forceImmediate) {
			ReallySaveCampaignToDisk ();
		}
	}

	void ReallySaveSharedToDisk()
	{
		// The flag is cleared only after SaveToDisk returns, so a throwing write keeps the request
		// pending.
		FileFunctions.SaveToDisk(sharedSave);
		shouldSaveShared = false;
		SaveHasChanged = true;
	}

	void ReallySaveCampaignToDisk ()
	{
		// A write without a loaded campaign does nothing and leaves the dirty flag set.
		if (campaignSave != null)
		{
			FileFunctions.SaveToDisk(campaignSave);
			shouldSaveCampaign = false;
			SaveHasChanged = true;
		}
	}

	/// <summary>
	/// Counts slot entries in the shared save's name map. It needs sharedSave to be set.
	/// </summary>
	public bool HasSaves()
	{
		return sharedSave.SaveGameNames.Count > 0;
	}

	public bool HasShownTutorial
	{
		get { return sharedSave.HasShownTutorial; }
		set { sharedSave.HasShownTutorial = value; }
	}

	public bool HasSaveWithIndex (int index)
	{
		return sharedSave.SaveGameNames.ContainsKey (index);
	}

	/// <summary>
	/// Returns null for a slot with no mapped file name. Read errors pass to the caller, which
	/// CreateNewSave catches.
	/// </summary>
	public SaveData.Campaign GetCampaignSave(int index)
	{
		// See if we have that save
		if (HasSaveWithIndex (index) == false)
			return null;

		// Get the file name
		string filename = sharedSave.SaveGameNames [index];

		return FileFunctions.ReadFromFile<SaveData.Campaign>(filename);
	}

	public void DeleteSave(int index)
	{
		// Get the filename and delete the file
		string filename;
		// The file is deleted before its mapping is removed. The shared save is not written here.
		if (sharedSave.SaveGameNames.TryGetValue (index, out filename)) {
			FileFunctions.DeleteFile (filename);
			sharedSave.SaveGameNames.Remove (index);
		}
	}

	/// <summary>
	/// Returns false and leaves campaignSave unchanged when the slot already holds a readable save.
	/// A slot whose file fails to read is treated as empty, so index 2 gets a new "slot-2.sav"
	/// written over it.
	/// </summary>
	public bool CreateNewSave(int index)
	{
		SaveData.Campaign save = null;
		try {
			save = GetCampaignSave (index);
		}
		catch (Exception e) {
			Debug.LogError (e.ToString ());
		}
		if (save == null) {
			string filename = string.Format (SaveNameFormat, index);
			save = SaveData.Campaign.Create (filename, index);
			FileFunctions.SaveToDisk (save);
			campaignSave = save;
			// The new slot is added to the shared map but not written to disk here; an existing
			// mapping for the index is replaced.
			sharedSave.SaveGameNames [index] = filename;
			return true;
		}
		return false;
	}

	internal void UnloadSave()
	{
		campaignSave = null;
	}

	void OnApplicationPause()
	{
		// Pausing writes both saves at once, the same as quitting.
		OnApplicationQuit ();
	}

	void OnApplicationQuit()
	{
		// Save the current (if present) on quit, to avoid loosing data
		ReallySaveCampaignToDisk();
		ReallySaveSharedToDisk ();
	}

	public void SaveKeybinds()
	{
		// Rebuilds the hotkey list from the current inputs, with enums stored as ints. It does not
		// queue a disk write.
		SaveManager.Instance.SharedSave.Hotkeys.Clear ();
		foreach (var input in JalririaInputManager.Instance.GetInputs(JalririaInputManager.InputCategory.Undefined))
		{
			SaveData.General.InputKey key = new SaveData.General.InputKey ();
			key.Type = (int)input.Type;
			key.Key = (int)input.Key;
			key.ControllerInput = (int)input.ControllerInput;
			key.Hold = input.Hold;
			key.Category = (int)input.Category;
			key.Event = input.Event;

			SaveManager.Instance.SharedSave.Hotkeys.Add (key);
		}
	}

	public void ReplaceSaves(SaveFileCollection collection)
	{
		//Delete also the old collection
		var saveKeys = sharedSave.SaveGameNames.Keys;
		// The keys are copied into a list first because DeleteSave removes entries from the same
		// dictionary, and removing while enumerating it would throw.
		List<int> keys = new List<int>(saveKeys);
		foreach(int key in keys)
		{
			DeleteSave(key);
		}

		//Replace the save
		sharedSave = collection.general;
		SaveSharedToDisk (true);
		foreach (SaveData.Campaign campaign in collection.campaigns)
		{
			FileFunctions.SaveToDisk(campaign);
		}
	}

	/// <summary>
	/// Pairs a shared save with the campaign saves read alongside it, for PrintDatapaths to hand to
	/// ReplaceSaves.
	/// </summary>
	public class SaveFileCollection
	{
		public SaveData.General general;
		public List<SaveData.Campaign> campaigns;
	}
}
