/*
 * Runs the dungeon master menu as a singleton: it tracks whether the menu is available, keeps the
 * master panel and button in step with ScreenHelper's panel state every frame, and turns menu
 * buttons into panel triggers. Chair presses go through a coroutine that shows a resurrect
 * question for dead players, opens a character sheet for living ones, or starts character creation
 * for empty chairs. lastSelectedChair is the shared selection written by chair and menu actions
 * and read by playerSelectedGO. The resurrect cost and index are kept between the popup and
 * ResurectPlayer. Changes to availability are broadcast through AvailableSetTo.
 */
using System.Collections;
using UnityEngine;
using System;

public class MasterManager : MonoBehaviour
{
	#region Statics

    /// <summary>
    /// Starts with an empty handler, so it can be invoked with no subscribers. Listeners get the
    /// raw value that was set, without the battle-mode check.
    /// </summary>
    public static event Action<bool> AvailableSetTo = ( a => { } );
    static MasterManager instance;

    #endregion

	#region Serialized

	/// <summary>
	/// Compared by name against completed quests to allow a fifth party member.
	/// </summary>
	[SerializeField] Quest _5playerUnlockQuest;
    /// <summary>
    /// Update keeps this button enabled only in the master menu or Background states.
    /// </summary>
    [SerializeField] JalririaSimpleButton _masterButton;

	#endregion

    public float _questXpModifier = 0.75f;
	/// <summary>
	/// Looked up by name in Start and reused by Update.
	/// </summary>
	GameObject _masterMenu;
	
	#region State

	/// <summary>
	/// Backing field for IsAvailable, which also requires not being in battle mode.
	/// </summary>
	bool _isAvailable;
	public bool runFromBattle;
	public bool showPlayerSheet;
	/// <summary>
	/// Values that are keys of GameManager.players pick a party member. Values of 5 or more index
	/// tavernPlayers offset by 5, so 7 picks tavernPlayers[2].
	/// </summary>
	public int lastSelectedChair;
    public bool inSecretEncounter = false;
    public bool inBattleChat = false;
	public int cheatRolls = 0;    
    public bool controllerPanels = false;

	#endregion


	void Awake()
	{
		instance = this;
		controllerPanels = false;
	}

	void Start()
	{
		// Assigning through the property raises AvailableSetTo at startup.
		IsAvailable = true;
        showPlayerSheet = true;
		_masterMenu = ScreenHelper.Instance.GetScreen("Panel-Master");
	}
	void Update()
	{
		// Reactivates the master panel whenever the panel state is DungeonMasterMenu but its
		// object is inactive, unless a secret encounter is running.
		if(ScreenHelper.Instance.CurrentPanelState == PanelStates.DungeonMasterMenu &&
			!_masterMenu.activeInHierarchy && !inSecretEncounter)
		{
			_masterMenu.SetActive(true);
		}
        // Writes only when the button disagrees with the master-menu state or the state is
        // Background. The written value is true exactly for DungeonMasterMenu or Background.
        if(_masterButton.IsEnabled != (ScreenHelper.Instance.CurrentPanelState == PanelStates.DungeonMasterMenu) || ScreenHelper.Instance.CurrentPanelState == PanelStates.Background)
            _masterButton.IsEnabled = (ScreenHelper.Instance.CurrentPanelState == PanelStates.DungeonMasterMenu || ScreenHelper.Instance.CurrentPanelState == PanelStates.Background);
    }

	public static MasterManager Instance
	{
		get
		{
			return instance;
		}
	}

	public float toolTipDelay
	{
		get
		{
			// Always -1 and the setter discards values, so showToolTips is always false.
			return -1.0f;
		}
		set
		{
		}
	}

    public bool showToolTips
    {
        get
        {
            return toolTipDelay >= 0;
        }
    }

    public bool showHotkeys
    {
        get
        {
            // Always false, and assignments are ignored.
            return false;
        }
        set
        {
        }
    }

    public bool IsFleeing { get; set; }

    public bool IsAvailable
    {
        get
        {
            // Reports unavailable during battle even when the backing flag is true.
            return _isAvailable && !IsInBattleMode;
        }
        set
        {
            // The flag is stored before notifying listeners. Turning availability off while the
            // master menu is open sends the screen back to Background.
            _isAvailable = value;
            AvailableSetTo(value);
            if (!value && ScreenHelper.Instance.CurrentPanelState == PanelStates.DungeonMasterMenu)
                ScreenHelper.Instance.Trigger(PanelStates.Background);
        }
    }
    
