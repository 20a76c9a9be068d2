/*
 * Runs one enemy in turn-based battle: it sets up the monster's stats, skills and sprite, plays
 * its turns, and handles its death. InitializeMonster must run first, because it finds the sprite
 * components and copies the skill prefabs that Action, PlayAttackAnimation, UseSkill and
 * UpdateSprite all use. On each turn Action picks between a basic Attack and UseSkill, and the
 * chance of a skill grows with turnCounter. Targets are picked by GetRandomTarget, which weighs
 * players by aggro through RandomAggro. PlayAttackAnimation switches to the attack frames and
 * times the damage coroutine to damageFrame, and Die notifies the battle, blinks the sprite and
 * fires on-death skills unless a pending dialog defers it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class MonsterCharacter : Character
{
    public float HudOffset;
    public Vector2 MonsterManualOffset = Vector2.zero;
    public Vector2 MonsterManualIndexOffset = Vector2.zero;
    public Vector2 BattleScreenOffset = Vector2.zero;
    /// <summary>
    /// Sets both the gray/white tween length in SetSpriteDark and each on and off half of the
    /// flicker cycle.
    /// </summary>
    private const float colorFadeLength = 0.3f;
    public List<Item> ItemDrops = new List<Item>();
    public List<Skill> Vulnerabilities = new List<Skill>();

    [Tooltip("Only needs to be manually set for kopp1 enemies")]
    public float attackTimeBefore = 0.1f;

    [Tooltip("Only needs to be manually set for kopp1 enemies")]
    public float attackTime = 0.5f;

    [Tooltip("How fast to play the idle animation")]
    public int idleFramerate = 2;

    [Tooltip("How fast to play the attack animation")]
    public int attackFramerate = 2;

    [Tooltip("During which frame attack animation should target take damage")]
    public int damageFrame = 2;

    /// <summary>
    /// Action plays this many attack-or-skill rounds per turn, stopping early once no player is
    /// alive or this monster is dead.
    /// </summary>
    public int numberOfAttacks = 1;

    public string minionType;

    public List<Character> shapes = new List<Character>();

    public int ChatIndex { get; set; }

    public ChatCategory chatOnAction = ChatCategory.None;

    public UISpriteAnimation uisa;
    public UISprite uis;

    /// <summary>
    /// Rises by one at the start of every Action and returns to zero only after UseSkill actually
    /// casts a skill, so each turn without a skill adds 0.25 to the skill chance.
    /// </summary>
    protected int turnCounter;

    [HideInInspector]
    public int useSkillIndex = -1;

   
   public List<Skill> monsterSkills;
    /// <summary>
    /// Parallel to the skill list by position; InitializeMonster reads it even when the skills come
    /// from characterClass, so it needs at least as many entries as whichever list is used.
    /// </summary>
    public List<int> monsterSkillLevels;
    public List<Condition> monsterCriticalConditions;
    /// <summary>
    /// Parallel to monsterCriticalConditions; each level multiplies the BaseDamage of the condition
    /// at the same position.
    /// </summary>
    public List<int> monsterCriticalConditionsLevels;
    public bool useSkillsFromClass;
    public bool onlyOneAttackFrame;
   [HideInInspector]
    public bool Targetable = true;
    public bool isKopp2Boss;
    public Condition.ConditionType cantHealFrom ;
    public bool scaleMonsterLevel;
    public bool scaleMonsterAttributes;
    public List<TerrainEffect> causesTerrainEffects;
    public int chatProbability;
    /// <summary>
    /// True from the start of Die until it ends, including the early exit that defers the death for
    /// dialog.
    /// </summary>
    public bool ResolvingDeath { get; private set; }

    /// <summary>
    /// Any object whose name contains "Dragon" counts, which makes SnapToSlot skip it, lowers every
    /// other monster when placing them, and switches UseSkill to breath sprites.
    /// </summary>
    public override bool isDragon
    {
        get
        {
            return name.Contains("Dragon");
        }
    }

    /// <summary>
    /// Tarraskyy and dragons keep their current position. When no slot is passed the manager is
    /// asked for one, and if none is found nothing changes. With a dragon on the field every
    /// slotted monster sits 20 units lower than its slot.
    /// </summary>
    public void SnapToSlot(MonsterManager.Place slot = null)
    {
        if (name.Contains("Tarraskyy") || this.isDragon)
        {
            return;
        }
        if (slot == null)
        {
            slot = GameManager.Instance.monsterManager.GetSlotForMonster(this);
        
        }
        if (slot != null)
        {
            if (GameManager.Instance.monsterManager.GetAllMonsters(true).Find(x => x.isDragon) != null)
            {
                gameObject.transform.localPosition = slot.monsterSlot.localPosition + spriteOffset + new Vector3(0f, -20f, 0f);
            }
            else
            {
                gameObject.transform.localPosition = slot.monsterSlot.localPosition + spriteOffset;
            }
            Position = slot.index;
        }
    }

    protected override void Awake()
    {
        // A mismatch is only logged; InitializeMonster still indexes the levels list by skill
        // position.
        if (monsterSkillLevels.Count != monsterSkills.Count)
        {
            Debug.LogError("Monster: " + name + " skill error!");
        }
    }

    public void InitializeMonster()
    {
        Initialize();
        
        // The base attributes are zeroed after Initialize; when scaleMonsterAttributes is set, the
        // body/mind/senses values below come from Level instead.
        _basebody = 0;
        _basesenses = 0;
        _basemind = 0;

        if( isKopp2Boss ){
            isElite = true;
        }

        isDead = false;

        turnCounter = 0;

        // Requires a child named "sprite" that carries both a UISprite and a UISpriteAnimation;
        // Transform.FindChild returns null otherwise and .gameObject then throws.
        GameObject spriteObject = transform.FindChild("sprite").gameObject;

        uis = spriteObject.GetComponent<UISprite>();

        uisa = spriteObject.GetComponent<UISpriteAnimation>();
        uisa.namePrefix = SpriteName + "-idle";



        skills = new List<Skill>();
        int index = 0;

        // Each skill prefab is copied, parented under this monster and given its caster and its
        // level from monsterSkillLevels at the same position.
        foreach( Skill monsterSkill in useSkillsFromClass ? characterClass.skills : monsterSkills) {

            GameObject newGameObject = (GameObject) GameObject.Instantiate(monsterSkill.gameObject); 
            newGameObject.name = monsterSkill.name;
            newGameObject.transform.parent = transform;
            this.skills.Add(newGameObject.GetComponent<Skill>());
            newGameObject.GetComponent<Skill>().caster = this;
            newGameObject.GetComponent<Skill>().level = monsterSkillLevels[index];
            index++;
        }


        criticalConditions = new List<Condition>();
        CriticalConditionDamages = new Dictionary<Condition, int>();

        index = 0;

        // Condition assets are added by reference, not copied. Damaging types also record
        // BaseDamage × level, so BaseDamage 4 at level 3 stores 12. A damaging condition listed
        // twice makes Dictionary.Add throw.
        foreach(Condition condition in monsterCriticalConditions){

            if(condition.IsDamagingType){
                CriticalConditionDamages.Add(condition, condition.BaseDamage * monsterCriticalConditionsLevels[index]);
            }
            criticalConditions.Add(condition);
            index++;
        }

        if(!scaleMonsterLevel)
        {
            Level = level;
        }else{
            // Scaled monsters take the level average from GameManager instead of their own level
            // field.
            Level = GameManager.Instance.levelAvg;
        }

        if(scaleMonsterAttributes){

            // Each attribute is 1 + round(Level/3); at Level 7 that is 7/3 = 2.33, which rounds to
            // 2 and gives 3.
            body = 1+Mathf.RoundToInt(((float)Level)/3.0f); 
            mind = 1+Mathf.RoundToInt(((float)Level)/3.0f); 
            senses = 1+Mathf.RoundToInt(((float)Level)/3.0f); 

            UpdateStats();

        }

        hp = 1;
        mp = 0;
        hpTarget = maxHP;
        mpTarget = 0;
    }

    public int RandomAggro() {
        return RandomAggro(true);
    }

    /// <summary>
    /// Fills a list with each eligible player's position repeated aggro times, so the pick is
    /// weighted: aggro 3 and 1 give 75% and 25%. Dead, feared and under-cover players and those
    /// with zero aggro are left out. When nobody qualifies it falls back to a uniform pick among
    /// alive players that ignores cover.
    /// </summary>
    public int RandomAggro(bool considerUnderCover) {
        List<int> aggroList = new List<int>();

        if( !considerUnderCover ){
            return GameManager.Instance.GetAlivePlayers().GetRandomItem().Position;
        }


        foreach (Character character in GameManager.Instance.players.Values) {
            if (character.isDead || character.isFeared)
                continue;

            if (character.underCover) {
                continue;
            }

            for (int i = 0; i < character.aggro; i++) {
                aggroList.Add(character.Position);
            }
        }

        // The draw happens before the empty check; with an empty list its result is discarded in
        // favour of the fallback below.
        int aggro = aggroList.GetRandomItem();

        if( aggroList.Count == 0 ){
            return RandomAggro(false);
        }



        return aggro;
    }

    public override IEnumerator Action() {

        GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(true);

        turnCounter++;
        ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActive(false);
        ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
        ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").SetActive(false);

        // turnCounter has already risen and the player panels are already hidden before this exit.
        if (Cheats.DisableEnemyAI || isDead)
            yield break;

        if (chatOnAction != ChatCategory.None) {
            MasterManager.Instance.inBattleChat = true;
            ChatManager.Instance.RandomChat(chatOnAction, chatProbability, ChatIndex);
            yield return new WaitForSeconds(0.5f);
            MasterManager.Instance.inBattleChat = false;
        }


        // The idle animation plays at four times its speed during the pre-attack delay, then goes
        // back to its previous rate.
        var oldFps = uisa.framesPerSecond;
        uisa.framesPerSecond = uisa.framesPerSecond * 4;
        yield return new WaitForSeconds(DelayManager.Instance.MonsterAttackDelay);
        uisa.framesPerSecond = oldFps;


        int attacksCounter = numberOfAttacks;

        while (attacksCounter > 0) {
            // Reseeding from whole seconds since level load means rounds begun within the same
            // second draw the same roll.
            Random.seed = (int)Time.timeSinceLevelLoad;
            float rand = Random.Range(0.0f, 1.0f);


            if (skills.Count > 0) {
                // A skill is tried when rand > 1 − 0.25 × turnCounter: 25% on the first turn, 50%
                // on the second, and certain from the fourth. useskill forces this branch, while
                // Rage or cantusekill turn it into a plain Attack.
                if (rand > (1.0f - turnCounter * 0.25f) || useskill)
                {
                    if (!HasCondition(Condition.ConditionType.Rage) && !cantusekill)
                    {
                        // The sprite animation is switched off while the skill coroutine runs and
                        // switched back on afterwards.
                        uisa.enabled = false;
                        yield return StartCoroutine(UseSkill());
                        uisa.enabled = true;
                    }else {
                        yield return StartCoroutine(Attack());
                    }
                }
                else {
                    yield return StartCoroutine(Attack());
                }
            }
            else{
                yield return StartCoroutine(Attack());
            }


            attacksCounter--; 

            if (GameManager.Instance.PlayersAlive() <= 0 || isDead)
                break;
        }
    }

    /// <summary>
    /// In cinematic mode the punch effect is the plain one, not one picked from a critical
    /// condition.
    /// </summary>
    public IEnumerator TutorialActionAttack(Character target, int damage, bool crit = false, bool cinematicMode = false)
    {
        // A missing target is only logged; the attack still runs.
        if(target == null)
        {
            Debug.LogError("Tutorial attack taget not set!");
        }
        string effect = string.Empty;
        // Outside cinematic mode a random critical condition chooses the punch effect, and
        // TutorialAttackTarget is awaited inside the attack animation.
        Condition cond = cinematicMode ? null : monsterCriticalConditions.GetRandomItem();

        if (cond != null)
        {
            effect = GetPunchEffect(cond.condition);
        }
        else
        {
            effect = GetPunchEffect(Condition.ConditionType.None);
        }

        IEnumerator attackCoroutine = TutorialAttackTarget(target, damage, crit, effect); 
        yield return StartCoroutine(PlayAttackAnimation(attackCoroutine));
    }

    
    protected virtual Character GetRandomTarget(Skill skill = null) {


        // A confused monster rolls over players plus monsters: with 3 alive players and 2
        // monsters, rolls 0–2 (60%) pick a random player and 3–4 pick a random alive monster,
        // which can be itself.
        if (HasCondition (Condition.ConditionType.Confusion))
        {
            int randomtarget = UnityEngine.Random.Range(0, GameManager.Instance.GetAlivePlayers().Count + GameManager.Instance.monsterManager.MonstersAlive);

            if (randomtarget < GameManager.Instance.GetAlivePlayers().Count)
            {
                return GameManager.Instance.GetAlivePlayers().GetRandomItem();
            }
            else
            {
                return GameManager.Instance.monsterManager.GetRandomAliveMonster();
            }
        }

        // With threat disabled, or a skill marked TargetRandomEnemy, aggro is ignored and any
        // alive player is equally likely.
        if(BattleManager.Instance.DisableThreat || (skill != null && skill.TargetRandomEnemy))
        {
            return GameManager.Instance.GetAlivePlayers().GetRandomItem();
        }

        // When every alive player is feared (so none counts as alive and RandomAggro finds none),
        // any player not dead may be targeted.
        if (GameManager.Instance.PlayersAlive() == 0)
        {
            return GameManager.Instance.players.Values.Where(x => !x.isDead).ToList().GetRandomItem();
        }

        int roll = this.RandomAggro();

        // Steps forward through players until one exists and is neither dead nor feared; the check
        // above ensures such a player exists.
        while (!GameManager.Instance.players.ContainsKey(roll) ||  GameManager.Instance.players[roll].isDead || GameManager.Instance.players[roll].isFeared)
        {
            roll = Helper.GetNextPlayer(roll);
        }


        return GameManager.Instance.players[roll];
    }



    public IEnumerator Attack(Character target = null) {


        if (target == null) {
            // With no target given, a basic attack goes through GetRandomTarget without a skill,
            // so confusion and aggro rules apply.
            target = GetRandomTarget();
        }

        yield return StartCoroutine(AttackSpecificTarget(target));
    }

    private IEnumerator AttackSpecificTarget(Character target)
    {
        // A damage multiplier between 0.75 and 1.25 is passed to AttackTarget.
        float damage = Random.Range(0.75f, 1.25f);

        string effect = string.Empty;
        Condition cond = monsterCriticalConditions.GetRandomItem();

        if (cond != null)
        {
            effect = GetPunchEffect(cond.condition);
        }
        else
        {
            effect = GetPunchEffect(Condition.ConditionType.None);
        }

        string audioEffect = string.Empty;

        // Only the "punch" and "hit" effects use the character attack sound; every other effect
        // uses the slash sound.
        if (effect == "punch" || effect == "hit")
        {
            audioEffect = "character-attack";
        }
        else
        {
            audioEffect = "hit-slash";
        }


        // AttackTarget is started without waiting on it, so the animation can finish while damage
        // resolves; PlayAttackAnimation then waits until Attacking clears.
        yield return StartCoroutine(PlayAttackAnimation(AttackTarget(target, damage, 0, effect, string.Empty, true), false, audioEffect));

    }


    public IEnumerator PlayAttackAnimation(IEnumerator attackCoroutine = null, bool yieldAttackCoroutine = true, string audioEffect = "")
    {
        uisa.namePrefix = SpriteName + "-attack";
        uisa.framesPerSecond = attackFramerate;
        uisa.loop = false;
        uisa.enabled = true;
       
        uisa.ResetToBeginning();

        // The wait before damage is (damageFrame − 1) / attackFramerate. At framerate 2 and
        // damageFrame 2 that is 0.5 s, which is written back into attackTimeBefore and overwrites
        // any inspector value.
        var secondsPerFrame = 1f/attackFramerate;
        attackTimeBefore = secondsPerFrame * (damageFrame - 1);

        


        yield return new WaitForSeconds(attackTimeBefore);


        // The sound plays at the damage frame, just before the damage coroutine starts.
        if (audioEffect.Length > 0)
        {
            MediaLibrary.Instance.PlayAudio(audioEffect);
        }
        else
        {
            MediaLibrary.Instance.PlayCharacterAttackSound();
        }
            

       

        if (attackCoroutine != null)
        {
            if (yieldAttackCoroutine)
            {
                yield return StartCoroutine(attackCoroutine);
            }
            else
            {
                StartCoroutine(attackCoroutine);
            }
        }

       

        // Waits for the non-looping attack animation to end, unless onlyOneAttackFrame skips the
        // wait and the monster returns to idle at once.
        while (uisa.enabled && uisa.isPlaying && !onlyOneAttackFrame)
        {
            yield return null;
        }
       
       
        uisa.namePrefix = SpriteName + "-idle";
        uisa.framesPerSecond = idleFramerate;
        uisa.loop = true;
        uisa.ResetToBeginning();



        // Only the non-yielded path waits here, so the caller resumes after both the animation and
        // the detached attack have finished.
        if (!yieldAttackCoroutine && attackCoroutine != null)
        {
            while (Attacking)
            {
                yield return null;
            }
        }
    }

    protected IEnumerator UseSkill() {
        // A skill is left out when any active buff's name contains the skill's name, so a
        // self-buff is not recast while it is still on.
        List<Skill> attackskills = skills.FindAll(X => X.IsActivable && buffs.Find(Y => Y.name.Contains(X.name)) == null);

        if(attackskills.Count == 0){
            yield return StartCoroutine(Attack());
            yield break;
        }

        Skill skill = attackskills.GetRandomItem();


        if (useSkillIndex >= 0 && useSkillIndex < attackskills.Count)
        {
            skill = attackskills[useSkillIndex];
        }


        if(skill.TargetsSelf){
            target = this;
        }
        else if (HasCondition(Condition.ConditionType.Confusion))
        {
            target = GameManager.Instance.GetRandomTarget(true);
        }
        else if (skill.TargetsEnemies)
        {
            
            target = GetRandomTarget(skill);
            
        }
        else if(skill.TargetsParty){
            // A healing party skill is swapped for a basic attack when every monster already has
            // full hp.
            if(skill.Heal > 0){
                bool allfullhealt = true;

                GameManager.Instance.monsterManager.GetAllMonsters(false).ForEach( 
                delegate(Character obj) {
                    if(obj.hp != obj.maxHP) {
                        allfullhealt = false;
                    }
                });

                if(allfullhealt){
                    yield return StartCoroutine(Attack());
                    yield break;
                }
            }

            List<Character> auxMonsters = GameManager.Instance.monsterManager.GetAllMonsters(false);

            // Sorting ascending by hp puts the most wounded monster first, and it becomes the
            // target.
            auxMonsters.Sort((x, y) => x.hp - y.hp);

            target = auxMonsters[0];
           
        }else{
            // A skill that targets neither self, enemies nor party falls back to a basic attack;
            // like the other fallbacks, this path leaves turnCounter unchanged.
            yield return StartCoroutine(Attack());
            yield break;
        }

        if (isDragon) {
            uisa.namePrefix = SpriteName + "-breath-";
            uis.spriteName = SpriteName + "-breath-01";
            uis.MakePixelPerfect();
        }
        else {
            uisa.namePrefix = SpriteName + "-attack";
            uis.spriteName = SpriteName + "-attack-1";
            uis.MakePixelPerfect();
        }

        yield return StartCoroutine(skill.UseSkill());

        UpdateSprite();
        // Resetting the counter here drops the skill chance back to 25% on the monster's next
        // turn.
        turnCounter = 0;
    }

    public IEnumerator Blink() {
        List<UISprite> sprites = new List<UISprite>();
        sprites.AddRange(GetComponentsInChildren<UISprite>());
        // Six cycles: hidden for 0.05 s, then shown for 0.05 × i s, so the visible gaps shrink
        // from 0.3 s to 0.05 s. The blink ends with every sprite hidden, and null checks skip
        // sprites destroyed during it.
        for (int i = 6; i > 0; i--) {
            sprites.ForEach(delegate(UISprite obj) {
                if (obj != null)
                    obj.enabled = false;
            });
            yield return new WaitForSeconds(0.05f);
            sprites.ForEach(delegate(UISprite obj) {
                if (obj != null)
                    obj.enabled = true;
            });
            yield return new WaitForSeconds(0.05f * i);
        }
        sprites.ForEach(delegate(UISprite obj) {
            if (obj != null)
                obj.enabled = false;
        });
    }

    public override IEnumerator Die() {
        ResolvingDeath = true;
        // Stats and the battle manager are told of the kill before the base death sequence runs.
        StatsCenter.KilledMonster(this);
        BattleManager.Instance.MonsterKilled(this);
        yield return StartCoroutine(base.Die());
        // Iterates over a copy so the loop is unaffected if Deactivate changes buffs.
        var aux = new List<Buff>(this.buffs);       
        foreach(Buff buff in aux){
            if(buff != null)    
                buff.Deactivate(); 
        }

        // If dialog for this monster's ChatIndex is unseen, or any dialog is unseen and this was
        // the last monster, the death is queued for later and the blink and on-death skills are
        // skipped here.
        if (BattleManager.Instance.CurrentBattleHasUnseenDialog(ChatIndex) || (BattleManager.Instance.CurrentBattleHasUnseenDialog() && GameManager.Instance.monsterManager.MonstersAlive == 0))
        {
            BattleManager.Instance.MonsterDeathsDelayedForDialog.Add(this);
            ResolvingDeath = false;
            yield break;
        }

        yield return StartCoroutine(Blink());
        yield return StartCoroutine(UseSkillsCoroutine(SkillsTriggerOnDeath));
        ResolvingDeath = false;
    }

    public override void UpdateSprite() {
        uisa.namePrefix = SpriteName + "-idle";
        uis.spriteName = SpriteName + "-idle-1";
        uis.MakePixelPerfect();
    }

    public void SetSpriteDark(bool dark) {
        Targetable = !dark;
        Color targetColor = dark ? Color.gray : Color.white;
        TweenColor.Begin(gameObject, colorFadeLength, targetColor);
    }

    /// <summary>
    /// Builds the localization key from the object name, using the plural key when howMany &gt; 1,
    /// and looks it up in the "Monsters" category.
    /// </summary>
    public override string CharacterName(int howMany = 1) {
        string key;
        if (howMany > 1)
            key = "Monster_Plural_" + name;
        else
            key = "Monster_Name_" + name;
        return Language.Get(key, "Monsters");
    }

    private bool flickering;
    public void Flicker(bool state) {
        // Repeated calls with the same state return early, so at most one flicker coroutine runs;
        // turning it off clears the highlight at once.
        if (flickering == state)
            return;
        flickering = state;
        if (flickering)
            StartCoroutine(FlickerCoroutine());
        else
            SpriteHighlighter.SetHighlightState(this.gameObject, false, true);
    }

    private IEnumerator FlickerCoroutine() {
        while (flickering) {
            SpriteHighlighter.SetHighlightState(this.gameObject, true, true);
            yield return new WaitForSeconds(colorFadeLength);
            SpriteHighlighter.SetHighlightState(this.gameObject, false, true);
            // The flag is checked again so a flicker stopped during the lit half ends without the
            // extra wait.
            if( flickering )
                yield return new WaitForSeconds(colorFadeLength);
        }
    }

    [HideInInspector]
    public bool useskill;
    [HideInInspector]
    public bool cantusekill;
}
