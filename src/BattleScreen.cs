using System;
using System.Linq;
using System.Collections.Generic;
using DunGen;
using UnityEngine;

/// <summary>
/// Controls the Battle Screen
/// This is the screen that has a predefined number of monsters to choose from and a sidebar of information about what monster you have selected.
/// </summary>
public class BattleScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener, OnLanguageChange
{
    /// <summary>
    /// The available monsters that can be selected.
    /// </summary>
    public List<Character> placeMonsters;

    /// <summary>
    /// The monster that is currently selected.
    /// </summary>
    public UILabel monsterName;

    /// <summary>
    /// The level of the monster that is shown
    /// </summary>
    public UILabel monsterLevel;

    /// <summary>
    /// The monster size of the monster that is shown
    /// </summary>
    public UILabel monsterSize;

    /// <summary>
    /// The monster's description.
    /// </summary>
    public UILabel monsterDescription;

    /// <summary>
    /// The monster's sprite
    /// </summary>
    public UISprite monsterSprite;

    /// <summary>
    /// The difficult bar. The higher the difficulty, the more full the bar is.
    /// </summary>
    public UISlider difficultyBar;

    /// <summary>
    /// The message shown when not all monsters have been added to a battle. Hidden when 0 monsters are added to the battle
    /// </summary>
    public GameObject messageRemove;

    /// <summary>
    /// The next monster arrow
    /// </summary>
    public GameObject nextMonsterArrow;

    /// <summary>
    /// Game Object for the Previous Monster Arrow
    /// </summary>
    public GameObject previousMonsterArrow;

    /// <summary>
    /// The QuestIcon will show if the Monster being added can be used as a quest monster
    /// </summary>
    public UISprite questIcon;

    /// <summary>
    /// The QuestLabel will show if the monster being added can be used as a quest monster
    /// </summary>
    public UILabel questLabel;

    /// <summary>
    /// The maximum bounds for scaled up monsters
    /// </summary>
    public Vector2 scaleUpLimit;


    /// <summary>
    /// Stores in the starting battle button.
    /// </summary>
    [SerializeField]
    private JalririaSimpleButton _startBattleBtn;

    /// <summary>
    /// The store add monster button
    /// </summary>
    [SerializeField]
    private JalririaSimpleButton _addMonsterButton;

    /// <summary>
    /// The store close button
    /// </summary>
    [SerializeField]
    private JalririaSimpleButton _closeBtn;

    /// <summary>
    /// BG For the PS3 controller hints
    /// </summary>
    [SerializeField]
    GameObject controllerBG;

    [SerializeField]
    GameObject browseLabel;

    /// <summary>
    /// Keeps track of which monsters have been added to the battle
    /// </summary>
    List<int> _addedMonsters = new List<int>();

    /// <summary>
    /// Determines if the monster manual is being shown. If true, the battle area will not be cancelled when this window is disabled
    /// </summary>
    bool _showingMonsterManual = false;

    /// <summary>
    /// The current index of the monster being shown.
    /// </summary>
    private int _monsterIndex;

    /// <summary>
    /// Runs when the window is opened
    /// </summary>
    private void OnEnable()
    {
        // The encounter is cleared and then rebuilt from _addedMonsters further down, so a
        // reopened screen shows the same picks.
        GameManager.Instance.monsterManager.Reset();

        Place place = GameManager.Instance.placeGO.GetComponent<Place>();
        if (place == null) return;

        placeMonsters = place.GetMonsters();
        // Sorts by ascending level. _addedMonsters stores indices into this sorted list, so the
        // re-adding below depends on place.GetMonsters() and this sort giving the same order each
        // time the screen opens.
        placeMonsters.Sort( (x,y) => (x.Level - y.Level) );

        // With no monsters, UpdateStats would index placeMonsters[0] and fail, so the screen is
        // closed instead.
        if(placeMonsters.Count == 0) {
            Cancel();
            return;
        }
        // On return from the monster manual, _monsterIndex is kept so the same monster stays
        // shown. Otherwise the first quest-relevant monster is preselected, or index 0 if none
        // matches.
        if(!_showingMonsterManual) {
            _monsterIndex = 0;
            Quest quest = GameManager.Instance.CurrentQuest;
            bool shouldMonsterBeQuestMonster = quest != null && quest.IsAtDestination && (quest.hasMonster || quest.questType == QuestType.Collect);
            if(shouldMonsterBeQuestMonster) {
                for(int i = 0; i < placeMonsters.Count; i++) {
                    Character monster = placeMonsters[i];
                    bool isGettingMonsterContainedWithinMonstersThatDrop = (quest.questType == QuestType.Collect && monster.name == quest.monstersThatDrop[0])
                        || (quest.hasMonster && monster.name == quest.monster.name || (quest.hasMonster && quest.monstersThatDrop.Contains(monster.name)));
                    if(isGettingMonsterContainedWithinMonstersThatDrop) {
                        _monsterIndex = i;
                        break;
                    }
                }
            }

        }
        // The flag only needs to last for one disable/enable round trip, so it is cleared here
        // once it has been read.
        _showingMonsterManual = false;

        // Browsing arrows are hidden when there is only one monster to show.
        nextMonsterArrow.SetActive(placeMonsters.Count > 1);
        previousMonsterArrow.SetActive(placeMonsters.Count > 1);

        if(_addedMonsters.Count > 0) {
            foreach(int monsterIndex in _addedMonsters) {
                GameManager.Instance.monsterManager.AddMonster(placeMonsters[monsterIndex]);
                GameManager.Instance.monsterManager.UpdateAllPositions();
                UpdateStats();
            }
        }
        UpdateStats();

        BattleManager.Instance.UpdateMonsterSlotDepths();
        OnControllerChange();

        // This listener is removed again in OnDisable.
        JalririaInputManager.RegisterListener(this);
    }