    public bool IsInBattleMode
	{
		get
		{
            ScreenHelper sh = ScreenHelper.Instance;
			// Battle mode also counts when BattleMode sits anywhere in the panel history, so
			// panels opened over a battle still report it.
			return sh.CurrentPanelState == PanelStates.BattleMode || sh.HistoryStackIncludes(PanelStates.BattleMode);
		}
	}

	public bool IsQuestPartyUnlockQuest(string quest)
	{
		return quest == _5playerUnlockQuest.name;  
	}

	public bool canHave5Players
	{
        // True after any New Game Plus run or once the unlock quest is in the campaign's completed
        // quests.
        get
        {
            //To allow exporting old test characters, new game plus activates 5 characters
            return SaveManager.Instance.CampaignSave.NewGamePlus > 0 ||
                SaveManager.Instance.CampaignSave.CompletedQuests.Contains(_5playerUnlockQuest.name);
        }
	}

    public Character playerSelectedGO
    {
        get
        {
            Character playerGO = null;
            // Party chairs are tried first, then tavern slots offset by 5. Returns null when
            // lastSelectedChair matches neither.
            if (GameManager.Instance.players.ContainsKey(lastSelectedChair))
            {
                playerGO = GameManager.Instance.players[lastSelectedChair];                 
            }
            else if (lastSelectedChair >= 5 && lastSelectedChair-5 < GameManager.Instance.tavernPlayers.Count)
            {
                playerGO = GameManager.Instance.tavernPlayers[lastSelectedChair-5];
            }
            return playerGO;
        }
    }

    /// <summary>
    /// Written in ChairCoroutine before the popup and read by ResurectPlayer, which resets them to
    /// -1 and 0.
    /// </summary>
    int _resurectPlayerIndex;
    int _resurectCost;

    public void ToggleMenu()
    {

        // Does nothing while the menu is unavailable, including during battle.
        if (!IsAvailable)
        {
            return;
        }

        bool questCompleted = GameManager.Instance.isInitialQuestCompleted();
        ScreenHelper sh = ScreenHelper.Instance;
        // In the master menu with the initial quest done, this goes back to Background. From
        // Background it opens the master menu. In the master menu before the initial quest is
        // done, it only deactivates the panel object and leaves the panel state as it is.
        if (sh.CurrentPanelState == PanelStates.DungeonMasterMenu && questCompleted != false)
        {
            sh.Trigger(PanelStates.Background);
        }
        else if (sh.CurrentPanelState == PanelStates.Background)
        {
            sh.Trigger(PanelStates.DungeonMasterMenu);
        }
        else if (sh.CurrentPanelState == PanelStates.DungeonMasterMenu && !questCompleted)
        {
            sh.GetScreen("Panel-Master").SetActive(false);
        }
    }

	public void HideMenu()
    {
        // Leaves the master menu only once the initial quest is completed, and otherwise does
        // nothing.
        bool questCompleted = GameManager.Instance.isInitialQuestCompleted();
        ScreenHelper sh = ScreenHelper.Instance;
        if (sh.CurrentPanelState == PanelStates.DungeonMasterMenu)
        {
            if (questCompleted)
            {
                sh.Trigger(PanelStates.Background);
            }
        }
    }

    public void Chair(int index)
    {
        // Runs as a coroutine so the resurrect question can be awaited.
        StartCoroutine(ChairCoroutine(index));
    }

