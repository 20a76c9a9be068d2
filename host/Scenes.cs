// The scenes that the engine would load from its scene files: "Splash" and "Main". Their objects
// are made here, their content and panels come from Resources. Tests call Register too, so that a
// test starts the game the way the host does.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// The main menu's buttons and the state that each one opens.
	/// </summary>
	static readonly Dictionary<string, PanelStates> menuButtons = new Dictionary<string, PanelStates> {
		{ "Button-NewGame", PanelStates.LoadGame },
		{ "Button-LoadGame", PanelStates.LoadGame },
		{ "Button-Settings", PanelStates.Settings },
		{ "Button-Shop", PanelStates.GoodieShop },
	};

	/// <summary>
	/// The dungeon master's menu buttons and the MasterManager method that each one calls.
	/// </summary>
	static readonly Dictionary<string, string> masterButtons = new Dictionary<string, string> {
		{ "battleBtn", "Battle" }, { "mapBtn", "Map" }, { "campBtn", "Rest" }, { "innBtn", "Inn" },
		{ "questBtn", "Quest" }, { "craftingBtn", "Crafting" }, { "enchanterBtn", "Enchanter" },
		{ "stashBtn", "Stash" }, { "tavernBtn", "Tavern" }, { "dungeonBtn", "Dungeon" },
		{ "searchBtn", "Search" }, { "secretEncounterBtn", "SecretEncounter" },
	};

	public static void Register()
	{
		EngineHost.RegisterScene("Splash", BuildSplash);
		EngineHost.RegisterScene("Main", BuildMain);
	}

	static void BuildSplash()
	{
		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		root.AddComponent<UIPanel>();
		var splash = root.AddComponent<SplashScreen>();
		splash.logoJalriria = Child(root, "Logo").AddComponent<UITexture>();
		splash.logoParadox = Child(root, "Logo2").AddComponent<UITexture>();
		splash.fadeInTime = 0.5f;
		splash.fadeOutTime = 0.5f;
		splash.waitTimeAfterFadeIn = 1f;
		splash.waitTimeBetweenLogos = 0.5f;
	}

	static void BuildMain()
	{
		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		// An NGUI camera: the UI root scales the screen's height to 2 world units, so the camera
		// sees 1 unit up and down (the background's cover tiles are counted from its corners).
		camera.AddComponent<Camera>().orthographicSize = 1f;
		camera.AddComponent<UICamera>();

		// The UI root holds every panel; ScreenHelper finds them as its children.
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		// The root's panel gives the screen bounds that widgets are clamped to.
		root.AddComponent<UIPanel>();
		var screens = root.AddComponent<ScreenHelper>();
		screens.newPanels = new List<GameObject>();
		foreach (GameObject panel in Resources.LoadAll<GameObject>("Panels").OrderBy(p => p.name)) {
			// The NPC panel is active in the scene (its Awake sets NPCscreen.Instance) and its
			// OnEnable reads the managers, so it is made after them, below. So is the magazine:
			// active at load, its Awake reads the shared save and then hides it.
			if (panel.name != "Panel-Npc" && panel.name != "Panel-Magazine")
				AddPanel(root, panel);
			screens.newPanels.Add(panel);
		}
		Transform menu = root.transform.Find("Panel-Menu");
		if (menu != null) {
			foreach (var button in menuButtons) {
				Transform t = menu.Find(button.Key);
				PanelStates state = button.Value;
				if (t != null)
					t.GetComponent<UIButton>().onClick.Add(new EventDelegate(() => ScreenHelper.Instance.Trigger(state)));
			}
			Transform quit = menu.Find("Button-Quit");
			if (quit != null)
				quit.GetComponent<UIButton>().onClick.Add(new EventDelegate(() => ScreenHelper.Instance.ShowQuitConfirmation(false, true)));
		}

		// The managers, in the order that their Awake calls need each other.
		var managers = new GameObject("Managers");
		managers.AddComponent<SaveManager>();
		managers.AddComponent<DelayManager>();
		var library = managers.AddComponent<GameLibrary>();
		library.campaigns = Load<Campaign>("Content/Campaigns");
		library.monstersTypes = Load<Character>("Content/Monsters");
		library.playersTypes = Load<Character>("Content/Players");
		library.playersRaces = Load<CharacterRace>("Content/Races");
		library.playersClass = Load<CharacterClass>("Content/Classes");
		library.items = Load<Item>("Content/Items");
		library.conditions = Load<Condition>("Content/Conditions");
		library.DLCs = Load<DLC>("Content/DLCs");
		library.paradoxLoginPopupPrefab = Resources.Load<GameObject>("UI/Account/ParadoxLoginPopup");
		library.paradoxRegisterPopupPrefab = Resources.Load<GameObject>("UI/Account/ParadoxRegisterPopup");
		var media = managers.AddComponent<MediaLibrary>();
		media.panelChatBalloon = Resources.Load<GameObject>("UI/Chat/ChatBalloon");
		media.panelChatBalloonOption = Resources.Load<GameObject>("UI/Chat/ChatBalloonOption");
		managers.AddComponent<JalririaInputManager>();
		managers.AddComponent<ControllerSelector>();
		var masterManager = managers.AddComponent<MasterManager>();
		managers.AddComponent<ImmersiveModeEnabler>();
		Set(masterManager, "_5playerUnlockQuest", Resources.Load<GameObject>("Content/Quests/Quest03").GetComponent<Quest>());
		var battle = managers.AddComponent<BattleManager>();
		managers.AddComponent<ChatManager>();
		managers.AddComponent<DungeonEventsContainer>();
		managers.AddComponent<ParadoxAccountManager>();
		managers.AddComponent<PrilalioTelemetry>();
		var game = managers.AddComponent<GameManager>();
		EngineHost.KeepNull(game, "placeGO", "currentCampaign", "currentSecretEncounter", "InventoryFullPopup");
		var chairs = new List<Transform>();
		foreach (Transform child in root.transform.Find("Panel-Scene"))
			if (child.name.ToLower().Contains("chair"))
				chairs.Add(child);
		// A tap on a chair is MasterManager.Chair with its index: the sheet of the one sitting
		// there, or the character creator for an empty chair.
		for (int i = 0; i < chairs.Count; i++) {
			int index = i;
			chairs[i].Find("Button").GetComponent<JalririaSimpleButton>().onClick.Add(new EventDelegate(() => MasterManager.Instance.Chair(index)));
		}
		Set(game, "_chairs", chairs);
		Set(managers.AddComponent<GoodieManager>(), "allGoodies", Load<Goodie>("Content/Goodies"));
		// The goodies on the table, one selector a slot; they read GoodieManager when enabled, so
		// they are made after it.
		foreach (GoodieSlot slot in new[] { GoodieSlot.GoodieSlot1, GoodieSlot.GoodieSlot2 }) {
			var goodie = Child(root.transform.Find("Panel-Scene").gameObject, "Goodie-" + slot);
			goodie.AddComponent<BoxCollider>();
			var selector = goodie.AddComponent<GoodieSelector>();
			selector.sprite = goodie.AddComponent<UISprite>();
			selector.slot = slot;
		}
		AddPanel(root, Resources.Load<GameObject>("Panels/Panel-Npc"));
		// The dungeon master's buttons call the MasterManager, a scene object outside their prefab.
		Transform master = root.transform.Find("Panel-Master");
		foreach (var button in masterButtons) {
			Transform t = master.Find(button.Key);
			if (t != null)
				t.GetComponent<JalririaSimpleButton>().onClick.Add(new EventDelegate(masterManager, button.Value));
		}
		// A tap on the dungeon master at the table opens or closes his menu: the MasterManager's
		// master button, enabled by it only while the menu or the bare table shows.
		GameObject dungeonMaster = root.transform.Find("Panel-Scene/Master").gameObject;
		dungeonMaster.AddComponent<BoxCollider>();
		var masterButton = dungeonMaster.AddComponent<JalririaSimpleButton>();
		masterButton.onClick.Add(new EventDelegate(masterManager, "ToggleMenu"));
		Set(masterManager, "_masterButton", masterButton);
		// The settings' redeem button closes the settings (its prefab's Close), as their other
		// Open buttons do, then opens the redeem screen through the MasterManager.
		Transform redeem = root.transform.Find("Panel-System/Button-Redeem");
		if (redeem != null)
			redeem.GetComponent<JalririaSimpleButton>().onClick.Add(new EventDelegate(masterManager, "RedeemCode"));
		AddPanel(root, Resources.Load<GameObject>("Panels/Panel-Magazine"));

		// The seven monster slots of the battlefield, left to right; a tap on a slot is
		// BattleManager.MonsterTap with its index. They sit under a plain holder, not straight
		// under the UI root, so that ScreenHelper does not take their panel for a screen.
		var slots = Child(Child(root, "Battlefield"), "MonsterSlots");
		Set(battle, "_monsterSlots", slots.AddComponent<UIPanel>());
		var places = new List<MonsterManager.Place>();
		for (int i = 0; i < Constants.MaxMonsters; i++) {
			var slot = Child(slots, "Slot" + i);
			slot.SetActive(false);
			slot.AddComponent<BoxCollider>();
			int index = i;
			slot.AddComponent<JalririaSimpleButton>().onClick.Add(new EventDelegate(() => BattleManager.Instance.MonsterTap(index)));
			places.Add(new MonsterManager.Place { monsterSlot = slot.transform });
		}
		Set(game.monsterManager, "placesLeftToRight", places);

		// The debug tools of the game's debug build: the debug canvas, made once and kept across
		// scene loads; its DebugButton opens the log panel, whose Send button uploads the log.
		KyyDebugCanvas.Init();
	}

	static void AddPanel(GameObject root, GameObject panel)
	{
		GameObject instance = Object.Instantiate(panel);
		instance.name = panel.name;
		instance.transform.parent = root.transform;
	}

	static List<T> Load<T>(string folder) where T : Component
	{
		return Resources.LoadAll<GameObject>(folder).OrderBy(p => p.name)
			.Select(p => p.GetComponent<T>()).Where(c => c != null).ToList();
	}

	/// <summary>
	/// Sets a serialized field, as the scene file does, private ones included.
	/// </summary>
	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
			| System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	static GameObject Child(GameObject parent, string name)
	{
		var child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}
}
