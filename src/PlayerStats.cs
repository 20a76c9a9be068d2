/*
 * Displays one character's panel: health, magic and experience bars, stat labels, and a row of
 * skill buttons with a name, description, mana cost and upgrade button. SetCharacter is the entry
 * point: it stores the character, then rebuilds the skill list and the stat labels. Static
 * Character events subscribed in OnEnable pass HP, MP, XP and level changes for the shown
 * character to per-bar coroutines, which redraw each frame until the value settles. Skill index 0
 * is the passive skill, 1 the race passive, and 2 onward the character's own skills, so upgradable
 * skills sit at index - 2 in _charSelected.skills. SelectSkill and ClearSelectedSkill share
 * _selectedSkill, where -1 means nothing is selected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerStats : MonoBehaviour
{
    public UISlider barExperience;
    public UISlider barHealth;
    public UISlider barMagic;

    public UILabel bodyLabel;
    public UILabel sensesLabel;
    public UILabel mindLabel;

    public UILabel attackLabel;
    public UILabel healthLabel;
    public UILabel magicLabel;

    public UILabel aggroLabel;
    public UILabel initiativeLabel;
    public UILabel criticalLabel;
    public UILabel damageResistanceLabel;

    public List<GameObject> availableSkillPointsGos;
    public UILabel availableSkillPointsLabel;

    public JalririaSimpleButton _upgradeSkillButton;
    public UILabel skillNameLabel;
    
    public UILabel skillDescriptionLabel;
	public UISprite skillDescriptionBg;
	
	/// <summary>
	/// Sprite names swapped onto skillDescriptionBg; the upgrade variant is used only when the
	/// selected skill is at index 2 or above.
	/// </summary>
	private const string skillDescriptionBgNoUpgrade = "characterwindow_description";
	private const string skillDescriptionBgUpgrade = "characterwindow_description_with_upgrade";

	public GameObject skillCostHolder;
    public UILabel skillCost;
	/// <summary>
	/// Local X positions for skillCostHolder. Which one applies depends on the panel state, not on
	/// the skill: the WithUpgrade value is used in CharacterSheet and PlayerSheetWide.
	/// </summary>
	private const int skillCostXWithoutUpgrade = 78;
	private const int skillCostXWithUpgrade = 46;
    
    public List<SlotRefHelper> skillsBtns;
    public Transform selectedSkillArrow;

    public UISprite charSprite;
    
    public UISpriteAnimation bodyExplosion;
    public UISpriteAnimation sensesExplosion;
    public UISpriteAnimation mindExplosion;


    /// <summary>
    /// Rebuilt by UpdateSkills in the order passive, race passive, then character skills; indexes
    /// match skillsBtns position for position.
    /// </summary>
    private List<Skill> _skills;
    private Character _charSelected;
    private CharacterRace _raceSelected;
    private CharacterClass _classSelected;
    /// <summary>
    /// Index into both _skills and skillsBtns. It starts at 0 and is set to -1 by
    /// ClearSelectedSkill.
    /// </summary>
    private int _selectedSkill;
    
    /// <summary>
    /// Handles of the running bar coroutines, kept so a new update can stop the previous one first.
    /// Each coroutine sets its own handle back to null when it finishes.
    /// </summary>
    private IEnumerator updateHPCorotuine;
    private IEnumerator updateMPCorotuine;
    private IEnumerator updateXPCorotuine;

    private void OnEnable()
    {
        // The events are static and fire for every character, so each handler compares its
        // argument with _charSelected and ignores the others.
        Character.HPChanged += UpdateHP;
        Character.MPChanged += UpdateMP;
        Character.XPChanged += UpdateXP;
        Character.LevelChanged += UpdateLevel;
    }

    private void OnDisable()
    {
        // Pairs with OnEnable, so a hidden panel gets no callbacks and re-enabling does not
        // subscribe twice.
        Character.HPChanged -= UpdateHP;
        Character.MPChanged -= UpdateMP;
        Character.XPChanged -= UpdateXP;
        Character.LevelChanged -= UpdateLevel;

        bodyExplosion.GetComponent<UISprite>().alpha = 0;
        sensesExplosion.GetComponent<UISprite>().alpha = 0;
        mindExplosion.GetComponent<UISprite>().alpha = 0;

        // After this, the next SetCharacter always takes the full refresh branch, even for the
        // same character.
        _charSelected = null;
    }

    public void SetCharacter(Character character, bool visualFX = false)
    {
        // A null character is ignored and the previous one stays on screen.
        if (character == null) return;

        // The bars are redrawn only when the character, race or class differs from the last call.
        // Skills, stats and the portrait below are refreshed on every call.
        if (_charSelected != character || _raceSelected != character.characterRace || _classSelected != character.characterClass)
        {
            _charSelected = character;
            _raceSelected = character.characterRace;
            _classSelected = character.characterClass;
            
            UpdateHP(character);
            UpdateMP(character);
            UpdateXP(character);
        }

        UpdateSkills(-1);
        UpdateStats(visualFX);
        // The sprite name is the character's SpriteName lower-cased with spaces removed, for
        // example "Dark Elf" becomes "darkelf".
        charSprite.spriteName = _charSelected.SpriteName.ToLower().Replace(" ", string.Empty);
        charSprite.MakePixelPerfect();
    }

    /// <summary>
    /// Passing -1 keeps the current selection; if that is also -1 after a clear, Mathf.Max falls
    /// back to index 0. The method also resets levelUpNotice on the character.
    /// </summary>
    private void UpdateSkills(int skillIndex)  // skillIndex: Skill that should be selected after skills have been updated.  -1 for special (means do not change or pass -1)
    {
        if (skillIndex == -1)
        {
            skillIndex = Mathf.Max(_selectedSkill, 0);
        }
        _charSelected.levelUpNotice = false;
        _skills = new List<Skill>();
        _skills.Add(_charSelected.passiveSkill);
        _skills.Add(_charSelected.passiveRaceSkill);
        _skills.AddRange(_charSelected.skills);

        // Runs to the shorter of the two lists, so buttons beyond the skill count keep their old
        // sprite. Animated buttons are stopped and given the skill image as their frame prefix,
        // which GetSkillSprite later builds on.
        for (int i = 0; i < skillsBtns.Count && i < _skills.Count; ++i)
        {
            UISpriteAnimation spriteAnimation = skillsBtns[i].foreground.GetComponent<UISpriteAnimation>();
            if (spriteAnimation != null)
            {
                spriteAnimation.enabled = false;
                spriteAnimation.namePrefix = _skills[i].image;
                skillsBtns[i].foreground.spriteName = _skills[i].image;
                skillsBtns[i].foreground.MakePixelPerfect();
            }
            else skillsBtns[i].foreground.spriteName = _skills[i].image;
        }

        for (int i = 0; i < skillsBtns.Count; ++i)
        {
            // Level numbers appear only on active-skill buttons (index above 1) in the two sheet
            // states. The passive buttons, and every button in other states, get empty text.
            if (i > 1 && (ScreenHelper.Instance.CurrentPanelState == PanelStates.CharacterSheet
					  || ScreenHelper.Instance.CurrentPanelState == PanelStates.PlayerSheetWide))
            {
                UILabel skillNameLabel = skillsBtns[i].label;
                if (skillNameLabel != null && _skills.Count > i)
                {
                    // Text is coloured with NGUI colour tags by the sign of the summed passive
                    // bonuses. For example, +1 for all skills and 0 for this one on a level 3
                    // skill gives "[00ff00]3"; a negative sum uses red; zero leaves the text
                    // plain.
                    if (_charSelected.PassiveIncreaseAllSkills() + _charSelected.PassiveIncreaseOneSkill(_skills[i].name) > 0)
                    {
                        skillNameLabel.text = "[00ff00]" + _skills[i].Level.ToString();
                    }
                    else if (_charSelected.PassiveIncreaseAllSkills() + _charSelected.PassiveIncreaseOneSkill(_skills[i].name) < 0)
                    {
                        skillNameLabel.text = "[ff0000]" + _skills[i].Level.ToString();
                    }
                    else
                    {
                        skillNameLabel.text = _skills[i].Level.ToString();
                    }
                }
            }
            else
            {
                skillsBtns[i].label.text = string.Empty;
            }
        }

        // When ControllerSelector is initialized, no skill is selected; ShowDescription(null)
        // clears the selection and empties the texts instead.
        if (!ControllerSelector.Instance.Initialized)
        {
            SelectSkill(skillIndex);
        }
        else
        {
            ShowDescription(null);
        }
    }

    private void UpdateStats(bool visualFX)
    {
        SetMajorStatText(bodyLabel, _charSelected.bodytotal.ToString(), bodyExplosion, visualFX);
        SetMajorStatText(sensesLabel, _charSelected.sensestotal.ToString(), sensesExplosion, visualFX);
        SetMajorStatText(mindLabel, _charSelected.mindtotal.ToString(), mindExplosion, visualFX);

        attackLabel.text = _charSelected.AttackMin + "-" + _charSelected.AttackMax;
        
        // The character counts as a player if it is among the values of GameManager's players
        // dictionary, and the opposite flag is passed to Exposure. A dead character always shows
        // 0%.
        bool isPlayer = new List<Character>(GameManager.Instance.players.Values).Contains(_charSelected);
        float expo = _charSelected.isDead == true ? 0 : Helper.Exposure(_charSelected, !isPlayer) * 100f;
        
        int aggroBonus = 0;
        // Only buffs that are used up by damage count here; their aggro bonuses are rounded and
        // summed.
        foreach (Buff buff in _charSelected.buffs.FindAll(x => x.deactivateCondition == Buff.DeactivateCondition.damageDepletesValue))
        {
            aggroBonus += Mathf.RoundToInt(buff.GetBonus(SkillsEnum.Aggro, Condition.AttributeRollType.None));
        }
        // Update aggroLabel                
        string aggroText = aggroBonus <= 0 ? _charSelected.aggro.ToString() : (_charSelected.aggro - aggroBonus) + "+" + aggroBonus;
        // With aggro 12, a buff bonus of 4 and an exposure of 35.4, this reads "8+4 (35%)", since
        // the "0" format rounds to a whole number. With no bonus it reads "12 (35%)".
        aggroLabel.text = string.Format("{0} ({1}%)", aggroText, expo.ToString("0"));

        initiativeLabel.text = _charSelected.initiative.ToString();
        criticalLabel.text = _charSelected.CriticalChance.ToString() + "%";
		damageResistanceLabel.text = _charSelected.ResistDamage.ToString();
    }

    /// <summary>
    /// The label and animation are touched only when the text really changes, so the explosion
    /// replays only for a changed total, and only when visualFX is set.
    /// </summary>
    private void SetMajorStatText(UILabel statLabel, string newTotal, UISpriteAnimation explosion, bool visualFX)
    {
        if (statLabel.text != newTotal)
        {
            statLabel.text = newTotal;
            if (visualFX)
            {
                explosion.ResetToBeginning();
            }
        }
    }

    /// <summary>
    /// Builds the sprite name from the convention that animation frames are named prefix-N. For
    /// example, "fireball-3" gives "fireball-" when animated and "fireball-1" when static; a plain
    /// "fireball" gives "fireball-" or "fireball".
    /// </summary>
    private string GetSkillSprite(SlotRefHelper button, bool animated)
    {
        string sprite = button.foreground.spriteName;
        string foregroundSprite = string.Empty;

        if (sprite.Contains("-"))
        {
            if (animated)
            {
                foregroundSprite = sprite.Substring(0, sprite.IndexOf("-") + 1);
            }
            else
            {
                foregroundSprite = sprite.Substring(0, sprite.IndexOf("-") + 1) + "1";
            }
        }
        else
        {
            if (animated)
            {
                foregroundSprite = sprite + "-";
            }
            else
            {
                foregroundSprite = sprite;
            }
        }
        return foregroundSprite;
    }

    /// <summary>
    /// An out-of-range index is ignored, which covers the -1 left by ClearSelectedSkill. A selected
    /// button's foreground is placed at local Y -1 and its animation runs; an unselected one sits
    /// at Y 1 with the animation off.
    /// </summary>
    private void UpdateSkillButton(int skill, bool animated)
    {
        if (skill < 0 || skill >= skillsBtns.Count) return;

        SlotRefHelper slot = skillsBtns[skill];
        
        //new selection frame
        slot.background.spriteName = GetSkillButtonBackgroundGraphic(skill, animated);
        slot.foreground.transform.SetLocalY(animated ? -1 : 1);
        slot.foreground.GetComponent<UISpriteAnimation>().enabled = animated;

        if (animated)
        {
            // When animated, only the frame prefix is set and the animation picks the frames. When
            // static, the sprite name is set directly.
            slot.foreground.GetComponent<UISpriteAnimation>().namePrefix = GetSkillSprite(slot, animated);
        }
        else
        {
            slot.foreground.spriteName = GetSkillSprite(slot, animated);
        }
    }

    /// <summary>
    /// The old button is reset before _selectedSkill is overwritten. newSkill must be a valid index
    /// into _skills, because the list indexer below throws otherwise.
    /// </summary>
    public void SelectSkill(int newSkill)
    {
        UpdateSkillButton(_selectedSkill, false);
        UpdateSkillButton(newSkill, true);
        _selectedSkill = newSkill;
        
        Skill skill = _skills[_selectedSkill];
        skillDescriptionLabel.text = skill.Description;
        selectedSkillArrow.position = new Vector3(skillsBtns[_selectedSkill].transform.position.x, selectedSkillArrow.position.y, selectedSkillArrow.position.z);
        selectedSkillArrow.gameObject.SetActive(true);

        skillCost.text = skill.ManaCostWithCb.ToString();
        // The cost display is hidden for skills that cost no mana.
        skillCostHolder.SetActive(skill.ManaCostWithCb > 0);

        bool skillButtonActive = ScreenHelper.Instance.CurrentPanelState == PanelStates.CharacterSheet
						      || ScreenHelper.Instance.CurrentPanelState == PanelStates.PlayerSheetWide;
        bool skillCanBeUpgraded = _selectedSkill >= 2; // We need a check since we can select "Passive" or "Initial"
        bool atLeastOneSkillPoint = _charSelected.availableSkillPoints > 0;
        // Also false in battle mode, so upgrades are never enabled during battle.
        bool skillNotAtMaximumLevel = !MasterManager.Instance.IsInBattleMode && skill.level < skill.MaxLevel;
        
        // The button is shown for any active skill in the sheet states. It is enabled only when a
        // skill point is free and the skill is below its maximum level outside battle.
        _upgradeSkillButton.gameObject.SetActive(skillCanBeUpgraded && skillButtonActive);

        skillDescriptionBg.spriteName = skillCanBeUpgraded ? skillDescriptionBgUpgrade : skillDescriptionBgNoUpgrade;
        // Position follows the panel state only, as described above for the two constants.
        skillCostHolder.transform.SetLocalX(skillButtonActive ? skillCostXWithUpgrade : skillCostXWithoutUpgrade);
				
        var enabled = skillCanBeUpgraded && skillButtonActive && atLeastOneSkillPoint && skillNotAtMaximumLevel;
        _upgradeSkillButton.IsEnabled = enabled;
        _upgradeSkillButton.GetComponent<UISpriteAnimation>().enabled = enabled;

        skillNameLabel.text = skill.SkillName;

        if (skillButtonActive)
        {
            bool showAvailableSkillPoints = _charSelected.availableSkillPoints > 0;
            if (showAvailableSkillPoints)
            {
                if (_charSelected.availableSkillPoints == 1)
                {
                    // The singular key is used for exactly one point and the plural key for more.
                    availableSkillPointsLabel.text = Language.GetWithParams("CharacterStats_Title_Skill_Point", _charSelected.availableSkillPoints);
                }
                else
                {
                    availableSkillPointsLabel.text = Language.GetWithParams("CharacterStats_Title_Skill_Points", _charSelected.availableSkillPoints);
                }
            }
            
            if (showAvailableSkillPoints)
            {
                // Entry 0 is always highlighted while points remain. Entries 1 onward follow the
                // class skill order and light up only where the character's matching skill is not
                // at max level. This needs one more entry than there are class skills, and each
                // class skill must be present in the character's skills.
                SkillButtonHighlight(availableSkillPointsGos[0], true);

                for (int i = 0; i < _charSelected.characterClass.skills.Count; i++)
                {
                    Skill charSkill = _charSelected.skills.Find(X => X.name == _charSelected.characterClass.skills[i].name);
                    SkillButtonHighlight(availableSkillPointsGos[i + 1], !charSkill.IsMaxLevel);
                }
            }
            else
            {
                availableSkillPointsGos.ForEach(X => SkillButtonHighlight(X, false));
            }
        }
        else
        {
            availableSkillPointsGos.ForEach(X => SkillButtonHighlight(X, false));
            skillDescriptionBg.spriteName = skillDescriptionBgNoUpgrade;
        }

    }

    private void SkillButtonHighlight(GameObject go, bool active)
    {
        // The highlight is hidden whenever the first child of go's parent sits below local Y 0,
        // whatever active asks for.
        if (go.transform.parent.GetChild(0).localPosition.y < 0)
        {
            go.SetActive(false);
        }
        else
        {
            go.SetActive(active);
        }
    }

    /// <summary>
    /// Index 0 and 1 get the left and right passive frames, all others the active-skill frame.
    /// active = true returns the name without "_pressed", so the selected button shows the plain
    /// frame and the others show the pressed one.
    /// </summary>
    private string GetSkillButtonBackgroundGraphic(int index, bool active)
    {
        if (index == 0)
        {
            return active ? "characterwindow_passiveskill_left" : "characterwindow_passiveskill_left_pressed";
        }
        else if (index == 1)
        {
            return active ? "characterwindow_passiveskill_right" : "characterwindow_passiveskill_right_pressed";
        }
        else
        {
            return active ? "characterwindow_activeskill" : "characterwindow_activeskill_pressed";
        }
    }

    public void UpgradeSkill()
    {
        StartCoroutine(UpgradeSkillCoroutine());
    }
    
    /// <summary>
    /// Subtracting 2 converts a _skills index into a character skill index by skipping the two
    /// passives. A skill still at level 0 shows its full description instead of the upgrade text.
    /// </summary>
    private IEnumerator UpgradeSkillCoroutine()
    {
        Skill skill = _charSelected.skills[_selectedSkill - 2];
        string description = skill.UpgradeDescription;
        
        if (skill.Level == 0)
        {
            description = skill.Description;
        }

        Popup.QuestionOptions options = new Popup.QuestionOptions();
        PopupQuestion popup = PopupQuestion.Show(options.Title(skill.UpgradeQuestion).Message(description));
        // Waits until the popup has an answer before continuing.
        yield return StartCoroutine(popup.Result.Wait);
        
        // The character's UpgradeSkill is called only after a yes, and the steps that follow run
        // only if it returns true. They record the upgrade, play a sound, save, then redraw while
        // keeping the same skill selected.
        if (popup.Result.Value.data.yes && _charSelected.UpgradeSkill(skill))
        {
            StatsCenter.SkillUpgraded(_skills[_selectedSkill], (PlayerCharacter)_charSelected);
            MediaLibrary.Instance.PlaySpendGoldSound();
            SaveManager.Instance.SaveCharacters();
            UpdateSkills(_selectedSkill);
            UpdateStats(false);
        }
    }

    /// <summary>
    /// Resets the selected button, refreshes the skill-point highlights the same way SelectSkill
    /// does, then marks no selection with -1.
    /// </summary>
    private void ClearSelectedSkill()
    {
        UpdateSkillButton(_selectedSkill, false);

        bool atLeastOneAvailableSkillPoint = _charSelected.availableSkillPoints > 0 && (ScreenHelper.Instance.CurrentPanelState == PanelStates.CharacterSheet ||
                                             ScreenHelper.Instance.CurrentPanelState == PanelStates.PlayerSheetWide);

        if (atLeastOneAvailableSkillPoint)
        {
            if (_charSelected.availableSkillPoints == 1)
            {
                availableSkillPointsLabel.text = Language.GetWithParams("CharacterStats_Title_Skill_Point", _charSelected.availableSkillPoints);

            }
            else
            {
                availableSkillPointsLabel.text = Language.GetWithParams("CharacterStats_Title_Skill_Points", _charSelected.availableSkillPoints);
            }

            SkillButtonHighlight(availableSkillPointsGos[0], true);

            for (int i = 0; i < _charSelected.characterClass.skills.Count; i++)
            {
                Skill charSkill = _charSelected.skills.Find(X => X.name == _charSelected.characterClass.skills[i].name);
                SkillButtonHighlight(availableSkillPointsGos[i + 1], !charSkill.IsMaxLevel);
            }
        }
        else
        {
            availableSkillPointsGos.ForEach(X => SkillButtonHighlight(X, false));
        }
        _selectedSkill = -1;
    }

    /// <summary>
    /// With a null sender, the name, description and cost are cleared. A sender with a
    /// LocalisationKey shows its localized title and text. A sender without one leaves the previous
    /// texts in place.
    /// </summary>
    public void ShowDescription(GameObject sender)
    {

        ClearSelectedSkill();
        selectedSkillArrow.gameObject.SetActive(false);
        
        NGUITools.SetActive(_upgradeSkillButton.gameObject, false);

        skillDescriptionBg.spriteName = skillDescriptionBgNoUpgrade;

        if (sender == null)
        {
            skillNameLabel.text = string.Empty;
            skillDescriptionLabel.text = string.Empty;
            skillCostHolder.SetActive(false);
            return;
        }

        LocalisationKey lkrs = sender.GetComponent<LocalisationKey>();
        if (lkrs != null)
        {
            skillNameLabel.text = Language.Get(lkrs.keyTitle, lkrs.sheet);
            skillDescriptionLabel.text = Language.Get(lkrs.key, lkrs.sheet);
            skillCostHolder.SetActive(false);
        }
    }

    /// <summary>
    /// Restarts the HP coroutine, so only one animates the bar at a time.
    /// </summary>
    private void UpdateHP(Character character)
    {
        if (_charSelected == character)
        {
            if (updateHPCorotuine != null)
            {
                StopCoroutine(updateHPCorotuine);
            }
            updateHPCorotuine = UpdateHPCoroutine();
            StartCoroutine(updateHPCorotuine);
        }
    }

    /// <summary>
    /// Redraws every frame while hp differs from hpTarget, so it depends on hp being moved toward
    /// the target elsewhere. The final draw runs even if the loop never does; for example, hp 30
    /// with maxHP 120 gives a bar of 0.25 and the text "30 / 120".
    /// </summary>
    private IEnumerator UpdateHPCoroutine()
    {
        while (_charSelected.hp != _charSelected.hpTarget)
        {
            barHealth.value = (float)_charSelected.hp / (float)_charSelected.maxHP;
            barHealth.ForceUpdate();
            healthLabel.text = _charSelected.hp + " / " + _charSelected.maxHP;
            yield return null;
        }
        barHealth.value = (float)_charSelected.hp / (float)_charSelected.maxHP;
        barHealth.ForceUpdate();
        healthLabel.text = _charSelected.hp + " / " + _charSelected.maxHP;
        updateHPCorotuine = null;
    }

    private void UpdateMP(Character character)
    {
        if (_charSelected == character)
        {
            if (updateMPCorotuine != null)
            {
                StopCoroutine(updateMPCorotuine);
            }
            updateMPCorotuine = UpdateMPCoroutine();
            StartCoroutine(updateMPCorotuine);
        }
    }

    private IEnumerator UpdateMPCoroutine()
    {
        while (_charSelected.mp != _charSelected.mpTarget)
        {
            // When maxMP is 0 or less, the bar is set to 0 and the label shows maxMP alone, which
            // avoids dividing by zero.
            barMagic.value = (_charSelected.maxMP <= 0) ? 0f : (float)_charSelected.mp / (float)_charSelected.maxMP;
            barMagic.ForceUpdate();
            magicLabel.text = (_charSelected.maxMP <= 0) ? _charSelected.maxMP.ToString() : _charSelected.mp + " / " + _charSelected.maxMP.ToString();
            yield return null;
        }
        barMagic.value = (_charSelected.maxMP <= 0) ? 0f : (float)_charSelected.mp / (float)_charSelected.maxMP;
        barMagic.ForceUpdate();
        magicLabel.text = (_charSelected.maxMP <= 0) ? _charSelected.maxMP.ToString() : _charSelected.mp + " / " + _charSelected.maxMP.ToString();
        updateMPCorotuine = null;
    }

    private void UpdateXP(Character character)
    {
        if (_charSelected == character)
        {
            if (updateXPCorotuine != null)
            {
                StopCoroutine(updateXPCorotuine);
            }
            updateXPCorotuine = UpdateXPCoroutine();
            StartCoroutine(updateXPCorotuine);
        }
    }

    private IEnumerator UpdateXPCoroutine()
    {
        // Runs while gainedXP is positive. The fill is experience over the amount needed for the
        // next level, capped at 1; for example, 50 of 200 gives 0.25.
        while (_charSelected.gainedXP > 0)
        {
            barExperience.value = Mathf.Min(((float)_charSelected.experience) / ((float)Helper.ExpToNextLevel(_charSelected.Level)), 1f);
            barExperience.ForceUpdate();
            yield return null;
        }
        barExperience.value = Mathf.Min(((float)_charSelected.experience) / ((float)Helper.ExpToNextLevel(_charSelected.Level)), 1f);
        barExperience.ForceUpdate();
        updateXPCorotuine = null;
    }

    /// <summary>
    /// A level change runs SetCharacter again. For the same character the bars restart only if race
    /// or class changed, but skills and stats are always rebuilt.
    /// </summary>
    private void UpdateLevel(Character character)
    {
        if (_charSelected == character)
        {
            SetCharacter(character);        
        }
    }
}