    public IEnumerator ChairCoroutine(int index)
    {
        // Chair presses are ignored until a campaign is loaded.
        if (!GameManager.Instance.IsCampaignLoaded)
        {
            yield break;
        }

        // An occupied chair whose player is not feared leads to resurrection or the sheet. Every
        // other chair goes to the creation branch below.
        if (GameManager.Instance.players.ContainsKey(index) && !GameManager.Instance.players[index].isFeared)
        {
            bool showResurrectPopup = GameManager.Instance.players[index].isDead && IsAvailable;
            // This equals showPlayerSheet && (IsAvailable || IsInBattleMode).
            bool showCharacterSheet = showPlayerSheet && (IsAvailable || (!IsAvailable && IsInBattleMode));

            if (showResurrectPopup)
            {
                // With nobody alive and too little gold to resurrect, the game ends instead of
                // asking.
                if (GameManager.Instance.PlayersAlive() == 0 && !GameManager.Instance.HaveEnoughGoldToResurect())
                {
                    ScreenHelper.Instance.Trigger(PanelStates.GameOver);
                }
                else
                {						

                    _resurectCost = GameManager.Instance.ResurectCost(GameManager.Instance.players[index].Level);
                    // The passive fraction lowers the cost, which is then rounded and clamped at
                    // 0. A base of 100 with 0.25 gives 75. A fraction of 1.5 gives -50, which is
                    // clamped to 0.
                    _resurectCost = Mathf.Max(Mathf.RoundToInt(_resurectCost - _resurectCost * GameManager.Instance.players[index].PassiveLessResurectCost()), 0);
                    _resurectPlayerIndex = index;

                    //Ask if you want to resurect that person
                    Popup.QuestionOptions options = new Popup.QuestionOptions();
                    PopupQuestion popup = PopupQuestion.Show(
						                      options.Title(Language.Get("MasterManager_Ressurrect_Title", "Interface"))
						                  .Message(Language.Get("MasterManager_Ressurrect", "Interface") + " [F0D209][icon_gold][000000]" + _resurectCost + "?"));

                    // Waits for the player's answer. ResurectPlayer then reads the stored index
                    // and cost.
                    yield return StartCoroutine(popup.Result.Wait);
                    if (popup.Result.Value.data.yes)
                    {
                        ResurectPlayer();
                    }
                }
            }
            else if (showCharacterSheet)
            {
                lastSelectedChair = index;
                // PC outside battle gets the wide sheet, and otherwise the standard character
                // sheet is used.
                if (!IsInBattleMode && GameManager.Instance.IsPC)
                {
                    ScreenHelper.Instance.Trigger(PanelStates.PlayerSheetWide);
                }
                else
                {
                    ScreenHelper.Instance.Trigger(PanelStates.CharacterSheet);
                }
            }
            // Sent for every occupied, non-feared chair, whichever branch ran above.
            new MessageChoosePlayer(index);        
        }
        else if(IsAvailable || ScreenHelper.Instance.CurrentPanelState == PanelStates.Tavern)
        {
			// Empty chairs start character creation when the menu is available or the Tavern is
			// open.
			lastSelectedChair = index;
			ScreenHelper.Instance.Trigger(PanelStates.CreateCharacter);
		}
    }

