/*
 * Keeps the UI panels under this object and switches between them through a history of panel state
 * objects. On Start it makes copies of any prefab panels not yet present as children. It then
 * indexes each direct child with a UIPanel by name, sets the static Initialized flag and registers
 * for key input. Trigger is the entry point: it records the change in the static history through
 * SetHistory, then hides the panels the new state does not list and shows those it does. A popup
 * state instead only shows its own panel. Key presses map to the menu, handbook, character sheet
 * and quit confirmation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScreenHelper : MonoBehaviour, IInputListener, IInputKeyListener {

	/// <summary>
	/// Prefabs copied in Start keeping their prefab local position at full scale.
	/// </summary>
	public List<GameObject> newPanels;
	/// <summary>
	/// Prefabs copied in Start at the local origin and at half scale.
	/// </summary>
	public List<GameObject> oldPanels;
	
	/// <summary>
	/// List of panels that does not play well with the central manager of panels
	/// for some reason, the HAS to be done manually instead.
	/// </summary>
	private List<string> unmanagedPanels = new List<string>() {
		"Panel-RollPartyDices", 
		"Panel-Npc", 
		"Panel-GoToNextChat", 
		"Panel-PlayerBattle",
		"Panel-CombatEffects",
		"Panel-ScreenOverlays",
	};

	private static StaticInitializer _staticInitializer = new StaticInitializer();
	/// <summary>
	/// Static history stack shared by all instances; the last element is the state that Back
	/// returns to. The 3 is only an initial capacity, not a limit.
	/// </summary>
	private static List<States.PanelState> previousStates = new List<States.PanelState>(3);

	/// <summary>
	/// Set in Awake, so it stays null until an instance has awoken; a later instance replaces an
	/// earlier one.
	/// </summary>
	private static ScreenHelper instance = null;
	public static ScreenHelper Instance
	{
		get { return instance; }
	}


	// Use this for initialization
	void Awake () {
		instance = this;
	}
	
	void Start () {
		
		if (newPanels != null)
		{
			foreach (GameObject panel in newPanels)
			{
				if (panel == null) continue;

				// Matching is by name only, so a panel already placed in the scene or made earlier
				// is not duplicated.
				if (HasChild(panel.name)) continue;

				GameObject newPanel = Instantiate(panel) as GameObject;
				// Instantiate adds "(Clone)" to the name; the name is set back because HasChild
				// and the screens dictionary both key on it.
				newPanel.name = panel.name;
				// Setting parent keeps the world position, so the local position and scale are set
				// afterwards.
				newPanel.transform.parent = transform;
				newPanel.transform.localPosition = panel.transform.localPosition;
				newPanel.transform.localScale = Vector3.one;
			}
		}

		if (oldPanels != null)
		{
			foreach (GameObject panel in oldPanels)
			{
				if (panel == null) continue;
				
				if (HasChild(panel.name)) continue;
				
				GameObject newPanel = Instantiate(panel) as GameObject;
				newPanel.name = panel.name;
				newPanel.transform.parent = transform;
				newPanel.transform.localPosition = Vector3.zero;
				newPanel.transform.localScale = Vector3.one * 0.5f;
			}
		}
		
		//fetch panels to be used.
		screens = new Dictionary<string, GameObject>();
		// Passing true includes inactive panels. Only direct children are kept, and the first
		// panel wins when names repeat.
		foreach (UIPanel panel in GetComponentsInChildren<UIPanel>(true))
		{
			if (!screens.ContainsKey(panel.name) && panel.transform.parent == transform)
				screens.Add(panel.name, panel.gameObject);
		}
		
		InitStateMachine();
		JalririaInputManager.RegisterListener (this);
	}
	
	/// <summary>
	/// Looks only at direct children, not deeper descendants.
	/// </summary>
	private bool HasChild(string name)
	{
		foreach (Transform child in transform)
		{
			if (child.name == name) return true;
		}
		
		return false;
	}
	
	//key is the gameobject name
	private Dictionary<string, GameObject> screens;
	/// <summary>
	/// Needs Start to have filled screens first; an unknown name throws KeyNotFoundException.
	/// </summary>
	public GameObject GetScreen( string screenName )
	{
		return screens[screenName];
	}
	/// <summary>
	/// Returns null before Start or when the stored object has been destroyed, but an unknown name
	/// still throws.
	/// </summary>
	public T GetScreen<T>( string screenName ) where T: MonoBehaviour
	{
		if ( screens == null) return null;
		GameObject screen = screens[screenName];
		if (screen == null) return null;
		return screen.GetComponent<T>();
	}


    public States.PanelState StateObject
    {
        get
        {
            return stateObject;

        }
    }


	private States.PanelState stateObject = new States.Start();
	
	
	/// <summary>
	/// Static, so it stays true once any instance has run Start.
	/// </summary>
	public static bool Initialized { get; private set; }
	
	
	// Use this for initialization
	private void InitStateMachine()
	{
		// The state machine is now initialized
		Initialized = true;
	}
	

	
	/// <summary>
	/// The state that was current before the latest SetHistory call; unlike PreviousPanelState, it
	/// is not changed when the history is trimmed.
	/// </summary>
	private PanelStates realPrevPanelState;
	private PanelStates currentPanelState;
	
	/// <summary>
	/// Grabs the next state object and alters the history
	/// </summary>
	private bool SetHistory( PanelStates nextState )
	{
		// Leaving a popup still changes the history and runs Leave and Enter. Trigger then skips
		// all panel toggling, so panels behind the popup stay as they were.
		bool allowTrigger = true;

        if (stateObject.isPopUp)
        {
            allowTrigger = false;
        }



		// If the state is already in the history, remove all states after that one
		int historyIndex = previousStates.FindIndex( X => X.stateEnum == nextState );
		
		States.PanelState prevStateObject;
		// Example: history [MainMenu, Map, Inventory] and next state Map gives index 1. The stored
		// Map object is reused, and Map and Inventory are removed, leaving [MainMenu].
		if (historyIndex >= 0)
		{
			prevStateObject = previousStates[ historyIndex ];
			if (previousStates.Count > historyIndex)
				previousStates.RemoveRange( historyIndex, previousStates.Count - historyIndex );

		}
		else // If it's not new history, add the state
		{
			// The state being left is pushed first, so the top of the history is always the state
			// just left, which is what Back resolves to.
			previousStates.Add(stateObject);
			
			// now grab the state object, if none exists create a new blank one
			prevStateObject = CreateStateObject( nextState );
			// An enum value with no case in CreateStateObject yields null, and this line then
			// throws NullReferenceException.
			prevStateObject.stateEnum = nextState;
			prevStateObject.prevState = stateObject;
		}
		

		// The old state's Leave runs before the new state's Enter.
		stateObject.Leave();
		prevStateObject.Enter();
		
		// now save the state object and ender the state
		stateObject = prevStateObject;
		

		realPrevPanelState = currentPanelState;
		currentPanelState = nextState;


        return allowTrigger;
	}

	public List<string> GetEnabledPanels()
	{
		return stateObject.GetEnabledPanels();
	}
	public List<string> GetEnabledPanelsWithoutStatusBar()
	{
		List<string> panels = stateObject.GetEnabledPanels();
		panels.Remove("Panel-StatusBar");
		return panels;
	}

	// If you set Trigger to Back, you will go back to the previous screen
	/// <summary>
	/// Triggers a new screenchange event. if Trigger.Back is passed as argument it 
	/// will revert to previous state
	/// </summary>
	/// <param name="trigger">the PanelStates whether this is the new state or Trigger.Back for previous state
	/// </param>
	public void Trigger( PanelStates trigger )
	{
		ToolTip.HideToolTip();
		// The check comes before Back is resolved, so asking again for the current state does
		// nothing at all.
		if (currentPanelState == trigger)
		{
			return;
		}
		
		if(trigger == PanelStates.Back)
		{
			trigger = PreviousPanelState;
		}



		
		// Clears the current UI selection so keyboard or controller focus does not stay on a
		// widget of a panel about to be hidden.
		UICamera.selectedObject = null;
		
		// False means the state left was a popup; the history has changed, but no panel is
		// toggled.
		if (!SetHistory(trigger))
		{
			return;
		}
		
		List<string> panelsToEnable = GetEnabledPanels();
		
		
		// the state object tells us whether this should close all previous
        // States
		if (!stateObject.isPopUp)
		{
			// Hides every indexed panel that the new state does not list and that is not
			// unmanaged. Panel-Victory stays open when its component is missing or
			// ShouldNotBeClosed returns true.
			foreach (string panelName in screens.Keys)
			{
				if (unmanagedPanels.Contains(panelName)) continue; // continue doesn't go well in try/catch blocks
				if (panelsToEnable.Contains(panelName)) continue;

				try
				{
					if (panelName == "Panel-Victory") {
						VictoryScreen victoryScreen = GetScreen<VictoryScreen>("Panel-Victory");
						if ( victoryScreen == null || victoryScreen.ShouldNotBeClosed(trigger) ) {
							continue;
						}
					}
					screens[panelName].SetActive(false);
				}
				catch { throw; }
			}
			
			foreach (string panelToEnable in panelsToEnable)
			{
				if (unmanagedPanels.Contains(panelToEnable)) continue; // continue doesn't go well in try/catch blocks
				
				try
				{
					// The master panel is shown only while MasterManager reports it as available.
					if (panelToEnable == "Panel-Master" && !MasterManager.Instance.IsAvailable)
						continue;

					// A listed name that is not a child panel throws KeyNotFoundException here.
					screens[panelToEnable].SetActive(true);
				}
				catch { throw; }
			}
		}
		else{
			// Over a popup, the panels already shown stay active and only the popup's own panel is
			// switched on.
			if (!string.IsNullOrEmpty(stateObject.ownPanel))
            {
				screens[stateObject.ownPanel].SetActive(true);
            }
		}

		// Special Fix :S
		if (trigger == PanelStates.MainMenu)
			StartCoroutine(ForceMainMenu());
	}
	/// <summary>
	/// If the state is still MainMenu one frame later, the repeated Trigger returns at its first
	/// check. It only acts when another non-popup state was entered in the same frame.
	/// </summary>
	IEnumerator ForceMainMenu() {
		yield return null;
		// A popup opened over the main menu in the same frame (Settings, after its sub-screens'
		// Back) stays; leaving it here would keep its panel and lose the menu's history.
		if (!stateObject.isPopUp)
			Trigger(PanelStates.MainMenu);
	}

    /// <summary>
    /// Returns a new object on each call. Values without a case, such as Back and NullState, give
    /// null.
    /// </summary>
    public States.PanelState CreateStateObject(PanelStates trigger)
    {

        switch (trigger)
        {
            case PanelStates.MainMenu: return new States.MainMenu();
            case PanelStates.LoadGame: return new States.LoadGame();
            case PanelStates.NewGame: return new States.NewGame();
            case PanelStates.Background: return new States.Background();
            case PanelStates.CreateCharacter: return new States.CreateCharacter();
			case PanelStates.Settings: return new States.Settings();
			case PanelStates.Shop: return new States.Shop();
            case PanelStates.CharacterSheet: return new States.CharacterSheet();
            case PanelStates.Inventory: return new States.Inventory();
            case PanelStates.Tavern: return new States.Tavern();
			case PanelStates.DungeonMasterMenu: return new States.DungeonMasterMenu();
            case PanelStates.QuestMenu: return new States.QuestMenu();
            case PanelStates.Map: return new States.Map();
            case PanelStates.TravelMode: return new States.TravelMode();
            case PanelStates.Rest: return new States.Rest();
			case PanelStates.Crafting: return new States.Crafting();
			case PanelStates.Enchanter: return new States.Enchanter ();
            case PanelStates.CreateBattleMenu: return new States.CreateBattleMenu();
            case PanelStates.BattleMode: return new States.BattleMode();
            case PanelStates.Victory: return new States.Victory();
            case PanelStates.Defeat: return new States.Defeat();
            case PanelStates.GameOver: return new States.GameOver();
                case PanelStates.GetGold: return new States.GetGold();
                case PanelStates.Dungeon: return new States.Dungeon();
				case PanelStates.RedeemCode: return new States.RedeemCode();
				case PanelStates.ResetPlayer: return new States.ResetPlayer();
				case PanelStates.Search: return new States.Search();
				case PanelStates.SecretEncounter: return new States.SecretEncounterPanel();

				case PanelStates.Stash: return new States.Stash();
				case PanelStates.Bestiary: return new States.Bestiary();
				case PanelStates.Handbook: return new States.Handbook();
				case PanelStates.Popup: return new States.Popup();
				case PanelStates.UseItem: return new States.UseItem();
				case PanelStates.Magazine: return new States.Magazine();
				case PanelStates.DailyChallenge: return new States.DailyChallenge();
				case PanelStates.Credits: return new States.Credits();
				case PanelStates.GoodieShop: return new States.GoodieShop();
				case PanelStates.CloudSave: return new States.CloudSave();
				case PanelStates.ScreenSettings: return new States.ScreenSettings();
				case PanelStates.HotkeySettings: return new States.HotkeySettings();
				case PanelStates.Cheats: return new States.Cheats();
				case PanelStates.PlayerSheetWide: return new States.PlayerSheetWide();
				case PanelStates.CraftingWide: return new States.CraftingWide();
				case PanelStates.ShopWide: return new States.ShopWide();
				case PanelStates.StashWide: return new States.StashWide();
				case PanelStates.HudSettings: return new States.HudSettings();
				
        }

		return null;
    }

	/// <summary>
	/// Reads the top of the history without removing it; it gives NullState when the history is
	/// empty.
	/// </summary>
	public PanelStates PreviousPanelState
	{
		get
		{
			if (previousStates.Count > 0)
				return previousStates[previousStates.Count-1].stateEnum;

			// if screen is empty you are on panel 0 etc.
			return PanelStates.NullState;
		}
	}
	/// <summary>
	/// Linear search by enum over the whole history.
	/// </summary>
	public bool HistoryStackIncludes(PanelStates state)
	{
		return previousStates.Find (X => X.stateEnum == state) != null; 
	}

	public PanelStates RealPreviousPanelState
	{
		get
		{
			return realPrevPanelState;
		}
	}

	public PanelStates CurrentPanelState
	{
		get
		{
			return currentPanelState;
		}
	}




	

	private bool IsPanelActive( string panel )
	{
		if (!screens.ContainsKey(panel)) return false;
		
		GameObject o = GetScreen(panel);
		// Uses activeInHierarchy, so a panel whose parent is inactive counts as not active.
		return o != null && o.activeInHierarchy;
	}

	public void OnControllerChange() {
	}

	static Dictionary<string, int> bee;
	public void OnKeyPress(string evt, bool isPressed)
	{
		// Keys are ignored unless the first UI camera has keyboard input turned on.
		if (UICamera.list.size == 0 || !UICamera.list[0].useKeyboard) return;
		bool handled = false;
		switch (evt)
		{
		case "Accept / Confirm":
				MasterManager.Instance.ToggleMenu();
			handled = true;
			break;
		case "Menu":
				GameManager.Instance.TogglePlayersHandbook();
			handled = true;
			break;
		case "Cancel / Close":
				ShowQuitConfirmation();
			handled = true;
			break;
		case "Character Sheet": 
				// The tap sound plays for this key only when OpenSheet reports that it opened
				// something.
				handled = MasterManager.Instance.OpenSheet();
			break;
		}
		if (handled)
			MediaLibrary.Instance.PlayTapSound();
	}
	
	
	/// <summary>
	/// Runs as a coroutine on this component so it can wait for the popup's answer. quitgame picks
	/// the texts for quitting the application rather than returning to the menu.
	/// </summary>
	public void ShowQuitConfirmation(bool pauseMusic = false, bool quitgame=false, System.Action<bool> resultCallback=null)
	{
		StartCoroutine(ShowQuitConfirmationCoroutine(pauseMusic, quitgame, resultCallback));
	}
	System.Collections.IEnumerator ShowQuitConfirmationCoroutine(bool pauseMusic, bool quitgame, System.Action<bool> resultCallback)
	{
		if (pauseMusic)
			MediaLibrary.Instance.CurrentMusic.Pause();
		
		string title = string.Empty;
		string message = string.Empty;
		if (quitgame)
		{
			title = Language.Get("System_Quit_Title", "Interface");
			message = Language.Get("System_Quit_Message", "Interface");
		}
		else
		{
			title =	Language.Get("System_QuitToMenu_Title", "Interface");
			message = Language.Get("System_QuitToMenu_Message", "Interface");

		}
			
		var popOpt = new Popup.QuestionOptions();
		var popup = PopupQuestion.Show(popOpt.Title(title).Message(message));

		// Suspends until the popup has an answer; music paused earlier resumes whatever the answer
		// was.
		yield return StartCoroutine(popup.Result.Wait);
		if (pauseMusic)
			MediaLibrary.Instance.CurrentMusic.Play();
		
		if (resultCallback != null)
		{
			// The callback gets the answer before any exit action runs.
			resultCallback(popup.Result.Value.data.yes );
		}
		
		if (popup.Result.Value.data.yes)
		{
			// Yes on the main menu on PC closes the application; anywhere else it calls
			// ExitGame(true).
			if (CurrentPanelState == PanelStates.MainMenu && GameManager.Instance.IsPC)
				Application.Quit();
			else {
				GameManager.Instance.ExitGame(true);
			}
		}
	}
	
	
}
