/*
 * Runs the game session as a single MonoBehaviour exposed through the static Instance. It holds
 * the party keyed by chair index, the tavern roster, item inventory and stash counts, the current
 * place, quest and secret encounter, and the gold kept in the shared save. Awake sets up the
 * instance, platform services and the monster manager. Start creates the party collections and
 * loads the throne room, so party lookups need Start to have run. Many mutating methods write
 * straight into SaveManager's campaign or shared save, call a save method and raise the static
 * PlaceChanged, GoldChanged or PartyChanged events; ExitGame and SkipIntro tear session state back
 * down to the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SaveData;
using System;
using ICSharpCode.SharpZipLib.Zip;
using GooglePlayGames;
using Steamworks;

public class GameManager : MonoBehaviour {

	public int PlaceTravelCost = 5;

	/// <summary>
	/// Assigned in Awake, so Instance stays null until this component's Awake runs; other scripts
	/// reading it from their own Awake depend on script execution order.
	/// </summary>
	private static GameManager _instance;
    /// <summary>
    /// Set true by the first InitEveryplay call; later calls use it to skip registering the
    /// Everyplay handlers again.
    /// </summary>
    public bool isEveryplaySupported { get; private set; }
    /// <summary>
    /// Toggled by the handlers for the Everyplay RecordingStarted and RecordingStopped events, so
    /// it mirrors the plugin's state.
    /// </summary>
    public bool isEveryplayRecording { get; private set; }
    /// <summary>
    /// Filled in Awake from the Android SDK_INT value by GetSDKLevel.
    /// </summary>
    public int androidOSVersion { get; private set; }

	#region billing
	private BillingListener billingListener;
	#endregion // billing

	#region events
	/// <summary>
	/// Each event starts with an empty delegate, so raising it with no subscribers does not throw a
	/// NullReferenceException.
	/// </summary>
	public static event Action<Place> PlaceChanged = delegate{};
	public static event Action<int> GoldChanged = delegate{};
	public static event Action PartyChanged = delegate{};
	#endregion //events

	#region instance vars
	public Place placeGO;
	public Campaign currentCampaign;
	public SecretEncounter currentSecretEncounter;
	public float dmgRange;
	public float experienceOnQuests;
	/// <summary>
	/// Seated party keyed by chair index; the key is also the index into Chairs and the Position
	/// given to the character. It is created in Start, so it is null before then.
	/// </summary>
	public Dictionary<int, Character> players;
    /// <summary>
    /// Characters outside the party, kept with inactive GameObjects; list order is the index that
    /// AddCharacterToGroup and RemoveCharacterFromGroup use.
    /// </summary>
    public List<Character> tavernPlayers;
    [SerializeField]
	List<Transform> _chairs;
	/// <summary>
	/// Non-null only while the CutScene wrapper runs it; IsInCutScene and IsInStartCutScene read
	/// this.
	/// </summary>
	IEnumerator _cutScene;
	GameObject _panelMenu;
	string _place;
	Quest currentQuest;
	public Transform InstantiatedContainer;
	public UISprite fadeToBlack;
	/// <summary>
	/// Handle for the pending one-second restart scheduled in RecordingStopped, kept so that a new
	/// close event stops the previous restart first.
	/// </summary>
	Coroutine startRecordingCoroutine;
	/// <summary>
	/// Static copy of the last value passed to EnableInput; it starts false until Awake enables
	/// input.
	/// </summary>
	public static bool InputEnabled { get; private set; }
	/// <summary>
	/// Set when AddItemToInventory shows the inventory-full alert or reuses one already open.
	/// </summary>
	public PopupAlert InventoryFullPopup;
	/// <summary>
	/// Highlight objects for the attack, consumable and flee buttons; the Highlight coroutines wait
	/// for these to become null, and DestroyTutorialButtonHighlights destroys them.
	/// </summary>
	GameObject haFxgo = null;
	GameObject hcFxgo = null;
	GameObject heFxgo = null;
	#endregion //instance vars

	public int PlaceVariationVisitRequirement = 5;

	/// <summary>
	/// Maps each item to its count. InventoryFull compares the number of distinct keys with
	/// PartyInventory.numSlots, so adding more of a held item never uses a new slot.
	/// </summary>
	public Dictionary<Item, int> itemInventory = new Dictionary<Item, int>();
	/// <summary>
	/// Overflow storage with no slot limit; AddItemToInventory sends new item kinds here once the
	/// inventory is full.
	/// </summary>
	public Dictionary<Item, int> itemStash = new Dictionary<Item, int>();
	public MonsterManager monsterManager = new MonsterManager();

	/// <summary>
	/// Returns early when the state is unchanged, and refuses to disable input while the panel
	/// state is TravelMode; because of the &amp;&amp; order, ScreenHelper is only consulted when
	/// disabling. Only the first registered UICamera is toggled.
	/// </summary>
	public static void EnableInput(bool enabled) {
		if (InputEnabled == enabled || (!enabled && ScreenHelper.Instance.CurrentPanelState == PanelStates.TravelMode))
			return;
		InputEnabled = enabled;
		if (UICamera.list.size > 0)
			UICamera.list[0].SetInputEnabled(enabled);
	}

	/// <summary>
	/// Reads the static int field android.os.Build.VERSION.SDK_INT (JNI signature "I") through JNI;
	/// Awake calls it on every start.
	/// </summary>
	void GetSDKLevel() {
		IntPtr actClass = AndroidJNI.FindClass("android.os.Build$VERSION");
		IntPtr field    = AndroidJNI.GetStaticFieldID(actClass, "SDK_INT", "I");
		int    sdk      = AndroidJNI.GetStaticIntField(actClass, field);
		this.androidOSVersion = sdk;
	}

	/// <summary>
	/// Chooses between players and monsters in proportion to their counts. With 3 players alive and
	/// 2 monsters open to attack, Range(0, 5) yields 0 to 4: 0 to 2 (three chances in five) pick a
	/// random alive player, 3 or 4 pick a random monster that passes the same filter. The roll only
	/// picks the side, and a second random pick chooses the character.
	/// </summary>
	public Character GetRandomTarget(bool allowBackRow)
	{
		int rand = UnityEngine.Random.Range (0, PlayersAlive () + (allowBackRow?monsterManager.MonstersAlive:monsterManager.GetOpenToAttackCount()));
		if (rand < PlayersAlive ())
			return GetAlivePlayers ().GetRandomItem ();
		else
			return monsterManager.GetAllMonsters (false).FindRandomItem (x => allowBackRow || monsterManager.IsOpenToAttack (x.Position));
	}

	/// <summary>
	/// True while the initial quest is not completed and no quest is current. It reads the campaign
	/// save, so a campaign must be loaded. CreateResetNewPlayer uses it to decide between seating a
	/// character and sending it to the tavern.
	/// </summary>
	public bool FormingInitialParty
	{
		get{
			return !isInitialQuestCompleted () && CurrentQuest == null;
		}
	}

    public float GetMonsterPowerLevel() {
        return GetPowerLevelFor(monsterManager.GetAllMonsters(false));
    }

    public float GetPartyPowerLevel() {
        return GetPowerLevelFor(GetAlivePlayers());
    }

    /// <summary>
    /// Plain sum of PowerLevel; an empty list gives 0.
    /// </summary>
    private float GetPowerLevelFor(List<Character> characters) {
        float powerLevel = 0f;
        foreach (Character character in characters) {
            powerLevel += character.PowerLevel;
        }
        return powerLevel;
    }

    /// <summary>
    /// With no live monsters there is nothing to rate, so 0 is returned before any power is summed.
    /// </summary>
    public float GetBattleDifficulty() {
        int monsterCount = monsterManager.MonstersAlive;

        if (monsterCount == 0) {
            return 0f;
        }

        float movePwr = GetMonsterPowerLevel();
        float partyPwr = GetPartyPowerLevel();

        return GetBattleDifficulty(movePwr, partyPwr, monsterCount);
    }

    /// <summary>
    /// Both powers are divided by 10 together until neither exceeds 10000, which keeps their ratio
    /// but keeps the squares small. The squared ratio is clamped between 0.05 per monster and 2,
    /// then halved. Example: monster 30000 and party 20000 become 3000 and 2000, the squared ratio
    /// is 2.25, it is clamped to 2, and the result is 1. Monster 100, party 1000 and 3 monsters
    /// give 0.01, raised to 0.15, and the result is 0.075.
    /// </summary>
    public float GetBattleDifficulty(float monsterPower, float partyPower, int monsters) {
        while (monsterPower > 10000f || partyPower > 10000f){
            monsterPower *= 0.1f;
            partyPower *= 0.1f;
        }
        float difficulty = (monsterPower * monsterPower) / (partyPower * partyPower);
        difficulty = Mathf.Clamp(difficulty, 0.05f * monsters, 2f);
        return difficulty * 0.5f;
    }

    /// <summary>
    /// Reads and writes the active state of the master panel under Panel-Scene. ExitGame copies it
    /// into the campaign save and then sets it back to true.
    /// </summary>
    public bool IsMasterEnabled {
        get { return ScreenHelper.Instance.GetScreen("Panel-Scene").GetComponent<SceneSubPanels>().masterPanel.gameObject.activeSelf; }
        set { ScreenHelper.Instance.GetScreen("Panel-Scene").GetComponent<SceneSubPanels>().masterPanel.gameObject.SetActive(value); }
    }

	/// <summary>
	/// The highest party level plus 5, plus every ShopLevelBonus across both party and tavern. A
	/// top level of 4 with no bonuses gives 9; one character with a bonus of 2 raises it to 11.
	/// </summary>
	public int MaxShopItemLevel
	{
		get
		{
			int val = topLevel + 5;
			foreach (Character allPlayer in allPlayers)
				val += allPlayer.ShopLevelBonus;
			return val;
		}
	}



    /// <summary>
    /// Sums the float bonuses of the seated party, then truncates with the int cast, so 1.6 plus
    /// 0.9 gives 2.
    /// </summary>
    public int BestiaryXpBonus {
        get {
            float sum = 0f;
            foreach (Character c in players.Values)
                sum += c.BestiaryXpBonus;
            return (int)sum;
        }
    }

	public bool IsInCutScene
	{
		get{ return _cutScene != null; }
	}

    /// <summary>
    /// A cut scene with no quest set, as during the new-game intro, because CreateNewGameRoutine
    /// sets CurrentQuest to null before playing it.
    /// </summary>
    public bool IsInStartCutScene {
        get {
            return (_cutScene != null && currentQuest == null);
        }
    }

	/// <summary>
	/// Matches the tutorial quest by name alone, whether or not it is mid-scene; IsInTutorial adds
	/// the AllowQuestProceed == false check.
	/// </summary>
	public bool IsReallyInTutorial
	{
		get {
			return currentQuest != null && currentQuest.name == "C1MQ00_Slay";
		}	
	}

	public bool IsInTutorial
	{
		get {
			return currentQuest != null && currentQuest.AllowQuestProceed == false && currentQuest.name == "C1MQ00_Slay";
		}	
	}

    /// <summary>
    /// True while the current quest holds the player back through AllowQuestProceed == false.
    /// </summary>
    public bool IsInQuestCutscene {
        get {
            return currentQuest != null && currentQuest.AllowQuestProceed == false;
        }
    }

    public bool IsCampaignLoaded {
        get { return SaveManager.Instance.CampaignSave != null; }
    }

	public bool IsEpicMountUnlocked
	{
		get {
			return false;
		}
	}

	public bool IsDDELocationUnlocked
	{
		get {
			return false;
		}
	}


	/// <summary>
	/// Each expansion is gated on a magazine content id being in the shared save's unlocked list,
	/// which UnlockExpansion and AddMagazineContentUnlocked fill.
	/// </summary>
	public bool IsExpansion1Unlocked
    {
        get
        {
            return IsMagazineContentUnlocked("Mag2_Article1");
        }
    }

	public bool IsExpansion2Unlocked
	{
		get 
		{
			return IsMagazineContentUnlocked("Mag3_Article1");
		}
	}

	public bool IsExpansion3Unlocked
	{
		get 
		{
			return IsMagazineContentUnlocked("Mag4_Article1");
		}
	}


    public static GameManager Instance {
        get { return _instance; }
    }

	/// <summary>
	/// Integer mean of party levels, rounded down: levels 3 and 4 give 3. An empty party gives 1
	/// instead of dividing by zero. The foreach casts each value to PlayerCharacter, so the party
	/// must hold only that type.
	/// </summary>
	public int levelAvg
	{
		get {
			var level = 0;
			foreach (PlayerCharacter player in players.Values)
				level += player.Level;
			level = players.Count > 0 ? level / players.Count : 1;

			return level;
		}
	}

	/// <summary>
	/// Starts at 1, so an empty party, or one whose levels are all below 1, reports 1.
	/// </summary>
	public int topLevel
	{
		get {
			var level = 1;
			foreach (Character player in players.Values)
				if (player.Level > level)
					level = player.Level;

			return level;
		}		
	}

	/// <summary>
	/// The visit is recorded before the same-place check, so re-entering the current place still
	/// counts as a visit. Without forceChange, a request for the current place stops there, so
	/// repeated throne-room calls in ExitGame do nothing after the first.
	/// </summary>
	public void ChangePlace(string place, bool changeMusic = true, bool forceChange = false) {
		AddPlaceVisited(place);
		if (_place == place && !forceChange)
			return;

		_place = place;
		if (placeGO != null)
			Destroy(placeGO.gameObject);
		// The old place object is destroyed and a fresh copy is instantiated from the library
		// prefab. It is renamed to the place id because UpdateCluesFound and GetCluesFound key on
		// the Place object's name.
		placeGO = (Instantiate(GameLibrary.Instance.GetPlace(_place, true).gameObject) as GameObject).GetComponent<Place>();
		placeGO.name = _place;

		if (SaveManager.Instance.CampaignSave != null)
		{
			// Moving to a place without a Dungeon component clears the saved current dungeon, and
			// the new place is written to disk at once.
			if (placeGO.GetComponent<Dungeon>() == null)
				SaveManager.Instance.CampaignSave.CurrentDungeon = null;
			SaveManager.Instance.CampaignSave.Place = _place;
			SaveManager.Instance.SaveCampaignToDisk(false);
		}

		if (IsCampaignLoaded) {
			if (changeMusic) {
				MediaLibrary.Instance.PlayMusicFromPlace();
			}
		}
		// Listeners get the new Place object after the save and the music update.
		PlaceChanged(placeGO);
	}

	/// <summary>
	/// Moves a tavern character into the party. A tavern index out of range or an occupied chair
	/// does nothing, and a full party shows an alert instead. A negative chairIndex asks Helper for
	/// the first empty chair, and a negative answer from that also does nothing.
	/// </summary>
	public void AddCharacterToGroup(int chairIndex, int tavernIndex)
	{
		if (tavernPlayers.Count <= tavernIndex)
			return;
		if (players.Count >= Constants.MaxPlayerCharacters)
		{
			Popup.AlertOptions alertOptions = new Popup.AlertOptions();
			PopupAlert.Show (alertOptions.Title (Language.Get ("Tavern_Max_Title", "Interface")).Message (Language.Get ("Tavern_Max", "Interface")));
			return;
		}
		if (chairIndex < 0)
			chairIndex = Helper.GetFirstEmptyChair ();
		
		if (chairIndex < 0 || players.ContainsKey (chairIndex))
			return;
		
		// The as cast gives null for anything that is not a PlayerCharacter, so entries moved here
		// are expected to be player characters.
		PlayerCharacter player = tavernPlayers[tavernIndex] as PlayerCharacter;
		
		// The character leaves the tavern list before being seated, so later tavern indexes shift
		// down by one.
		tavernPlayers.RemoveAt(tavernIndex);
		player.gameObject.SetActive (true);
		player.Position = chairIndex;
		player.UpdateSprites ();
		players.Add(chairIndex, player);
		PartyChanged();
		// Learned permanent skills (level above 0) get their visual effect created again,
		// mirroring RemoveCharacterFromGroup, which removes these effects.
		foreach (Skill skill in player.skills)
		{
			if (skill.PermanentEffect && skill.level > 0)
				skill.CreatePermanentVisualEffect ();
		}
	}

	/// <summary>
	/// Reverse of AddCharacterToGroup. The chair must be occupied, because the dictionary indexer
	/// throws KeyNotFoundException otherwise. tavernIndex may range from 0 to the tavern count, as
	/// List.Insert requires.
	/// </summary>
	public void RemoveCharacterFromGroup(int chairIndex, int tavernIndex)
	{
		Character player = players[chairIndex];
		player.gameObject.SetActive (false);
		tavernPlayers.Insert (tavernIndex,player);
		players.Remove(chairIndex);
		PartyChanged();
		foreach (Skill skill in player.skills)
		{
			if (skill.PermanentEffect && skill.level > 0)
				skill.RemovePermanentVisualEffect ();
		}
	}

	public string Place {
		get {
			return _place;
		}
	}

	/// <summary>
	/// Assigning a new non-null quest destroys the previous quest's GameObject. Assigning null only
	/// drops the reference and leaves that object alive; ExitGame destroys CurrentQuest itself.
	/// </summary>
	public Quest CurrentQuest
	{
		get {
			return currentQuest;
		}
		set {
			if(currentQuest != null && value != null) {
				Destroy(currentQuest.gameObject);
			}
			currentQuest = value;
		}
	}

	/// <summary>
	/// Set by AddPlaceVisited: true when the last recorded place had not been visited before in
	/// this campaign.
	/// </summary>
	public bool FirstVisit { get; set; }

    /// <summary>
    /// Builds a new list on each call, party first and then tavern, so changing it does not change
    /// either source.
    /// </summary>
    public List<Character> allPlayers {
		get {
			List<Character> temp = new List<Character>(players.Values);
			temp.AddRange(tavernPlayers);
			return temp;
		}
	}

	/// <summary>
	/// Alive, unfeared players with the highest aggro first. List.Sort is unstable, so ties may
	/// come back in any order.
	/// </summary>
	public List<Character> GetPlayersByThreat()
	{
		List<Character> t = new List<Character>();
		t = GetAlivePlayers();
		t.Sort((c1, c2) => c2.aggro - c1.aggro);

		return t;
	}

	/// <summary>
	/// Same filter as GetPlayersByThreat, sorted by highest initiative first.
	/// </summary>
	public List<Character> GetPlayersByInitiative()
	{
		List<Character> t = new List<Character>();
		t = GetAlivePlayers();

		t.Sort((c1, c2) => c2.initiative - c1.initiative);
		return t;
	}

	/// <summary>
	/// Needs at least one alive, unfeared player, because t[0] on an empty list throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public Character GetPlayerWithHighestHP()
	{
		List<Character> t = new List<Character>();
		t = GetAlivePlayers();
		t.Sort((c1, c2) => c2.hp - c1.hp);
		return t[0];
	}

	/// <summary>
	/// Scans only the direct children of Panel-Scene and keeps those whose lower-cased name
	/// contains "chair", in hierarchy order; chair indexes refer to that order. Once chairs are
	/// found the list is reused, but if none are found the scan repeats on every access.
	/// </summary>
	public List<Transform> Chairs
	{
		get {
			if (_chairs.Count == 0)
			{
				Transform t = ScreenHelper.Instance.GetScreen("Panel-Scene").transform;
				foreach (Transform transform in t)
				{
					if (transform.name.ToLower().Contains("chair"))
						_chairs.Add(transform);
				}
			}
			return _chairs;
		}
	}

	/// <summary>
	/// Returns null for a character who is not seated, such as a tavern member.
	/// </summary>
	public Transform GetCharacterChair(Character character)
	{
		foreach (KeyValuePair<int, Character> player in players)
		{
			if (player.Value == character)
				return Chairs[player.Key];
		}
		return null;
	}

	/// <summary>
	/// Uses five chairs when five players are allowed and two otherwise; the count feeds the modulo
	/// rule in EnableChairs.
	/// </summary>
	public void EnableAvailableChairs(bool animate = false) {
        int enableCount = 5;
        if (!MasterManager.Instance.canHave5Players) {
            enableCount = 2;
        }
		StartCoroutine(EnableChairs(enableCount,animate));
	}

	/// <summary>
	/// A chair is on unless its index is a multiple of count, with index 0 treated as 2. With count
	/// 5, indexes 0 to 4 all stay on and only 5 would be off. With count 2, chairs 0 (as 2), 2 and
	/// 4 are off, and 1 and 3 are on. Chairs already in the wanted state are skipped. When animate
	/// is set, each newly shown chair's Reveal finishes before the next chair is checked.
	/// </summary>
	public IEnumerator EnableChairs(int count, bool animate)
	{
		for (int i = 0; i < Chairs.Count; i++)
		{
            bool enabled = !(((i != 0 ? i : 2) % count) == 0);
			GameObject chair = Chairs[i].gameObject;
			if (chair.activeSelf == enabled) continue;
			NGUITools.SetActive(chair, enabled);
			if (enabled) {
				if (animate) yield return StartCoroutine(chair.GetComponent<ChairHelper>().Reveal());
			}
		}
		// Colliders are turned on only after the chairs are active, because SetChairColliders only
		// reaches colliders on active objects.
		SetChairColliders (true);
	}

	public bool IsPC
	{
		get {
			return false;
		}
	}

	/// <summary>
	/// EnableInput is static and, when enabling, skips the panel-state check, so it only needs
	/// UICamera at this point.
	/// </summary>
	void Awake() {
		gameObject.AddComponent<CutsceneManager>();
        GetSDKLevel();
        this.isEveryplayRecording = false;
        this.isEveryplaySupported = false;

		_instance = this;
		EnableInput(true);
		KoPP2Achievements.Init();
		monsterManager.Initialize();
		monsterManager.Reset();
		// Multi-touch is turned off on the main camera's UICamera, so Camera.main must carry that
		// component when Awake runs.
		Camera.main.GetComponent<UICamera>().allowMultiTouch = false;

		JalririaResolutionChange.ResolutionChanged.Listen(()=>{
		});

		/* Billing Start */
		billingListener = new BillingListener();
		// Billing and Google Play Games are set up on every start, whether or not a campaign
		// exists.
		Unibiller.Initialise(null);
		PlayGamesPlatform.Activate();
		/* Billing End */

        if(SaveManager.Instance.SharedSave.UseEveryPlay){
            // Everyplay is set up only when the shared save opts in, so SaveManager must be ready
            // before this Awake.
            this.InitEveryplay();
        }
        FlurryWrapper.startSession("YOUR_FLURRY_API_KEY");
        InitUpsight();

		// Chair colliders start off; SkipIntro and EnableChairs turn them on later.
		SetChairColliders (false);
	}

	/// <summary>
	/// Initializes the Upsight SDK and registers for push notifications; Awake calls it once.
	/// </summary>
	private static void InitUpsight()
	{
		Upsight.init("YOUR_UPSIGHT_APP_TOKEN", "YOUR_UPSIGHT_APP_SECRET", "YOUR_GCM_SENDER_ID");
		Upsight.registerForPushNotifications ();
	}

	/// <summary>
	/// The first call registers four Everyplay handlers, limits recordings to 5 minutes at 30 fps,
	/// skips single-core devices, initializes the plugin and marks it supported. Later calls only
	/// start a recording if none is running, so the handlers are never added twice.
	/// </summary>
	public void InitEveryplay(){
		if (this.isEveryplaySupported) {
            if(!Everyplay.IsRecording())
                Everyplay.StartRecording();
            return;
        }
		Everyplay.SetDisableSingleCoreDevices(true);
		Everyplay.SetMaxRecordingMinutesLength(5);
		Everyplay.SetTargetFPS(30);
		// WasClosed goes to RecordingStopped, which schedules a restart, while the
		// RecordingStopped event goes to Stopped, which only clears the recording flag.
		Everyplay.ReadyForRecording += this.ReadyToRecord;
		Everyplay.WasClosed +=this.RecordingStopped;
		Everyplay.RecordingStarted +=this.Recording;
		Everyplay.RecordingStopped +=this.Stopped;

		Everyplay.Initialize();
		this.isEveryplaySupported = true;
        if(!Everyplay.IsRecording())
            Everyplay.StartRecording();

        // StartRecording may not take effect at once, so TryToStartRecording repeats it each frame
        // until the plugin reports recording.
        StartCoroutine (TryToStartRecording ());
	}

    /// <summary>
    /// Calls StartRecording once per frame until IsRecording is true, with no limit on the number
    /// of attempts.
    /// </summary>
    private IEnumerator TryToStartRecording() {
        while (!Everyplay.IsRecording()) {
            Everyplay.StartRecording();
            yield return null;
        }
    }

	private void Recording(){
		this.isEveryplayRecording = true;
    }

	private void Stopped(){
		this.isEveryplayRecording = false;
    }

	/// <summary>
	/// Starts recording once the plugin is ready, unless it is already recording or the shared save
	/// has opted out.
	/// </summary>
	private void ReadyToRecord(bool enabled)
	{
		Debug.Log("ReadyForRecording()="+enabled);
		if (enabled && !Everyplay.IsRecording() && SaveManager.Instance.SharedSave.UseEveryPlay) 
		{
				Everyplay.StartRecording ();
		}
    }

	/// <summary>
	/// Cancels any pending restart before scheduling a new one, so several close events within one
	/// second leave a single restart. After one second it starts recording again if the opt-in
	/// still holds.
	/// </summary>
	private void RecordingStopped()
	{
		Debug.Log("RecordingStopped()");
        if (startRecordingCoroutine != null) {
            StopCoroutine(startRecordingCoroutine);
            startRecordingCoroutine = null;
        }
        startRecordingCoroutine = this.DelayedAction(delegate {
			    if(!Everyplay.IsRecording() && SaveManager.Instance.SharedSave.UseEveryPlay)
				    Everyplay.StartRecording();
        }, 1f);
	}

    /// <summary>
    /// The party dictionary and the tavern list are created here rather than in Awake. With no
    /// campaign loaded, ChangePlace skips saving and the place music, so the menu music keeps
    /// playing.
    /// </summary>
    void Start() {
        players = new Dictionary<int, Character>();
        tavernPlayers = new List<Character>();
        MediaLibrary.Instance.PlayMenuMusic();
        ScreenHelper.Instance.Trigger(PanelStates.MainMenu);
        ChangePlace("Place_ThroneRoom", true, false);
        // If the daily challenge panel starts inactive, activating and then deactivating it lets
        // Unity run its Awake and OnEnable once while it stays hidden.
        var dailies = ScreenHelper.Instance.GetScreen("Panel-DailyChallenge");
        dailies.SetActive(true);
        dailies.SetActive(false);
		// The Steam overlay callback is created only when Steam has initialized; the field keeps
		// the callback object referenced for the life of this component.
		if (SteamManager.Initialized) {
			m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
		}
	}

	/// <summary>
	/// Runs the coroutine through the CutScene wrapper so IsInCutScene reports it.
	/// </summary>
	public void StartCutScene(IEnumerator cutSceneCoroutine) {
		StartCoroutine(CutScene(cutSceneCoroutine));
	}

	/// <summary>
	/// Waits for the inner coroutine to finish, then clears the marker and removes any tutorial
	/// button highlights.
	/// </summary>
	private IEnumerator CutScene(IEnumerator cutScene) {
		_cutScene = cutScene;
		yield return StartCoroutine(_cutScene);
		_cutScene = null;
		DestroyTutorialButtonHighlights();
	}

	/// <summary>
	/// Clears the marker right away, so IsInCutScene turns false even when no coroutine was
	/// running.
	/// </summary>
	public void StopCutScene() {
		if(_cutScene != null)
			StopCoroutine(_cutScene);
		_cutScene = null;
	}

	/// <summary>
	/// Adds amount to the gold in the shared save, floored at 0, saves it, and raises GoldChanged
	/// with the requested amount rather than the clamped change. With 3 gold and amount -10, gold
	/// becomes 0 and listeners receive -10. The sound plays on every call; the floating label only
	/// appears for a non-zero amount.
	/// </summary>
	public void GainGold(int amount, bool isCheat = false) {
		int currentGold = SaveManager.Instance.SharedSave.Gold;
		currentGold += amount;
		if (currentGold < 0)
			currentGold = 0;
		MediaLibrary.Instance.PlayGainGoldSound();
		if (amount != 0)
		{
			Vector3 pos = StatusBar.Instance.goldLabel.transform.position;
			pos += new Vector3(-0.19f, -0.3f);
			Vector3 floatTo = new Vector3(0, 0.5f);
			Helper.LabelEffect("+[icon_gold]" + amount, pos, 0f, floatTo, new Color (1, 0.9f, 0.4f));
		}
		SaveManager.Instance.SharedSave.Gold = currentGold;
		SaveManager.Instance.SaveSharedToDisk();
		GoldChanged(amount);

        if (isCheat) {
            return;
        }
	}

	/// <summary>
	/// Gold equal to cost counts as enough.
	/// </summary>
	public bool CanAfford(int cost) {
		return SaveManager.Instance.SharedSave.Gold >= cost;
	}

	/// <summary>
	/// Finds the magazine article whose first content entry equals expname, records its id in the
	/// shared save and marks it unlocked; an unknown name does nothing. Each article needs at least
	/// one content entry because content[0] is read. The shared save is not written to disk here.
	/// </summary>
	public void UnlockExpansion(string expname)
	{
		MagazineScreen script = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine");
		MagazineInfo.Article info = script.GetMagazines().Find(X => X.content[0] == expname);
		if (info != null) {
			Instance.AddMagazineContentUnlocked(info.id);
			info.Unlocked();
		}
	}

	/// <summary>
	/// Spending 0 succeeds without touching the save or raising events. Otherwise gold must cover
	/// amount: with 10 gold, amount 7 leaves 3 and raises GoldChanged(-7), while amount 11 returns
	/// false and changes nothing.
	/// </summary>
	public bool SpendGold(int amount) {
		if (amount == 0) return true;
		int currentGold = SaveManager.Instance.SharedSave.Gold;
		if (currentGold >= amount)
		{
			currentGold -= amount;
			MediaLibrary.Instance.PlaySpendGoldSound();
			Vector3 pos = Vector3.left * 0.19f + StatusBar.Instance.goldLabel.transform.position;
			if (amount != 0)
				Helper.LabelEffect ("-[icon_gold]" + amount, pos, 1.5f, new Vector3 (0f, -0.5f, 0f), new Color (0.8f, 0.7f, 0.2f));
			SaveManager.Instance.SharedSave.Gold = currentGold;
			SaveManager.Instance.SaveSharedToDisk();
			GoldChanged(-amount);
            StatsCenter.SpentGold(amount);

			return true;
		}
		return false;
	}

	/// <summary>
	/// Twice the level minus 5, never below 0: level 2 costs 0, level 3 costs 1, and level 10 costs
	/// 15.
	/// </summary>
	public int ResurectCost(int level)
	{
		return Mathf.Max (level * 2 - 5, 0);
	}

	/// <summary>
	/// True when any seated character can be raised, either because the gold covers their cost or
	/// because they have a passive cost reduction above 0. An empty party gives false.
	/// </summary>
	public bool HaveEnoughGoldToResurect()
	{
		bool enough = false;
		foreach (Character character in players.Values) {
			if (SaveManager.Instance.SharedSave.Gold >= ResurectCost (character.Level) || character.PassiveLessResurectCost() > 0f)
				enough = true;
		}
		return enough;
	}

	/// <summary>
	/// Needs a loaded campaign save; the new value is not written to disk here.
	/// </summary>
	public void IncreaseCampaignDuration(int amount)
	{
		SaveManager.Instance.CampaignSave.CampaingDuration += amount;
	}

	/// <summary>
	/// Counts seated characters that are neither dead nor feared. This is the same filter as
	/// GetAlivePlayers, so the count and the list in GetRandomTarget agree.
	/// </summary>
	public int PlayersAlive() {
		int alive = 0;
		foreach (PlayerCharacter player in players.Values) {
			if (!player.isDead && !player.isFeared)
				alive++;
		}
		return alive;
	}

	/// <summary>
	/// Feared characters count as under cover, and an empty party returns true.
	/// </summary>
	public bool EveryoneUnderCover() {
		bool everyoneUC = true;
		foreach (Character player in players.Values)
        {
			if (!player.underCover && !player.isFeared)
			{
				everyoneUC = false;
				break;
			}
		}
		return everyoneUC;
	}

	/// <summary>
	/// Each non-dead character receives amount divided by PlayersAlive, and that count leaves out
	/// feared characters. With 100 exp and three living characters, one of them feared, each of the
	/// three gets 100 / 2 = 50. Integer division drops any remainder.
	/// </summary>
	public void DistributeExp(int amount) {
		foreach (Character player in players.Values) {
			if(!player.isDead)
				player.GainExp(amount/PlayersAlive());
        }
		SaveManager.Instance.SaveCharacters();
	}

	/// <summary>
	/// Checks the keys of both inventory and stash.
	/// </summary>
	public bool PartyHasItem(Item item) {
		return itemInventory.ContainsKey(item) || itemStash.ContainsKey(item);
	}

	/// <summary>
	/// An item already held always fits, because adding it only raises a count.
	/// </summary>
	public bool CanAddItemToInventory(Item item)
	{
		if (itemInventory.ContainsKey(item))
			return true;
		return !InventoryFull;
	}

	/// <summary>
	/// Known items stack. A new kind goes into the inventory while slots remain, and otherwise into
	/// the stash with an alert.
	/// </summary>
	public void AddItemToInventory(Item item, int count = 1) {

		if (itemInventory.ContainsKey(item)) {
			itemInventory[item] = itemInventory[item] + count;
		} else {
			if (!InventoryFull) {
				itemInventory.Add (item, count);
			} else {
				AddItemToStash (item, count);
				// GameObject.Find sees only active objects, so an open alert is reused: if it is
				// the inventory-full alert, its text switches to the plural message instead of a
				// second popup opening.
				GameObject alert = GameObject.Find ("Panel-Alert(Clone)");
				if (alert == null) {
					// A count of 1 picks the singular message; a count of 2 or more picks the
					// plural.
					string text = count>=2?"Inventory_Full_SentToStashPlural_Text":"Inventory_Full_SentToStash_Text";
					InventoryFullPopup = PopupAlert.Show (new Popup.AlertOptions ().Title (Language.Get ("Inventory_Full_SentToStash_Title", "Interface")).Message (Language.Get (text, "Interface")));
				} else {
					PopupAlert pa = alert.GetComponent<PopupAlert> ();
					if (pa!=null && pa._titleLabel.text == Language.Get ("Inventory_Full_SentToStash_Title", "Interface")) {
						InventoryFullPopup = pa;
						pa._textLabel.text = Language.Get ("Inventory_Full_SentToStashPlural_Text", "Interface");
					}
				}
			}
		}
		// The current quest recounts its collectibles after every addition, including items sent
		// to the stash.
		if (CurrentQuest != null)
			CurrentQuest.UpdateCollectibleCount ();
		SaveManager.Instance.SaveItems();
    }

	/// <summary>
	/// When the item is the selected player's temporarily unequipped item, that temporary item is
	/// removed and the inventory is left alone. Otherwise one is taken off the stack, and the key
	/// is dropped when the count reaches 0. A missing item changes nothing, though the items are
	/// still saved.
	/// </summary>
	public void RemoveItemFromInventory(Item item)
	{
		if (MasterManager.Instance.playerSelectedGO != null && MasterManager.Instance.playerSelectedGO.Equipment.TempUnequippedItem == item)
		{
			MasterManager.Instance.playerSelectedGO.Equipment.RemoveTempItem();
		}
		else if (itemInventory.ContainsKey(item)) {
			itemInventory[item] = itemInventory[item] - 1;
			if (itemInventory[item] == 0) {
				itemInventory.Remove(item);
			}
		}
		SaveManager.Instance.SaveItems();
	}

    /// <summary>
    /// Compares the number of distinct item kinds, not the total quantity, with the slot count.
    /// </summary>
    public bool InventoryFull {
        get { return itemInventory.Count >= PartyInventory.numSlots; }
    }

    /// <summary>
    /// Slots left for new item kinds; stacking a held item does not reduce it.
    /// </summary>
    public int FreeInventorySlots {
        get { return PartyInventory.numSlots - itemInventory.Count; }
    }

	/// <summary>
	/// The stash has no limit; counts stack the same way as in the inventory, and items are saved
	/// after each change.
	/// </summary>
	public void AddItemToStash(Item item, int count = 1) {

		if (itemStash.ContainsKey(item)) {
			itemStash[item] = itemStash[item] + count;
		} else {
			itemStash.Add(item, count);
		}	
		SaveManager.Instance.SaveItems();
	}

	/// <summary>
	/// Takes one off the stack and drops the key when the count reaches 0; an unknown item only
	/// triggers a save.
	/// </summary>
	public void RemoveItemFromStash(Item item) {
		if (itemStash.ContainsKey(item)) {
			itemStash[item] = itemStash[item] - 1;
			if (itemStash[item] == 0) {
				itemStash.Remove(item);
			}
		}
		SaveManager.Instance.SaveItems();

	}

	/// <summary>
	/// Counts distinct usable kinds, not total uses: 5 potions of one kind count as 1.
	/// </summary>
	public int NumberOfUsableItems() {
		int count = 0;
		foreach (Item item in itemInventory.Keys) {
			if (item.ItemType != ItemType.Usable)
				continue;
			count++;
		}
		return count;
	}

	/// <summary>
	/// Counts by kind in the same way, but tests UsableOutsideBattle instead of the item type.
	/// </summary>
	public int NumberOfUsableItemsOutsideBattle()
	{
		int count = 0;
		foreach (Item item in itemInventory.Keys) {
			if (!item.UsableOutsideBattle)
				continue;
			count++;
		}
		return count;
	}

	/// <summary>
	/// Each flag is checked separately, so a combined DropType adds several item types. Charm drops
	/// also need a party or goodie bonus reported by GetCharmsAsItemDrops.
	/// </summary>
	public Item GetRandomRewardItem(DropType type, int maxItemLevel, bool includeUnique = false) {
		Item droppedItem = null;
		List<ItemType> validItemTypes = new List<ItemType>();
		if (DropTypeEnumHelper.HasFlag(type, DropType.Equipment)) {
			validItemTypes.Add(ItemType.Weapon);
			validItemTypes.Add(ItemType.Armor);
			validItemTypes.Add(ItemType.Shield);
		} if (DropTypeEnumHelper.HasFlag(type, DropType.Trinket)) {
			validItemTypes.Add(ItemType.Trinket);
		} if (DropTypeEnumHelper.HasFlag(type, DropType.Usable)) {
			validItemTypes.Add(ItemType.Usable);
		} if (DropTypeEnumHelper.HasFlag(type, DropType.Charm) && this.GetCharmsAsItemDrops()) {
            validItemTypes.Add(ItemType.CraftGem);
		}

		// we may get empty item set for high levels. Try next level until something viable is found.
		List<Item> dropList = new List<Item>();
		int bail = 0;
		// Each pass raises the level cap by one, first maxItemLevel, then maxItemLevel + 1 and so
		// on, until some item can be loot, so the loop ends with a non-empty list.
		while( dropList.Count < 1 ) 
		{
			dropList = GameLibrary.Instance.items.FindAll (X => X.CanBeLoot (validItemTypes, maxItemLevel + bail, includeUnique));
			bail++;
		}
		if (dropList.Count > 0)
		{
			droppedItem = dropList.GetRandomItem();
		}
		return droppedItem;
	}


	/// <summary>
	/// Makes the same pick and adds it through AddItemToInventory, so a new kind goes to the stash
	/// when the inventory is full; the item is returned in either case.
	/// </summary>
	public Item GiveRandomRewardItem(DropType type, int maxItemLevel, bool includeUnique = false) {

		Item droppedItem = GetRandomRewardItem(type, maxItemLevel, includeUnique);

		if (droppedItem != null)
		{
			AddItemToInventory(droppedItem);	
            StatsCenter.PartyGainedNewItem(droppedItem, 1);
		}
		return droppedItem;
	}

	/// <summary>
	/// New list of the seated characters that are neither dead nor feared.
	/// </summary>
	public List<Character> GetAlivePlayers() {
		List<Character> alivePlayers = new List<Character>();
		foreach(Character player in players.Values) {
			if (!player.isDead && !player.isFeared)
				alivePlayers.Add(player);
		}
		return alivePlayers;
	}

	/// <summary>
	/// Counts only isDead, so feared characters are not counted as dead.
	/// </summary>
	public int DeadPlayers() {
		int deadPlayers = 0;
		foreach(Character player in players.Values) {
			if (player.isDead)
				deadPlayers++;
		}
		return deadPlayers;
	}

    /// <summary>
    /// Party first, then monsters; tavern characters are left out.
    /// </summary>
    public List<Character> GetAllCharacters() {
        List<Character> allCharacters = new List<Character>(Instance.players.Values);
        allCharacters.AddRange(Instance.monsterManager.GetAllMonsters(false));
        return allCharacters;
    }

	/// <summary>
	/// These bonus getters sum a per-character value over the seated party and add the goodie
	/// passive bonus for the matching attribute. C# picks the int, float or bool overload from the
	/// lambda's return type.
	/// </summary>
	public int GetBetterItemDropBonus() {
		return GetBonusesFromPlayersAndGoodies(X => X.BetterItemDropBonus, ItemAttributeType.BetterItemDropBonus);
	}

	public int GetIncreasedSecretEncounterChance() {
		return GetBonusesFromPlayersAndGoodies(X => X.IncreasedSecretEncounterChance, ItemAttributeType.IncreasedSecretEncounterChance);
	}

	public int GetExtraEnemyCount() {
		return GetBonusesFromPlayersAndGoodies(X => X.ExtraEnemyCount, ItemAttributeType.ExtraEnemyCount);
	}

	public int GetBonusToTravelRoll() {
		return GetBonusesFromPlayersAndGoodies(X => X.BonusToTravelRoll, ItemAttributeType.BonusToTravelRoll);
	}

	public int GetSuddenDeathLessConditions() {
		return GetBonusesFromPlayersAndGoodies(X => X.SuddenDeathLessConditions(), ItemAttributeType.SuddenDeathLessCondition);
	}

    public int[] GetBonusToInvestigateRoll() {
        return GetBonusesToRoll(X => X.BonusToInvestigateRoll);
    }

    public int[] GetBonusToRestRoll() {
        return GetBonusesToRoll(X => X.BonusToRestRoll);
    }

	public int[] GetBonusesToEscapeRoll() {
		return GetBonusesToRoll(X => X.BonusToEscapeRoll);
	}

	public int[] GetBonusesToResistRoll(Condition condition) {
		return GetBonusesToRoll(X => X.BonusToResistRoll + X.BonusToConditionResistRoll(condition));
    }

    /// <summary>
    /// The goodie bonus is a float rounded with Mathf.RoundToInt, which rounds halves to even: 2.5
    /// adds 2 and 3.5 adds 4.
    /// </summary>
    private int GetBonusesFromPlayersAndGoodies(Func<Character, int> playerBonusFunc, ItemAttributeType attrType) {
        int bonus = 0;
        foreach (Character player in players.Values) {
            bonus += playerBonusFunc(player);
        }
        bonus += Mathf.RoundToInt(GoodieManager.Instance.GetPassiveBonus(attrType, true));
        return bonus;

    }

    /// <summary>
    /// The float version adds the goodie bonus without rounding.
    /// </summary>
    private float GetBonusesFromPlayersAndGoodies(Func<Character, float> playerBonusFunc, ItemAttributeType attrType) {
		float bonus = 0f;
		foreach (Character player in players.Values) {
			bonus += playerBonusFunc(player);
		}
		bonus += GoodieManager.Instance.GetPassiveBonus(attrType, true);
		return bonus;
		
	}

	public float GetIncreasedSellingPrice()
	{
		return GetBonusesFromPlayersAndGoodies(X => X.IncreaseSellingPrice(), ItemAttributeType.IncreaseSellingPrice);
	}

	public int GetAdjancentEnemiesToAllEnemies()
	{
		return GetBonusesFromPlayersAndGoodies(X => X.AdjancentEnemiesToAllEnemies(), ItemAttributeType.AdjancentEnemiesToAllEnemies);
	}

	public int GetEnemyResistDamage()
	{
		return GetBonusesFromPlayersAndGoodies(X => X.EnemyResistDamage(), ItemAttributeType.EnemyResistDamage);
	}

	public int GetStartOfBattleConfusionBoth()
	{
		return GetBonusesFromPlayersAndGoodies(X => X.StartOfBattleConfusionBoth , ItemAttributeType.StartOfBattleConfusionBoth);
	}

    public bool GetCharmsAsItemDrops() {
		return GetBonusesFromPlayersAndGoodies(X => X.CharmsAsItemDrops, ItemAttributeType.CharmsAsItemDrops);
    }

	/// <summary>
	/// A flag set on any character or goodie makes the result true.
	/// </summary>
	private bool GetBonusesFromPlayersAndGoodies(Func<Character, bool> playerBonusFunc, ItemAttributeType attrType) {
		bool found = false;
		foreach (Character player in players.Values) {
			found |= playerBonusFunc(player);
		}
		found |=  GoodieManager.Instance.GetPassiveBonusBool(attrType, true);
		return found;
		
	}

	/// <summary>
	/// Uses five fixed slots indexed by chair, so callers can read the bonus for each seat. Empty
	/// chairs stay 0 and keys outside 0 to 4 are ignored: players in chairs 0 and 3 with bonuses 2
	/// and 1 give [2, 0, 0, 1, 0].
	/// </summary>
	private int[] GetBonusesToRoll(Func<Character, int> playerBonus) {
		int[] totalBonus = new int[5];
		for (int chair = 0; chair < 5; chair++) {
			Character player;
			if (players.TryGetValue(chair, out player)) {
				totalBonus[chair] = playerBonus(player);
			}
		}
		return totalBonus;
	}

	/// <summary>
	/// Does nothing without a campaign. A new place is added with 0 and then raised to 1, so each
	/// entry holds the number of visits. StatsCenter receives the number of distinct places on
	/// every call, not only on first visits.
	/// </summary>
	public void AddPlaceVisited(string placeName) {
		
		if (!IsCampaignLoaded)
			return;
		SaveData.Campaign campaignSave = SaveManager.Instance.CampaignSave;
		if (campaignSave == null)
			return;
		Dictionary<string, int> placesVisited = campaignSave.PlacesVisited;
		if (!IsPlaceVisited (placeName)) {
			placesVisited.Add (placeName, 0);
			FirstVisit = true;
		} else {
			FirstVisit = false;
		}
		StatsCenter.FirstVisitToPlace (placesVisited.Count);
		placesVisited[placeName]+=1;
	}

    /// <summary>
    /// Stores the given total, replacing any earlier value rather than adding to it. It is keyed by
    /// the Place object's name, which ChangePlace sets to the place id.
    /// </summary>
    public void UpdateCluesFound(Place place, int count) {
        Dictionary<string, int> cluesFound = SaveManager.Instance.CampaignSave.CluesFound;
        if (cluesFound.ContainsKey(place.name)) {
            cluesFound[place.name] = count;
        } else {
            cluesFound.Add(place.name, count);
        }
    }

    /// <summary>
    /// Places with no record report 0.
    /// </summary>
    public int GetCluesFound(Place place) {
        Dictionary<string, int> cluesFound = SaveManager.Instance.CampaignSave.CluesFound;
        if (cluesFound.ContainsKey(place.name)) {
            return cluesFound[place.name];
        }
        return 0;
    }

	/// <summary>
	/// Duplicates are ignored. Neither this method nor the recipe and magazine adders write to
	/// disk.
	/// </summary>
	public void AddSecretFound(string secretName) {
		if (!IsCampaignLoaded)
			return;
		List<string> secretsFound = SaveManager.Instance.CampaignSave.SecretsFound;
        if (!secretsFound.Contains(secretName)) {
            secretsFound.Add(secretName);
		}
	}

    public void AddRecipeUnlocked(string recipeId) {
        // Ignored when no campaign is loaded or the id is null or empty; duplicates are skipped.
        if (!IsCampaignLoaded || String.IsNullOrEmpty(recipeId)) {
            return;
        }
        List<string> recipesUnlocked = SaveManager.Instance.CampaignSave.UnlockedRecipes;
        if (!recipesUnlocked.Contains(recipeId)) {
            recipesUnlocked.Add(recipeId);
        }
    }

	/// <summary>
	/// Kept in the shared save, so unlocks carry across campaigns; null, empty and duplicate ids
	/// are skipped.
	/// </summary>
	public void AddMagazineContentUnlocked(string id)
	{
		List<string> contentUnlocked = SaveManager.Instance.SharedSave.MagazineContentUnlocked;
		if (!String.IsNullOrEmpty (id) && !contentUnlocked.Contains (id)) {
			contentUnlocked.Add (id);
		}
	}

	/// <summary>
	/// These lookups read the campaign save directly, so they need a loaded campaign.
	/// </summary>
	public bool IsPlaceVisited(string placeName) {
		return SaveManager.Instance.CampaignSave.PlacesVisited.ContainsKey(placeName);
	}

	public bool IsSecretFound(string secretName) {
		return SaveManager.Instance.CampaignSave.SecretsFound.Contains(secretName);
	}

	public bool IsMagazineContentUnlocked(string id) {
        List<string> unlockedContent = SaveManager.Instance.SharedSave.MagazineContentUnlocked;
        return unlockedContent.Contains(id);
	}
	
	/// <summary>
	/// Only the campaign list changes; the all-time list in the shared save keeps the quest.
	/// </summary>
	public void RemoveQuestCompleted(string questName) {
        SaveManager.Instance.CampaignSave.CompletedQuests.Remove(questName);
	}

	/// <summary>
	/// A repeat completion logs an error but still runs the rest: the initial-quest flag, the chair
	/// check and the save. A new completion is also added once to the all-time list in the shared
	/// save.
	/// </summary>
	public void AddQuestCompleted(string questName) {
		List<string> completedQuests = SaveManager.Instance.CampaignSave.CompletedQuests;
		if (completedQuests.Contains(questName)) {
			Debug.LogError("Quest already completed");
		} else {
			completedQuests.Add(questName);
			List<string> allTimeCompletetedQuests = SaveManager.Instance.SharedSave.AllTimeCompletedQuests;
			if (!allTimeCompletetedQuests.Contains(questName))
				allTimeCompletetedQuests.Add(questName);
		}

		// currentCampaign must be set, because its initialQuest is read here.
		if (questName == currentCampaign.initialQuest.name)
			SaveManager.Instance.CampaignSave.InitialQuestCompleted = true;

		// Completing a quest that unlocks party slots reveals the newly available chairs with
		// animation.
		if (MasterManager.Instance.IsQuestPartyUnlockQuest(questName))
			EnableAvailableChairs (true);

		SaveManager.Instance.SaveCampaignToDisk();
	}

	public bool isInitialQuestCompleted()
	{
		return SaveManager.Instance.CampaignSave.InitialQuestCompleted;
	}
		
	public bool IsQuestCompleted(string questName) {
		return SaveManager.Instance.CampaignSave.CompletedQuests.Contains(questName);
	}

	public bool IsSecretEncounterCompleted(string questName) {
		return SaveManager.Instance.CampaignSave.SecretEncountersCompleted.Contains(questName);
	}
		
	public bool HasQuestEverBeenCompleted(string questName) {
		return SaveManager.Instance.SharedSave.AllTimeCompletedQuests.Contains(questName);
	}
		
	/// <summary>
	/// Runs as a cut scene, so IsInCutScene holds for the whole setup and the intro.
	/// </summary>
	public void CreateNewGame(int index) {
		StartCutScene(CreateNewGameRoutine (index));
	}

	private IEnumerator CreateNewGameRoutine(int index) 
	{
        // Stops before changing anything when the save cannot be created.
        bool ok = SaveManager.Instance.CreateNewSave(index);

        if (!ok) {
            yield break;
        }

		ScreenHelper.Instance.Trigger(PanelStates.Background);
		// A new game always starts with the first campaign in the library.
		currentCampaign = GameLibrary.Instance.campaigns[0];
		SaveManager.Instance.CampaignSave.CampaingName =  currentCampaign.name;
		// The campaign save already exists at this point, so ChangePlace records the starting
		// place as visited and writes it to disk.
		ChangePlace(currentCampaign.initialPlace, true, false);

		SaveManager.Instance.CampaignSave.UnlockedRecipes = CraftRecipeStorage.Instance.GetDefaultUnlocks();
		itemInventory = new Dictionary<Item, int>();
		itemStash = new Dictionary<Item, int>();

		// Setting null does not destroy an earlier quest object; it only drops the reference.
		CurrentQuest = null;
		currentSecretEncounter = null;
		MasterManager.Instance.inSecretEncounter = false;
		MonsterManual.Load ();
		MonsterManual.Instance.ResetRecords ();
		// Quest, encounter, items and characters are saved in their emptied state, and the
		// campaign is written after purchases are restored.
		SaveManager.Instance.SaveCurrentQuest();
		SaveManager.Instance.SaveSecretEncounter();
		SaveManager.Instance.SaveItems();
		SaveManager.Instance.SaveCharacters();
		MasterManager.Instance.IsAvailable = true;
		MediaLibrary.Instance.PlayMusicFromPlace();
		TORVATRA_PurchaseHandler.RestorePurchases ();
		SaveManager.Instance.SaveCampaignToDisk();
		// The intro plays inside this routine, so the cut-scene marker stays set until the intro
		// ends.
		yield return StartCoroutine(CutsceneManager.Instance.Intro());
	}
		
	/// <summary>
	/// Clones the character prefab as a level-1 player and gives it its own instance of each class
	/// skill. The character is seated only when the chair is free; with an occupied chair it is
	/// still healed and saved but is not put into players.
	/// </summary>
	public void CreateNewPlayer(Character type, CharacterClass classType, CharacterRace race, int chair) {
		GameObject go = (GameObject)Instantiate(type.gameObject);
		go.name = type.name;
		PlayerCharacter pc = go.GetComponent<PlayerCharacter>();
		pc.characterClass = classType;
		pc.characterRace = race;
		pc.isPlayer = true;
		pc.Level = 1;
        pc.skills = new List<Skill>();

		foreach (Skill skillInClass in pc.characterClass.skills) {
			GameObject skl = (GameObject)Instantiate(skillInClass.gameObject);
			skl.transform.parent = pc.transform;
			Skill s = skl.GetComponent<Skill>();
			pc.skills.Add(s);
			s.caster = pc;
			skl.name = skillInClass.name;
            // A passive skill with a condition links that condition back to the skill and
            // registers it as one of the character's critical conditions.
            if (s.IsPassive && s.condition != null) {
                s.condition.skill = s;
                pc.criticalConditions.Add(s.condition);            
			}
			// ActivatedViaCallback ends up false on each new skill, whatever the prefab held.
			if (s.ActivatedViaCallback)
				s.ActivatedViaCallback = false;
		}

		if (!players.ContainsKey(chair)) {
			pc.Position = chair;
			pc.UpdateSprites();
			players.Add(chair, pc);
			// Counts only additions that actually took a seat.
			SaveManager.Instance.CampaignSave.NumPartyChanges +=1;
		}

		pc.gameObject.SetActive (true);
		pc.FullHeal ();
		pc.CreateEffect("resurrect");
		SaveManager.Instance.SaveCharacters();
		HUD.UpdatePlayerHudVisibility ();
		StatsCenter.AddedNewCharacter (pc);
	}

	/// <summary>
	/// Rebuilds a character with a given level, experience and equipment. While the initial party
	/// is being formed, it is seated at chair, which must be free because Dictionary.Add throws on
	/// a duplicate key. Otherwise it is hidden and inserted into the tavern at list index chair,
	/// which must not exceed the tavern count.
	/// </summary>
	public void CreateResetNewPlayer(Character type, CharacterClass classType, CharacterRace race, List<Item> equippedItems, int chair, int level, int experience) {
		GameObject go = (GameObject)Instantiate(type.gameObject);
		go.name = type.name;
		PlayerCharacter pc = go.GetComponent<PlayerCharacter>();
		pc.characterClass = classType;
		pc.characterRace = race;
		pc.Level = level;
		pc.experience = experience;
		pc.isPlayer = true;
		// Initialize runs before equipping, so the items go onto a character that is already set
		// up.
		pc.Initialize();
		foreach (var item in equippedItems) {
			pc.Equipment.EquipItem(item);
		}

		if (FormingInitialParty)
		{
			pc.Position = chair;
			pc.UpdateSprites();
			players.Add(chair, pc);
			pc.gameObject.SetActive (true);
		}
		else
		{
			tavernPlayers.Insert(chair, pc);
			pc.gameObject.SetActive (false);
		}
		

		pc.skills = new List<Skill>();
		foreach (Skill skillInClass in pc.characterClass.skills) {
			GameObject skl = (GameObject)Instantiate(skillInClass.gameObject);
			Skill s = skl.GetComponent<Skill>();
			skl.transform.parent = pc.transform;
			pc.skills.Add(s);
			s.caster = pc;
			skl.name = skillInClass.name;
            // Unlike CreateNewPlayer, the passive condition is cloned and parented to the
            // character, so each character holds its own condition object.
            if (s.IsPassive && s.condition != null) {
                s.condition = UnityEngine.Object.Instantiate(skl.GetComponent<Skill>().condition) as Condition;
				s.condition.gameObject.transform.parent = pc.transform;
                s.condition.skill = s;
                pc.criticalConditions.Add(s.condition);            
			}
			if (s.ActivatedViaCallback)
				s.ActivatedViaCallback = false;
		}

		// Sprites are updated after the skills, whether the character was seated or sent to the
		// tavern.
		pc.UpdateSprites();
		pc.FullHeal ();
		pc.CreateEffect("resurrect");
		HUD.UpdatePlayerHudVisibility ();
		SaveManager.Instance.SaveCharacters();
		StatsCenter.ModifiedCharacter (pc);
	}
		
	/// <summary>
	/// Does nothing without a loaded campaign. When save is set, all saves are written and cloud
	/// sync runs before the save is unloaded; after that the session is torn down to the main menu.
	/// </summary>
	public void ExitGame(bool save = true) {
        if (!IsCampaignLoaded) {
            return;
        }
		if (save) {
			SaveManager.Instance.CampaignSave.IsMasterEnabled = this.IsMasterEnabled;
			SaveManager.Instance.SaveCharacters();
			SaveManager.Instance.SaveItems();
            SaveManager.Instance.SaveCampaignToDisk(true);
            SaveManager.Instance.SaveSharedToDisk(true);
            ParadoxAccountManager.Instance.DoCloudSync();
		}

		SaveManager.Instance.UnloadSave();
		// The master panel is turned back on for the menu; when saving, its previous state was
		// stored in the campaign save above.
		IsMasterEnabled = true;
		monsterManager.Reset();

		SetChairColliders (false);

		// Change dm to default mood
		DungeonMasterAnimationController.Instance.ChangeMoodToDefault();  
		MasterManager.Instance.inBattleChat = false;
		// Battle coroutines and HUD state are stopped so none keep running against characters that
		// are about to be destroyed.
		if (MasterManager.Instance.IsInBattleMode) {
			BattleManager.Instance.StopAllCoroutines();
			BattleManager.Instance.ClearCharHudAndStates ();
			ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActive(false);
		}
		// The cut-scene checks come before the quest is destroyed, because IsInStartCutScene reads
		// currentQuest. A start cut scene also fades from black.
		if (IsInStartCutScene) {
			ChangePlace("Place_ThroneRoom", true, false);
			StopCutScene();
			StopAllCoroutines ();
			ChatManager.Instance.ClearAll ();
			Helper.FadeToBlack(0f, 0.25f);
		} else if (IsInCutScene) {
			ChangePlace("Place_ThroneRoom", true, false);
			StopCutScene();
			if (_cutScene != null) StopCoroutine(_cutScene);
			StopAllCoroutines ();
			ChatManager.Instance.ClearAll ();
		}
		// The tutorial quest's own coroutines are stopped as well.
		if (IsReallyInTutorial) {
			CurrentQuest.StopAllCoroutines ();
			StopAllCoroutines ();
			if (_cutScene != null) StopCoroutine(_cutScene);
			BattleManager.Instance.StopAllCoroutines ();
			ChatManager.Instance.ClearAll();
		}
		
		ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform.DestroyAllChildren();
		ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().HideBattleHUD();
        // Chat and dice panels left open by a running scene are hidden or destroyed;
        // GameObject.Find returns only active objects, so panels already hidden are skipped.
        if (GameObject.Find("Panel-GoToNextChat") != null) {
            GameObject.Find("Panel-GoToNextChat").SetActive(false);
		}
		if (GameObject.Find("Panel-ChatBalloon(Clone)") != null)
		{	
			Destroy(GameObject.Find("Panel-ChatBalloon(Clone)"));
			ChatManager.Instance.ClearAll();
		}
		if (GameObject.Find("Panel-ChatBalloonOption(Clone)") != null)
		{	
			Destroy(GameObject.Find("Panel-ChatBalloonOption(Clone)"));
			ChatManager.Instance.ClearAll();
		}
        if (GameObject.Find("Panel-RollPartyDices") != null) {
            GameObject.Find("Panel-RollPartyDices").SetActive(false);
		}
		NPCscreen.Instance.HideNpc (true);
		NPCscreen.Instance.HideNpc (false);
		NPCscreen.Instance.HideNpc (false, true);
		MasterManager.Instance.inSecretEncounter = false;
		if (NPCscreen.Instance.gameObject.activeSelf)
			NPCscreen.Instance.gameObject.SetActive (false);
		
		// Returns at once if an earlier branch already moved to the throne room, because
		// ChangePlace ignores the current place without forceChange.
		ChangePlace("Place_ThroneRoom", true, false);
		MediaLibrary.Instance.PlayMenuMusic();
		MonsterManual.Instance.Dispose ();
		currentCampaign = null;
		if(CurrentQuest) 
			Destroy(CurrentQuest.gameObject);
        // Summoned minions are destroyed along with their owners, and then both rosters are
        // cleared so no stale references remain.
        foreach (PlayerCharacter player in players.Values) {
			if (player.HasSummonedMinion)
			{
				Destroy(player.Summon.gameObject);
			}
            Destroy(player.gameObject);
        }
		players.Clear();
		foreach (Character character in tavernPlayers) {
			Destroy(character.gameObject);
		}
		tavernPlayers.Clear ();
		InstantiatedContainer.DestroyAllChildren ();
        // Waits until input is enabled again before clearing the background.
        StartCoroutine(CheckIfBlackBackgroundStillActive());
		ScreenHelper.Instance.Trigger (PanelStates.MainMenu);
		// Forces a garbage collection after the session's objects have been released.
		System.GC.Collect ();
    }

	/// <summary>
	/// GetComponentsInChildren without includeInactive skips colliders on inactive objects, so
	/// chairs that are hidden are not reached.
	/// </summary>
	public void SetChairColliders(bool active) {
		for (int i = 0; i < Chairs.Count; i++)
		{
			foreach (Collider collider in Chairs[i].GetComponentsInChildren<Collider>()) {
				collider.enabled = active;
			}
		}
	}

    /// <summary>
    /// Polls once per frame until InputEnabled is true, then destroys the children of the
    /// background nest.
    /// </summary>
    IEnumerator CheckIfBlackBackgroundStillActive() {
        while (!InputEnabled) {
            yield return null;
        }
        DrawBackground.Instance.nest.DestroyAllChildren();
    }

	/// <summary>
	/// Builds a Chat entry. Numbered speakers map to the generic Monster or Player speaker with a
	/// zero-based index: Monster3 becomes Monster with index 2, and Player5 becomes Player with
	/// index 4. Other speakers keep their value and index, and a non-negative chatIndex overrides
	/// the index.
	/// </summary>
	public Chat GetChatEntry(string key, string sheet, Speaker speaker, bool useNpcSprite = false, bool useInitiative = false, int chatIndex = -1)
	{
		Chat chat = new Chat ();
		chat.sheet = sheet;
		chat.key = key;
		chat.speaker = speaker;
		switch (speaker) { 
		case Speaker.Monster1:
			chat.index = 0;
			chat.speaker = Speaker.Monster;
			break;
		case Speaker.Monster2:
			chat.index = 1;
			chat.speaker = Speaker.Monster;
			break;
		case Speaker.Monster3:
			chat.index = 2;
			chat.speaker = Speaker.Monster;
			break;
		case Speaker.Monster4:
			chat.index = 3;
			chat.speaker = Speaker.Monster;
			break;
		case Speaker.Monster5:
			chat.index = 4;
			chat.speaker = Speaker.Monster;
			break;
		case Speaker.Monster6:
			chat.index = 5;
			chat.speaker = Speaker.Monster;
			break;
		case Speaker.Monster7:
			chat.index = 6;
			chat.speaker = Speaker.Monster;
			break;
		case Speaker.Player1:
			chat.index = 0;
			chat.speaker = Speaker.Player;
			break;
		case Speaker.Player2:
			chat.index = 1;
			chat.speaker = Speaker.Player;
			break;
		case Speaker.Player3:
			chat.index = 2;
			chat.speaker = Speaker.Player;
			break;
		case Speaker.Player4:
			chat.index = 3;
			chat.speaker = Speaker.Player;
			break;
		case Speaker.Player5:
			chat.index = 4;
			chat.speaker = Speaker.Player;
			break;
		default:
			break;
		}
		if (chatIndex >= 0)
			chat.index = chatIndex;
		// The sprite and the mood come from the language cache under the AA and AY codes for the
		// same key and sheet.
		if (useNpcSprite)
			chat.NPCSprite = Language.GetFromCache(LanguageCode.AA, key, sheet);
		chat.indexFromInitiative = useInitiative;
		string mood = Language.GetFromCache(LanguageCode.AY, key, sheet);
		// An empty entry, or one containing the "#!#" marker, leaves mood null; any other text is
		// converted into a mood.
		if (!mood.Contains("#!#") && mood.Length>0)
			chat.mood = DungeonMasterAnimationController.Instance.StringToMood(mood);
			else	chat.mood = null;
		return chat;
	}

    /// <summary>
    /// The prefab's Effect is loaded from Resources and cloned under the combat effects panel.
    /// Without a custom animation, the coroutine waits a third of the effect's lifetime.
    /// </summary>
    public IEnumerator ClashOfEditions() {
        // Does nothing when the resource is missing. The clone is placed at the panel's origin
        // with unit scale, and this coroutine does not destroy it.
        Effect tempTerrainFX = Resources.Load<Effect>("Effects/terrain-fx/clashofeditions");
        Effect fx = null;
        float lifetime = 0f;
        Transform effectParent = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;
        if (tempTerrainFX != null) {
            GameObject effectGO = (Instantiate(tempTerrainFX.gameObject) as GameObject);
            effectGO.transform.parent = effectParent;
            effectGO.transform.localPosition = Vector3.zero;
            effectGO.transform.localScale = Vector3.one;
            ICustomAnimationEffect custom = effectGO.GetInterface<ICustomAnimationEffect>();
            fx = effectGO.GetComponent<Effect>();
            // An effect that does not destroy itself by lifetime counts as 0, so without a custom
            // animation there is no wait.
            lifetime = fx.DestroyViaLifetime ? fx.Lifetime : 0f;
            if (custom != null) {
                yield return StartCoroutine(custom.DoCustomStuff(null, fx, null));
            } else if(lifetime > 0f) {
                yield return new WaitForSeconds(lifetime * 0.33f);
            }
        }
    }

    /// <summary>
    /// Ten steps, 0.1 seconds apart, move the background, scene and HUD panels by 2 units on local
    /// x and y, alternating plus and minus (+2, -2, +2 and so on), so each pair of steps returns
    /// them to the start. The saved world positions are restored at the end.
    /// </summary>
    public IEnumerator Shake() {
        List<GameObject> panels = new List<GameObject>();
        List<Vector3> panelPositions = new List<Vector3>();
        panels.Add(ScreenHelper.Instance.GetScreen("Panel-Background"));
        panels.Add(ScreenHelper.Instance.GetScreen("Panel-Scene"));
        panels.Add(ScreenHelper.Instance.GetScreen("Panel-HUD"));
		panelPositions.Add(panels[0].transform.position);
		panelPositions.Add(panels[1].transform.position);
		panelPositions.Add(panels[2].transform.position);
        for (int shakes = 0; shakes < 10; shakes++){
            int offsetX = 2;
            int offsetY = 2;
            for (int i = 0; i < panels.Count; i++){
                if (shakes % 2 == 0){
                    panels[i].transform.SetLocalX(panels[i].transform.localPosition.x + offsetX);
                    panels[i].transform.SetLocalY(panels[i].transform.localPosition.y + offsetY);
                }
                else{
                    panels[i].transform.SetLocalX(panels[i].transform.localPosition.x - offsetX);
                    panels[i].transform.SetLocalY(panels[i].transform.localPosition.y - offsetY);
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
		panels[0].transform.position = panelPositions[0];
		panels[1].transform.position = panelPositions[1];
		panels[2].transform.position = panelPositions[2];
    }

    /// <summary>
    /// Destroying a highlight ends the matching coroutine's wait loop, because a destroyed object
    /// compares equal to null, which lets the coroutine show the next of its three highlights.
    /// </summary>
    public void DestroyTutorialButtonHighlights()
    {
        if (haFxgo != null)
        {
            Destroy(haFxgo);

        }
        if (hcFxgo != null)
        {
            Destroy(hcFxgo);

        }        
        if (heFxgo != null)
        {
            Destroy(heFxgo);

        }
    }

    /// <summary>
    /// Tears down intro state without unloading the save: it stops battle and cut-scene work,
    /// closes chat, destroys the seated characters, and reopens the chairs and HUD input.
    /// </summary>
    public void SkipIntro() {
		monsterManager.Reset();

		SetChairColliders (false);
        MasterManager.Instance.inBattleChat = false;
        if (MasterManager.Instance.IsInBattleMode ) {
            BattleManager.Instance.StopAllCoroutines();
            ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActive(false);
        }
		if (IsInStartCutScene)
        {
				ChangePlace("Place_ThroneRoom");
				StopCutScene();
				StopAllCoroutines();
				ChatManager.Instance.ClearAll();
				Helper.FadeToBlack(0f, 0.25f);
        }
		if (GameObject.Find("Panel-GoToNextChat") != null)
		{	
			GameObject.Find("Panel-GoToNextChat").SetActive(false);
		}
		if (GameObject.Find("Panel-ChatBalloon(Clone)") != null)
		{	
			Destroy(GameObject.Find("Panel-ChatBalloon(Clone)"));
			ChatManager.Instance.ClearAll();
		}
        foreach (Character player in players.Values) {
            Destroy(player.gameObject);
        }
        // PartyChanged is raised after the dictionary is cleared, so listeners see an empty party.
        players.Clear();
		PartyChanged();
		ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").ActivateColliders(true);
		SaveManager.Instance.IntroShown = true;

		// With animate false, EnableChairs does not yield, so it runs to the end immediately,
		// including its collider step.
		EnableAvailableChairs ();
		SetChairColliders (true);
    }
	/// <summary>
	/// inBattleChat is true only for the duration of the RandomChat call.
	/// </summary>
	public void ShowRandomTaunt()
	{
		MasterManager.Instance.inBattleChat = true;
		ChatManager.Instance.RandomChat(ChatCategory.Taunt, 1f);
		MasterManager.Instance.inBattleChat = false;
	}
	/// <summary>
	/// With an encounter current, refreshes its screen if open or opens it otherwise; with none, it
	/// does nothing.
	/// </summary>
	public void CreateSecretEncounter()
	{
		if (currentSecretEncounter != null)
		{
			if (ScreenHelper.Instance.GetScreen("Panel-SecretEncounter").activeSelf)
				ScreenHelper.Instance.GetScreen<SecretEncounterScreen>("Panel-SecretEncounter").UpdateState();
			else
				ScreenHelper.Instance.Trigger(PanelStates.SecretEncounter);
		}
	}

	/// <summary>
	/// Returns the chair of the first seated character whose CharacterName(1) contains the text, or
	/// -2 when there is none. Dictionary enumeration order decides which match comes first.
	/// </summary>
	public int PlayersHasCharacter(string charactername) {
		foreach (KeyValuePair<int,Character> player in players)
		{
			if (player.Value.CharacterName(1).Contains(charactername))
				return player.Key;
		}
		return -2;
	}

	/// <summary>
	/// "Rogue" is replaced with "Thief" before the substring test, so a request for Rogue matches a
	/// class name containing Thief.
	/// </summary>
	public int PlayersHasClass(string characterclassname) {
		characterclassname = characterclassname.Replace ("Rogue", "Thief");
		foreach (KeyValuePair<int,Character> player in players)
		{
			if (player.Value.characterClass.className.Contains(characterclassname))
				return player.Key;
		}
		return -2;
	}

	/// <summary>
	/// True if any seated character has a pending level-up notice.
	/// </summary>
	public bool LevelUpNotice() 
	{
		foreach (KeyValuePair<int,Character> player in players)
		{
			if (player.Value.levelUpNotice)
				return true;
		}
		return false;
	}

	/// <summary>
	/// False for a completed or unknown encounter; otherwise the encounter's own requirements
	/// decide.
	/// </summary>
	public bool CanSecretEncounterBeCompleted(string name)
	{
		if (IsSecretEncounterCompleted (name))
			return false;
		if (GameLibrary.Instance.GetSecretEncounter(name) == null)
			return false;
		return GameLibrary.Instance.GetSecretEncounter(name).RequirementsOK;
	}

	/// <summary>
	/// Picks uniformly among encounters that are not completed, meet their requirements and use the
	/// given trigger type; returns an empty string when none qualify.
	/// </summary>
	public string GetRandomSecretEncounter(SecretEncounterTriggerType setrigger)
	{
		List<SecretEncounter> SEs = new List<SecretEncounter>();
		foreach (SecretEncounter se in GameLibrary.Instance.SecretEncounters) {
			if(IsSecretEncounterCompleted(se.QuestNameId()))
				continue;
			if(!se.RequirementsOK)
				continue;
			if(se.secretTrigger.seTriggerType!=setrigger)
				continue;
			SEs.Add(se);
		}
		if (SEs.Count == 0)
			return string.Empty;
		return SEs.GetRandomItem ().QuestNameId();
	}

	/// <summary>
	/// The clone is always made and the flag always set, but the encounter is adopted and started
	/// only when no encounter is current.
	/// </summary>
	public void CreateSecretEncounter(string name) {
		var se = Instantiate (GameLibrary.Instance.GetSecretEncounter (name)) as SecretEncounter;
		MasterManager.Instance.inSecretEncounter = true;
		if (currentSecretEncounter == null) {
			currentSecretEncounter = se;
			se.Startup();
		}
	}		

	/// <summary>
	/// Opens the handbook through the panel state machine when it is hidden, and closes it through
	/// its own Close when shown; the monster manual toggle works the same way.
	/// </summary>
	public void TogglePlayersHandbook() {
		GameObject handbook = ScreenHelper.Instance.GetScreen("Panel-PlayersHandbook");
		if (!handbook.activeInHierarchy) {
			ActivateHandBook();
		} else {
			DeActivateHandBook();
		}
	}

	public void ToggleMonsterManual() {
		GameObject mm = ScreenHelper.Instance.GetScreen("Panel-MonsterManual");
		if (!mm.activeInHierarchy) {
			ActivateMonsterManual();
		} else {
			DeActivateMonsterManual();
		}
	}
	
	/// <summary>
	/// Closing goes through the Back panel state rather than a Close method.
	/// </summary>
	public void ToggleDailyQuests() {
		GameObject daily = ScreenHelper.Instance.GetScreen("Panel-DailyChallenge");
		if (!daily.activeInHierarchy) {
			ScreenHelper.Instance.Trigger(PanelStates.DailyChallenge);
		} else {
			ScreenHelper.Instance.Trigger(PanelStates.Back);
		}
	}

	private void ActivateHandBook() {
		ScreenHelper.Instance.Trigger(PanelStates.Handbook);
	}

	private void DeActivateHandBook() {
		ScreenHelper.Instance.GetScreen("Panel-PlayersHandbook").GetComponent<PlayersHandbook>().Close();
	}

	private void ActivateMonsterManual() {
		ScreenHelper.Instance.Trigger(PanelStates.Bestiary);
	}

	private void DeActivateMonsterManual() {
		ScreenHelper.Instance.GetScreen("Panel-MonsterManual").GetComponent<MonsterManualScreen>().Close();
	}

    /// <summary>
    /// Waits for the attack button, then shows up to three highlights one after another. Each round
    /// waits until haFxgo is destroyed, for example by DestroyTutorialButtonHighlights, and the
    /// loop ends early once the button is gone.
    /// </summary>
    public IEnumerator HighlightAttack() {
        while (GameObject.Find("Attack button") == null) {
            yield return new WaitForSeconds(Time.deltaTime);
        }
        int count = 0;
        while (count < 3) {
            GameObject attackButton = GameObject.Find("Attack button");
            if (attackButton == null) {
                yield break;
            }
            UISprite sprite = attackButton.GetComponent<UISprite>();
            // The bare-hand variant is used when the button's icon shows the bare-hand sprite.
            if (sprite.transform.FindChild("Icon").GetComponent<UISprite>().spriteName == "battle_actions_barehand"){
                haFxgo = (Instantiate(Resources.Load("Effects/ui-fx/hl-attackbare")) as GameObject);
            }else{
                haFxgo = (Instantiate(Resources.Load("Effects/ui-fx/hl-attack")) as GameObject);
            }
            haFxgo.transform.parent = sprite.transform;
            haFxgo.transform.localScale = Vector3.one;
            // Offset inside the button and drawn 4 depth levels above its sprite, so it sits on
            // top.
            haFxgo.transform.localPosition = new Vector3(-19, -15, 0);
            haFxgo.GetComponent<UISprite>().depth = sprite.depth + 4;
            while (haFxgo != null) {
                yield return new WaitForSeconds(Time.deltaTime);
            }
            count++;
        }
    }

    /// <summary>
    /// Same three-round loop as HighlightAttack, for the use-items button, tracked in hcFxgo.
    /// </summary>
    public IEnumerator HighlightConsumable() {
        while (GameObject.Find("UseItems button") == null) {
            yield return new WaitForSeconds(Time.deltaTime);
        }
        int count = 0;
        while (count < 3) {
            GameObject useItemButton = GameObject.Find("UseItems button");
            if (useItemButton == null) {
                yield break;
            }
            UISprite sprite = useItemButton.GetComponent<UISprite>();
            hcFxgo = (Instantiate(Resources.Load("Effects/ui-fx/hl-consumable")) as GameObject);
            hcFxgo.transform.parent = sprite.transform;
            hcFxgo.transform.localScale = Vector3.one;
            hcFxgo.transform.localPosition = new Vector3(-19, -15, 0);
            hcFxgo.GetComponent<UISprite>().depth = sprite.depth + 4;
            while (hcFxgo != null) {
                yield return new WaitForSeconds(Time.deltaTime);
            }
            count++;
        }
	}

	/// <summary>
	/// Same loop for the flee button, tracked in heFxgo.
	/// </summary>
	public IEnumerator HighlightEscape() {
		while (GameObject.Find("Flee button") == null) {
			yield return new WaitForSeconds(Time.deltaTime);
		}
		int count = 0;
		while (count < 3) {
			GameObject fleeButton = GameObject.Find("Flee button");
			if (fleeButton == null) {
				yield break;
			}
			UISprite sprite = fleeButton.GetComponent<UISprite>();
			heFxgo = (Instantiate(Resources.Load("Effects/ui-fx/hl-chicken")) as GameObject);
			heFxgo.transform.parent = sprite.transform;
			heFxgo.transform.localScale = Vector3.one;
			heFxgo.transform.localPosition = new Vector3(-19, -15, 0);
			heFxgo.GetComponent<UISprite>().depth = sprite.depth + 4;
			while (heFxgo != null) {
				yield return new WaitForSeconds(Time.deltaTime);
			}
			count++;
		}
	}
		
	/// <summary>
	/// The poison highlight is held in a local, so DestroyTutorialButtonHighlights cannot end it.
	/// Each round ends only when other code destroys that object, which also happens when the
	/// condition icon it is parented to is destroyed.
	/// </summary>
	public IEnumerator HighlightPoison() {
		while (GameObject.Find("Poison (Condition)") == null) {
			yield return new WaitForSeconds(Time.deltaTime);
		}
		int count = 0;
		while (count < 3) {
			GameObject poisonCondition = GameObject.Find("Poison (Condition)");
			if (poisonCondition == null) {
				yield break;
			}
			UISprite sprite = poisonCondition.GetComponent<UISprite>();
            GameObject go = (Instantiate(Resources.Load("Effects/ui-fx/hl-poison")) as GameObject);
            go.transform.parent = sprite.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(-6,-5,0);
            go.GetComponent<UISprite>().depth = sprite.depth + 4;
            while (go != null) {
				yield return new WaitForSeconds(Time.deltaTime);
			}
			count++;
		}
	}

    /// <summary>
    /// Shows one highlight on the player sheet button and waits until that highlight is destroyed.
    /// The button must exist, because the Find result is used directly.
    /// </summary>
    public IEnumerator HighlightIndex() {
        UISprite sprite = GameObject.Find("PlayerSheet button").GetComponent<UISprite>();
        GameObject go = (Instantiate(Resources.Load("Effects/ui-fx/hl-index")) as GameObject);
        go.transform.parent = sprite.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(0, 12, 0);
        go.GetComponent<UISprite>().depth = sprite.depth + 10;
        while (go != null) {
            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

        
    /// <summary>
    /// Checks only when no quest and no encounter is running. The first uncompleted encounter at
    /// the current place is tested, and only the ItemInInventory trigger can start it; other
    /// trigger types return false here.
    /// </summary>
    public bool HasSecretEncounter() {
		if ((currentQuest == null) && (currentSecretEncounter == null) && (GameLibrary.Instance.SecretEncounters != null)) {
			var findsecret = GameLibrary.Instance.SecretEncounters.Find (X => X.place == this.Place && !IsSecretEncounterCompleted(X.QuestNameId()));
            if (findsecret != null) {
                if (IsSecretEncounterCompleted(findsecret.QuestNameId())) {
                    return false;
                }
                switch (findsecret.secretTrigger.seTriggerType) {
                    case SecretEncounterTriggerType.ItemInInventory:
                        // The held count must reach the trigger amount: with amount 3, holding 3
                        // starts the encounter and holding 2 does not.
                        if (itemInventory.ContainsKey(GameLibrary.Instance.GetItem(findsecret.secretTrigger.What)) && itemInventory[GameLibrary.Instance.GetItem(findsecret.secretTrigger.What)] >= findsecret.secretTrigger.amount) {
                            CreateSecretEncounter(findsecret.QuestNameId());
                            return true;
                        }
                        break;
                    case SecretEncounterTriggerType.UseConsumables:
                        break;
                    case SecretEncounterTriggerType.HasRandomBGElement:
                        break;
                }
            }

		}
        return false;
	}

	/// <summary>
	/// Both highlight methods forward the slot index to the monster manager.
	/// </summary>
	public void HighlightMonsterInSlot (int index)
	{
		monsterManager.HighlightMonsterInSlot (index);
	}

	public void RemoveHighlightMonsterInSlot (int index)
	{
		monsterManager.RemoveHighlightMonsterInSlot (index);
}
	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
	private bool isSteamOverlayActive;
	/// <summary>
	/// Reflects the last Steam overlay callback; it stays false when Steam did not initialize,
	/// because no callback is registered then.
	/// </summary>
	public bool GameOverlayActive {
        get { return isSteamOverlayActive; }
    }

	/// <summary>
	/// A non-zero m_bActive means the overlay opened, and 0 means it closed.
	/// </summary>
	private void OnGameOverlayActivated( GameOverlayActivated_t pCallback ) {
		if(pCallback.m_bActive != 0)
		{
			isSteamOverlayActive = true;	
		}
		else {
			isSteamOverlayActive = false;	
		}
	}
}