    public void ResurectPlayer()
    {
        // The player is revived only when SpendGold reports success, and is then healed by 1 and
        // the characters are saved.
        if (GameManager.Instance.SpendGold(_resurectCost))
        {
			MediaLibrary.Instance.PlayAudio("resurrect");
            GameManager.Instance.players[_resurectPlayerIndex].isDead = false;
            GameManager.Instance.players[_resurectPlayerIndex].Heal(1);
            SaveManager.Instance.SaveCharacters();

            // When the revived player is the only one alive, ToggleMenu runs once, and again if
            // that landed on Background. From the master menu with the initial quest done, this
            // goes to Background and back to the master menu. From Background it goes straight to
            // the master menu.
            if (GameManager.Instance.GetAlivePlayers().Count == 1)
            {
                ToggleMenu();
                if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Background)
                {
                    ToggleMenu();
                }
            }
        }
        else
        {
            Helper.ShowGetMoreGoldQuestion(Language.Get("MasterManager_Ressurrect_OutOfGold", "Interface"));   
        }
        // The pending index and cost are cleared whether or not the gold was spent.
        _resurectPlayerIndex = -1;
        _resurectCost = 0;
    }

    public bool OpenSheet()
    {        
        var buttons = ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().PlayerButtons;
        // Returns false, changing nothing, when no HUD player button is both active and has its
        // collider enabled.
        if (buttons.FindAll(x => x.gameObject.activeInHierarchy && x.collider.enabled).Count <= 0)
            return false;  

        // An empty selected chair falls back to the first player found by Helper.GetNextPlayer
        // from -1.
        if (!GameManager.Instance.players.ContainsKey(lastSelectedChair))
        {
            lastSelectedChair = Helper.GetNextPlayer(-1, isNext : true);
        }
        if (GameManager.Instance.players.Count == 0)
        {
            lastSelectedChair = 1; //just open the first chair
			ScreenHelper.Instance.Trigger(PanelStates.CreateCharacter); 
		}
		else if (!IsInBattleMode && GameManager.Instance.IsPC)
		{
			ScreenHelper.Instance.Trigger(PanelStates.PlayerSheetWide);
		}
		else
		{
	        ScreenHelper.Instance.Trigger(PanelStates.CharacterSheet);
		}
        return true;
    }

    public void Battle()
	{
		ScreenHelper.Instance.Trigger(PanelStates.CreateBattleMenu);
	}

	public void Rest()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Rest);
	}

	public void Inn()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Rest);
	}

	public void Crafting()
	{
		// PC uses the wide panel variant, as the shop and stash actions below also do.
		if (GameManager.Instance.IsPC)
		{
			ScreenHelper.Instance.Trigger(PanelStates.CraftingWide);
		}
		else
		{
			ScreenHelper.Instance.Trigger(PanelStates.Crafting);
		}
	}

	public void Enchanter()
	{
		// Selects the first player before the shop opens.
		lastSelectedChair = Helper.GetNextPlayer(-1, isNext : true);
		if (GameManager.Instance.IsPC)
		{
			ScreenHelper.Instance.Trigger(PanelStates.ShopWide);
		}
		else
		{
			ScreenHelper.Instance.Trigger(PanelStates.Shop);
		}
	}

    public void Map()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Map);
    }

    public void Dungeon()
    {
		ScreenHelper.Instance.Trigger(PanelStates.Dungeon);
    }

    public void RedeemCode()
    {
        ScreenHelper.Instance.Trigger(PanelStates.RedeemCode);
    }

    public void Stash()
    {
		lastSelectedChair = Helper.GetNextPlayer(-1, isNext : true);
		if (GameManager.Instance.IsPC)
		{
			ScreenHelper.Instance.Trigger(PanelStates.StashWide);
		}
		else
		{
			ScreenHelper.Instance.Trigger(PanelStates.Stash);
		}
    }

	public void Search()
	{
		lastSelectedChair = Helper.GetNextPlayer(-1, isNext : true);
		ScreenHelper.Instance.Trigger(PanelStates.Search);
	}

    public void GetMoreGold()
    {
        // Toggles the gold panel's active state, but only outside battle mode.
        if (!IsInBattleMode)
        {
            GameObject go = ScreenHelper.Instance.GetScreen("Panel-GetGold");
            go.SetActive(!go.activeSelf);
        }
    }

	public void Quest()
	{
		ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
	}

	public void AbandonQuest()
	{
		GameManager gm = GameManager.Instance;

		gm.IsMasterEnabled = true;

		// A place hidden from the map, or a Dungeon place during a dungeon quest, moves the party
		// to the first place connected by road. Both checks can run, and the second one uses the
		// new place's roads. Each move needs at least one road connection.
		if(!gm.placeGO.showOnMap)
		{
			gm.ChangePlace(gm.placeGO.ConnectedByRoad[0]);
		}
		if(gm.CurrentQuest.questType == QuestType.Dungeon && gm.placeGO.GetComponent<Dungeon>() != null)
		{   
			gm.ChangePlace(gm.placeGO.ConnectedByRoad[0]);
		}
				//remove all previous quest from completed!
				
		Quest prevQuest = gm.CurrentQuest.previousQuest;
			
		// Walks the previousQuest chain and removes every earlier quest from the completed list.
		while (prevQuest != null)
		{
			gm.RemoveQuestCompleted(prevQuest.name);
			prevQuest = prevQuest.previousQuest;
		}

		// The quest object is destroyed and cleared before saving, so the saved current quest is
		// empty.
		Destroy(gm.CurrentQuest.gameObject);
		gm.CurrentQuest = null;

		SaveManager.Instance.SaveCurrentQuest();
		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
	}

    public void System()
    {
		// Pressing while Settings is open closes the system screen and returns. A settings
		// sub-screen is closed first, then Settings is opened.
		if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Settings)
		{				
			ScreenHelper.Instance.GetScreen<SystemScreen>("Panel-System").Close(); 
			return;
		}
		else if (ScreenHelper.Instance.CurrentPanelState == PanelStates.HotkeySettings)
		{
			ScreenHelper.Instance.GetScreen<KeyboardSettingsScreen>("Panel-HotkeySettings").Close(); 
		} 
		else if (ScreenHelper.Instance.CurrentPanelState == PanelStates.ScreenSettings)
		{
			ScreenHelper.Instance.GetScreen<ResolutionSettingsScreen>("Panel-ScreenSettings").Close();
		}
        else if (ScreenHelper.Instance.CurrentPanelState == PanelStates.HudSettings)
        {
            ScreenHelper.Instance.GetScreen<HudSettingsScreen>("Panel-HudSettings").Close();
        }


		ScreenHelper.Instance.Trigger(PanelStates.Settings);
        
    }

    public void Tavern()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Tavern);
    }

    public void SaveAndExit()
	{
		GameManager.Instance.ExitGame(true);
	}

    public void SecretEncounter()
    {
        GameManager.Instance.CreateSecretEncounter();
    }

    public void EnableImmersion()
    {
        // Needs an ImmersiveModeEnabler component on the same GameObject.
        GetComponent<ImmersiveModeEnabler>().EnableImmersion();
    }

    public Vector3 MasterSpriteWorldPos
	{
		get
        {
            return transform.position;
        }
	}
}
