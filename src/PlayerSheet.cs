/*
 * Overlays the sheet of the character chosen by MasterManager.playerSelectedGO, showing stats,
 * conditions and action buttons. OnEnable creates the stats panel once, picks which buttons show,
 * then subscribes to character change events and input, and OnDisable undoes those subscriptions.
 * Cycling players changes MasterManager.Instance.lastSelectedChair and then rebuilds stats and
 * conditions for the new selection. Keyboard and controller input reach OnKeyPress and
 * OnAxisMovement, which drive skill selection, player cycling, closing and the controller
 * selector.
 */
using UnityEngine;

// A sheet that is overlaid on top of the screen and displays the player sheet
public class PlayerSheet : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener {
  public CharacterTitlebar titlebar;
  public GameObject statsPrefab;
  public Transform background;
  public Transform conditions;
  public GameObject conditionPrefab;
  public GameObject inventoryButton;
  public GameObject useItemButton {
    get {
      return _useItemButton;
    }
  }
  [SerializeField]
  private GameObject _useItemButton;
  public GameObject editCharButton;
  public UISprite leftArrow;
  public UISprite rightArrow;

  private PlayerStats stats;

  // keep track of the last level of our character (if it's greater than what's last saved, we do level-up stuff)
  private int lastLevel;

  /// <summary>
  /// Null when the selected object is not a PlayerCharacter, which makes the update methods return
  /// early.
  /// </summary>
  private PlayerCharacter SelectedPlayer {
    get {
      return MasterManager.Instance.playerSelectedGO as PlayerCharacter;
    }
  }

  #region MonoBehaviour Methods
  private void OnEnable() {
    // instantiate the player stats if we need to
    if (stats == null) {
      GameObject statsInstance = Instantiate(statsPrefab) as GameObject;
      statsInstance.transform.SetParentKeepingLocalScale(background);
      statsInstance.transform.localPosition = Vector3.zero;
      stats = statsInstance.GetComponent<PlayerStats>();
    }
    bool lastSelectedWasBattleButton = MasterManager.Instance.lastSelectedChair >= 5;
    bool formingInitialParty = GameManager.Instance.FormingInitialParty;
    // Edit character and use item are shown exclusively: edit when the last chair was a battle
    // button or the initial party is being formed, use item otherwise.
    bool anyButton = lastSelectedWasBattleButton || formingInitialParty;
    useItemButton.SetActive(anyButton == false);
    editCharButton.SetActive(anyButton);

    // deactivate the arrows if we select Galilea or Gizmo
    bool canCyclePlayer = Helper.CanCyclePlayer(MasterManager.Instance.lastSelectedChair);
    // Arrows are dimmed to quarter alpha instead of hidden.
    Color color = !canCyclePlayer ? new Color(1f, 1f, 1f, 0.25f) : Color.white;
    leftArrow.color = color;
    rightArrow.color = color;

    UpdateStats();
    UpdateConditions();

    inventoryButton.SetActive(!formingInitialParty && MasterManager.Instance.IsInBattleMode == false);

    OnControllerChange();//If we are in controller mode, we need to hide some guis
    JalririaInputManager.RegisterListener(this);
    // These subscriptions are removed in OnDisable, so the sheet only reacts to changes while it
    // is enabled.
    Character.ConditionsChanged += UpdateConditions;
    Character.StatsChanged += UpdateStats;

  }
  private void OnDisable() {
    ControllerSelector.Instance.Close(false);
    JalririaInputManager.UnregisterListener(this);
    Character.ConditionsChanged -= UpdateConditions;
    Character.StatsChanged -= UpdateStats;
  }
  #endregion

