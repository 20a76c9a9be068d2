/*
 * Runs a player-controlled combatant's turn in battle on top of Character. Action lifts the
 * sprite, opens the battle menu and listens for monster picks, then waits each frame until EndTurn
 * is set by one of the menu paths: a basic attack through ChooseMonster or Attack, a skill through
 * UseSkillCoroutine and TargetAndUseSkill, an item, cover, or a run attempt. The pick handlers
 * _ChooseMonster and _ChoosePlayer write the shared target field, and the waiting coroutines poll
 * that field to learn that a choice was made. Stored coroutine handles stop the attack and skill
 * flows from being started twice and let a pending skill be cancelled. Die deactivates this
 * character's buffs and conditions, plus buffs on others that are tied to this character as
 * caster.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerCharacter : Character {
    /// <summary>
    /// This class only ever clears this flag; UseItem reads it after the item screen finishes and
    /// treats true as a completed use that ends the turn.
    /// </summary>
    public bool usedItem;
    public bool isFemaleCharacter;
    private UISprite _classSprite;
    private UISprite _decoSprite;
    /// <summary>
    /// Gates the basic attack in ChooseMonster; skill, item and cover flows clear it so that a
    /// monster click only sets the target and does not also attack.
    /// </summary>
    private bool _canAttack;
    /// <summary>
    /// Set by Run and cleared at the start of each Action; while set, CanTriggerExtraAction is
    /// false.
    /// </summary>
    private bool _triedToRun;
    
    /// <summary>
    /// Seconds between random taunts during the start cutscene: 5 for the first one, then
    /// Random.Range(6, 10), which gives 6 to 9 because the integer overload excludes the upper
    /// bound.
    /// </summary>
    private int _tutorialRandomChatDelay = 5;
    /// <summary>
    /// A null value means no monster-pick coroutine is running; _ChooseMonster uses this to ignore
    /// clicks while an attack plays.
    /// </summary>
    private System.Collections.IEnumerator chooseMonsterCoroutine;
    /// <summary>
    /// Non-null while a skill flow runs; StartUseSkill uses it both as a guard against a second
    /// start and as the handle to stop on cancel.
    /// </summary>
    private System.Collections.IEnumerator _useSkillCoroutine;
    private System.Collections.IEnumerator _targetAndUseSkill;
    
    /// <summary>
    /// Record the summon once this player summons a minion so that the summon can die when the player dies.
    /// </summary>
    /// <value>The minion.</value>
    public PlayerSummon Summon {get; private set;}
    
    /// <summary>
    /// Action's wait loop polls this each frame; every turn-ending path (attack, skill, item,
    /// cover, run) finishes by setting it true.
    /// </summary>
    public bool EndTurn {get; private set;}
    
    /// <summary>
    /// Gets a value indicating whether this player has summoned a minion.
    /// </summary>
    /// <value><c>true</c> if has summoned minion; otherwise, <c>false</c>.</value>
    public bool HasSummonedMinion {
        get { return (Summon != null); }
    }
    
    /// <summary>
    /// No extra action is possible while under cover or after a run attempt in the current turn.
    /// </summary>
    public override bool CanTriggerExtraAction {
        get {
            return !underCover && !_triedToRun;
        }
    }
    
    /// <summary>
    /// Lowercases the base name and race but not the class sprite, e.g. spriteName "Hero", race
    /// "Elf", classSprite "mage" gives "hero_elf_mage".
    /// </summary>
    public override string SpriteName {
        get {
            return spriteName.ToLower() + "_" + characterRace.raceName.ToLower() + "_" + characterClass.classSprite;
        }
    }
    
    protected override void Awake() {
        //PlayerCharacter may not be destroyed on Awake(),
        //username might have been lost and it will cause a clash
        if (GameManager.Instance.allPlayers.Find(X => X.name == name) != null)
            return;
        
        // Everything below runs only for the first object with this name.
        base.Awake();
        isPlayer = true;
        myTurn = false;
        underCover = false;
        _triedToRun = false;
        _canAttack = false;
        // Clamps negative experience up to zero.
        experience = Mathf.Max(experience, 0);
        // Children named "Sprite" and "ClassSprite" are required; if either is missing, FindChild
        // returns null and the GetComponent call throws.
        _characterSprite = transform.FindChild("Sprite").GetComponent<UISprite>();
        _classSprite = transform.FindChild("ClassSprite").GetComponent<UISprite>();

        // The decoration sprite is optional, so _decoSprite can stay null; TweenAlpha and
        // UpdateSprites check for that.
        if (transform.FindChild("AdditionalSprite") != null) {
            _decoSprite = transform.FindChild("AdditionalSprite").GetComponent<UISprite>();
        }
        
        // AddMissingComponent reuses an existing button, so onClick is cleared first to keep
        // exactly one OnClickCallback handler.
        JalririaSimpleButton kButton = _classSprite.gameObject.AddMissingComponent<JalririaSimpleButton>();
        kButton.onClick.Clear();
        kButton.onClick.Add(new EventDelegate(OnClickCallback));
        // Keeps the click collider sized to the class sprite after its sprite changes.
        _classSprite.autoResizeBoxCollider = true;
    }
    
    /// <summary>
    /// Passing false only clears the flag and leaves any listener registered; ChooseMonster then
    /// sets targets without attacking.
    /// </summary>
    public void AllowAttacking(bool allow) {
        _canAttack = allow;
        if (allow)
            Messenger.Listen("chooseMonster", gameObject);
    }
    
    void OnClickCallback() {
        // Clicking the class icon passes this player's slot Position to MasterManager.Chair.
        MasterManager.Instance.Chair(Position);
    }
    
    /// <summary>
    /// Starts the summon's death coroutine on this object and drops the reference at once, so
    /// HasSummonedMinion is false before the death animation ends.
    /// </summary>
    public void ClearSummonedMinions() {
        if (HasSummonedMinion) {
            StartCoroutine(Summon.Die());
            Summon = null;
        }
    }
    
    /// <summary>
    /// The do-while runs at least one pulse, 0.75 then 0.5 alpha over 2 seconds, and repeats while
    /// in battle with a death mark and hp above 0; full opacity is then restored over 0.2 seconds.
    /// </summary>
    protected override System.Collections.IEnumerator RessurrectedAnim()
    {
        TweenAlpha(0.2f, 0.5f);
        float fadeTime = 1.0f;
        do {
            TweenAlpha(fadeTime, 0.75f);
            yield return new WaitForSeconds(fadeTime);
            TweenAlpha(fadeTime, 0.5f);
            yield return new WaitForSeconds(fadeTime);
        } while (MasterManager.Instance.IsInBattleMode && HasDeathMark && hp > 0);
        TweenAlpha(0.2f, 1.0f);
    }
    
    /// <summary>
    /// The global:: prefix is needed because this method's own name hides NGUI's TweenAlpha
    /// component class.
    /// </summary>
    private void TweenAlpha(float time, float alpha) {
        global::TweenAlpha.Begin(_characterSprite.gameObject, time, alpha);
        global::TweenAlpha.Begin(_classSprite.gameObject, time, alpha);
        if (_decoSprite != null) {
            global::TweenAlpha.Begin(_decoSprite.gameObject, time, alpha);
        }
    }
    
    /// <summary>
    /// The "player_back_" prefix selects the back-facing art; the decoration sprite keeps its name
    /// and is only resized.
    /// </summary>
    public void UpdateSprites() {
        _characterSprite.spriteName = "player_back_" + spriteName;
        _characterSprite.MakePixelPerfect();
        _classSprite.spriteName = "player_back_" + characterClass.classSprite;
        _classSprite.MakePixelPerfect();
        
        if ((_decoSprite != null))
            _decoSprite.MakePixelPerfect();
    }
    
    public override System.Collections.IEnumerator Die() {
        // Base death handling finishes before any buff or condition is removed.
        yield return StartCoroutine(base.Die());
        
        //go through all our buffs
        List<Buff> aux = new List<Buff>(buffs);
        foreach (Buff b in aux) {
            if (b != null) {
                b.Deactivate();
            }
        }
        //go through everyone else's buffs that are tied to us
        foreach (Character c in GameManager.Instance.GetAllCharacters()) {
            Buff b = c.buffs.Find(x => x.deactivateCondition == Buff.DeactivateCondition.casterNextTurn && x.Skill != null && x.Skill.caster == this);
            if (b != null) {
                b.Deactivate();
            }
        }
        //go through all our conditions
        List<Condition> aux2 = new List<Condition>(conditions);
        foreach (Condition c in aux2) {
            if (c != null) {
                c.Deactivate();
            }
        }
    }

    /// <summary>
    /// An existing summon acts first, and the player's menu opens only after its attack coroutine
    /// completes.
    /// </summary>
    public override System.Collections.IEnumerator Action() {
        if (HasSummonedMinion) {
            yield return StartCoroutine(Summon.AttackRandomTarget());
        }
        
        GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(CanAttackBackRow);
        
        transform.localPosition += new Vector3(0, 10, 0);
        usedItem = false;
        SelectedSkill = null;
        target = null;
        _canAttack = true;
        // With no monsters alive, EndTurn is already true, the wait loop is skipped and the turn
        // closes at once.
        EndTurn = (GameManager.Instance.monsterManager.GetAllMonsters(false).Count == 0);
        
        float timer = 0f;
        _triedToRun = false;
        // Any cover from an earlier turn ends when a new turn starts.
        StopCover();
        
        ShowBattleMenu(true);
        Messenger.Listen("chooseMonster", gameObject);
        
        // Each frame the loop only waits and, during the start cutscene, counts down to the next
        // random taunt.
        while (!EndTurn) {
            if (GameManager.Instance.IsInStartCutScene) {
                timer += Time.deltaTime;
                if (timer > _tutorialRandomChatDelay) {
                    timer = 0f;
                    _tutorialRandomChatDelay = Random.Range(6, 10);
                    GameManager.Instance.ShowRandomTaunt();
                }
            }
            yield return null;
        }
        
        // Stops listening before the menu hides so late clicks cannot start an attack after the
        // turn.
        Messenger.StopListen("chooseMonster", gameObject);
        ShowBattleMenu(false);
        transform.localPosition += new Vector3(0, -10, 0);
        yield return new WaitForSeconds(DelayManager.Instance.PlayerNextTurnDelay);
    }

    /// <summary>
    /// Single-ally and self-only skills ignore monster clicks, as do skills that are not
    /// targetable.
    /// </summary>
    public void _ChooseMonster(MessageChooseMonster msg) {
        if (SelectedSkill != null) {
            //if skill is not targetable, or targets the party but not any side, dont target
            if (!SelectedSkill.IsTargetable || (SelectedSkill.TargetsParty && !SelectedSkill.TargetsAny))
                return;
        }
        //if no monsters to choose, screen will call msg.index = int.MaxValue
        if (msg.index == int.MaxValue)
            return;
        
        // Clicks that arrive while a ChooseMonster coroutine is running are dropped.
        if (chooseMonsterCoroutine == null)
        {
            chooseMonsterCoroutine = ChooseMonster(msg);
            StartCoroutine(chooseMonsterCoroutine);
        }
    }
    
    /// <summary>
    /// Always sets target, even when _canAttack is false; that is how a monster click ends the wait
    /// loop in TargetAndUseSkill while a skill is pending.
    /// </summary>
    public System.Collections.IEnumerator ChooseMonster(MessageChooseMonster msg) {
        MonsterManager monsterManager = GameManager.Instance.monsterManager;
        target = monsterManager.GetMonster(msg.index);
        
        //if targetting back row then target
        bool canTargetBackRow = (CanAttackBackRow || (SelectedSkill != null && SelectedSkill.canTargetBackRow));
        // A slot that is not open to attack can still be picked if the character or the selected
        // skill can reach the back row; otherwise the click is discarded.
        if (!monsterManager.IsOpenToAttack(msg.index) && !canTargetBackRow)
            target = null;
        
        if (_canAttack && target != null) {
            _canAttack = false;
            string effect = string.Empty;
            string audioEffect = string.Empty;
            
            // One random weapon that has critical conditions is picked, then one random condition
            // from it, and the hit effect is chosen from that condition type.
            if (HasWeapon) {
                List<Item> weaponsWithConditions = Equipment.Weapons.FindAll(X => X != null && X.CriticalConditions.Count > 0);
                Item weapon = weaponsWithConditions.GetRandomItem();
                if (weapon != null && weapon.CriticalConditions.Count > 0) {
                    Condition con = weapon.CriticalConditions.GetRandomItem();
                    if (con != null) {
                        effect = GetPunchEffect(con.condition);
                    }
                } else {
                    effect = GetPunchEffect(Condition.ConditionType.None);
                }
            }
            else {
                effect = GetPunchEffect(Condition.ConditionType.None);
            }
            
            // The "punch" and "hit" effects use the blunt attack sound; every other effect uses
            // the slash sound.
            if (effect == "punch" || effect == "hit") {
                audioEffect = "character-attack";
            }
            else {
                audioEffect = "hit-slash";
            }
            
            if (!GameManager.Instance.IsReallyInTutorial) {
                yield return StartCoroutine(AttackTarget(target, 1f, 0, effect, audioEffect, true));
            }
            else {
                yield return StartCoroutine(TutorialAttackTarget(target, 2, false, effect, audioEffect));
            }
            EndTurn = true;
        }
        
        // Cleared on every path, including a rejected click, so the next click can start a new
        // coroutine.
        chooseMonsterCoroutine = null;
    }

    /// <summary>
    /// The only effect is setting target, which releases TargetAndUseSkill's wait.
    /// </summary>
    public void _ChoosePlayer(MessageChoosePlayer msg) {
        //if cant target allies and skill cannot target party then dont pick
        if (SelectedSkill != null && !SelectedSkill.TargetsParty && !SelectedSkill.TargetsAny)
            return;
        
        // Negative indexes are ignored; when no skill is selected, a dead ally can be picked, but
        // a feared one never can.
        if (msg.index >= 0) {
            Character player = GameManager.Instance.players[msg.index];
            if ((player.isDead && SelectedSkill != null && !SelectedSkill.CanTargetDead) || player.isFeared)
                return;
            target = player;
        }
    }

    public void StartAttack() {
        StartCoroutine(Attack());
    }
    
    /// <summary>
    /// Waiting one frame lets the click that opened the menu finish first. With exactly one monster
    /// alive the attack runs at once. Otherwise a target screen opens and the attack itself comes
    /// from ChooseMonster when a monster is clicked.
    /// </summary>
    public System.Collections.IEnumerator Attack() {
        yield return new WaitForEndOfFrame();
        bool autotarget = (GameManager.Instance.monsterManager.MonstersAlive == 1);
        if (autotarget) {
            target = GameManager.Instance.monsterManager.GetFirstTargetableMonster();
            
            // Stops listening so a click during the automatic attack cannot start a second attack
            // through ChooseMonster.
            Messenger.StopListen("chooseMonster", gameObject);
            string effect = string.Empty;
            string audioEffect = string.Empty;
            if (HasWeapon) {
                List<Item> weaponsWithConditions = Equipment.Weapons.FindAll(X => X != null && X.CriticalConditions.Count > 0);
                Item weapon = weaponsWithConditions.GetRandomItem();
                if (weapon != null && weapon.CriticalConditions.Count > 0) {
                    Condition con = weapon.CriticalConditions.GetRandomItem();
                    if (con != null) {
                        effect = GetPunchEffect(con.condition);
                    }
                    else {
                        effect = GetPunchEffect(Condition.ConditionType.None);
                    }
                }
                else {
                    effect = GetPunchEffect(Condition.ConditionType.None);
                }
            }
            else {
                effect = GetPunchEffect(Condition.ConditionType.None);
            }
            
            if (effect == "punch" || effect == "hit") {
                audioEffect = "character-attack";
            }
            else {
                audioEffect = "hit-slash";
            }
            
            if (!GameManager.Instance.IsReallyInTutorial) {
                yield return StartCoroutine(AttackTarget(target, 1f, 0, effect, audioEffect, true));
            }
            else {
                yield return StartCoroutine(TutorialAttackTarget(target, 2, false, effect, audioEffect));
            }
            EndTurn = true;
        }
        else {
            PlayerChooseTarget pctScreen = ScreenHelper.Instance.GetScreen<PlayerChooseTarget>("Panel-PlayerChooseTarget");
            pctScreen.SetupForAttack(AttackMin, AttackMax);
            // The screen closing with no target means the player backed out, so the battle menu is
            // shown again and no attack happens.
            while (target == null) {
                if (!pctScreen.gameObject.activeSelf) {
                    ShowBattleMenu(true);
                    yield break;
                }
                // Unity treats an integer yield like null and resumes on the next frame.
                yield return 1;
            }
            pctScreen.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// With no skill flow running, a skill is started. With one running, a null skill cancels it
    /// and restores darkening, the player sheet and the selection. A non-null skill during a
    /// running flow is ignored.
    /// </summary>
    public void StartUseSkill(Skill skill) {
        if (_useSkillCoroutine == null) {
            _useSkillCoroutine = UseSkillCoroutine (skill);
            StartCoroutine (_useSkillCoroutine);
        }
        else if (skill == null) {
            GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(CanAttackBackRow);
            StopCoroutine (_useSkillCoroutine);
            if(_targetAndUseSkill != null)
            {
                StopCoroutine (_targetAndUseSkill);
            }
            
            MasterManager.Instance.showPlayerSheet = true;
            _useSkillCoroutine = null;
            _targetAndUseSkill = null;
            SelectedSkill = null;
        }
    }
    
    /// <summary>
    /// Pre-resolves the target where the skill type allows it, otherwise hands off to interactive
    /// targeting, then decides whether the turn ends.
    /// </summary>
    public System.Collections.IEnumerator UseSkillCoroutine(Skill skill) {
        if (skill == null) {
            _useSkillCoroutine = null;
            yield break;
        }
        SelectedSkill = skill;
        _canAttack = false;
        target = null;
        
        MasterManager.Instance.showPlayerSheet = false;
        
        if (SelectedSkill.TargetsSelf) {
            target = this;
            // The message object is created only for the side effects of its constructor; no
            // reference is kept.
            new MessageChoosePlayer(Position);
        }
        else if (SelectedSkill.TargetsParty) {
            Messenger.StopListen("chooseMonster", gameObject);
            if (SelectedSkill.TargetsAll) {
                int firstIndex = Helper.GetNextPlayer(-1, true);
                target = GameManager.Instance.players[firstIndex];
                new MessageChoosePlayer(firstIndex);
            }
        }
        else {
            bool autotarget = false;
            if (SelectedSkill.TargetsAll) {
                target = GameManager.Instance.monsterManager.GetFirstTargetableMonster();
                
                // int.MaxValue is the sentinel that _ChooseMonster ignores, so this message
                // selects no single monster.
                new MessageChooseMonster(int.MaxValue);
                GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(true);
            }
            else if (autotarget && !SelectedSkill.canTargetBackRow && GameManager.Instance.monsterManager.GetOpenToAttackCount() == 1) {
                target = GameManager.Instance.monsterManager.GetFirstTargetableMonster();
                new MessageChooseMonster(target.Position);
            }
        }
        
        // Stops any targeting coroutine left over from an earlier skill before starting a new one.
        if (target == null) {
            if(_targetAndUseSkill != null)
            {
                StopCoroutine(_targetAndUseSkill);
                _targetAndUseSkill = null;
            }
            _targetAndUseSkill = TargetAndUseSkill(SelectedSkill);
            yield return StartCoroutine(_targetAndUseSkill);
        }
        else {
            yield return StartCoroutine(UseSelectedSkill());
        }
        
        // No target here means the target screen was closed, so the skill was not used: the menu,
        // basic attack and monster listening come back and the turn goes on.
        if (!SelectedSkill.TargetRandomEnemy && target == null) {
            ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
            SelectedSkill = null;
            ShowBattleMenu(true);
            _canAttack = true;
            Messenger.Listen("chooseMonster", gameObject);
        }
        else {
            Debug.Log("End turn PlayerCharacter.UseSkillCoroutine()");
            this.EndTurn = true;
        }
        
        // Runs on both branches so the next skill can start.
        SelectedSkill = null;
        MasterManager.Instance.showPlayerSheet = true;
        _useSkillCoroutine = null;
    }
    
    /// <summary>
    /// Registers pick listeners that match the skill's targeting, waits, then uses the skill on the
    /// final target.
    /// </summary>
    private System.Collections.IEnumerator TargetAndUseSkill(Skill skill) {
        PlayerChooseTarget pctScreen = ScreenHelper.Instance.GetScreen<PlayerChooseTarget>("Panel-PlayerChooseTarget");
        pctScreen.SetupForSkill(skill);
        
        target = null;
        if (!skill.TargetRandomEnemy) {
            if (skill.IsTargetable) {
                if (skill.TargetsAny) {
                    Messenger.Listen("choosePlayer", gameObject);
                    Messenger.Listen("chooseMonster", gameObject);
                    GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(true);
                }
                else if (skill.TargetsParty) {
                    Messenger.Listen("choosePlayer", gameObject);
                }
                else {
                    // Non-spells reach the back row if either the character or the skill can;
                    // spells rely only on the skill's own flag.
                    bool isMonsterDarken = !SelectedSkill.isSpell? CanAttackBackRow || SelectedSkill.canTargetBackRow : SelectedSkill.canTargetBackRow;
                    GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(isMonsterDarken);
                    Messenger.Listen("chooseMonster", gameObject);
                }
            }
            // Ends when a pick sets target or when the target screen is closed; the second case
            // leaves target null.
            while (pctScreen.gameObject.activeSelf && WaitingForTarget) {
                yield return null;
            }
            if (skill.IsTargetable) {
                if (skill.TargetsAny) {
                    Messenger.StopListen("choosePlayer", gameObject);
                    Messenger.StopListen("chooseMonster", gameObject);
                }
                else if (skill.TargetsParty) {
                    Messenger.StopListen("choosePlayer", gameObject);
                }
                else {
                    Messenger.StopListen("chooseMonster", gameObject);
                }
            }
        }
        else {
            // Random-enemy skills skip picking and start from the first targetable monster.
            target = GameManager.Instance.monsterManager.GetFirstTargetableMonster();
        }
        
        pctScreen.gameObject.SetActive(false);
        if (ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle") != null) {
            ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle").StartDisableCo();
        }
        
        if (HasCondition(Condition.ConditionType.Confusion)) {
            target = GameManager.Instance.GetRandomTarget(!SelectedSkill.isSpell? CanAttackBackRow || SelectedSkill.canTargetBackRow : SelectedSkill.canTargetBackRow);
        }
        
        // The message matches the side of the final target, which may have changed because of
        // confusion.
        if (target != null) {
            if (target.isPlayer)
                new MessageChoosePlayer(target.Position);
            else
                new MessageChooseMonster(target.Position);
            
            yield return StartCoroutine(UseSelectedSkill());
        }
        // Runs even when nothing was used, restoring the normal darkening for basic attacks.
        GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(CanAttackBackRow);
    }
        
    private System.Collections.IEnumerator UseSelectedSkill() {
        // Mana is spent before the skill's coroutine starts.
        SpendMana(SelectedSkill.ManaCost);
        yield return StartCoroutine(SelectedSkill.UseSkill());
    }
        
    private bool WaitingForTarget {
        get { return target == null; }
    }

    public void StartUseItem() {
        StartCoroutine(UseItem());
    }
    
    public System.Collections.IEnumerator UseItem() {
        // Basic attacks are blocked while the item screen is open.
        _canAttack = false;
        // The UI selection is pushed here and popped after the screen closes, so focus returns to
        // where it was.
        UICamera.PushSelectedObject();
        PlayerUseItemScreen puiScreen = ScreenHelper.Instance.GetScreen<PlayerUseItemScreen>("Panel-PlayerUseItem");
        puiScreen.playerIndex = Position;
        ScreenHelper.Instance.Trigger(PanelStates.UseItem);
        
        usedItem = false;
        yield return StartCoroutine(puiScreen.UseItem());
        
        UICamera.PopSelectedObject();
        
        //on success, skip turn 
        if (MasterManager.Instance.IsInBattleMode) {
            // A successful use ends the turn; otherwise the battle menu reopens on its skill menu.
            if (usedItem) {
                this.EndTurn = true;
                usedItem = false;
            }
            else {
                ShowBattleMenu(true);
                ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").GetComponent<PlayerBattleScreen>().SkillMenu();
            }
        }
        // Cleared whether or not battle mode is still on.
        ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").GetComponent<PlayerBattleScreen>().usingItem = false;
        _canAttack = true;
    }
    
    public void StartCover(bool endturn = true) {
        StartCoroutine(Cover(endturn));
    }
    
    /// <summary>
    /// Under cover, every child sprite is tinted grey at 0.8 alpha, on-cover skills fire, and any
    /// cover recovery amount restores HP and mana equally, e.g. 5 heals 5 HP and 5 mana.
    /// </summary>
    public System.Collections.IEnumerator Cover(bool endturn = true) {
        _canAttack = false;
        underCover = true;
        
        UISprite[] sprites = GetComponentsInChildren<UISprite>();
        foreach (UISprite uis in sprites) {
            uis.color = new Color(0.5f, 0.5f, 0.5f, 0.8f);
        }
        
        yield return StartCoroutine(UseSkillsCoroutine(FindSkillsWithTrigger(SkillTriggerType.TriggerOnCover)));
        
        int recoverHpMpOnCover = RecoverHpMpOnCover();
        if (recoverHpMpOnCover > 0) {
            Heal(recoverHpMpOnCover);
            RecoverMana(recoverHpMpOnCover);
        }
        // StartCover(false) applies cover without ending the turn.
        EndTurn = endturn;
        yield break;
    }
    
    /// <summary>
    /// Sprites with alpha exactly 0 keep their colour, so hidden sprites stay hidden while the
    /// others return to opaque white.
    /// </summary>
    public override void StopCover() {
        underCover = false;
        UISprite[] sprites = GetComponentsInChildren<UISprite>();
        foreach (UISprite uis in sprites) {
            if (uis.color.a != 0) {
                uis.color = new Color(1, 1, 1, 1);
            }
        }
    }
    
    public void StartRun() {
        StartCoroutine(Run());
    }

    /// <summary>
    /// Reseeds Random with whole seconds since level load, so two runs within the same second share
    /// a seed.
    /// </summary>
    public System.Collections.IEnumerator Run() {
        Random.seed = (int) Time.timeSinceLevelLoad;
        GameObject chicken = CreateEffect("chicken", true, string.Empty, false, false, null);
        // The chicken effect is placed beside the dice screen, 30 units above the character.
        chicken.transform.parent = ScreenHelper.Instance.GetScreen("Panel-RollPartyDices").transform.parent;
        chicken.transform.position = base.transform.position;
        chicken.transform.localPosition += new Vector3(0, 30);
        
        _triedToRun = true;
        MasterManager.Instance.IsFleeing = true;
        
        RollPartyDicesScreen rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>("Panel-RollPartyDices");
        // Clears the roll screen for a Body roll; the party then rolls with the escape bonuses and
        // takes damage on failure.
        rollScreen.SetNumber(null, AttributeRollType.Body, -1);
        int[] escapeRollBonuses = GameManager.Instance.GetBonusesToEscapeRoll();
        yield return StartCoroutine(rollScreen.RollPartyDicesDamageWhenFailed(escapeRollBonuses, 0.4f, true));
        
        //can only anti ragequit in tutorial battle 1
        if (GameManager.Instance.IsInCutScene && GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.WhatTranslated == "pkfight") {
            HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
            Character monster = GameManager.Instance.monsterManager.GetMonster(MonsterManager.FirstSlot);
            Transform monsterParent = monster.transform.parent;
            int effectDepth = monster.Sprite.depth - 1;
            Vector3 startPos = chicken.transform.localPosition;
            Vector3 endPos = new Vector3(0, startPos.y);
            // The peak is half-way along x and raised by half the x distance, e.g. start (200, 30)
            // gives peak (100, 130) and end (0, 30).
            Vector3 peakPos = new Vector3(startPos.x * 0.5f, startPos.y + Mathf.Abs(startPos.x * 0.5f));
            yield return StartCoroutine(chicken.JumpToPosition(startPos, peakPos, endPos, 0.25f, 0.25f));
            yield return new WaitForSeconds(0.5f);
            
            hud.SetDepth(70);
            GameObject effect = monster.CreateEffect("skill-fx/antiragequit", false, string.Empty, false, false, null);
            // The monster is moved under the effect's parent and the effect drawn one depth below
            // the monster's sprite; toggling the children's active state makes NGUI refresh the
            // draw order.
            monster.transform.parent = effect.transform.parent;
            effect.GetComponent<UISprite>().depth = effectDepth;
            NGUITools.SetActiveChildren(effect.transform.parent.gameObject, false);
            NGUITools.SetActiveChildren(effect.transform.parent.gameObject, true);
            Destroy(chicken);
            
            yield return new WaitForSeconds(0.25f);
            ChatManager.Instance.ShowRandomChat(ChatCategory.AntiRageQuit);
            
            yield return new WaitForSeconds(1f);
            // Restores the original parent, and toggling the monster's active state refreshes its
            // widgets.
            monster.transform.parent = monsterParent;
            NGUITools.SetActive(monster.gameObject, false);
            NGUITools.SetActive(monster.gameObject, true);
            hud.UpdateHUD();
        }
        else {
            // Sound plays after 1.1 seconds while the chicken drifts off over 1.8 seconds; it is
            // destroyed after 2 seconds.
            Invoke ("PlayChickenAudio", 1.1f);
            iTween.MoveBy(chicken, iTween.Hash("amount", new Vector3(-5, 2.5f, 0.0f),
                                              "time", 1.8f,
                                              "easetype", iTween.EaseType.linear));
            MasterManager.Instance.runFromBattle = true;
            Debug.Log("runFromBattle = true");
            Destroy(chicken, 2.0f);
        }
        // Both branches clear the fleeing flag and end the turn.
        MasterManager.Instance.IsFleeing = false;
        EndTurn = true;
    }
    
    public void PlayChickenAudio() {
        MediaLibrary.Instance.PlayChickenSound();
    }
    
    /// <summary>
    /// Outside battle mode this does nothing; showing the menu first binds it to this player's
    /// Position.
    /// </summary>
    public void ShowBattleMenu(bool active) {
        if (!MasterManager.Instance.IsInBattleMode) {
            return;
        }
        
        GameObject go = ScreenHelper.Instance.GetScreen("Panel-PlayerBattle");
        if (active) {
            PlayerBattleScreen battleSceen = go.GetComponent<PlayerBattleScreen>();
            battleSceen.PlayerIndex = Position;
            battleSceen.EnableStuff();
        }
        go.SetActive(active);
    }

    /// <summary>
    /// Used to tell PlayerCharacter that this summon is valid while summoned.
    /// Once the player dies, it needs to clean up its summon
    /// </summary>
    /// <param name="summon">Summon.</param>
    public void RegisterSummon(PlayerSummon summon) {
        // Replaces any earlier reference without calling Die on it.
        Summon = summon;
    }

    /// <summary>
    /// howMany is ignored; the object's name is looked up in the "Characters" table.
    /// </summary>
    public override string CharacterName(int howMany = 1) {
        return Language.Get(this.name, "Characters");
    }
}
