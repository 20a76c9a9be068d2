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
		camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();

		// The UI root holds every panel; ScreenHelper finds them as its children.
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		var screens = root.AddComponent<ScreenHelper>();
		screens.newPanels = new List<GameObject>();
		foreach (GameObject panel in Resources.LoadAll<GameObject>("Panels").OrderBy(p => p.name)) {
			GameObject instance = (GameObject)Object.Instantiate(panel);
			instance.name = panel.name;
			instance.transform.parent = root.transform;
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
		managers.AddComponent<MediaLibrary>();
		managers.AddComponent<JalririaInputManager>();
		managers.AddComponent<ControllerSelector>();
		Set(managers.AddComponent<MasterManager>(), "_5playerUnlockQuest", Resources.Load<GameObject>("Content/Quests/Quest03").GetComponent<Quest>());
		var battle = managers.AddComponent<BattleManager>();
		managers.AddComponent<ChatManager>();
		managers.AddComponent<DungeonEventsContainer>();
		managers.AddComponent<ParadoxAccountManager>();
		var game = managers.AddComponent<GameManager>();
		EngineHost.KeepNull(game, "placeGO", "currentCampaign", "currentSecretEncounter");
		var chairs = new List<Transform>();
		foreach (Transform child in root.transform.Find("Panel-Scene"))
			if (child.name.ToLower().Contains("chair"))
				chairs.Add(child);
		Set(game, "_chairs", chairs);
		Set(managers.AddComponent<GoodieManager>(), "allGoodies", Load<Goodie>("Content/Goodies"));

		// The seven monster slots of the battlefield, left to right.
		var slots = Child(root, "MonsterSlots");
		Set(battle, "_monsterSlots", slots.AddComponent<UIPanel>());
		var places = new List<MonsterManager.Place>();
		for (int i = 0; i < 7; i++) {
			var slot = Child(slots, "Slot" + i);
			slot.AddComponent<BoxCollider>();
			places.Add(new MonsterManager.Place { monsterSlot = slot.transform });
		}
		Set(game.monsterManager, "placesLeftToRight", places);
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