  #region Conditions
  public void UpdateConditions(Character character) {
    // Event handler that ignores changes to characters other than the one shown.
    if (character == SelectedPlayer) {
      UpdateConditions();
    }
  }
  public void UpdateConditions() {
    PlayerCharacter player = SelectedPlayer;
    if (player == null) {
      return;
    }
    // Old icons are always cleared, so outside battle mode or while inactive the condition area
    // ends up empty.
    JalririaExtensions.DestroyAllChildren(conditions);
    if (MasterManager.Instance.IsInBattleMode && gameObject.activeInHierarchy) {
      for (int i = 0; i < player.conditions.Count; i++) {
        Condition condition = player.conditions[i];

        GameObject go = Instantiate(conditionPrefab) as GameObject;
        go.transform.SetParentKeepingLocalScale(conditions);

        UISprite sprite = go.GetComponent<UISprite>();
        sprite.spriteName = condition.Sprite;

        UILabel label = sprite.GetComponentInChildren<UILabel>();
        // The damage label's text is set for every condition, but the label is shown only for
        // damaging types.
        label.text = player.ConditionDamages[condition].ToString();
        label.gameObject.SetActive(condition.IsDamagingType);

        LocalisationKey localisationKey = go.AddComponent<LocalisationKey>();
        localisationKey.keyTitle = condition.ConditionNameKey;
        localisationKey.key = condition.ConditionDescriptionKey;
        localisationKey.sheet = "Interface";

        UIEventListener.Get(go).onClick += stats.ShowDescription;

        // Hovering an icon passes its index to ShowConditionInfo, and leaving passes -1 to clear
        // the description.
        go.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate("ShowConditionInfo", this, new object[] { i });
        go.GetComponent<JalririaSimpleButton>().SetMouseOverLeftDelegate("ShowConditionInfo", this, new object[] { -1 });

        SetConditionPosition(i, sprite, label);
      }
    }
  }
  #endregion

  #region Update and Setup
  public static void UpdateScreen() {
    PlayerSheet playerSheet = ScreenHelper.Instance.GetScreen<PlayerSheet>("Panel-PlayerSheet");
    // Refreshes only if the panel exists and is active, so calling it while the sheet is closed
    // does nothing.
    if (playerSheet != null && playerSheet.gameObject.activeInHierarchy) {
      playerSheet.UpdateStats();
    }
  }

  public void UpdateTitleBar() {
    Character character = MasterManager.Instance.playerSelectedGO;
    if (character != null) {
      titlebar.UpdateTitlebar(character);
    }
  }

  public void UpdateStats(Character character) {
    if (character == SelectedPlayer) {
      UpdateStats();
    }
  }

  // update all facets of the sheet based on the selected character
  private void UpdateStats() {
    Character character = SelectedPlayer;
    if (character == null) {
      return;
    }

    stats.SetCharacter(character, false);
    titlebar.UpdateTitlebar(character);

    // update the inventory button
    this.inventoryButton.SetActive(!GameManager.Instance.FormingInitialParty && MasterManager.Instance.IsInBattleMode == false);
    if (MasterManager.Instance.IsInBattleMode == false) {
      int numberOfUsableItems = GameManager.Instance.NumberOfUsableItemsOutsideBattle();
      // Outside battle the use item button stays visible but turns gray when no item is usable.
      // UseItem then returns without acting.
      _useItemButton.GetComponent<UIWidget>().color = numberOfUsableItems > 0 ? Color.white : Color.gray;
    } else {
      _useItemButton.SetActive(false);
    }
  }
  #endregion

  #region Conditions

  void ShowConditionInfo(int i) {
    // Any index outside the current children, such as the -1 sent on mouse leave, clears the
    // description.
    if (conditions.childCount > i && i > -1) {
      stats.ShowDescription(conditions.GetChild(i).gameObject);
    } else {
      stats.ShowDescription(null);
    }

  }
  private void SetConditionPosition(int i, UISprite sprite, UILabel label) {
    sprite.transform.position = conditions.position;
    // Icons fill two columns, 50 units apart, with one row per pair. Index 3 gives x 50 and y of
    // one sprite height.
    int x = (i % 2) * 50;
    int y = (i / 2) * sprite.height;
    sprite.transform.localPosition += new Vector3(x, y);
    if (x > 0) {
      // For the second column the label's x is mirrored to the other side of the icon, and its y
      // and z are set to 0.
      label.transform.localPosition = new Vector3(-label.transform.localPosition.x, 0, 0);
    }
  }

  #endregion

