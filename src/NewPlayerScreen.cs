/*
 * Drives the screen for creating a party member or rebuilding an existing one: the user picks a
 * character, race and class from three drop-down menus and previews the result on a stats sheet.
 * OnEnable chooses a Customization strategy from the panel state, seeds the indices and registers
 * for input; the strategy then sets button text, cost, level and which entries count as taken, and
 * performs the add. charIndex, raceIndex and classIndex are the shared state that menus,
 * highlights and GetSelectedCharacter read or write, and UpdateStats pushes them to labels, add
 * button and sheet. Add and delete run as coroutines waiting on confirmation popups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class NewPlayerScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
    /// <summary>
    /// Slot of the edited character in GameManager.tavernPlayers; it stays -1 unless the reset path
    /// sets it in OnEnable, and it is handed to the customization, the add confirmation and the
    /// delete path.
    /// </summary>
    private int tavernIndex = -1;

    /// <summary>
    /// Strategy chosen per panel state (ResetPlayerCustomization or NewPlayerCustomization) so one
    /// screen serves both flows; it decides the add button, cost, starting level and experience,
    /// which characters and classes count as already taken, and what confirming an add does.
    /// </summary>
    public interface Customization
    {
        void OnEnable(int tavernIndex);
        void UpdateButton(JalririaSimpleButton button, Character selectedChar);
        bool AlreadyAddedPlayer(Character character);
        bool AlreadyAddedClass(CharacterClass c);
        /// <summary>
        /// Returns true when the add went through, which is the only case in which the screen
        /// closes itself afterwards.
        /// </summary>
        bool ConfirmAddPlayer(int tavernIndex, int charIndex, int classIndex, int raceIndex);
        string AddButtonText(Character selectedChar);
        int AddButtonWidth { get; }
        string AddButtonSprite { get; }
        string ConfirmMessage { get; }
        string ConfirmTitle { get; }
        bool ShowDeleteButton {get;}
        int Level { get; }
        int Experience { get; }
        int Cost { get; set; }
    }

    #region NGuiData
    // Data for each of the characters
    private int charIndex = 0;
    /// <summary>
    /// Together with charIndex, these index the full GameLibrary lists, not positions in the
    /// filtered drop-down lists.
    /// </summary>
    private int raceIndex = 0;
    private int classIndex = 0;

    public UILabel characterLabel;
    public UILabel characterRaceLabel;
    public UILabel classLabel;

    // Data for the buttons, the new NGUI buttons where I need data send to them per each one because of the issues with UIButtonMessage not sending parameters
    [SerializeField]
    private JalririaSimpleButton _addButton;
    [SerializeField]
    private JalririaSimpleButton _deleteButton;
    [SerializeField]
    private UILabel _addLabel;
    [SerializeField]
    private UILabel _deleteLabel;

    public GameObject dropDownButtonPrefab;
    public GameObject characterMenuArrow;
    public GameObject classMenuArrow;
    public GameObject raceMenuArrow;

    [SerializeField]
    private JalririaSimpleTab _chooseCharacterBtn;
    [SerializeField]
    private JalririaSimpleTab _chooseRaceBtn;
    [SerializeField]
    private JalririaSimpleTab _chooseClassBtn;

    private DropDownMenu characterMenu;
    private DropDownMenu classMenu;
    private DropDownMenu raceMenu;

    /// <summary>
    /// The menu currently shown, or null; lastOpenMenu remembers the one shown before so the
    /// Previous and Next keys can reopen it after a Cancel.
    /// </summary>
    private DropDownMenu currentOpenMenu;
    private DropDownMenu lastOpenMenu;

    public GameObject statsPrefab;
    private PlayerStats stats;
    public Transform background;

    private Customization custom;

    [SerializeField]
    private GameObject buttons;
    [SerializeField]
    private GameObject controllerBG;

    /// <summary>
    /// NGUI color tag prefixed to the current choice in each drop-down; NGUIText.StripSymbols
    /// removes it again before names are compared.
    /// </summary>
    private string selectedLabelHighlightColor = "[EECC00]";

    /// <summary>
    /// Index saved by a Highlight call so RemoveHighlight can restore it; -1 means nothing to
    /// restore.
    /// </summary>
    private int previousClassIndex = -1;
    private int previousRaceIndex = -1;
    private int previousCharIndex = -1;
    #endregion

    /// <summary>
    /// Subscribes to gold changes first, then seeds the indices; the stats sheet is instantiated
    /// only on the first enable and reused afterwards, since OnDisable keeps it.
    /// </summary>
    private void OnEnable()
    {
        GameManager.GoldChanged += HandleGoldChanged;

        // Set a default race and class
        charIndex = 0;
        classIndex = 0;
        raceIndex = 0;

        if (stats == null)
        {
            // Create an instance of the stats (the player stats premade prefab, ignore the name)
            var statsGO = Instantiate(statsPrefab) as GameObject;
            statsGO.transform.SetParentKeepingLocalScale(background);
            statsGO.transform.localPosition = Vector3.zero;
            stats = statsGO.GetComponent<PlayerStats>();
        }

        // Reset flow: the indices are matched by name against the character selected in
        // MasterManager; FindIndex gives -1 when no entry matches.
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.ResetPlayer)
        {
            custom = new ResetPlayerCustomization();

            // Already has this player, so match it information
            Character tc = MasterManager.Instance.playerSelectedGO;
            charIndex = GameLibrary.Instance.playersTypes.FindIndex(X => X.CharacterName(1) == tc.CharacterName(1));
            raceIndex = GameLibrary.Instance.playersRaces.FindIndex(X => X.raceName == tc.characterRace.raceName);
            classIndex = GameLibrary.Instance.playersClass.FindIndex(X => X.className == tc.characterClass.className);
            tavernIndex = MasterManager.Instance.lastSelectedChair;

            if (!GameManager.Instance.FormingInitialParty)
            {
                // Because we're using 2 lists, we need to substract the index
                tavernIndex -= 5;
            }
        }
        else if (ScreenHelper.Instance.CurrentPanelState == PanelStates.CreateCharacter)
        {
            custom = new NewPlayerCustomization();

            // Short-circuits, so if no character is free, race and class are not rolled. Each
            // failing helper has already closed the screen and shown an alert, so returning here
            // skips the customization setup and input registration.
            if (GameManager.Instance.players != null)
            {
                // Find a random character and race for the players to have less useless information
                if (!RandomAvailableCharacter() || !RandomAvailableRace() || !RandomAvailableClass())
                {
                    return;
                }
            }
        }

        // Let the custom initalize
        custom.OnEnable(tavernIndex);
        // Delete is offered only when the strategy says so; the same flag gates the Action3 key in
        // OnKeyPress.
        _deleteButton.gameObject.SetActive(custom.ShowDeleteButton);
        _deleteLabel.gameObject.SetActive(custom.ShowDeleteButton);

        // Shows either the on-screen buttons or the controller background, then fills labels and
        // sheet from the seeded indices before input starts arriving.
        OnControllerChange();
        UpdateStats(true);
        JalririaInputManager.RegisterListener(this);
    }
    /// <summary>
    /// Menus are destroyed rather than hidden, so the next enable rebuilds them from fresh lists in
    /// ToggleMenu; custom is dropped so a new strategy is chosen on every enable.
    /// </summary>
    private void OnDisable()
    {
        GameManager.GoldChanged -= HandleGoldChanged;
        ClearMenu(ref characterMenu);
        ClearMenu(ref classMenu);
        ClearMenu(ref raceMenu);

        custom = null;
        ControllerSelector.Instance.Close(false);

        JalririaInputManager.UnregisterListener(this);
    }
    public void OnControllerChange()
    {
        buttons.SetActive(!MasterManager.Instance.controllerPanels);
        controllerBG.SetActive(MasterManager.Instance.controllerPanels);
    }
    /// <summary>
    /// Only presses are handled. Cancel closes an open menu, remembering it in lastOpenMenu, or
    /// else the screen; Previous and Next cycle character, race and class in opposite directions;
    /// unhandled events return before the tap sound plays.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        if (isPressed)
        {
            switch (evt)
            {
                case "Cancel / Close":
                    if (currentOpenMenu != null)
                    {
                        currentOpenMenu.gameObject.SetActive(false);
                        lastOpenMenu = currentOpenMenu;
                        currentOpenMenu = null;
                        UnselectAllTabs();
                        ControllerSelector.Instance.Reset();
                    }
                    else
                    {
                        Close();
                    }
                    break;

                case "Accept / Confirm":
                    // Confirm is forwarded to the selector only while a menu is open and a stick
                    // movement has already set the selector up.
                    if (currentOpenMenu != null && ControllerSelector.Instance.Initialized)
                    {
                        ControllerSelector.Instance.Select(false);
                        ControllerSelector.Instance.Reset();
                    }
                    break;
                
                case "Action2":
                    AddSelectedPlayer();
                    break;
                
                case "Action3":
                    if (custom.ShowDeleteButton)
                    {
                        DeleteCharacter();
                    }
                    break;

                case "Previous":
                    // With no menu open, Previous reopens the last menu, falling back to the
                    // character menu when none was opened yet.
                    if (currentOpenMenu == null)
                    {
                        ControllerSelector.Instance.Reset();
                        if (lastOpenMenu == characterMenu || lastOpenMenu == null)
                            ToggleCharacterMenu();
                        else if (lastOpenMenu == raceMenu)
                            ToggleRaceMenu();
                        else if (lastOpenMenu == classMenu)
                            ToggleClassMenu();
                    }
                    else
                    {
                        if (currentOpenMenu == raceMenu)
                        {
                            currentOpenMenu.gameObject.SetActive(false);
                            ControllerSelector.Instance.Reset();
                            ToggleCharacterMenu();
                        }
                        else if (currentOpenMenu == classMenu)
                        {
                            currentOpenMenu.gameObject.SetActive(false);
                            ControllerSelector.Instance.Reset();
                            ToggleRaceMenu();
                        }
                        else if (currentOpenMenu == characterMenu)
                        {
                            currentOpenMenu.gameObject.SetActive(false);
                            ControllerSelector.Instance.Reset();
                            ToggleClassMenu();
                        }
                    }
                    break;

                case "Next":
                    // Unlike Previous, Next opens nothing when no menu has been opened yet, though
                    // the tap sound still plays.
                    if (currentOpenMenu == null)
                    {
                        ControllerSelector.Instance.Reset();
                        if (lastOpenMenu == characterMenu)
                            ToggleCharacterMenu();
                        else if (lastOpenMenu == raceMenu)
                            ToggleRaceMenu();
                        else if (lastOpenMenu == classMenu)
                            ToggleClassMenu();
                    }
                    else
                    {
                        // Each branch hides the open menu itself before toggling the next, because
                        // ToggleMenu only changes the menu it is given. Forward order: character,
                        // race, class, then back to character.
                        if (currentOpenMenu == characterMenu)
                        {
                            currentOpenMenu.gameObject.SetActive(false);
                            ControllerSelector.Instance.Reset();
                            ToggleRaceMenu();
                        }
                        else if (currentOpenMenu == raceMenu)
                        {
                            currentOpenMenu.gameObject.SetActive(false);
                            ControllerSelector.Instance.Reset();
                            ToggleClassMenu();
                        }
                        else if (currentOpenMenu == classMenu)
                        {
                            currentOpenMenu.gameObject.SetActive(false);
                            ControllerSelector.Instance.Reset();
                            ToggleCharacterMenu();
                        }
                    }
                    break;
                default: return;
            }
            MediaLibrary.Instance.PlayTapSound();
        }
    }
    /// <summary>
    /// Stats-sheet button the stick last landed on, used to restore the selection when the selector
    /// is rebuilt over the sheet.
    /// </summary>
    JalririaSimpleButton lastSelectedSheetItem;
    /// <summary>
    /// The selector is set up lazily on the first stick movement, either over the open menu's
    /// buttons or over the stats sheet's buttons, and then moved.
    /// </summary>
    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt)
        {
            case "leftstick":
                if (!ControllerSelector.Instance.Initialized)
                {
                    if (currentOpenMenu != null)
                    {
                        int initIndex;
                        if (currentOpenMenu == characterMenu)
                        {
                            // Character and class drop-downs omit taken entries, so their list
                            // positions differ from library indices; the start index is found by
                            // matching each button's text, color tag stripped, to the current
                            // name. Races are never filtered, so raceIndex is used as it is.
                            initIndex = currentOpenMenu._buttons.FindIndex(x => NGUIText.StripSymbols(x.GetDataholder().stringParamValue) == GameLibrary.Instance.playersTypes[charIndex].CharacterName(1));
                        }
                        else if (currentOpenMenu == raceMenu)
                        {
                            initIndex = raceIndex;
                        }
                        else
                        {
                            initIndex = currentOpenMenu._buttons.FindIndex(x => NGUIText.StripSymbols(x.GetDataholder().stringParamValue) == GameLibrary.Instance.playersClass[classIndex].className);
                        }

                        ControllerSelector.Instance.Init(false, true, initIndex, currentOpenMenu.GetComponentsInChildren<JalririaSimpleButton>());
                    }
                    else
                    {
                        List<JalririaSimpleButton> list = new List<JalririaSimpleButton>(stats.GetComponentsInChildren<JalririaSimpleButton>());
                        // FindIndex returns -1 when the remembered item is not among the sheet's
                        // buttons.
                        int selectedIndex = list.FindIndex(x => x == lastSelectedSheetItem);
                        ControllerSelector.Instance.Init(false, true, selectedIndex, list.ToArray());
                    }
                }
                ControllerSelector.Instance.Move(movement);
                // Uses Unity's object truthiness, so a destroyed menu also counts as closed; only
                // sheet navigation is remembered.
                if (!currentOpenMenu)
                {
                    lastSelectedSheetItem = ControllerSelector.Instance.CurrentSelection;
                }
                break;
            default: break;
        }
    }
    /// <summary>
    /// Takes the field by ref so the field itself is nulled, letting ToggleMenu see it as missing
    /// and build a new one.
    /// </summary>
    private void ClearMenu(ref DropDownMenu menu)
    {
        if (menu != null)
        {
            Destroy(menu.gameObject);
            menu = null;
        }
    }
    /// <summary>
    /// Re-applies the strategy's button rules for the current selection whenever gold changes, then
    /// copies the button's label behind the gamepad icon tag for the controller label.
    /// </summary>
    private void HandleGoldChanged(int obj)
    {
        this.custom.UpdateButton(_addButton, GetSelectedCharacter());
        _addLabel.text = "[icon_gamepad_x] " + _addButton.Label.text;
    }
    /// <summary>
    /// Called with firstTime true for the initial display, highlights and restores, and with the
    /// default false only after a committed selection; the flag is passed inverted to
    /// PlayerStats.SetCharacter.
    /// </summary>
    private void UpdateStats(bool firstTime = false)
    {
        // Update stats but unmodified
        Character newCharacter = GetSelectedCharacter();

        // Update the labels
        characterLabel.text = newCharacter.CharacterName(1);
        classLabel.text = newCharacter.characterClass.TranslatedClassName;
        characterRaceLabel.text = newCharacter.characterRace.TranslatedRaceName;

        // Update the button
        custom.UpdateButton(_addButton, newCharacter);
        _addLabel.text = "[icon_gamepad_x] " + _addButton.Label.text;

        // The experience bar's parent is hidden on every refresh.
        stats.barExperience.transform.parent.gameObject.SetActive(false);
        stats.SetCharacter(newCharacter, !firstTime);
        UnselectAllTabs();
    }

    /// <summary>
    /// Fills in the entry at charIndex in GameLibrary.playersTypes, overwriting its race, class,
    /// skills, level, experience and vitals; the object returned is that library entry, not a new
    /// character.
    /// </summary>
    private Character GetSelectedCharacter()
    {
        // Retrieve data from the NGUI controls
        Character selectedCharacter = GameLibrary.Instance.playersTypes[charIndex];
        selectedCharacter.characterRace = GameLibrary.Instance.playersRaces[raceIndex];
        selectedCharacter.characterClass = GameLibrary.Instance.playersClass[classIndex];
        // Skills are replaced by a fresh list copied from the class, so skills from an earlier
        // preview do not pile up.
        selectedCharacter.skills = new List<Skill>();
        selectedCharacter.skills.AddRange(selectedCharacter.characterClass.skills);
        selectedCharacter.isPlayer = true;

        selectedCharacter.Level = custom.Level;
        selectedCharacter.experience = custom.Experience;

        // You always start with full HP / MP
        selectedCharacter.hp = selectedCharacter.maxHP;
        selectedCharacter.mp = selectedCharacter.maxMP;
        selectedCharacter.hpTarget = selectedCharacter.maxHP;
        selectedCharacter.mpTarget = selectedCharacter.maxMP;

        return selectedCharacter;
    }

    /// <summary>
    /// Picks a random library index among characters not already taken; a negative result means
    /// none is free, so the screen closes and an alert explains why.
    /// </summary>
    public bool RandomAvailableCharacter()
    {
        List<Character> unlockedCharacters = GameLibrary.Instance.playersTypes;
        charIndex = JalririaExtensions.FindRandomIndex(unlockedCharacters, x => !AlreadyAddedPlayer(x));
        if (charIndex < 0)
        {
            // There's no character avaialble...
            Close();
            Popup.AlertOptions alertOptions = new Popup.AlertOptions();
            PopupAlert.Show(alertOptions.Title(Language.Get("NewPlayer_NoCharactersAvailable_Title", "Interface")).Message(Language.Get("NewPlayer_NoCharactersAvailable", "Interface")));

            return false;
        }

        return true;
    }

    public bool RandomAvailableRace()
    {
        // Let's go fully random, avoid coding weird rules
        List<CharacterRace> characterRaces = GameLibrary.Instance.playersRaces;
        // Races are never filtered, so this always succeeds.
        raceIndex = characterRaces.GetRandomIndex();

        return true;
    }

    /// <summary>
    /// Same pattern as RandomAvailableCharacter, filtered by AlreadyAddedClass.
    /// </summary>
    public bool RandomAvailableClass()
    {
        List<CharacterClass> list = GameLibrary.Instance.playersClass;
        classIndex = list.FindRandomIndex(x => !AlreadyAddedClass(x));
        if (classIndex < 0)
        {
            // There's no class avaialble...
            Close();
            Popup.AlertOptions alertOptions = new Popup.AlertOptions();
            PopupAlert.Show(alertOptions.Title(Language.Get("NewPlayer_NoClassesAvailable_Title", "Interface")).Message(Language.Get("NewPlayer_NoClassesAvailable", "Interface")));

            return false;
        }

        return true;
    }

    private void UnselectAllTabs()
    {
        _chooseCharacterBtn.IsSelected = false;
        _chooseClassBtn.IsSelected = false;
        _chooseRaceBtn.IsSelected = false;
    }

    /// <summary>
    /// Shared open and close logic for the three drop-downs. The first call creates the menu one
    /// depth above this panel, parents it here and populates it with callback method names on this
    /// component; later calls just flip its active state.
    /// </summary>
    private void ToggleMenu(UIWidget.Pivot pivot, ref DropDownMenu menu, GameObject arrow, List<PlayerDropDownHelper> helpers, string goName, Vector3 globalPosition, string callback, string highlightcallback, string removehighlightcallback, int activeIndex, JalririaSimpleTab menuTab, TitleSections section, System.Action cancelCallback)
    {
        bool needsOpen = true;
        if (menu == null)
        {
            var targetCanvas = GetComponent<UIPanel>();
            int depth = targetCanvas.depth + 1;
            menu = DropDownMenu.Create(goName, pivot, dropDownButtonPrefab, globalPosition, new Vector2(0, -18), depth, cancelCallback);
            menu.transform.SetParentKeepingLocalScale(this.transform);
            menu.transform.SetLocalY(-1);

            menu.Populate(helpers, callback, highlightcallback, removehighlightcallback, this);
        }
        else
        {
            needsOpen = !menu.gameObject.activeSelf;
            menu.gameObject.SetActive(needsOpen);
        }

        // An opening menu gets a refreshed list and position, and NGUI's selected object is pushed
        // so that closing can pop it back.
        if (needsOpen)
        {
            menu.UpdateList(helpers, globalPosition);
            UICamera.PushSelectedObject();
        }
        else
        {
            UICamera.PopSelectedObject();
        }

        UnselectAllTabs();
        menuTab.IsSelected = needsOpen;

        arrow.SetActive(needsOpen);
        // lastOpenMenu takes the previously open menu, or keeps its old value when nothing was
        // open, before currentOpenMenu is updated.
        lastOpenMenu = currentOpenMenu ?? lastOpenMenu;
        currentOpenMenu = needsOpen ? menu : null;
    }

    public void ToggleClassMenu()
    {
        ToggleMenu(UIWidget.Pivot.TopLeft, ref classMenu, classMenuArrow, ToDropdownHelpers(GameLibrary.Instance.playersClass), "Character Class Dropdown", classLabel.transform.position, "SelectClass", "HighlightClass", "RemoveHighlight", classIndex, 
            _chooseClassBtn, TitleSections.Class, ToggleClassMenu);
    }

    /// <summary>
    /// Builds entries for unclaimed classes only, prefixing the highlight color to the class at
    /// classIndex. Example: with classIndex 2 and class 1 taken, the entries are classes 0, 2, 3
    /// and so on, and the second entry carries the color tag.
    /// </summary>
    List<PlayerDropDownHelper> ToDropdownHelpers(List<CharacterClass> classes)
    {
        var dropDowns = new List<PlayerDropDownHelper>();

        for (int i = 0; i < classes.Count; ++i)
        {
            CharacterClass clazz = classes[i];

            if(AlreadyAddedClass(clazz))
                continue;
            
            PlayerDropDownHelper dropDown = new PlayerDropDownHelper();
            dropDown.text = (classIndex == i ? selectedLabelHighlightColor : string.Empty) + clazz.TranslatedClassName;
            dropDown.body = clazz.body;
            dropDown.senses = clazz.senses;
            dropDown.mind = clazz.mind;
            dropDowns.Add(dropDown);
        }
        return dropDowns;
    }
    public void ToggleCharacterMenu()
    {
        ToggleMenu(UIWidget.Pivot.TopRight, ref characterMenu, characterMenuArrow, ToDropdownHelpers(GameLibrary.Instance.playersTypes), "Character Dropdown", characterLabel.transform.position, "SelectCharacter",
            "HighlightCharacter", "RemoveHighlight", charIndex, _chooseCharacterBtn, TitleSections.Character, ToggleCharacterMenu);
    }

    /// <summary>
    /// Same as the class version but for characters, filtered by AlreadyAddedPlayer and labelled
    /// with CharacterName(1).
    /// </summary>
    List<PlayerDropDownHelper> ToDropdownHelpers(List<Character> characters)
    {
        var dropDowns = new List<PlayerDropDownHelper>();

        for (int i = 0; i < characters.Count; ++i)
        {
            Character character = characters[i];
            if(AlreadyAddedPlayer(character))
                continue;
            
            PlayerDropDownHelper dropDown = new PlayerDropDownHelper();
            dropDown.text = (charIndex == i ? selectedLabelHighlightColor : string.Empty) + character.CharacterName(1);
            dropDown.body = character.body;
            dropDown.senses = character.senses;
            dropDown.mind = character.mind;
            dropDowns.Add(dropDown);
        }
        return dropDowns;
    }
    public void ToggleRaceMenu()
    {
        ToggleMenu(UIWidget.Pivot.Top, ref raceMenu, raceMenuArrow, ToDropdownHelpers(GameLibrary.Instance.playersRaces), "Race Dropdown", characterRaceLabel.transform.position, "SelectRace", "HighlightRace", "RemoveHighlight", raceIndex, 
            _chooseRaceBtn, TitleSections.Race, ToggleRaceMenu);
    }

    /// <summary>
    /// Races are listed in full, so entry positions equal library indices.
    /// </summary>
    List<PlayerDropDownHelper> ToDropdownHelpers(List<CharacterRace> races)
    {
        var dropDowns = new List<PlayerDropDownHelper>();

        for (int i = 0; i < races.Count; ++i)
        {
            CharacterRace race = races[i];
            PlayerDropDownHelper dropDown = new PlayerDropDownHelper();
            dropDown.text = (raceIndex == i ? selectedLabelHighlightColor : string.Empty) + race.TranslatedRaceName;
            dropDown.body = race.body;
            dropDown.senses = race.senses;
            dropDown.mind = race.mind;
            dropDowns.Add(dropDown);
        }
        return dropDowns;
    }

    private enum TitleSections
    {
        Character,
        Race,
        Class
    }

    /// <summary>
    /// Called by the menu with the chosen entry's text. Pending restores are cleared first so a
    /// later RemoveHighlight cannot undo the choice, then the menu is toggled shut before the
    /// empty-text check.
    /// </summary>
    public void SelectClass(string classs)
    {
        previousCharIndex = -1;
        previousClassIndex = -1;
        previousRaceIndex = -1;
        classs = NGUIText.StripSymbols(classs);

        ToggleClassMenu();

        // Empty string means 'cancel'
        if (string.IsNullOrEmpty(classs))
            return;

        // Looked up by translated name, matching the text the drop-down showed.
        classIndex = GameLibrary.Instance.playersClass.FindIndex(X => X.TranslatedClassName == classs);
        
        UpdateStats();
    }
    /// <summary>
    /// Hover preview: saves the current class index, then shows the highlighted class without
    /// committing. The other two saved indices are cleared, so only the class is restored by
    /// RemoveHighlight.
    /// </summary>
    public void HighlightClass(string classs)
    {
        previousCharIndex = -1;
        previousClassIndex = -1;
        previousRaceIndex = -1;
        previousClassIndex = classIndex;
        classs = NGUIText.StripSymbols(classs);
        
        classIndex = GameLibrary.Instance.playersClass.FindIndex(X => X.TranslatedClassName == classs);

        UpdateStats(true);
    }
    public void HighlightCharacter(string character)
    {
        previousCharIndex = -1;
        previousClassIndex = -1;
        previousRaceIndex = -1;
        previousCharIndex = charIndex;
        character = NGUIText.StripSymbols(character);
   
        charIndex = GameLibrary.Instance.playersTypes.FindIndex(X => X.CharacterName(1) == character);
        UpdateStats(true);
    }
    public void HighlightRace(string race)
    {
        previousCharIndex = -1;
        previousClassIndex = -1;
        previousRaceIndex = -1;
        previousRaceIndex = raceIndex;
        race = NGUIText.StripSymbols(race);

        raceIndex = GameLibrary.Instance.playersRaces.FindIndex(X => X.TranslatedRaceName == race);

        UpdateStats(true);
    }
    /// <summary>
    /// Ignored while the screen is inactive. Restores each index saved by a Highlight call, clears
    /// them all and redraws. Example: classIndex 1, HighlightClass on class 3 saves 1 and shows 3;
    /// RemoveHighlight sets it back to 1.
    /// </summary>
    public void RemoveHighlight()
    {
        if (!gameObject.activeInHierarchy)
            return;
        
        if (previousCharIndex > -1)
            charIndex = previousCharIndex;
        if (previousClassIndex > -1)
            classIndex = previousClassIndex;
        if (previousRaceIndex > -1)
            raceIndex = previousRaceIndex;
        
        previousCharIndex = -1;
        previousClassIndex = -1;
        previousRaceIndex = -1;
        UpdateStats(true);
    }
    /// <summary>
    /// Same flow as SelectClass for characters, matched by CharacterName(1).
    /// </summary>
    public void SelectCharacter(string character)
    {
        previousCharIndex = -1;
        previousClassIndex = -1;
        previousRaceIndex = -1;
        character = NGUIText.StripSymbols(character);

        ToggleCharacterMenu();

        // Empty string means 'cancel'
        if (string.IsNullOrEmpty(character))
            return;

        charIndex = GameLibrary.Instance.playersTypes.FindIndex(X => X.CharacterName(1) == character);
        UpdateStats();
    }
    public void SelectRace(string race)
    {
        previousCharIndex = -1;
        previousClassIndex = -1;
        previousRaceIndex = -1;
        race = NGUIText.StripSymbols(race);

        ToggleRaceMenu();

        // Empty string means 'cancel'
        if (string.IsNullOrEmpty(race))
            return;

        raceIndex = GameLibrary.Instance.playersRaces.FindIndex(X => X.TranslatedRaceName == race);
        UpdateStats();
    }
    /// <summary>
    /// Returns false as soon as the strategy reports the character free. Otherwise it counts as
    /// taken when it has quest prerequisites of which none was ever completed, when its magazine
    /// article is locked, or when a member of allPlayers shares its name; if none of these holds,
    /// false.
    /// </summary>
    private bool AlreadyAddedPlayer(Character character)
    {
        bool alreadyHasIt = custom.AlreadyAddedPlayer(character);
        if (!alreadyHasIt)
            return false;

        // Pre-requisite verification
        if (character.questPreRequesite.Count > 0)
        {
            // Exists is true if any prerequisite quest has been completed, so one completed quest
            // is enough.
            if (!character.questPreRequesite.Exists(obj => (GameManager.Instance.HasQuestEverBeenCompleted(obj))))
            {
                return true;
            }
        }
        if (!string.IsNullOrEmpty(character.magazineArticlePreRequisite))
        {
            if (!GameManager.Instance.IsMagazineContentUnlocked(character.magazineArticlePreRequisite))
                return true; // not unlocked magazine article...
        }

        List<Character> team = GameManager.Instance.allPlayers;
        foreach (Character c in team)
        {
            if (c.name == character.name)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Same layering for classes: the strategy first, then a locked class or a party member already
    /// using a class of the same name counts as taken.
    /// </summary>
    private bool AlreadyAddedClass(CharacterClass c)
    {
        bool alreadyHasIt = custom.AlreadyAddedClass(c);
        if (!alreadyHasIt)
            return false;

        if (!c.IsUnlocked)
            return true;

        List<Character> team = GameManager.Instance.allPlayers;
        foreach (Character tc in team)
        {
            if (tc.characterClass.name == c.name)
            {
                return true;
            }
        }
        return false;
    }
    public void AddSelectedPlayer()
    {
        StartCoroutine(AddSelectedPlayerCoroutine());
    }

    /// <summary>
    /// Without the five-player unlock, the party is capped at three members and an alert is shown
    /// instead.
    /// </summary>
    public IEnumerator AddSelectedPlayerCoroutine()
    {
        if (!MasterManager.Instance.canHave5Players && (GameManager.Instance.players.Count >= 3))
        {
            Popup.AlertOptions alertOptions = new Popup.AlertOptions();
            PopupAlert.Show(alertOptions.Title(Language.Get("NewPlayer_Title", "Interface")).Message(Language.Get("NewPlayer_LockedDescription", "Interface")));
            yield break;
        }
        // The strategy's cost decides affordability; too little gold brings up the get-more-gold
        // question instead of the confirmation.
        if (GameManager.Instance.CanAfford(custom.Cost))
        {
            string confirmation = Language.Get(custom.ConfirmMessage, "Interface");

            // Placeholders in the localized message are replaced by green-tagged names; [-] closes
            // the NGUI color.
            confirmation = confirmation.Replace("[player]", "[44AA44]" + GameLibrary.Instance.playersTypes[charIndex].CharacterName(1) + "[-]");
            confirmation = confirmation.Replace("[race]", "[44AA44]" + GameLibrary.Instance.playersRaces[raceIndex].TranslatedRaceName + "[-]");
            confirmation = confirmation.Replace("[class]", "[44AA44]" + GameLibrary.Instance.playersClass[classIndex].TranslatedClassName + "[-]");

            Popup.QuestionOptions questionOptions = new Popup.QuestionOptions();
            var popup = PopupQuestion.Show(questionOptions.Title(Language.Get(custom.ConfirmTitle, "Interface")).Message(confirmation));
            // Waits for the popup's answer; nothing changes unless yes is chosen and the strategy
            // accepts the add.
            yield return StartCoroutine(popup.Result.Wait);

            if (popup.Result.Value.data.yes)
            {
                var ok = custom.ConfirmAddPlayer(tavernIndex, charIndex, classIndex, raceIndex);

                if (ok)
                    Close();
            }
        }
        else
        {
            Helper.ShowGetMoreGoldQuestion(Language.Get("NewPlayer_OutOfGold", "Interface"));
        }
    }

    public void DeleteCharacter()
    {
        StartCoroutine(DeleteCharacterCoroutine());
    }

    /// <summary>
    /// Reads the character at tavernIndex before asking; deletion is refused while allPlayers holds
    /// two or fewer members.
    /// </summary>
    public IEnumerator DeleteCharacterCoroutine()
    {
        Character character = GameManager.Instance.tavernPlayers[tavernIndex];

        if (GameManager.Instance.allPlayers.Count > 2)
        {
            string message = Language.Get("Tavern_ConfirmDelete", "Interface") + " [339933]" + character.CharacterName(1) + ", " + character.characterClass.TranslatedClassName + " [-]?";
            Popup.QuestionOptions questionOptions = new Popup.QuestionOptions();
            var popup = PopupQuestion.Show(questionOptions.Title(Language.Get("Tavern_ConfirmDelete_Title", "Interface")).Message(message));
            yield return StartCoroutine(popup.Result.Wait);
            
            if (popup.Result.Value.data.yes)
            { 
                ConfirmDeletePlayer();
            }
        }
        else
        {
            Popup.AlertOptions alertOptions = new Popup.AlertOptions();
            PopupAlert.Show(alertOptions.Title(Language.Get("Tavern_Min_Title", "Interface")).Message(Language.Get("Tavern_Min", "Interface")));
        }
    }
    /// <summary>
    /// Runs only after confirmation. The character at tavernIndex is stripped of equipped items and
    /// its object destroyed before RemoveAt shifts the list, then the characters are saved and the
    /// tavern list rebuilt.
    /// </summary>
    private void ConfirmDeletePlayer()
    {
        ChatManager.Instance.RandomChat(ChatCategory.DeletePlayer, 1f);

        Close();
        // Close again for team screen
        Close();

        GameManager.Instance.tavernPlayers[tavernIndex].RemoveEquippedItems(true);
        Destroy(GameManager.Instance.tavernPlayers[tavernIndex].gameObject);

        GameManager.Instance.tavernPlayers.RemoveAt(tavernIndex);
        SaveManager.Instance.SaveCharacters();

        TavernScreen.Populate();
    }

    /// <summary>
    /// Refreshes the HUD before going back one panel state; ConfirmDeletePlayer calls it twice to
    /// leave two screens.
    /// </summary>
    public void Close()
    {
        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.UpdateHUD();
        ScreenHelper.Instance.Trigger(PanelStates.Back);
    }
}