    /// <summary>
    /// Removes the monster.
    /// </summary>
    /// <param name="index">Index.</param>
    public void RemoveMonster(int index)
    {
        // An out-of-range index is ignored, but the stats still refresh.
        if (index < _addedMonsters.Count)
        {
            _addedMonsters.RemoveAt (index);
        }

        UpdateStats ();
    }

    /// <summary>
    /// Updates the monster being shown, difficulty, quest icon status, and the button status based on the monster being shown
    /// </summary>
    void UpdateStats() {
        GameManager.Instance.monsterManager.UpdateAllPositions();
        ResetDifficulty();
        UpdateDifficulty();

        MonsterCharacter monster = placeMonsters[_monsterIndex] as MonsterCharacter;

        //Get Quest Status
        Quest quest = GameManager.Instance.CurrentQuest;
        bool isCampaignQuestAtDestinatination = quest != null && quest.IsAtDestination;
        if(isCampaignQuestAtDestinatination) {
            bool shouldSlayMonster = quest.questType == QuestType.Slay && (quest.what.ToLower() == monster.name.ToLower() || (quest.whatInMonstersThatDrop && quest.monstersThatDrop.Contains(monster.name)) );
            bool shouldCollectItemFromMonster = quest.questType == QuestType.Collect && quest.monstersThatDrop[0] == monster.name;
            if(shouldSlayMonster) {
                questLabel.text = string.Format(Language.Get("Quest_Slay_Text", "DynamicDescriptions"), GameManager.Instance.CurrentQuest.CurrentHowMany, GameManager.Instance.CurrentQuest.howMany);
            } else if(shouldCollectItemFromMonster) {
                questLabel.text = Language.Get("Quest_Collect_Text", "DynamicDescriptions");
            } else {
                // If the shown monster is not relevant to the quest, the flag is reused to hide
                // the icon and the label.
                isCampaignQuestAtDestinatination = false;
            }
        }
        questIcon.gameObject.SetActive(isCampaignQuestAtDestinatination);
        questLabel.gameObject.SetActive(isCampaignQuestAtDestinatination);

        monsterName.text = monster.CharacterName();
        // Monsters whose level scales show the party's average level instead of their own.
        if(monster.scaleMonsterLevel) {
            monsterLevel.text = GameManager.Instance.levelAvg.ToString ();
        } else {
            monsterLevel.text = monster.Level.ToString ();
        }
        monsterSize.text = monster.enemySize.ToString ();
        monsterDescription.text = string.Empty;

        // When the sprite has no atlas assigned, the atlas is looked up by the name held in its
        // RuntimeAtlasLoader.
        UIAtlas atlas = monster.transform.FindChild("sprite").GetComponent<UISprite>().atlas;
        RuntimeAtlasLoader loader = monster.transform.FindChild("sprite").GetComponent<RuntimeAtlasLoader>();

        if (atlas == null && loader != null) {
            atlas = RuntimeAtlasLoader.GetAtlasByName(loader.atlasName);
        }

        monsterSprite.atlas = atlas;
        monsterSprite.spriteName = monster.SpriteName + "-idle-1";
        monsterSprite.MakePixelPerfect();

        UISpriteData spriteInfo = monsterSprite.GetAtlasSprite();
        // The sprite is scaled up only when both of its sizes are strictly below the limit. For
        // example, with a limit of (100,100), a 80x60 sprite is drawn at 120x90.
        bool monsterCanBeScaledUp = spriteInfo.width < scaleUpLimit.x && spriteInfo.height < scaleUpLimit.y;
        monsterSprite.transform.localScale = monsterCanBeScaledUp ? new Vector3(1.5f,1.5f,1.5f) : Vector3.one;
        // The sprite sits at a base position of (-42,-193), moved by each monster's own offset.
        monsterSprite.transform.localPosition = new Vector3(-42f + monster.BattleScreenOffset.x, -193f + monster.BattleScreenOffset.y, 0f);

        _addMonsterButton.IsEnabled = GameManager.Instance.monsterManager.CanAddMonster (monster);
        // Start is enabled only when at least one monster and at least one player are alive.
        _startBattleBtn.IsEnabled = (GameManager.Instance.monsterManager.MonstersAlive > 0) && (GameManager.Instance.PlayersAlive() > 0);

        // The remove hint is visible exactly when at least one monster has been added. activeSelf
        // is checked so the visibility is only changed when it needs to change.
        if(GameManager.Instance.monsterManager.MonstersAlive == 0 && messageRemove.activeSelf)
        {
            messageRemove.SetActive(false);
        }
        else if(GameManager.Instance.monsterManager.MonstersAlive != 0 && !messageRemove.activeSelf)
        {
            messageRemove.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the next monster in the placeMonsters list.
    /// </summary>
    public void NextMonster()
    {
        // Mathf.Repeat wraps in both directions. With 4 monsters, 3 + 1 becomes 0, and in
        // PreviousMonster 0 - 1 becomes 3. RoundToInt turns the float result back into an index.
        _monsterIndex = Mathf.RoundToInt(Mathf.Repeat(_monsterIndex + 1, placeMonsters.Count));
        UpdateStats();
    }

    /// <summary>
    /// Shows the previous monster in the placeMonsters list
    /// </summary>
    public void PreviousMonster()
    {
        _monsterIndex = Mathf.RoundToInt(Mathf.Repeat(_monsterIndex - 1, placeMonsters.Count));
        UpdateStats ();
    }

    /// <summary>
    /// Run when the input method changes. If OnScreen, enable the add and start buttons, else, hide them as the BattleScreenButton script will
    /// display the Square and Triangle button hints
    /// </summary>
    public void OnControllerChange() {
        NGUITools.SetActive(_startBattleBtn.gameObject, !MasterManager.Instance.controllerPanels);
        NGUITools.SetActive(_closeBtn.gameObject, !MasterManager.Instance.controllerPanels);
        NGUITools.SetActive(_addMonsterButton.gameObject, !MasterManager.Instance.controllerPanels);
        NGUITools.SetActive(controllerBG, MasterManager.Instance.controllerPanels);
        // The browse hint is shown only for controller panels when there is more than one monster.
        NGUITools.SetActive(browseLabel, MasterManager.Instance.controllerPanels && placeMonsters.Count > 1);
    }

    /// <summary>
    /// Recieves the keyboard input and passes it to where it is necessary
    /// </summary>
    /// <param name="evt">Evt.</param>
    /// <param name="isPressed">If set to <c>true</c> is pressed.</param>
    public void OnKeyPress(string evt, bool isPressed) {
        switch(evt) {
            case "Previous":
                PreviousMonster();
                break;
            case "Next":
                NextMonster();
                break;
            // While the slot selector is open, Cross confirms the highlighted slot instead of
            // starting the battle.
            case "Accept / Confirm": // Cross
                if(ControllerSelector.Instance.Initialized) {
                    ControllerSelector.Instance.Select(false);
                    ControllerSelector.Instance.Close(false);
                } else {
                    StartBattle();
                }
                break;
            case "Action2": // Square
                // This check is repeated here because a disabled add button does not stop key
                // input.
                if(GameManager.Instance.monsterManager.CanAddMonster((placeMonsters[_monsterIndex] as MonsterCharacter))) {
                    AddMonster();
                }
                ControllerSelector.Instance.Close(false);
                break;
            case "Action3":
                RemoveRandomMonster();
                ControllerSelector.Instance.Close(false);
                break;
            case "Cancel / Close":
                // The first press closes an active selection, and only a second press cancels the
                // screen.
                if(ControllerSelector.Instance.Initialized && ControllerSelector.Instance.CurrentSelection != null) {
                    ControllerSelector.Instance.Close(false);
                } else {
                    Cancel();
                }
                break;
            // Unhandled events return early so they don't play the tap sound.
            default:
                return;
        }
        MediaLibrary.Instance.PlayTapSound ();
    }

    public void RemoveRandomMonster() {
        MonsterCharacter monster = placeMonsters[_monsterIndex] as MonsterCharacter;
        // A monster with the same name as the shown one is removed first. If none is found, a
        // random added monster is removed instead. If nothing is found at all, nothing changes.
        Character toBeRemoved = GameManager.Instance.monsterManager.GetAllMonsters().Find(X => X.name == monster.name );
        if(toBeRemoved == null) {
            toBeRemoved = GameManager.Instance.monsterManager.GetAllMonsters().GetRandomItem();
        }
        if(toBeRemoved != null) {
            GameManager.Instance.monsterManager.RemoveMonster( toBeRemoved.Position );
            GameManager.Instance.monsterManager.UpdateAllPositions();
            RemoveMonster( toBeRemoved.Position );
        }
    }

    /// <summary>
    /// Receives the axis input and passes it along to where it needs to go.
    /// </summary>
    /// <param name="evt">Evt.</param>
    /// <param name="movement">Movement.</param>
    public void OnAxisMovement(string evt, Vector2 movement) {
        switch(evt) {
            case "leftstick":
                // On the first stick movement, the selector is set up with the slots that can
                // currently be targeted.
                if(ControllerSelector.Instance.Initialized == false) {
                    List<JalririaSimpleButton>  monsterSlots = GameManager.Instance.monsterManager.GetTargetableMonsterSlots().ConvertAll(x => x.monsterSlot.GetComponent<JalririaSimpleButton>());
                    ControllerSelector.Instance.Init(false, true, 0,  monsterSlots.ToArray());
                }
                ControllerSelector.Instance.Move(movement);
                break;
        }
    }

    /// <summary>
    /// Starts the battle.
    /// </summary>
    public void StartBattle()
    {
        // The list is cleared before the check. If the battle does not start, a later OnEnable has
        // no picks to re-add.
        _addedMonsters.Clear();
        if ((GameManager.Instance.monsterManager.MonstersAlive > 0) && (GameManager.Instance.PlayersAlive() > 0))
        {
            // Play the rant about the difficult battle!
            if ( difficultyBar.value > 0.5f )
            {
                ChatManager.Instance.RandomChat( ChatCategory.BattleIsHard, 1f );
            }
            else
            {
                ChatManager.Instance.RandomChat( ChatCategory.BattlePeaceOfCake, 1f );
            }

            StatsCenter.CreatedBattle ();
            BattleManager.Instance.StartBattle();
        }
    }

    /// <summary>
    /// The flag must be set before the panel switch. If the switch disables this screen, OnDisable
    /// then keeps the encounter instead of cancelling it.
    /// </summary>
    public void ShowMonsterManual() {
        _showingMonsterManual = true;
        ScreenHelper.Instance.Trigger(PanelStates.Bestiary);
        ScreenHelper.Instance.GetScreen<MonsterManualScreen>("Panel-MonsterManual").Init(placeMonsters[_monsterIndex].name);
    }

    /// <summary>
    /// Leaving the screen throws the encounter away, except when the battle has started or the
    /// monster manual is covering the screen.
    /// </summary>
    private void OnDisable() {
        if (!MasterManager.Instance.IsInBattleMode 
            && !_showingMonsterManual)
        {
            Cancel();
        }

        ControllerSelector.Instance.Close(false);
        JalririaInputManager.UnregisterListener(this);
    }

    public void Cancel() {
        BattleManager.Instance.UpdateMonsterSlotDepths(false);
        GameManager.Instance.monsterManager.Reset();
        _addedMonsters.Clear();

        // The panel only changes when this screen is the current one. That way a Cancel coming
        // from OnDisable does not override a switch that is already under way.
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.CreateBattleMenu)
        {
            ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
        } 
    }

    /// <summary>
    /// Adds the monster to the battle.
    /// </summary>
    public void AddMonster()
    {
        GameManager.Instance.monsterManager.AddMonster(placeMonsters [_monsterIndex]);
        GameManager.Instance.monsterManager.UpdateAllPositions();
        // The index into placeMonsters is stored rather than the character, so OnEnable can add
        // the same pick again.
        _addedMonsters.Add (_monsterIndex);

        UpdateStats();
    }

    /// <summary>
    /// Updates the difficulty.
    /// </summary>
    public void UpdateDifficulty()
    {
        float monsterPowerLevel = GameManager.Instance.GetMonsterPowerLevel ();
        float partyPowerLevel = GameManager.Instance.GetPartyPowerLevel ();
        int monsterCount = GameManager.Instance.monsterManager.MonstersAlive;

        float difficultyBefore = GameManager.Instance.GetBattleDifficulty (monsterPowerLevel, partyPowerLevel, monsterCount);

        // difficultyAfter previews the fight with the shown monster added. The bar fills to the
        // current difficulty, and its background is coloured by the preview.
        monsterPowerLevel += placeMonsters[_monsterIndex].PowerLevel;
        monsterCount++;

        float difficultyAfter = GameManager.Instance.GetBattleDifficulty (monsterPowerLevel, partyPowerLevel, monsterCount);

        // The clamp keeps the bar from ever looking empty or full. For example, 0 becomes 0.02 and
        // 1.3 becomes 0.98. Only the current value is clamped; the preview is not.
        difficultyBefore = Mathf.Clamp (difficultyBefore, 0.02f, 0.98f);
        // iTween calls TweenDifficultyBarCurrent by name each frame for 0.2 seconds, so renaming
        // that method stops the bar from moving.
        iTween.ValueTo (gameObject, iTween.Hash("from", difficultyBar.value, "to", difficultyBefore, "time", 0.2f, "onupdate", "TweenDifficultyBarCurrent", "easetype", iTween.EaseType.spring));

        UpdateDifficultyBarColor( difficultyBar.foregroundWidget.GetComponent<UISprite>(), difficultyBefore );
        UpdateDifficultyBarColor( difficultyBar.backgroundWidget.GetComponent<UISprite>(), difficultyAfter );
    }

    /// <summary>
    /// Recieves the language change delegate, refreshes the monster name, description, level, and size labels.
    /// </summary>
    public void OnLanguageChange() {
        // This only refreshes the text and quest state, and does not touch the sprite or the
        // difficulty bar.
        if(gameObject.activeSelf && GameManager.Instance.IsCampaignLoaded) {
            MonsterCharacter monster = placeMonsters[_monsterIndex] as MonsterCharacter;

            //Get Quest Status
            Quest quest = GameManager.Instance.CurrentQuest;
            bool isCampaignQuestAtDestination = quest != null && quest.IsAtDestination;
            if(isCampaignQuestAtDestination) {
                bool shouldSlayMonster = quest.questType == QuestType.Slay && (quest.what.ToLower() == monster.name.ToLower() || (quest.whatInMonstersThatDrop && quest.monstersThatDrop.Contains(monster.name)) );
                bool shouldCollectItemFromMonster = quest.questType == QuestType.Collect && quest.monstersThatDrop[0] == monster.name;
                if(shouldSlayMonster) {
                    questLabel.text = string.Format(Language.Get("Quest_Slay_Text", "DynamicDescriptions"), GameManager.Instance.CurrentQuest.CurrentHowMany, GameManager.Instance.CurrentQuest.howMany);
                } else if(shouldCollectItemFromMonster) {
                    questLabel.text = Language.Get("Quest_Collect_Text", "DynamicDescriptions");
                } else {
                    isCampaignQuestAtDestination = false;
                }
            }
            questIcon.gameObject.SetActive(isCampaignQuestAtDestination);
            questLabel.gameObject.SetActive(isCampaignQuestAtDestination);

            monsterName.text = monster.CharacterName();
            if(monster.scaleMonsterLevel) {
                monsterLevel.text = GameManager.Instance.levelAvg.ToString();
            } else {
                monsterLevel.text = monster.Level.ToString();
            }
            monsterSize.text = monster.enemySize.ToString();
            monsterDescription.text = string.Empty;
        }
    }

    private void ResetDifficulty() {
        UpdateDifficultyBarColor( difficultyBar.foregroundWidget.GetComponent<UISprite>(), 0 );
        UpdateDifficultyBarColor( difficultyBar.backgroundWidget.GetComponent<UISprite>(), 0 );
    }

    private void UpdateDifficultyBarColor( UISprite sprite, float difficulty ) {
        if( difficulty <= 0.5f ) {
            // 0 gives green, 0.5 gives yellow and 1 gives dark red. For example, 0.25 is halfway
            // from green to yellow, and 0.75 is halfway from yellow to red. Values above 1 are
            // clamped by Color.Lerp.
            sprite.color = Color.Lerp( Color.green, Color.yellow, difficulty / 0.5f );
        } else {
            sprite.color = Color.Lerp( Color.yellow, new Color(0.84f, 0.16f, 0.1f), (difficulty - 0.5f) / 0.5f );
        }
    }

    private void TweenDifficultyBarCurrent(float value) {
        difficultyBar.value = value;
    }

}