  public void Close() {
    HUD.UpdatePlayerHudVisibility();
    // On the victory screen the sheet just hides itself. Elsewhere it goes back a panel state.
    if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory) {
      gameObject.SetActive(false);
    } else {
      ScreenHelper.Instance.Trigger(PanelStates.Back);// go back effectively closing this screen

      PlayerBattleScreen pbs = ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle");
      if (MasterManager.Instance.IsInBattleMode && pbs != null && pbs.ActivePlayer != null) {
        // Reopens the battle menu only when the active player's turn has not ended and the active
        // battle character is a player character.
        if (!pbs.ActivePlayer.EndTurn) {
          Character character = BattleManager.Instance.ActiveCharacter;
          if (character is PlayerCharacter) {
            (character as PlayerCharacter).ShowBattleMenu(true);
          }
        }
      }
    }
  }

  #region Controller Support
  public void NextPlayer() {
    // The chair changes first, so the refresh calls and the levelUpNotice reset apply to the newly
    // selected player.
    MasterManager.Instance.lastSelectedChair = Helper.GetNextPlayer(MasterManager.Instance.lastSelectedChair, true);
    UpdateStats();
    UpdateConditions();
    (SelectedPlayer).levelUpNotice = false;
  }
  public void PreviousPlayer() {
    MasterManager.Instance.lastSelectedChair = Helper.GetNextPlayer(MasterManager.Instance.lastSelectedChair, false);
    UpdateStats();
    UpdateConditions();
    (SelectedPlayer).levelUpNotice = false;
  }

  public GameObject controllerBG;
  public GameObject buttons;
  public GameObject browseLabel;
  /// <summary>
  /// In controller mode the clickable buttons give way to the controller background. The browse
  /// hint shows only when players can be cycled.
  /// </summary>
  public void OnControllerChange() {
    buttons.SetActive(!MasterManager.Instance.controllerPanels);
    controllerBG.SetActive(MasterManager.Instance.controllerPanels);
    browseLabel.SetActive(MasterManager.Instance.controllerPanels && Helper.CanCyclePlayer(MasterManager.Instance.lastSelectedChair));
  }

  public void OnKeyPress(string evt, bool isPressed) {
    switch (evt) {
      case "Previous":
        PreviousPlayer();
        break;
      case "Next":
        NextPlayer();
        break;
      // Keys a1 to a6 select skill slots 0 to 5 on the stats panel.
      case "a1":
        stats.SelectSkill(0);
        break;
      case "a2":
        stats.SelectSkill(1);
        break;
      case "a3":
        stats.SelectSkill(2);
        break;
      case "a4":
        stats.SelectSkill(3);
        break;
      case "a5":
        stats.SelectSkill(4);
        break;
      case "a6":
        stats.SelectSkill(5);
        break;
      case "Accept / Confirm":
        // Upgrading happens only when the stats panel's upgrade button is enabled.
        if (stats._upgradeSkillButton.IsEnabled) {
          stats.UpgradeSkill();
        }
        break;
      case "Cancel / Close":
        Close();
        break;
      case "Action2":
        // Edit character takes priority over use item when both are active.
        if (editCharButton.activeInHierarchy) {
          EditCharacter();
        } else if (useItemButton.activeInHierarchy) {
          UseItem();
        }
        break;
      default:
        // Unhandled events return here, so only handled keys play the tap sound.
        return;
    }
    MediaLibrary.Instance.PlayTapSound();

  }

  // Controller methods
  private System.Collections.Generic.List<JalririaSimpleButton> GetButtons() {
    System.Collections.Generic.List<JalririaSimpleButton> result = new System.Collections.Generic.List<JalririaSimpleButton>();
    // Stats buttons come before condition buttons in the navigation list.
    result.AddRange(stats.GetComponentsInChildren<JalririaSimpleButton>());
    result.AddRange(conditions.GetComponentsInChildren<JalririaSimpleButton>());

    return result;
  }
  public void OnAxisMovement(string evt, Vector2 movement) {
    switch (evt) {
      case "leftstick":
        // The controller selector is initialized on the first left stick movement, with buttons
        // collected from the stats panel and the condition icons at that moment.
        if (ControllerSelector.Instance.Initialized == false) {
          ControllerSelector.Instance.Init(false, true, 0, GetButtons().ToArray());
        }
        ControllerSelector.Instance.Move(movement);
        break;
    }
  }
  #endregion

  #region Buttons

  public void Inventory() {
    ScreenHelper.Instance.Trigger(PanelStates.Inventory);
  }


  public void EditCharacter() {
    ScreenHelper.Instance.Trigger(PanelStates.ResetPlayer);
  }


  public void UseItem() {
    int numberOfUsableItems = GameManager.Instance.NumberOfUsableItemsOutsideBattle();
    if (numberOfUsableItems == 0) {
      return;
    }
    StartCoroutine(SelectedPlayer.UseItem());
  }
  #endregion
}
