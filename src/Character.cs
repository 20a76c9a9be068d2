using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Character, abstract class that defines a game character and its actions
/// </summary>
public abstract class Character : MonoBehaviour
{
    public string[] punchEffects = new string[] { "punch", "hit", "cut", "slice" };
    public CharacterClass characterClass;
    public CharacterRace characterRace;
    public bool isElite;
    public EnemySize enemySize = EnemySize.M;
    public string spriteName;
    public Skill passiveSkill;

    public Vector3 hatOffset;
    public Vector3 attackEffectOffset;
    public Vector3 spriteOffset;

    public string dieAudioEffect;
    public bool levelUpNotice;

    public List<string> questPreRequesite;
    public string magazineArticlePreRequisite;

    public bool BlinkWithDamage = true;

    public int body; //base Body attribute
    public int senses;  //base Senses attribute
    public int mind;    //base Mind attribute

    /// <summary>
    /// A condition to apply when the player does a critical hit bare-handed in melee
    /// </summary>
    public Condition ConditionUnarmed;

    public int resistDamage;
    public bool isLevelBasedOnGroup;

    /// <summary>
    /// Scales the critical chance before it is clamped to 0..100; the power level reads it too.
    /// </summary>
    [SerializeField]
    private int _criticalChanceMultiplier = 1;

    protected UISprite _characterSprite;
    protected int _basesenses;
    protected int _basebody;
    protected int _basemind;
    protected int _position;

    /// <summary>
    /// Initialize the Character and its local properties
    /// </summary>
    protected Character()
    {
        _basesenses = 2;
        _basebody = 2;
        _basemind = 2;

        _floaterQueue = new List<FloaterInfo>();
        _blinkQueue = new List<BlinkInfo>();

        _conditionsAtStartOfTurn = new List<Condition>();

        // Physical damage rolls up to 25% either side of base attack.
        dmgRange = .25f;

        actions = new List<Pair<Action<Character>, Character>>();

        // An empty handler means raising the event never needs a null check.
        SavingThrowResult = (bool a) => { };
    }

    /// <summary>
    /// The empty delegates mean these static events are never null.
    /// </summary>
    public static event Action<Character> DamageReceived = delegate {};
    public static event Action<Character> HPChanged = delegate { };
    public static event Action<Character> MPChanged = delegate { };
    public static event Action<Character> XPChanged = delegate { };
    public static event Action<Character> ConditionsChanged = delegate { };
    public static event Action<Character> StatsChanged = delegate { };
    public static event Action<Character> DeathStateChanged = delegate { };
    public static event Action<Character> LevelChanged = delegate { };

    public event Action<bool> SavingThrowResult;

    /// <summary>
    /// Base conditions the character has.
    /// </summary>
    public Dictionary<Condition, int> CriticalConditionDamages { get; protected set; }

    /// <summary>
    /// Activated conditions the character currently has.
    /// </summary>
    public Dictionary<Condition, int> ConditionDamages { get; protected set; }

    /// <summary>
    /// Critical conditions the character currently has.
    /// </summary>
    public List<Condition> criticalConditions { get; set; }

    /// <summary>
    /// Conditions the character currently has
    /// </summary>
    public List<Condition> conditions { get; set; }

    /// <summary>
    /// Skills the character has.
    /// </summary>
    public List<Skill> skills { get; set; }

    /// <summary>
    /// Active buffs.
    /// </summary>
    public List<Buff> buffs { get; set; }

    /// <summary>
    /// Target for attack.
    /// </summary>
    public Character target { get; set; }

    /// <summary>
    /// Selected skill.
    /// </summary>
    public Skill SelectedSkill { get; protected set;}

    /// <summary>
    /// Position tween used during battle.
    /// </summary>
    public float tweenPosition { get; set; }

    /// <summary>
    /// Item attributes of current equipment.
    /// </summary>
    public CharacterInventory Equipment { get; private set; }

    /// <summary>
    /// Currently equipped trinkets.
    /// </summary>
    public Item[] trinkets { get; private set; }

    /// <summary>
    /// Currently equipped item in the main hand.
    /// </summary>
    public Item mainHand { get; private set; }

    /// <summary>
    /// Currently equipped item in the off hand.
    /// </summary>
    public Item offHand { get; private set; }

    /// <summary>
    /// Currently equipped armor.
    /// </summary>
    public Item armor { get; private set; }

    /// <summary>
    /// True if the monster is under cover.
    /// </summary>
    public bool underCover { get; set; }

    /// <summary>
    /// True if this character is a player.
    /// </summary>
    public bool isPlayer { get; set; }

    /// <summary>
    /// True if its the character's turn.
    /// </summary>
    public bool myTurn { get; set; }

    /// <summary>
    /// Accumulator for variable attack mana recover.
    /// </summary>
    public int acuRecoverMana { get; set; }

    /// <summary>
    /// Auxiliar value used for initiative.
    /// </summary>
    public int auxInitiative { get; set; }

    /// <summary>
    /// Total experience gained.
    /// </summary>
    public int experience { get; set; }

    /// <summary>
    /// Accumulator for passive variable damage.
    /// </summary>
    public int acuDamage { get; set; }

    /// <summary>
    /// Accumulator for passive variable damage.
    /// </summary>
    public int acuHeal { get; set; }

    /// <summary>
    /// HP for battle.
    /// </summary>
    public int hp { get; set; }

    /// <summary>
    /// MP for battle.
    /// </summary>
    public int mp { get; set; }

    public virtual bool isDragon
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// False if it's a monster with an extra action (shadow children, MT Guards etc)
    /// </summary>
    public virtual bool CanTriggerExtraAction
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Level for stats and skills.
    /// </summary>
    public int Level
    {
        get
        {
            return level;
        }
        set
        {
            // Going down a level clears banked and pending XP; going up keeps it.
            if (value < level)
            {
                // Level downs reset XP
                experience = 0;
                _xpTarget = 0;
            }
            level = value;
            // Max HP and MP depend on level, so they are recomputed on every change.
            UpdateStats();

            if (this is PlayerCharacter)
            {
                FireEvent(LevelChanged, this);
            }
        }
    }

    /// <summary>
    /// True if the Character is dead.
    /// </summary>
    public bool isDead
    {
        get
        {
            return _isDead;
        }
        set
        {
            _isDead = value;
            FireEvent(DeathStateChanged, this);
        }
    }

    /// <summary>
    /// True if the Character is feared.
    /// </summary>
    public bool isFeared
    {
        get
        {
            return Fear > 0;
        }
        set
        {
            if (value)
            {
                // Being feared lasts two turns.
                Fear = 2;
            }
            else
            {
                Fear = 0;
            }
        }
    }

    /// <summary>
    /// For how many turns performing actions is lost.
    /// </summary>
    public int Fear
    {
        get;
        set;
    }

    /// <summary>
    /// Target HP.
    /// </summary>
    public int hpTarget
    {
        get
        {
            return _hpTarget;
        }
        set
        {
            // Capped at maxHP but not floored; callers clamp at 0. This value is authoritative,
            // while hp is the animated value shown.
            _hpTarget = Mathf.Min(value, maxHP);
            TweenInt(ref _hpTween, hp, _hpTarget, (int Y) => hp = Y);
        }
    }

    /// <summary>
    /// Target MP.
    /// </summary>
    public int mpTarget
    {
        get
        {
            return _mpTarget;
        }
        set
        {
            _mpTarget = Mathf.Min(value, maxMP);
            TweenInt(ref _mpTween, mp, _mpTarget, (int Y) => mp = Y);
        }
    }

    /// <summary>
    /// Target XP.
    /// </summary>
    public int gainedXP
    {
        get
        {
            return _xpTarget;
        }
        set
        {
            // Only player characters collect XP; for monsters the assignment is ignored.
            if (this is PlayerCharacter)
            {
                _xpTarget = Mathf.Max(value, 0);
                // Adding to gainedXP reads the XP still pending, so restarting the tween from 0
                // toward the new total loses nothing the stopped tween had not yet handed out.
                TweenInt(ref _xpTween, 0, _xpTarget, AddXp, 2f, true);
            }
        }
    }

    /// <summary>
    /// Receives XP in per-frame increments from the relative tween. _xpTarget is reduced by each
    /// increment, so it always holds XP still waiting to be animated.
    /// </summary>
    private void AddXp(int value)
    {
        _xpTarget = Mathf.Max(_xpTarget - value, 0);
        experience += value;
        int amount = Helper.ExpToNextLevel(Level);
        // At most one level is gained per increment and the surplus carries over. With 100 needed,
        // 95 banked and an increment of 10, experience becomes 5 and LevelUp runs.
        if (experience >= amount)
        {
            experience = (experience - amount);
            LevelUp();
        }
    }

    /// <summary>
    /// Update information about its level.
    /// </summary>
    private void LevelUp()
    {
        // The level is raised before the full heal so the heal fills the new maximum.
        Level = Level + 1;
        levelUpNotice = true;

        ChatManager.Instance.RandomChat(ChatCategory.LevelUp, .5f, Position);
        if (MasterManager.Instance.IsAvailable)
        {
            CreateEffect("restorationXP", false);
            ScreenHelper.Instance.GetScreen("Panel-CombatEffects").SetActive(true);
        }
        FullHeal();
        MediaLibrary.Instance.PlayLevelUpSound();
        SaveManager.Instance.SaveCharacters();

        // Update header in otherscreens
        ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdateSpecificPlayerIndicators(this);
        StatsCenter.CharacterLeveled(this as PlayerCharacter);

        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Inventory)
        {
            ScreenHelper.Instance.GetScreen<PlayerStash>("Panel-PlayerStash").UpdateTitleBar();
        }

        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.CharacterSheet)
        {
            ScreenHelper.Instance.GetScreen<PlayerSheet>("Panel-PlayerSheet").UpdateTitleBar();
        }

        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.PlayerSheetWide)
        {
            ScreenHelper.Instance.GetScreen<PlayerSheetWide>("Panel-PlayerSheetWide").UpdateTitleBar();
        }

        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.ShopWide || ScreenHelper.Instance.CurrentPanelState == PanelStates.StashWide)
        {
            ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide").UpdateTitleBar();
        }
    }

    /// <summary>
    /// Only one tween per stat runs at a time. A new target stops the old coroutine and animates
    /// from the value currently shown, so rapid changes never fight.
    /// </summary>
    private void TweenInt(ref IEnumerator tween, int from, int to, Action<int> updateValueDel, float time = 0.5f, bool relative = false)
    {
        // Coroutines cannot start on an inactive object, and before Initialize finishes there is
        // nothing to animate, so the final value is applied at once.
        if (!gameObject.activeInHierarchy || !_initialized)
        {
            updateValueDel(to);
            return;
        }

        if (tween != null)
        {
            StopCoroutine(tween);
        }
        tween = TweenIntCoroutine(from, to, updateValueDel, time, relative);
        StartCoroutine(tween);
    }

    /// <summary>
    /// In relative mode the delegate gets the change since the last frame; otherwise it gets the
    /// absolute value for this frame.
    /// </summary>
    private IEnumerator TweenIntCoroutine(int from, int to, Action<int> updateValueDel, float tweenTime, bool relative)
	{
		float time = 0.0f;
        float t = 0.0f;
        int valueLastFrame = 0;
        int valueCurrentFrame = 0;
        int increment;

        // The increments add up to CeilToInt(SmoothStep(from, to, 1)), which is `to`. With from 0
        // and to 100 over 2s, about 50 has been handed out after 1s.
        if (relative)
        {
            while (t < 1.0f)
            {
                time += Time.deltaTime;
                t = Mathf.Clamp(time / tweenTime, 0f, 1f);

                valueLastFrame = valueCurrentFrame;
                // CeilToInt makes a rising tween report at least 1 on its first frame, so small
                // gains start showing right away.
                valueCurrentFrame = Mathf.CeilToInt(
                    Mathf.SmoothStep(from, to, t));

                increment = valueCurrentFrame - valueLastFrame;
                updateValueDel(increment);
                yield return null;
            }
        }
        else
        {
            // The last frame can overshoot tweenTime; SmoothStep clamps t, and the final
            // assignment below guarantees the exact target.
            while (time < tweenTime)
            {
                time += Time.deltaTime;
                updateValueDel(
                    Mathf.CeilToInt(Mathf.SmoothStep(from, to, time / tweenTime)));
                yield return null;
            }

            updateValueDel(to);
        }
	}

    /// <summary>
    /// Initializes lists and load progress data (cover, position, stats snap).
    /// </summary>
    public void Initialize()
    {
        // Runs only once; objects whose name contains "(clone)" are left uninitialized.
        if (!_initialized && !((name).Contains("(clone)")))
        {
            // Guard for bugs in cover/position changes.
            maxHP = maxMP = 1;
            // The maxima of 1 set just above must come first: hpTarget is capped by maxHP, so with
            // maxHP still 0 these would be 0 and read as dead. HP and MP stay at 1 until a heal or
            // SetHealth.
            hp = mp = 1;
            hpTarget = mpTarget = 1;

            // Lists must exist before UpdateInventory, whose stat update reads buffs and skills.
            conditions = new List<Condition>();
            criticalConditions = new List<Condition>();
            skills = new List<Skill>();
            buffs = new List<Buff>();
            CriticalConditionDamages = new Dictionary<Condition, int>();
            ConditionDamages = new Dictionary<Condition, int>();
            AllowOffensivePassiveActivation = true;
            
            Equipment = new CharacterInventory(this);
            Equipment.EquipmentChanged += UpdateInventory;
            UpdateInventory();

            // Set last so that tweens triggered during setup apply their values instantly instead
            // of starting coroutines.
            _initialized = true;
        }
    }

    /// <summary>
    /// Completely restores the Character.
    /// </summary>
    public void FullHeal()
    {
        // Both targets are capped at their maximum.
        hpTarget = maxHP;
        mpTarget = maxMP;

        foreach (UISprite spr in GetComponentsInChildren<UISprite>())
        {
            spr.MakePixelPerfect();
        }

        FireEvent(HPChanged, this);
        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Removes a condition from the character.
    /// </summary>
    /// <param name="con">Name of Condition to remove.</param>
    public void RemoveCondition(Condition.ConditionType con)
    {
        // Iterates a copy so conditions can leave the list during Deactivate.
        List<Condition> currentConditions = new List<Condition>(conditions);
        foreach (Condition d in currentConditions)
        {
            if (d.condition == con)
            {
                d.Deactivate();
            }
        }
    }

    /// <summary>
    /// Removes a specific condition instance
    /// </summary>
    /// <param name="con"></param>
    public void RemoveSpecificCondition(Condition con)
    {
        conditions.Remove(con);
        ConditionDamages.Remove(con);

        // When the last condition goes, buffs that need conditions end.
        if (conditions.Count == 0)
        {
            RemoveBuffs(Buff.DeactivateCondition.noConditions);
        }

        UpdateStats();
        FireEvent(ConditionsChanged, this);
	}

    /// <summary>
    /// Removes every buff with a certain trigger condition.
    /// </summary>
    /// <param name="deactivateCondition">The DeactivateCondition that defines the trigger</param>
    public void RemoveBuffs(Buff.DeactivateCondition deactivateCondition)
    {
        // Iterates a copy so buffs can leave the list during Deactivate.
        List<Buff> currentBuffs = new List<Buff>(buffs);
        foreach (Buff b in currentBuffs)
        {
            if (b.deactivateCondition == deactivateCondition)
            {
                b.Deactivate();
            }
        }
    }

    /// <summary>
    /// Removes a buff from the Character.
    /// </summary>
	/// <param name="buff">Buff to remove.</param>
    public void RemoveBuff(Buff buff)
    {
        buffs.Remove(buff);
        // Only Body or Mind gains change stats; StatsChanged fires either way.
        if (buff.body > 0 || buff.mind > 0)
        {
            UpdateStats();
        }
        FireEvent(StatsChanged, this);
    }

    /// <summary>
    /// Apply damage to this Character.
    /// </summary>
    /// <param name="dmg">Damage value.</param>
    /// <param name="effect">Effects to activate.</param>
    /// <param name="realDamage">True if review condition that is waiting of physical damage.</param>
    public void ApplyDamage(int dmg, string effect = "", bool realDamage = false, bool armorPiercing = false)
    {
        // A buff whose skill blocks all damage turns the hit into 0, but TakeDamage still runs so
        // the "0" floater shows, and the buff-removal steps below still happen.
        if (buffs.Find((Buff X) => X.Skill != null && X.Skill.BlockAllDamage) != null)
        {
            dmg = 0;
        }

		TakeDamage(dmg, armorPiercing);

        if (effect.Length > 0)
        {
            CreateEffect(effect, false);
        }

        if (realDamage)
        {
            RemoveBuffs(Buff.DeactivateCondition.waitForPhysicalDamage);
        }

        // Buffs waiting for any damage end even when the hit was reduced to 0.
        RemoveBuffs(Buff.DeactivateCondition.waitForAnyDamage);
    }

    /// <summary>
    /// Add experience to the Character.
    /// </summary>
    /// <param name="amount">Xp to add.</param>
    public void GainExp(int amount)
    {
        // The first-round bonus applies only in battle mode while the initiative round number is
        // 1.
        float gruntLarryBonus = MasterManager.Instance.IsInBattleMode &&
                BattleManager.Instance.Initiative.roundNumber == 1 ?
                GoodieManager.Instance.GetPassiveBonus(
                    ItemAttributeType.BattleGoldXpBonusOnFirstRound) :
                0f;

        // Bonuses are fractions added together before being applied: 100 XP with ExtraXP 0.1,
        // group 0.05 and first-round 0.2 gives 100 + RoundToInt(35) = 135.
        gainedXP += amount + Mathf.RoundToInt(amount * 
            (PassiveExtraXP() + GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupXPBonus) + gruntLarryBonus));
        FireEvent(XPChanged, this);
    }

    /// <summary>
    /// Heal by a percentage.
    /// </summary>
    /// <param name="percentageAmount">Percentage of health to heal.</param>
    public void Heal(float percentageAmount)
    {
        // Unlike Heal(int), this ignores heal bonus buffs, leaves Wound alone and does not end
        // heal-waiting buffs.
        if (hpTarget == maxHP)
        {
            return;
        }
		
		if (percentageAmount == 0)
		{
			return;
		}

        // The percentage is a fraction of maxHP: 0.25 of 40 shows "+10".
        ShowFloater(
            "+" + (maxHP * percentageAmount).ToString("0"), 
            0f, 
            new Color(0.2f, 0.8f, 0.2f),
            true
        );
        // At least 1 HP is restored, rounding up: 0.03 of 30 is 0.9, which heals 1.
        hpTarget += Mathf.Max(Mathf.CeilToInt(maxHP * percentageAmount), 1);
        hpTarget = Mathf.Clamp(hpTarget, 0, maxHP);
        FireEvent(HPChanged, this);
	}
	
    /// <summary>
    /// Heal by an integer amount.
    /// </summary>
    /// <param name="amount">Amount of health to heal.</param>
    public void Heal(int amount)
    {
		if (amount == 0)
		{
			return;
		}
    
        // Heal-waiting buffs end on any nonzero heal, even when HP is already full.
        RemoveBuffs(Buff.DeactivateCondition.waitForHeal);
        // Healing first pays off the Wound's stored magnitude. A Wound of 6 and a heal of 10
        // removes the Wound and heals 4; a heal of 4 leaves a Wound of 2 and heals nothing.
        Condition con = conditions.Find((Condition x) => x.condition == Condition.ConditionType.Wound);
        if (con != null)
        {
            int healDifference = ConditionDamages[con];
            if (amount >= healDifference)
            {
                amount -= healDifference;
                RemoveCondition(Condition.ConditionType.Wound);
            }
            else
            {
                ConditionDamages[con] -= amount;
                amount = 0;
            }
        }

        if (hpTarget == maxHP)
		{
			return;
		}
		
        float buffsHeal = 0.0f;
        buffs.ForEach((Buff X) => buffsHeal += X.healbonusPercentage);
        // Heal bonus percentages add up: two buffs of 0.2 and 0.3 turn a 10-point heal into 15.
        amount = Mathf.RoundToInt(amount * (1.0f + buffsHeal));
        ShowFloater("+" + amount, 0f, new Color(0.2f, 0.8f, 0.2f), true, false);
        hpTarget += amount;
        hpTarget = Mathf.Clamp(hpTarget, 0, maxHP);
        FireEvent(HPChanged, this);
    }

    /// <summary>
    /// Restore mana by a percentage.
    /// </summary>
    /// <param name="percentageAmount">Percentage of mana to restore.</param>
    public void RecoverMana(float percentageAmount)
    {
        if (mpTarget == maxMP)
        {
            return;
        }

        if (percentageAmount == 0)
        {
            return;
        }

        ShowFloater(
                    "+" + (maxMP * percentageAmount).ToString("0"), 
                    0f,
                    new Color(0.4f, 0.4f, 0.9f),
                    true
        );
        // Rounded to nearest with a minimum of 1, unlike Heal(float), which rounds up.
        mpTarget += Mathf.Max(Mathf.RoundToInt(maxMP * percentageAmount), 1);
        mpTarget = Mathf.Clamp(mpTarget, 0, maxMP);
        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Restore mana by an integer amount.
    /// </summary>
    /// <param name="amount">Amount of mana to restore.</param>
    public void RecoverMana(int amount)
    {
        // Returns early when MP is already full, before any floater is shown.
        if (mpTarget == maxMP)
        {
            return;
        }

        if (amount == 0)
        {
            return;
        }

        ShowFloater("+" + amount, 0f, new Color(0.4f, 0.4f, 0.9f), true);
        mpTarget += amount;
        mpTarget = Mathf.Clamp(mpTarget, 0, maxMP);
        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Sets the current health.
    /// </summary>
    /// <param name="amount">Amoun to set.</param>
    /// <param name="instant">Tweens update if false.</param>
    public void SetHealth(int amount, bool instant)
    {
        // Instant also sets the shown value, so the tween that follows starts at the final value
        // and nothing animates.
        if (instant)
        {
            hp = Mathf.Clamp(amount, 0, maxHP);
        }

        hpTarget = Mathf.Clamp(amount, 0, maxHP);
        FireEvent(HPChanged, this);
	}

    /// <summary>
    /// Sets the current mana.
    /// </summary>
    /// <param name="amount">Amoun to set.</param>
    /// <param name="instant">Tweens update if false.</param>
    public void SetMana(int amount, bool instant)
    {
        if (instant)
        {
            mp = Mathf.Clamp(amount, 0, maxMP);
        }

        mpTarget = Mathf.Clamp(amount, 0, maxMP);
        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Spend mana by an intenger amount from this Character.
    /// </summary>
    /// <param name="amount">Amount of mana to spend.</param>
    /// <remarks>If it doesnt have enough mana it will use health.</remarks>
    public void SpendMana(int amount)
    {
        // With the cheat on, no mana or HP is spent and no triggers fire.
        if (Cheats.IgnoreAllManaCost)
        {
            return;
        }

        int amountToSpend = amount;
        int hpLost = 0;

        // Any cost the current mana cannot cover comes out of HP: 3 MP and a cost of 5 leaves 0 MP
        // and takes 2 HP.
        if (mp <= amountToSpend)
        {
            hpLost = amountToSpend - mp;
            amountToSpend = mp;
            hpTarget -= hpLost;
            hpTarget = Mathf.Clamp(hpTarget, 0, maxHP);
            FireEvent(HPChanged, this);
        }

        mpTarget -= amountToSpend;
        mpTarget = Mathf.Clamp(mpTarget, 0, maxMP);

        // Over-spend passives fire only when HP actually paid part of the cost.
        if (hpLost > 0)
        {
            UseSkills(PassiveTriggerOnOverSpendOfMana);
        }
        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Makes this Character rest and recover hp and mp.
    /// </summary>
    /// <param name="amount">Extra amount of HP and Mana to recover.</param>
    [Obsolete]
    public void Rest(int amount)
    {
				// Heals the body total plus the extra amount and restores the mind total plus the
				// extra amount.
				if (!isDead)
				{
            Heal(bodytotal + amount);
            RecoverMana(mindtotal + amount);
				}
    }

    /// <summary>
    /// Heals and restores mana by the same fraction of each maximum.
    /// </summary>
    public void Rest(float amount)
    {
		if (!isDead)
		{
            Heal(amount);
            RecoverMana(amount);
		}
    }

    /// <summary>
    /// Add a new buff to this character.
    /// </summary>
    /// <param name="newBuff">Buff to apply.</param>
    /// <param name="canStack">True if it can stack and overwrite.</param>
    public void AddBuff(Buff newBuff, bool canStack)
    {
        // Buffs are matched by name; an existing buff with the same name is always ended and
        // replaced.
        Buff currentBuff = buffs.Find((Buff obj) => obj.name == newBuff.name);
        if (currentBuff != null)
        {
            if (canStack)
            {
                // When stacking, the old buff's values are merged into the new one before the old
                // one is ended.
                newBuff += currentBuff;
            }

			// Deactivate runs before the list removal; the Remove that follows finds nothing if
			// Deactivate already took it out.
			currentBuff.Deactivate();
			buffs.Remove(currentBuff);
        }
        
        buffs.Add(newBuff);
        if (newBuff.body > 0 || newBuff.mind > 0)
        {
            UpdateStats();
        }

        FireEvent(StatsChanged, this);
    }

    /// <summary>
    /// Add new condition to this character.
    /// </summary>
    /// <param name="newCondition">Condition to add.</param>
    /// <param name="selfInflicted">True if it's centre inflicted.</param>
    public void AddCondition(Condition newCondition, bool selfInflicted,
                             int magnitude = -1)
    {
        // -1 means use the condition's own strength: BaseDamage 3 at level 2 gives magnitude 6.
        if (magnitude == -1)
        {
            magnitude = (newCondition.BaseDamage * newCondition.level);
        }

        // Self-inflicted conditions ignore immunity.
        if (IsImmuneToCondition(newCondition.condition) && !selfInflicted)
        {
            ShowFloater(Language.Get("Battle_Floater_Immune", "Interface"), 0f);
            return;
        }

        if (newCondition.IsDamagingType)
        {
            ShowFloater(Language.Get(newCondition.ConditionNameKey) + " " +
                magnitude, 0f);
        }
        else
        {
            ShowFloater(Language.Get(newCondition.ConditionNameKey), 0f);
        }

        // Only one condition per type is kept.
        Condition replaceCon = conditions.Find((Condition X) =>
                                               X.condition == newCondition.condition);
        if (replaceCon != null)
        {
            // A damaging condition of a type already present adds its magnitude to the existing
            // one and is discarded. Stats are not recomputed and on-condition passives do not fire
            // again.
            if (replaceCon.IsDamagingType)
            {
                ConditionDamages[replaceCon] += magnitude;
                FireEvent(ConditionsChanged, this);
                return;
            }
            // A non-damaging condition of the same type replaces the old one; on-condition
            // passives fire only when the type is new.
            replaceCon.Deactivate();
        }
        else
        {
            foreach (Skill sk in PassiveTriggerOnCondition)
            {
                if (sk.activationCondition == newCondition.condition)
                {
                      StartCoroutine(sk.PassiveAction(this));
                }
            }
        }
            
        conditions.Add(newCondition);
        ConditionDamages.Add(newCondition, magnitude);
        UpdateStats();

		// Seven conditions kill outright; each point of the sudden-death reduction lowers that, so
		// with 2 points five conditions are enough.
		if (conditions.Count >= 7 - GameManager.Instance.GetSuddenDeathLessConditions())
		{
            ShowFloater(Language.Get("Battle_Floater_InstantDeath", "Interface"), 0f);        
            CreateEffect("condition-fx/instantdeath", false, "sudden-death");
            StatsCenter.SuddenDeath(this);

			StartCoroutine(Die());
		}

        FireEvent(ConditionsChanged, this);
    }

    /// <summary>
    /// Do a saving throw using a given type of attribute roll
    /// </summary>
    /// <param name="type">Attribute to use for the roll</param>
    /// <returns>True if the save was successful</returns>
    public bool SavingThrow(Condition.AttributeRollType type, int bonus = 0)
    {
        // Maps the condition's roll type to the character's; any other value, such as None, always
        // fails and reports false.
        switch (type)
        {
        case Condition.AttributeRollType.Body:
            return SavingThrow(AttributeRollType.Body, bonus);
        case Condition.AttributeRollType.Mind:
            return SavingThrow(AttributeRollType.Mind, bonus);
        case Condition.AttributeRollType.Senses:
            return SavingThrow(AttributeRollType.Senses, bonus);
        }

        if (SavingThrowResult != null)
        {
            SavingThrowResult(false);
        }
        return false;
    }

    /// <summary>
    /// Do a saving throw using a given type of attribute roll
    /// </summary>
    /// <param name="type">Attribute to use for the roll</param>
    /// <returns>True if the save was successful</returns>
    public bool SavingThrow(AttributeRollType type, int bonus = 0)
    {
        // A stunned character always fails its saves.
        if (HasCondition(Condition.ConditionType.Stun))
        {
            if (SavingThrowResult != null)
            {
                SavingThrowResult(false);
            }
            return false;
        }

        // A d20 roll from 1 to 20; the upper bound of Random.Range with ints is exclusive.
        int roll = UnityEngine.Random.Range(1, 21);
        int value = 0;
        bool success = false;
		switch (type)
        {
        case AttributeRollType.Body:
            value = bodytotal;
            break;
        case AttributeRollType.Mind:
            value = mindtotal;
            break;
        case AttributeRollType.Senses:
            value = sensestotal;
            break;
        }

        // This boss doubles its attribute before bonuses are added.
        if (this is MonsterCharacter && (this as MonsterCharacter).isKopp2Boss)
        {
            value *= 2;
        }

        value += BonusToResistRoll;
        // Roll under: Body 8 with a bonus of 2 succeeds on 1 to 10, a 50% chance.
        success = roll <= value + bonus;

        if (SavingThrowResult != null)
        {
            SavingThrowResult(success);
        }

        return success;
    }

    /// <summary>
    /// Get the sound effect string of a punching effect
    /// </summary>
    public string GetPunchEffect(Condition.ConditionType cond)
    {
        // Order matters in punchEffects: these condition types pick index 2 or 3, all others pick
        // index 0 or 1, so the array needs at least four entries.
        switch(cond)
        {
        case Condition.ConditionType.Wound:
        case Condition.ConditionType.Rage:
        case Condition.ConditionType.Weakness:
        case Condition.ConditionType.Poison:
            return punchEffects[UnityEngine.Random.Range(2,4)];
        }
        return punchEffects[UnityEngine.Random.Range(0,2)];
    }

    /// <summary>
    /// Deal damage to a given target
    /// </summary>
    /// <param name="damage">Damage to deal before any reductions</param>
    public void DamageTarget(Character target, int damage, string effect = "")
    {
			// The bestiary soft-spot bonus is flat and added before any other bonus; a matching
			// item doubles it.
			if (target is MonsterCharacter)
			{
          MonsterManual manual = MonsterManual.Instance;
						damage += manual.GetSoftSpotBonus(target) * (!DoubleBestiaryBonusDamage ? 1 : 2);
			}

        // Damage bonus if this character has buffs (like sneak buff,
        // passiveExtraDamageToWorseInitiative etc.) and acts sooner than the target
        // Bonus can only be applied by player characters
        if (AllowOffensivePassiveActivation && DamageBonusToWorseInitiative > 0 && 
            IsSoonerInTurnOrder(target))
        {
            // Here acting sooner means coming earlier in the turn-order list.
            damage += DamageBonusToWorseInitiative;
            Skill trinket = skills.Find((Skill X) => X.ExtraDamageToWorseInitiative > 0);
            if (trinket != null)
            {
                CreateEffect(trinket.effect, false, trinket.audioEffect);
            }
        }

        // Damage dealt through this method always counts as physical, so it ends
        // physical-damage-waiting buffs on the target.
        target.ApplyDamage(damage, effect, true, ArmorPiercing);
    }

    /// <summary>
    /// The first of the two found in the initiative list decides. If neither is listed the result
    /// is false; if only this one is listed it is true.
    /// </summary>
    private bool IsSoonerInTurnOrder(Character other)
    {
        foreach (Character character in BattleManager.Instance.Initiative.Characters)
        {
            if (character == this)
            {
                return true;
            }
            if (character == other)
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Applies a critical condition (and a random critical if that facet is on) to a character.
    /// </summary>
    /// <param name="targetChar">Character to receive the conditions.</param>
    /// <param name="cond">Condition to apply.</param>
    private void ApplyCriticalToTarget(Character targetChar, Condition cond,
                                       int level)
    {
        Condition.Create(targetChar, cond, level);
        // The extra random condition, at level 2, lands only on player targets and only when the
        // battle flag is set.
        if (BattleManager.Instance.InflictRandomCondition && targetChar.isPlayer)
        {
            Condition.Create(targetChar,
                             GameLibrary.Instance.conditions.GetRandomItem(), 2);
        }
    }

    /// <summary>
    /// Returns true if this Character has a buff that makes it immune to direct
    /// damage because it's the last alive.
    /// </summary>
    public bool Immortal
    {
        // Reading this has side effects: it updates wasImmortal and, for a monster, posts the
        // ImmortalOff chat the first time immortality ends.
        get
        {
            Character self = this;

            if (GetPassiveSkillBonusesBool(SkillsEnum.Immortality))
            {
                // A character stays immortal while more than one member of its own side is alive,
                // so only the last one left can be hurt.
                if (!isPlayer &&
                    GameManager.Instance.monsterManager.MonstersAlive > 1)
                {
                    wasImmortal = true;
                    return wasImmortal;
                }
                if (isPlayer && GameManager.Instance.PlayersAlive() > 1)
                {
                    wasImmortal = true;
                    return wasImmortal;
                }

                // wasImmortal makes the chat appear once, on the first read after the side drops
                // to one living member.
                if (wasImmortal && this is MonsterCharacter)
                {
                    MasterManager.Instance.inBattleChat = true;
                    ChatManager.Instance.RandomChat(
                        ChatCategory.ImmortalOff,
                        1,
                        ((MonsterCharacter)self).ChatIndex
                    );
                    MasterManager.Instance.inBattleChat = false;
                }            
                wasImmortal = false;
                return wasImmortal;
            }

            return false;
        }
    }

    /// <summary>
    /// Apply damage to this Character.
    /// </summary>
    /// <param name="dmg">Damage value.</param>
    /// <remarks>Triggers related skills.</remarks>
    private void TakeDamage(int dmg, bool armorPiercing = false)
    {
				// Immortal is read once per hit, and reading it can end immortality and post a
				// chat line, so this must stay the single read per hit.
				if (Immortal)
				{
            dmg = 0;
				}
        // Zero or blocked damage shows a "0" floater and stops here, so no hit sound, no
        // DamageReceived, no damage triggers and no HP or MP events fire.
        if (dmg <= 0)
        {
            ShowFloater("0", 0f, true);
            return;
        }

        // DamageReceived fires before the IgnoreAllDamage cheat check, so listeners still see the
        // hit when the cheat discards it.
        if (DamageReceived != null)
        {
            DamageReceived(this);
        }

        MediaLibrary.Instance.PlayCharacterHitSound();
        if (Cheats.IgnoreAllDamage)
        {
            return;
        }
		
		// The cap is a fraction of the hit that resistance may remove: it defaults to 0.5 and can
		// be raised by passives. Armor-piercing hits skip the reduction entirely.
		int reduction = Helper.GetResistedDamage(dmg, ResistDamage,
                                                 DamageResistanceCap);
        int actualDmg = !armorPiercing ? reduction : dmg;
        int mpLoss = 0;

        // Check for damage transfers to MP
        foreach (Skill damageToMp in SkillsTriggerOnReceivingDamage)
        {
            // Damage-splitting skills move half the damage, rounded down and limited by current
            // MP, to MP: 9 damage with 10 MP becomes 4 MP and 5 HP.
            if (damageToMp.DivideIncomingDamageHpMp)
            {
                float mpDiv = (actualDmg / 2.0f);
                mpLoss = Mathf.Min(Mathf.FloorToInt(mpDiv), mpTarget);
                actualDmg -= mpLoss;

                if (mpLoss > 0)
                {
                    List<Skill> skillsTriggered = new List<Skill>();
                    skillsTriggered.Add(damageToMp);
                    UseSkills(skillsTriggered);
                }
            }
        }

        // A lethal hit can be absorbed by MP instead, keeping HP at 1. With 5 HP, 8 damage and
        // enough MP, hpLimit is 4, so 4 goes to MP and 4 to HP, leaving 1.
        if (actualDmg >= hpTarget)
        {
            foreach (Skill swapMpForHp in PassiveTriggerOnOutOfHealth)
            {
                if (swapMpForHp.CanUseMpAsHp)
                {
                    int hpLimit = hpTarget - 1;
                    mpLoss = Mathf.Min(actualDmg - hpLimit, mpTarget);
                    actualDmg -= mpLoss;
                }
            }
        }

        // Both targets are clamped into 0..max. The HP and MP events below are queued in the same
        // frame, so listeners see both changes together.
        hpTarget = Mathf.Clamp(hpTarget - actualDmg, 0, maxHP);
        mpTarget = Mathf.Clamp(mpTarget - mpLoss, 0, maxMP);


        if (actualDmg > 0)
        {
            ShowFloater("-" + actualDmg, 0f, Color.red, true);
        }

        if (mpLoss > 0)
        {
            ShowFloater("-" + mpLoss, 0f, Color.blue, true);
        }

        // The last hit after resistance and MP transfers is kept for reflect callbacks,
        // damage-depleting buffs and the summon threshold below.
        _damageReceived = actualDmg;
        if (!isPlayer)
        {
            StartCoroutine(Shake());
        }
        else
        //on player characters, effect only activates when the damage is enough for the effect
        {
            PlayerCharacter player = this as PlayerCharacter;
            if (player.HasSummonedMinion && player.Summon.DamageTreshold <= _damageReceived)
            {
                player.ClearSummonedMinions();
            }
        }
        BlinkRed();

        // The low-HP chat only fires for players below 20% who are still alive: with maxHP 50, HP
        // 1 to 9 qualifies.
        if (isPlayer && hpTarget < (maxHP * 0.2f) && hpTarget > 0)
        {
            ChatManager.Instance.RandomChat(ChatCategory.HPLow, 0.5f, Position);
        }

        if (hpTarget > 0)
        {
            // Landing on exactly 1 HP counts as running out of health, whether it came from the MP
            // swap above or from the hit itself.
            if (hpTarget == 1)
            {
                UseSkills(PassiveTriggerOnOutOfHealth);
            }

            UseSkills(SkillsTriggerOnDamageReceived);

            // A damage-depleting buff loses this hit from each child bonus and ends once a bonus
            // reaches 0 or below; otherwise stats listeners are told it shrank.
            Buff bloodBuff = buffs.Find((Buff x) => x.deactivateCondition ==
                                        Buff.DeactivateCondition.damageDepletesValue && x.Skill != null);
            if (bloodBuff != null)
            {
                foreach (Skill.ChildSkill n in bloodBuff.Skill.childskills)
                {
                    bloodBuff.SetBonus(n.skill, bloodBuff.GetBonus(n.skill, Condition.AttributeRollType.None)- _damageReceived);
                    if (bloodBuff.GetBonus(n.skill, Condition.AttributeRollType.None) <= 0)
                    {
                        bloodBuff.Deactivate();
                    }
                    else
                    {
                        FireEvent(StatsChanged, this);
                    }
                }
            }
        }
        else
        {
            // Die starts first and isDead is then set here as well, so death state is raised even
            // before the coroutine's own code runs.
            StartCoroutine(Die());

            string AudioEffect = dieAudioEffect.Length > 0 ? dieAudioEffect :
                                 "character-hit";

            if (isPlayer)
            {
                AudioEffect = "player-character-death";
            }
            MediaLibrary.Instance.PlayAudio(AudioEffect);
            isDead = true;
        }

        FireEvent(HPChanged, this);
        FireEvent(MPChanged, this);
    }
	
    /// <summary>
    /// Punches the sprite sideways, waits for any screen shake to end, then stops leftover tweens.
    /// </summary>
    IEnumerator Shake()
    {
        iTween.PunchPosition(gameObject, iTween.Hash("x", 0.2f, "time", 0.3f));        
        yield return new WaitForSeconds(0.3f);

        while (Effect.ScreenShakeActive)
        {
            yield return null;
        }

		if (GetComponent<iTween>())
        {
            iTween.Stop(gameObject);
		}
        
        // Monsters are snapped back to their slot so the punch offset never stays.
        if (this is MonsterCharacter)
        {
            (this as MonsterCharacter).SnapToSlot();        
        }
    }

    /// <summary>
    /// Apply damage to this Character MP only.
    /// </summary>
    /// <param name="dmg">Damage value.</param>
    /// <remarks>Triggers related skills.</remarks>
    public void DamageMP(int dmg)
    {
        // Hits MP only: resistance, immortality and damage-blocking buffs are not applied, no
        // death check runs and no damage triggers fire.
        if (dmg <= 0)
        {
            ShowFloater("0", 0f, true);
            return;
        }

        ShowFloater("-" + dmg, 0f, Color.blue, true);
        mpTarget = Mathf.Clamp(mpTarget - dmg, 0, maxMP);
        if (!isPlayer)
        {
            StartCoroutine(Shake());
        }
        BlinkRed();

        if (isPlayer && mpTarget < (maxMP * 0.2f) && mpTarget > 0)
        {
            ChatManager.Instance.RandomChat(ChatCategory.HPLow, 0.5f, Position);
        }

        FireEvent(MPChanged, this);
    }

    public bool HasDeathMark
    {
        get
        {
            return _deathMark;
        }
        set
        {
            _deathMark = value;

            // Setting the mark plays the resurrection animation; clearing it plays nothing.
            if (_deathMark)
            {
                StartCoroutine(RessurrectedAnim());
            }
        }
    }

    public void TriggerStartOfBattle()
    {
        StartCoroutine(UseSkillsCoroutine(SkillsTriggerStartOfBattle));
    }

    /// <summary>
    /// One full turn: every-turn passives, the stun check, condition updates, ending buffs this
    /// character cast, then the action and after-turn passives.
    /// </summary>
    public IEnumerator PlayCharacterTurn()
    {
        // Monsters can die in the second turn, so we need this little guarantee
        if (isDead || hpTarget == 0)
        {
            yield break;
        }

        GameObject hudPanel = ScreenHelper.Instance.GetScreen("Panel-HUD");
        HUD hud = hudPanel.GetComponent<HUD>();

        hud.PlayInitiative(Position, isPlayer);

        // The snapshot is taken again below, after every-turn passives and the stun check, so
        // HadConditionStartOfTurn sees the conditions as they stand once those passives are done.
        _conditionsAtStartOfTurn =
            new List<Condition>(conditions);

        yield return StartCoroutine(UseSkillsCoroutine(PassiveTriggerEveryTurn));

        // Stun costs exactly one turn: conditions apply only their damage, the stun is removed and
        // the action is skipped.
        if (HasCondition(Condition.ConditionType.Stun))
        {
            yield return StartCoroutine(UpdateCharacter(false, true));
            RemoveCondition(Condition.ConditionType.Stun);
            hud.HideInitiative(Position, isPlayer);
            yield break;
        }

        _conditionsAtStartOfTurn =
            new List<Condition>(conditions);
        yield return StartCoroutine(UpdateCharacter());

        // Buffs this character cast with the casterNextTurn rule end at the start of its next
        // turn, on any character, after its own conditions have updated.
        foreach (Character c in GameManager.Instance.GetAllCharacters())
        {
            Buff lastPassive = c.buffs.Find(
                (Buff x) => x.deactivateCondition == Buff.DeactivateCondition.casterNextTurn && 
                x.Skill != null && (x.Skill.caster == this));
            if (lastPassive != null)
            {
                lastPassive.Deactivate();
            }
        }

        // Condition damage during the update may have killed the character.
        if (isDead || hpTarget == 0)
        {
            yield break;
        }

        myTurn = true;

        Debug.Log("Start Turn");        
        yield return StartCoroutine(Action());   
        yield return StartCoroutine(UseSkillsCoroutine(SkillsTriggerAfterTurn));       
        myTurn = false;
        hud.HideInitiative(Position, isPlayer);
    }

    public bool Attacking
    {
        get; 
        private set;
    }

    /// <summary>
    /// Order of an attack: attack passives, extra passive hits, break cover, roll and apply damage,
    /// then on a critical apply conditions, then terrain effects, critical passives and
    /// damage-dealing passives.
    /// </summary>
    public IEnumerator AttackTarget(Character targetChar, float bonusDmg,
                                    int bonusCrit, string effect, string audioEffect = "", 
                                    bool basicAttack = false)
    {
        target = targetChar;
        float totalBonus = bonusDmg;
        int totalCrit = CriticalChance + bonusCrit;

        // Attack bonus percentages from buffs are added to bonusDmg, not multiplied: 0.2 plus two
        // +0.1 buffs gives 0.4.
        buffs.ForEach((Buff X) => totalBonus += X.attackbonusPercentage);

        Attacking = true;

        // Attack passives may kill or change the target, so the dead check comes after they
        // finish.
        yield return StartCoroutine(UseSkillsCoroutine(PassiveTriggerOnAttack));

        if (target.isDead)
        {
            Attacking = false;
            yield break;
        }
        
        // Each attack passive with a physical-damage percentage hits for that share of AttackMax,
        // rounded up: AttackMax 12 at 0.25 hits for 3. This is a separate hit before the main one.
        bool PassiveTriggerDamageApplied = false;
        foreach (Skill s in PassiveTriggerOnAttack)
        {
            if (s.AdditionalPhysicalDamageLevelPercentage > 0)
            {
                targetChar.ApplyDamage(Mathf.CeilToInt((AttackMax * s.AdditionalPhysicalDamageLevelPercentage)), "", false, ArmorPiercing);
                CreateEffect( "basicAttack", false );
                PassiveTriggerDamageApplied = true;
            }
        }
        if (PassiveTriggerDamageApplied)
        {
            MediaLibrary.Instance.PlayAudioWithDelay("character-hit", 0f);
            yield return new WaitForSeconds(DelayManager.Instance.CharacterEarlyCounterDelay);
        }
        
        // Only non-basic attacks pull the target out of cover, and the wait lets the cover-break
        // play before damage.
        if (targetChar.underCover && !basicAttack)
        {
            if (targetChar.underCover)
            {
                targetChar.StopCover();
            }
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPassiveActivationDelay);
        }

        // Basic attacks roll AttackMin..AttackMax inclusive; other attacks use
        // GetRandomAttackValue, which rolls the same range.
        int totalDamage = basicAttack ? UnityEngine.Random.Range(AttackMin, AttackMax + 1) :
                                 GetRandomAttackValue;

				if (targetChar is MonsterCharacter)
				{
				    var manual = MonsterManual.Instance;
						totalDamage += manual.GetSoftSpotBonus(targetChar) * (!DoubleBestiaryBonusDamage ? 1 : 2);
				}

        // Conditions on the attacker add their bonus times their level; the keys are copied so
        // bonus calls cannot upset the enumeration.
        List<Condition> conds = new List<Condition>(ConditionDamages.Keys);
        foreach (Condition cond in conds)
        {
            if (cond.level > 0)
            {
                totalDamage += cond.BonusDamageUsing(this) * cond.level;
            }
        }

        foreach (Condition cond in targetChar.ConditionDamages.Keys)
        {
            if (cond.level > 0)
            {
                totalDamage += cond.BonusDamageTarget(this) * cond.level;
            }
        }

        // The percentage bonus applies after condition bonuses and is rounded up: 10 damage at
        // +0.25 becomes 13.
        totalDamage = Mathf.CeilToInt(totalDamage * (1.0f + totalBonus));

        // Damage bonus if this character has buffs (like sneak buff,
        // passiveExtraDamageToWorseInitiative etc.) and acts sooner than the target
        // Bonus can only be applied by player characters
        if (AllowOffensivePassiveActivation && DamageBonusToWorseInitiative > 0 &&
            targetChar.initiative < initiative)
        {
            // This flat bonus is added after the percentage, so it is never scaled. Here it
            // compares initiative values, while DamageTarget compares positions in the turn order.
            totalDamage += DamageBonusToWorseInitiative;
            yield return new WaitForSeconds(DelayManager.Instance.CharacterWorseInitiativeDelay);
        }

        // Damage lands, after any effect travel time, before the critical roll, so critical
        // conditions always follow the damage.
        yield return StartCoroutine(targetChar.DelayedDamage(totalDamage, effect, audioEffect));

        // Random.Range(1, 100) yields 1..99: a chance of 10 succeeds on 10 of 99 rolls, 99 or more
        // always succeeds, and 0 never does.
        bool critical = (UnityEngine.Random.Range(1, 100) <= totalCrit);

        if (critical)
        {
            ApplyCriticalToTarget(targetChar, Condition.Critical, 1);

            targetChar.ShowFloater(Language.Get("Battle_Floater_Critical"), 0f);
            targetChar.CreateEffect("critical", false, "critical-hit");

            yield return new WaitForSeconds(DelayManager.Instance.CharacterCriticalEffectDelay);

            // Different characters use different condition conditions, only PC have more than one critical condition so check for
            // errors
            if (isPlayer && criticalConditions.Count > 1)
            {
                Debug.LogError(
                    "Critical con error: " + name
                    );
                for (int i = 0; i != criticalConditions.Count; i++)
                {
                    Debug.LogError(criticalConditions[i].name);
                }
            }

            List<Buff> critBuffs = buffs.FindAll((Buff X) => X.Skill != null &&
                                                 (X.Skill.BlockPhysicalDamage || X.Skill.BlockAllDamage));

            // On a critical, one random counter buff on the target that waits for physical damage
            // gets to fire.
            List<Buff> psvBuffs = targetChar.buffs.FindAll((Buff X) =>
                X.deactivateCondition == Buff.DeactivateCondition.waitForPhysicalDamage &&
                X.Skill != null && X.Skill.passiveCallBackSkill != null &&
                X.Skill.passiveCallBackSkill.counter
				);

            if (psvBuffs.Count >= 1)
            {
                yield return StartCoroutine(
                               psvBuffs[UnityEngine.Random.Range(0, psvBuffs.Count)].Skill.UseSkill(false));
            }
            
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPrePassivesCriticalEffect);
            // Charm critical conditions use each charm's own critical level; trinket and class
            // conditions below always use level 1.
            foreach (Item charm in BattleManager.Instance.UsedCharms)
            {
                if (charm == null)
                {
                    continue;
                }

                List<Condition> charmConditions =
                    new List<Condition>(charm.CriticalConditions);

                foreach (Condition condition in charmConditions)
                {
                    yield return new WaitForSeconds(
                        DelayManager.Instance.CharacterConditionDelay);
                    ApplyCriticalToTarget(targetChar, condition,
                                         charm.CriticalLevel);
                }
            }

            // A hand counts only if its item carries critical conditions; an empty hand or a plain
            // shield counts as no weapon.
            bool mainHandHasWeapon = (mainHand != null && mainHand.CriticalConditions.Count > 0);
            bool offHandHasWeapon = (offHand != null && offHand.CriticalConditions.Count > 0);

            // trinkets have critical conditions and ItemCriticalCondition as well.
            if (trinkets.Length > 0)
            {
                var charmConditions = new List<Condition>();
                foreach (Item trink in trinkets)
                {
                    if (trink == null)
                    {
                        continue;
                    }
                    charmConditions.AddRange(trink.CriticalConditions);
                }

                foreach (var condition in charmConditions)
                {                    
                    yield return new WaitForSeconds(
                        DelayManager.Instance.CharacterConditionDelay);
                    ApplyCriticalToTarget(targetChar, condition, 1);
                }
            }

			// With two qualifying weapons only one hand applies its critical condition, each with
			// even odds.
			if (mainHandHasWeapon && offHandHasWeapon)
			{
				// 50% chance per hand
				if (UnityEngine.Random.Range(0, 2) < 1)
				{
					mainHandHasWeapon = false;
				}
				else
				{
					offHandHasWeapon = false;
				}
			}

            // The unarmed condition applies only to players whose hands contributed no weapon
            // condition.
            if (mainHandHasWeapon && !offHandHasWeapon)
            {
                yield return StartCoroutine(
                               ApplyWeaponCriticalEffects(mainHand, targetChar));
            }
            else if (!mainHandHasWeapon && offHandHasWeapon != false)
            {
                yield return StartCoroutine(
                               ApplyWeaponCriticalEffects(offHand, targetChar));
            }
            else if (isPlayer && ConditionUnarmed != null)
            {
                // Player clawing with its fingers
                yield return new WaitForSeconds(
                                             DelayManager.Instance.CharacterConditionDelay);
                ApplyCriticalToTarget(targetChar, ConditionUnarmed, 1);
            }

            // On top of the item conditions, one random class critical condition is applied;
            // conditions tied to an unlearned skill are left out.
            Condition con = GetRandomCriticalCondition(criticalConditions);
            if (con != null)
            {
                yield return new WaitForSeconds(
                               DelayManager.Instance.CharacterConditionDelay);
                ApplyCriticalToTarget(targetChar, con, 1);
            }
        }
		
		yield return new WaitForSeconds(DelayManager.Instance.CharacterPreCriticalPassivesDelay);
		if (!targetChar.isDead)
		{
			foreach (TerrainEffect terrEffect in BattleManager.Instance.terrainEffects.FindAll((TerrainEffect X) => X.activateOnCritical))
			{
				yield return StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(terrEffect));
			}
		}
		
		yield return new WaitForSeconds(DelayManager.Instance.CharacterSuccesfulHitDelay);
        // Critical passives run after the terrain and hit delays so their effects do not overlap
        // the hit.
        if (critical)
        {
            yield return StartCoroutine(ApplyOnCriticalSkills());
        }

        // Damage-dealing passives run on every hit, critical or not.
        yield return StartCoroutine(UseSkillsCoroutine(PassiveTriggerOnDealingDamage));
		yield return new WaitForSeconds(DelayManager.Instance.CharacterOnDealingDamageDelay);
        Attacking = false;
    }

    private IEnumerator ApplyWeaponCriticalEffects(Item weapon, Character target)
    {
        Condition cond = GetRandomCriticalCondition(weapon.CriticalConditions);
        if (cond != null)
        {
            yield return new WaitForSeconds(DelayManager.Instance.CharacterConditionDelay);
            ApplyCriticalToTarget(target, cond, weapon.CriticalLevel);
        }
    }

    /// <summary>
    /// Mana is spent here before each critical passive runs; UseSkillsCoroutine does not spend
    /// mana.
    /// </summary>
    private IEnumerator ApplyOnCriticalSkills()
    {
        foreach (Skill s in PassiveTriggerOnCritical)
        {
            if (CanUseSkill(s))
            {
                if (target.isDead)
                {
                    yield break;
                }
                yield return new WaitForSeconds(DelayManager.Instance.CharacterCounterDelay);
                SpendMana(s.ManaCost);
                if (s.ActivatedViaCallback)
                {
                    Skill invoker = 
                        AllSkills.Find((Skill X) =>
                                       X.callbackSkills.Contains(s.gameObject));
                    yield return StartCoroutine(UseCallbackSkill(invoker, s.gameObject, target));
                }
                else
                {
                    yield return StartCoroutine(s.UseSkill());
                }
            }
        }
    }

    protected void UseSkills(List<Skill> skills)
    {
           StartCoroutine(UseSkillsCoroutine(skills));
    }

    /// <summary>
    /// Stunned characters skip skills that do not ignore stun, and unlearned skills are always
    /// skipped.
    /// </summary>
    protected IEnumerator UseSkillsCoroutine(List<Skill> skills)
    {
        foreach (Skill s in skills)
        {
            if (HasCondition(Condition.ConditionType.Stun) && !s.IgnoresStun)
            {
                continue;
            }

            if (s.Level == 0)
            {
                continue;
            }

            if (s.ActivatedViaCallback)
            {
                Skill invoker =
                    AllSkills.Find((Skill X) => X.callbackSkills.Contains(s.gameObject));

                // Callback skills run only when affordable, but mana is not spent here.
                if (HasEnoughMana(s.ManaCost))
                {
                    yield return new WaitForSeconds(s.StartingDelay);
                    yield return StartCoroutine(UseCallbackSkill(invoker, s.gameObject, target));
                }
            }
            else
            {
                yield return new WaitForSeconds(DelayManager.Instance.CharacterSkillDelay);
                yield return StartCoroutine(s.UseSkill());
            }
        }
    }

    public void Resurrect(float hpPercentage)
    {
        // While resurrection is disabled, the first terrain effect with that rule plays and the
        // character stays dead.
        if (BattleManager.Instance.DisableResurrection)
        {
            TerrainEffect terrEff = BattleManager.Instance.terrainEffects.Find(
                (TerrainEffect X) => X.disableResurrection);
            if (terrEff != null)
            {
                StartCoroutine(
                               BattleManager.Instance.ApplyTerrainEffect(terrEff, true));
            }
            MediaLibrary.Instance.PlayAudio("saving-throw-fail");
            return;
        }
        MediaLibrary.Instance.PlayAudio("resurrect");
		
		if (!isPlayer)
		{
            MonsterManager mm = GameManager.Instance.monsterManager;

            isDead = false;
            // hpPercentage is on a 0..100 scale: 50 with maxHP 40 gives 20 HP.
            hpTarget = Mathf.RoundToInt(maxHP * (hpPercentage / 100f));

            mm.UpdateAllPositions(false);

            ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").
                    InitSpeficicMonsterHUD(this);

            EnableSprites(true);
            mm.ActivateMonsterSlot(Position);
        }
		else
		{
            HasDeathMark = false;
            isDead = false;
			hpTarget = Mathf.RoundToInt(maxHP * (hpPercentage / 100f));
        }    
        FireEvent(HPChanged, this);
    }

    /// <summary>
    /// Waits for the effect's travel time, which CreateEffect records, before damage is applied;
    /// with no effect the damage lands immediately.
    /// </summary>
    private IEnumerator DelayedDamage(int dmg, string effect, string audioEffect)
    {
        if (effect.Length > 0)
        {
            CreateEffect(effect, loop: false, audioEffect: audioEffect);
            yield return new WaitForSeconds(_delayedDamageDelayTime);
        }

        // This goes straight to TakeDamage, so ApplyDamage's all-damage block and its buff
        // removals do not apply to these hits.
        TakeDamage(dmg);
   }

    /// <summary>
    /// Buffs and conditions add their healing, mana and damage to the accumulators, which are then
    /// applied in a fixed order: heal, mana, damage.
    /// </summary>
    IEnumerator UpdateCharacter(bool playerRollSuccess = false, bool doOnlyDamage = false)
    {
        // Accumulators start each update at 0 so totals from a previous turn never carry over.
        acuDamage = acuHeal = acuRecoverMana = 0;
        List<Buff> auxList = new List<Buff>(buffs);
        foreach (Buff b in auxList)
        {
            b.UpdateBuff();
        }

        List<Condition> auxList2 = new List<Condition>(conditions);
        foreach (Condition c in auxList2)
        {
            yield return StartCoroutine(c.UpdateCondition(playerRollSuccess, ConditionDamages, doOnlyDamage));

            // Stops at the first condition that kills; later conditions and item effects do not
            // run.
            if (isDead || hpTarget == 0)
            {
                yield break;
            }
        }

        // Equipped items apply their per-turn effects to the wearer, players only.
        if (isPlayer) // passives from equipment
        {
            foreach (Item i in EquippedItemsFilttered)
            {
                if (i != null)
                {
                    i.UseItem(this, this);
                }
            }
        }

        if (acuHeal != 0)
        {
            Heal(acuHeal);
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPassiveModifiersDelay);
        }

        if (acuRecoverMana != 0)
        {
            RecoverMana(acuRecoverMana);
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPassiveModifiersDelay);
        }

        if (acuDamage != 0)
        {
            ApplyDamage(acuDamage);
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPassiveModifiersDelay);
        }
    }

    /// <summary>
    /// Runs on the defender: item conditions are tried on the attacker first, then counter skills
    /// may strike back.
    /// </summary>
    public IEnumerator CheckCounter(Character counterCharacter)
    {
        foreach (Item i in EquippedItemsFilttered)
        {
            foreach (ItemConditionHelper condition in i.PassiveConditions)
            {
                // success means the attacker failed its save, so the condition is inflicted.
                bool success = !counterCharacter.SavingThrow(condition.rolltype);
                // The effect name is "stf" or "sts" followed by the lowercase roll type.
                string rollFxPrefix = success ? "stf" : "sts";
                counterCharacter.CreateEffect(rollFxPrefix + condition.rolltype.ToString().ToLower(), false, "", false, true);
                if (success)
                {
                    MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-fail", 0.6f);
                }
                else
                {
                    MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-success", 0.6f);
                }
                yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);
                if (success)
                {
                    Condition.Create(counterCharacter, condition.condition, condition.level);
                }
            }
        }

        foreach (Skill s in skills)
        {
            if ((HasCondition(Condition.ConditionType.Stun) && !s.IgnoresStun) ||
                s.Level == 0)
            {
                continue;
            }

            if (s.counter)
            {
                // Skills that can use MP as HP counter only while HP is below 2; all others
                // counter on a Senses save, or always with the cheat.
                bool activateOnLowHp = s.CanUseMpAsHp;
                bool hasLowHp = hpTarget < 2;

                bool counterSuccess = !activateOnLowHp ? SavingThrow(AttributeRollType.Senses) || Cheats.AlwaysCounter :
                                      hasLowHp;
                if (counterSuccess)
                {
                    // The counter skill targets whatever is in target, so the attacker is set as
                    // target first.
                    target = counterCharacter;
                    yield return new WaitForSeconds(DelayManager.Instance.CharacterCounterAttackDelay);
                    yield return StartCoroutine(s.UseSkill());
                }
            }
            else
            {
                // Skills that are not counters can still counter through their counter callbacks,
                // which always fire.
                foreach (GameObject callback in s.callbackSkills)
                {
                    if (callback.GetComponent<Skill>().counter)
                    {
                        yield return StartCoroutine(UseCallbackSkill(s, callback, counterCharacter));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only waits: for each damage-trigger skill and callback it waits for their pre-damage time,
    /// plus an extra second for on-damage-received callbacks.
    /// </summary>
    public IEnumerator WaitDamageTriggerEffects()
    {
        foreach (Skill s in skills)
        {
            if (s.TriggerType == SkillTriggerType.TriggerOnReceivingDamage ||
                s.TriggerType == SkillTriggerType.TriggerOnDamageReceived)
            {
                yield return new WaitForSeconds(s.timeBeforeDamage);
            }

            foreach (GameObject callback in s.callbackSkills)
            {
                Skill callbackSkill = callback.GetComponent<Skill>();
                if (callbackSkill.TriggerType ==
                    SkillTriggerType.TriggerOnReceivingDamage ||
                    callbackSkill.TriggerType ==
                    SkillTriggerType.TriggerOnDamageReceived)
                {
                    yield return new WaitForSeconds(callbackSkill.timeBeforeDamage);

                    // To allow the full lives animation stun animation to play (kinda dirty hack)
                    if (callbackSkill.TriggerType == SkillTriggerType.TriggerOnDamageReceived)
                    {
                        yield return new WaitForSeconds(1f);
                    }
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// A fresh copy of the callback prefab is made on every use, so edits to its values never reach
    /// the prefab.
    /// </summary>
    public IEnumerator UseCallbackSkill(Skill invoker, GameObject callbackPrefab, 
                                        Character target)
    {
        this.target = target;
        GameObject go = (GameObject)Instantiate(callbackPrefab);
        Skill callback = go.GetComponent<Skill>();
        callback.caster = this;
        // Without an invoker the callback runs at level 1; otherwise it takes the invoker's level.
        callback.level = 1;
        if (invoker != null)
        {
            callback.level = invoker.level;

            // Reflect sets the callback's damage at every level to the reflect ratio at the
            // invoker's level times the last damage received: 0.5 times 12 gives 6.
            Skill.ChildSkill reflect = invoker.childskills.Find(
                (Skill.ChildSkill X) => X.skill == SkillsEnum.ReflectDamage);
            if (reflect != null)
            {
                Skill.ChildSkill reflectdmg = callback.childskills.Find(
                    (Skill.ChildSkill X) => X.skill == SkillsEnum.Damage);

                // The invoker's level indexes skillLevelValues from 1, so it must be at least 1.
                for (int i = 0; i < reflectdmg.skillLevelValues.Length; ++i)
                {
                    reflectdmg.skillLevelValues[i] =
                            reflect.skillLevelValues[invoker.level - 1] 
                            * _damageReceived;
                }
            }
        }

        if (callback.TargetsSelf)
        {
            this.target = this;
        }
        yield return StartCoroutine(callback.UseSkill());
    }

    public virtual string SpriteName
    {
        get
        {
            if (SaveManager.Instance.CampaignSave != null)
            {
                if (SaveManager.Instance.CampaignSave.PinkTroglodytes)
                {
                    if (name.Contains("Troglodyte"))
                    {
                        return "pink-troglodyte";
                    }
                }
            }

            return spriteName;
        }
    }

    public virtual int bodytotal
    {
        get
        {
            if (characterRace == null)
            {
                return (characterClass.body + basebody + body +
                        PassiveBody());
            }
            else
            {
                // The race value counts once plus once more per racial bonus point: class 3, base
                // 2, own 1, passive 1 and race 2 with bonus 1 gives 3+2+1+1+2+2 = 11.
                // characterClass must be set.
                return (characterClass.body + basebody + body +
                    PassiveBody() + characterRace.body + 
                    (BonusToRacialAttribute * characterRace.body));
            }
        }
    }

    public virtual int mindtotal
    {
        get
        {
            if (characterRace == null)
            {
                return (characterClass.mind + basemind + mind +
                        PassiveMind());
            }
            else
            {
                return (characterClass.mind + basemind + mind +
                    PassiveMind() + characterRace.mind + 
                    (BonusToRacialAttribute * characterRace.mind));
            }
        }
    }

    public virtual int sensestotal
    {
        get
        {
            if (characterRace == null)
            {
                return (characterClass.senses + basesenses + senses +
                        PassiveSenses());
            }
            else
            {
                return (characterClass.senses + basesenses + senses +
                    PassiveSenses() + characterRace.senses +
                    (BonusToRacialAttribute * characterRace.senses));
            }
        }
    }

    protected virtual void Awake()
    {
        Initialize();
    }

    public virtual void EnableSprites(bool enabled)
    {
        foreach (UISprite spr in GetComponentsInChildren<UISprite>())
        {
            spr.enabled = enabled;
        }
    }

    /// <summary>
    /// Coroutine to kill the Character when health reaches 0.
    /// </summary>
    public virtual IEnumerator Die()
    {
        // HP is zeroed before isDead is set so listeners never see a dead character with HP left.
        hpTarget = 0;
        FireEvent(HPChanged, this);

        isDead = true;
        myTurn = false;

        Condition.ConditionType[] asd =
            (Condition.ConditionType[])Enum.GetValues(
                typeof(Condition.ConditionType));

        // Removes conditions of every type so nothing lingers on a dead character.
        foreach (Condition.ConditionType con in asd)
        {
            RemoveCondition(con);
        }

        ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").
        UpdateBattleHUDs(null);
        yield break;
    }

    /// <summary>
    /// Updates sprite.
    /// </summary>
    public virtual void UpdateSprite()
    {
    }

    /// <summary>
    /// Stops monster actions to cover.
    /// </summary>
    public virtual void StopCover()
    {
    }

    /// <summary>
    /// Coroutine used to define the actions the Character should take in its turn.
    /// </summary>
    public virtual IEnumerator Action()
    {
        yield break;
    }

    protected virtual IEnumerator RessurrectedAnim()
    {
        yield break;
    }

    /// <summary>
    /// Sprite component.
    /// </summary>
    public UISprite Sprite
    {
        get
        {
            if (_characterSprite == null)
            {
                // Caches the first UISprite in the children, inactive ones included; the sprite
                // hierarchy must not change afterwards.
                _characterSprite = GetComponentsInChildren<UISprite>(true)[0];
            }
            return _characterSprite;
        }
    }

    /// <summary>
    /// Atlas component.
    /// </summary>
    public UIAtlas Atlas
    {
        get
        {
            return Sprite.atlas;
        }
        set
        {
            Sprite.atlas = value;
        }
    }

    public virtual string CharacterName(int howMany = 1)
    {
        return string.Empty;
    }

    public bool AllowOffensivePassiveActivation
    {
        get; 
        set;
    }

    public string CurrentSprite
    {
        get
        {
            return Sprite.spriteName;
        }
    }

    /// <summary>
    /// True if the character has a weapon in his hand slot.
    /// </summary>
	public bool HasWeapon
    {
        get
        {
			return Equipment != null &&
				Equipment.Weapons != null &&
				Equipment.Weapons.FindIndex((Item x) => x != null && x.ItemType != ItemType.Shield) > -1;
        }
    }

    public int Position
    {
        get
        {
            return _position;
        }
        set
        {
            _position = value;
            if (isPlayer)
            {
                if (GameManager.Instance.tavernPlayers.Contains(this))
                {
                    return;
                }

                // Players sit in chairs 0 to 4; any higher position uses chair 4. Characters in
                // the tavern keep their parent.
                Transform targetChair =
                    GameManager.Instance.Chairs[Mathf.Min(_position, 4)];
                transform.SetParentKeepingLocalScale(targetChair);
                transform.localPosition = Vector3.zero;
                return;
            }
        }
    }

    public Vector3 LocalFXPos
    {
        get
        {
            // The sprite child is named "Sprite" on players and "sprite" on monsters.
            var sprite = isPlayer ?
                transform.FindChild("Sprite").GetComponent<UISprite>() :
                transform.FindChild("sprite").GetComponent<UISprite>();

            return new Vector3(0f, sprite.CalculateBounds(transform).max.y, 0f) + attackEffectOffset;
        }
    }

    public void ShowFloater(string str, float sizeModifier = 0, bool useHalfBold = false)
    {
        ShowFloater(str, sizeModifier, Color.white, useHalfBold);
    }

    public void ShowFloater(string str, float sizeModifier, Color color, 
                            bool useHalfBold = false, 
                            bool enableColorTween = false)
    {
        str = str.ToUpperInvariant();

        // Floaters on inactive objects are dropped, since no coroutine could show them.
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddToFloaterQueue(new FloaterInfo(str,
                                                             sizeModifier, color, useHalfBold, enableColorTween)));
        }
    }

    private void BlinkWithColor(Color color, float duration)
    {
        StartCoroutine(AddToBlinkQueue(new BlinkInfo(color, duration)));
    }

    private void BlinkRed()
    {
        if (!BlinkWithDamage)
        {
            return;
        }

        BlinkWithColor(Color.red, .1f);
    }

    /// <summary>
    /// Return the value needed to deactivate all conditions that use this type
    /// of attribute roll.
    /// </summary>
    /// <param name="deactivateCondition">Conditions to remove before</param>
    /// <returns>Total value</returns>
    public int GetRequiredDeactivationValue(Condition.AttributeRollType deactivateCondition)
    {
        // Adds up the magnitudes of every condition resisted with this roll type.
        int damage = 0;
        foreach (Condition con in conditions)
        {
            if (con.attributeRoll == deactivateCondition)
            {
                damage += ConditionDamages[con];
            }
        }
        return damage;
    }

    /// <summary>
    /// Only these condition types have an immunity attribute; any other type throws.
    /// </summary>
    private ItemAttributeType CondTypeToAttrType(Condition.ConditionType type)
    {
        switch(type)
        {
        case Condition.ConditionType.Wound:
            return ItemAttributeType.ImmuneToWound;
        case Condition.ConditionType.Stun:
            return ItemAttributeType.ImmuneToStun;
        case Condition.ConditionType.Burn:
            return ItemAttributeType.ImmuneToBurn;
        case Condition.ConditionType.Rage:
            return ItemAttributeType.ImmuneToRage;
        case Condition.ConditionType.Confusion:
            return ItemAttributeType.ImmuneToConfusion;
        case Condition.ConditionType.Weakness:
            return ItemAttributeType.ImmuneToWeakness;
        case Condition.ConditionType.Poison:
            return ItemAttributeType.ImmuneToPoison;
        default:
            throw new System.ArgumentException("Unknown ConditionType");
        }
    }

    private Condition GetRandomCriticalCondition(List<Condition> conditionList)
    {
        List<Condition> selectedCriticalConditions = new List<Condition>();
        foreach (Condition c in conditionList)
        {
            // Conditions tied to a skill count only once that skill is learned. Callers treat a
            // null result as no condition.
            if (c.skill == null || c.skill.Level > 0)
            {
                selectedCriticalConditions.Add(c);
            }
        }
        return selectedCriticalConditions.GetRandomItem();
    }

    /// <summary>
    /// Create an effect on this Character.
    /// </summary>
    /// <param name="name">Effect name.</param>
    /// <param name="loop">True if it's an endless effect.</param>
    /// <param name="audioEffect">Sound effect.</param>
    /// <param name="ignoreIfExists">True if effect should not be added twice.</param>
    /// <param name="dontSetDelay">True if it's the sound effect should not be delayed by the effect duration.</param>
    /// <param name="caster">Character that instantiated the skill producing the effect.</param>
    /// <returns></returns>
    public GameObject CreateEffect(string name, bool loop = false,
                                   string audioEffect = "", bool ignoreIfExists = false,
                                   bool dontSetDelay = false, Character caster = null)
    {
        // An empty name creates nothing and returns null.
        if (name == string.Empty)
        {
            return null;
        }

        // The character name suffix makes ignoreIfExists a per-character check.
        string actualName = name + "-fx-" + CharacterName(howMany : 1);
        Transform root = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;

        if (ignoreIfExists && root.FindChild(actualName))
        {
            return null;
        }

        GameObject go = (GameObject)Instantiate(MediaLibrary.Instance.GetEffectByName(name));
        go.transform.localScale = Vector3.one;
        go.name = actualName;

        // The position is worked out under the character, then the object moves under the combat
        // effects panel and the position is re-read in that panel's space.
        go.transform.SetParentKeepingLocalScale(transform);

        Effect script = go.GetComponent<Effect>();

        Vector3 position = new Vector3(0,
                                       Sprite.CalculateBounds(transform).max.y,
                                       0) + attackEffectOffset + script.offset;
        go.transform.localPosition = position;

        go.transform.SetParentKeepingLocalScale(root);
        position = go.transform.localPosition;

        if (!script.canNotInvert)
        {
            if (_invertEffect)
            {
                go.transform.eulerAngles = new Vector3(0, 180, 0);
            }
        }

        if (caster != null && script.MirrorWhenUsedOnPlayers && caster != this &&
            isPlayer)
        {
            go.GetComponentsInChildren<UISprite>(true)[0].flip = UIBasicSprite.Flip.Both;
        }
        // Flips on every call, invertible effect or not, so effects alternate direction.
        _invertEffect = !_invertEffect;

        if (audioEffect.Length > 0)
        {
            MediaLibrary.Instance.PlayAudioWithDelay(audioEffect, script.AudioDelay);
        }


        // Each call resets the delay, so only the most recent effect decides how long
        // DelayedDamage waits.
        _delayedDamageDelayTime = 0f;


        if (script.HasPath)
        {
            float lastTime = 0;
            for (int i = 0; i < script.points.Count; ++i)
            {
                Vector3 point = script.points[i];
                Vector3 target = script.targets[i];
                // Paths are mirrored vertically for players.
                if (isPlayer)
                {
                    point.y = -point.y;
                    target.y = -target.y;
                }
                Vector3 p0 = position + point;
                Vector3 p1 = position + target;

                float time = script.times[i];
                iTween.EaseType easetype = script.easings[i];
                if (i == 0)
                {
                    go.transform.localPosition = p0;
                }
                iTween.MoveTo(go, iTween.Hash("position", p1, "time", time,
                                              "easetype", easetype, "islocal", true, "delay", lastTime));
                // Each segment starts when the one before it ends: times 0.2 and 0.3 start the
                // second at 0.2, and the total of 0.5 extends the lifetime.
                lastTime += time;
            }
            script.Lifetime += lastTime;
            if (!dontSetDelay)
            {
                _delayedDamageDelayTime = lastTime;
            }
        }

        if (go.GetComponent<UISprite>() != null)
        {
            go.GetComponent<UISprite>().depth = 100;
            if (!script.HasPath)
            {
                go.GetComponent<UISprite>().SetPositionAndClampToScreen(position, true);
            }
        }

        foreach (MonoBehaviour m in go.GetComponentsInChildren<MonoBehaviour>())
        {
            if (m is ICustomAnimationEffect)
            {
                m.StartCoroutine((m as ICustomAnimationEffect).DoCustomStuff(this, script,
                                 caster));
            }
        }

        if (script.tweenCharacterColor)
        {
            BlinkWithColor(script.tweenColor, script.tweenDuration);
        }

        // Update off pixel positions if any.
        foreach (UISprite spr in go.GetComponentsInChildren<UISprite>())
        {
            spr.MakePixelPerfect();
        }

        // Looping effects lose their timed destroy and stay until removed.
        if (loop)
        {
            DestroyImmediate(script.destroyOnTime);
        }
		
		return go;
    }

    /// <summary>
    /// Only the first caller drains the queue; later callers just add to it, so floaters appear one
    /// at a time, FloaterDelay apart.
    /// </summary>
    private IEnumerator AddToFloaterQueue(FloaterInfo info)
    {
        _floaterQueue.Add(info);
        if (_showingFloaters)
        {
            yield break;
        }

        _showingFloaters = true;
        while (_floaterQueue.Count > 0)
        {
            FloaterInfo floater = _floaterQueue[0];
            // SizeModifier from 0 to 1 maps to a scale of 1.5 to 1.8.
            Helper.CombatLabelEffect(floater.Text, transform.position, LocalFXPos,
                Mathf.Lerp(1.5f, 1.8f, floater.SizeModifier), floater.Color,
                floater.UseHalfBold, floater.EnableColorTween);

            _floaterQueue.RemoveAt(0);
            yield return new WaitForSeconds(DelayManager.Instance.FloaterDelay);
        }
        _showingFloaters = false;
    }

    /// <summary>
    /// Each blink tweens to the colour and back, taking twice its duration; queued blinks play in
    /// order.
    /// </summary>
    private IEnumerator AddToBlinkQueue(BlinkInfo info)
    {
        _blinkQueue.Add(info);
        if (_blinking)
        {
            yield break;
        }

        _blinking = true;
        Dictionary<UISprite, Color> startColors;
        float duration;
        Color color;
        while (_blinkQueue.Count > 0)
        {
            startColors = new Dictionary<UISprite, Color>();

            List<UISprite> sprites = new List<UISprite>();

            sprites.AddRange(GetComponentsInChildren<UISprite>());

            BlinkInfo nextBlink = _blinkQueue[0];
            duration = nextBlink.duration;
            color = _blinkQueue[0].color;
            _blinkQueue.RemoveAt(0);

            sprites.ForEach(delegate(UISprite obj)
            {
                // tween all except character hat and buffs (for now)
                if (obj != null && !(obj.gameObject.name).Contains("buff"))
                {
                    startColors.Add(obj, obj.color);
                    TweenColor.Begin(obj.gameObject, duration, color);
                }
            });

            // Sprites whose object name contains "buff" keep their colour.
            yield return new WaitForSeconds(duration);

            sprites.ForEach(delegate(UISprite obj)
            {
                if (obj != null && !(obj.gameObject.name).Contains("buff"))
                    TweenColor.Begin(obj.gameObject, duration, startColors[obj]);
            });

            yield return new WaitForSeconds(duration);
        }

        _blinking = false;
    }

    /// <summary>
    /// Check if the character has a condition.
    /// </summary>
    /// <param name="con">Condition to verify.</param>
    /// <returns>True if it has.</returns>
    public bool HasCondition(Condition.ConditionType con)
    {
        // None always counts as present, so a None requirement is always met.
        return conditions.FindIndex((Condition x) => x.condition == con) != -1 ||
               con == Condition.ConditionType.None;
    }

    public bool HadConditionStartOfTurn(Condition.ConditionType con)
    {
        return _conditionsAtStartOfTurn.FindIndex((Condition x) => x.condition == con) != -1 ||
               con == Condition.ConditionType.None;
    }

    /// <summary>
    /// True if this Character can cast spells when mp is empty using health.
    /// </summary>
    public bool CanUseHpAsMp
    {
        get
        {
            return PassiveTriggerOnOverSpendOfMana.Find((Skill X) => X.CanUseHpAsMp) != null;
        }
    }

    /// <summary>
    /// True if the Character can afford using a skill.
    /// </summary>
    /// <param name="manaCost">Cost of the skill.</param>
    /// <returns>True if it can afford.</returns>
    public bool HasEnoughMana(int manaCost)
    {
        // Monsters can always pay. A player who may pay with HP must keep at least 1 HP: 2 MP, a
        // cost of 5 and 4 HP leaves 1, so it passes.
        if (mp < manaCost && isPlayer)
        {
            if (CanUseHpAsMp)
            {
                int hpLost = manaCost - mp;
                return ((hp - hpLost) > 0);
            }
            
            return false;
        }
        return true;
    }

    /// <summary>
    /// True if the Character can use a given skill.
    /// </summary>
    /// <param name="skill">Skill to verify.</param>
    /// <returns>True if it can use.</returns>
    public bool CanUseSkill(Skill skill)
    {
        // Only one summon at a time for players.
        if (skill.HasSummon && this is PlayerCharacter && (this as PlayerCharacter).HasSummonedMinion)
        {
            return false;
        }

        bool level = skill.Level > 0;
        // A self-targeted buff skill cannot be recast while a buff whose name contains the skill's
        // name is active, unless its buff never ends or is depleted by damage.
        bool buff = skill.buffDeactivateCondition == Buff.DeactivateCondition.never ||
                    skill.buffDeactivateCondition == Buff.DeactivateCondition.damageDepletesValue ||
                    (buffs.Find((Buff X) => X.name.Contains(skill.name) &&
                                skill.TargetType == SkillTargetType.TargetSelf) == null);
        // Rage blocks activable skills.
        bool rage = !(HasCondition(Condition.ConditionType.Rage) && skill.IsActivable);

        if (!level || !HasEnoughMana(skill.ManaCost) || !buff || !rage)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True if this Character is immune to a given condition.
    /// </summary>
    /// <param name="type">Condition type.</param>
    /// <returns>True if it's immune.</returns>
    private bool IsImmuneToCondition(Condition.ConditionType type)
    {
        // The class and race passives count too; they may be null and are skipped.
        List<Skill> immunitySkills = new List<Skill>();
        immunitySkills.Add(passiveSkill);
        immunitySkills.Add(passiveRaceSkill);
        immunitySkills.AddRange(skills);

        foreach (Skill s in immunitySkills)
        {
            if (s != null && s.immuneCondition == type)
            {
                return true;
            }
        }

        foreach (Item i in EquippedItemsFilttered)
        {
            ItemAttributeType attr = CondTypeToAttrType(type);            
            bool equipped = i.GetBoolAttribute(attr);
            if (equipped)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Gets a list of this character's skills and buffs.
    /// </summary>
    public List<Skill> AllSkills
    {
        get
        {
            // The class and race passives are always appended and may be null.
            List<Skill> skillList = new List<Skill>(6);
            skillList.AddRange(skills);
            skillList.Add(passiveSkill);
            skillList.Add(passiveRaceSkill);
            return skillList;
        }
    }

	/// <summary>
	/// Walks every learned, race and class passive plus each one's callback skills, skipping the
	/// null passives that AllSkills can hold.
	/// </summary>
	private List<Skill> FindSkills(Predicate<Skill> conditions)
	{
		List<Skill> foundSkills = new List<Skill>();
		foreach(Skill skill in AllSkills)
		{
			if (skill == null)
			{
				continue;
			}

			if(conditions(skill))
			{
				foundSkills.Add(skill);
			}

			foreach (GameObject callbackSkill in skill.callbackSkills)
			{
				Skill callback = callbackSkill.GetComponent<Skill>();
				// This writes the parent's level into the callback's own Skill component before
				// the predicate runs, so anything that later uses that callback sees the parent's
				// level.
				callback.level = skill.Level;
				if (conditions(callback))
				{
					foundSkills.Add(callback);
				}
			}
		}

		return foundSkills;
	}

	/// <summary>
	/// Returns only learned skills that fulfill the predicate.
	/// </summary>
	/// <param name="conditions">Predicate to filter the skills.</param>
	private List<Skill> FindLearnedSkills(Predicate<Skill> conditions)
	{
		// HasCondition(None) is always true, so a skill whose activation condition is None
		// qualifies as long as it is learned.
		return FindSkills(
			X => X.Level > 0 &&
			(X.activationCondition == Condition.ConditionType.None ||
             HasCondition(X.activationCondition)) &&
			conditions(X));
	}

	/// <summary>
	/// Returns only learned skills with the given trigger.
	/// </summary>
	/// <param name="trigger">Trigger type to filter the skills.</param>
	protected List<Skill> FindSkillsWithTrigger(SkillTriggerType trigger)
	{
		// The trigger chance is rolled every time one of the trigger lists below is read. Reading
		// the same property twice, as AttackTarget does with PassiveTriggerOnAttack, gives two
		// independent rolls that can disagree.
		List<Skill> skillList = FindLearnedSkills(X => X.TriggerType == trigger);
		List<Skill> retVal = new List<Skill>();
		
		foreach (Skill s in skillList)
		{

            Skill.ChildSkill triggerChance = s.childskills.Find(x => x.skill == SkillsEnum.TriggerChance);
            // PerLevel gives a 0..1 chance here: at 0.3, about 30% of reads include the skill.
            // Skills without a TriggerChance child always pass.
            if (triggerChance == null || UnityEngine.Random.value <= s.PerLevel(triggerChance) )
            {
                retVal.Add(s);
            }
		}
		return retVal;
	}
	
	/// <summary>
	/// Skills that keep working always.
	/// </summary>
	public List<Skill> PassiveAlwaysOn
	{
		get
		{
			return FindSkillsWithTrigger(SkillTriggerType.PassiveAlwaysOn);
		}
	}
	
	/// <summary>
	/// Skills that work when attacking.
	/// </summary>
	public List<Skill> PassiveTriggerOnAttack
	{
		get
		{
			return FindSkillsWithTrigger(SkillTriggerType.TriggerOnAttack);
		}
	}
	
	/// <summary>
	/// Skills that work every turn.
	/// </summary>
	public List<Skill> PassiveTriggerEveryTurn
	{
		get
		{
			return FindSkillsWithTrigger(SkillTriggerType.TriggerEveryTurn);
		}
	}
	
	/// <summary>
	/// Skills that work on condition.
	/// </summary>
	public List<Skill> PassiveTriggerOnCondition
	{
		get
		{
			return FindSkillsWithTrigger(SkillTriggerType.TriggerOnCondition);
		}
	}

	/// <summary>
	/// Skills that are triggered by other skills/buffs.
	/// </summary>
	public List<Skill> PassiveTriggerByCallback
	{
		get
		{
			return FindSkillsWithTrigger(SkillTriggerType.TriggerByCallback);
		}
	}

	/// <summary>
	/// Skills that work on critical.
	/// </summary>
	public List<Skill> PassiveTriggerOnCritical
	{
		get
		{
			return FindSkillsWithTrigger(SkillTriggerType.TriggerOnCritical);
		}
	}
	
	/// <summary>
	/// Skills that work on dealing damage.
	/// </summary>
	public List<Skill> PassiveTriggerOnDealingDamage
	{
		get
		{
			return FindSkillsWithTrigger(SkillTriggerType.TriggerOnDealingDamage);
		}
	}
	
	/// <summary>
	/// Skills that work after receiving damage.
	/// </summary>
	public List<Skill> SkillsTriggerOnDamageReceived
	{
		get
		{
			return FindSkillsWithTrigger(SkillTriggerType.TriggerOnDamageReceived);
		}
	}

	/// <summary>
	/// Skills that work when using magic.
	/// </summary>
	public List<Skill> PassiveTriggerOnSpendMana
	{
		get
		{
			return FindSkillsWithTrigger(SkillTriggerType.TriggerOnSpendMana);
		}
	}

    /// <summary>
    /// Skills that work when running out of health.
    /// </summary>
    public List<Skill> PassiveTriggerOnOutOfHealth
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnOutOfHealth);
        }
    }

	/// <summary>
	/// Skills that activate on overspending mana
	/// </summary>
	public List<Skill> PassiveTriggerOnOverSpendOfMana
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnOverSpendOfMana);
        }
    }

    /// <summary>
    /// Skills that work when attacked.
    /// </summary>
    public List<Skill> SkillsTriggerOnBeingAttacked
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnBeingAttacked);
        }
    }

    /// <summary>
    /// Skills that work on battle start.
    /// </summary>
    public List<Skill> SkillsTriggerStartOfBattle
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerStartOfBattle);
        }
    }

    /// <summary>
    /// Skills that work before receiving damage.
    /// </summary>
    public List<Skill> SkillsTriggerOnReceivingDamage
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnReceivingDamage);
        }
    }

    /// <summary>
    /// Skills that work really at the end of the turn.
    /// </summary>
    public List<Skill> SkillsTriggerAfterTurn
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerAfterTurn);
        }
    }

    /// <summary>
    /// Skills that work after death.
    /// </summary>
    public List<Skill> SkillsTriggerOnDeath
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnDeath);
        }
    }

    /// <summary>
    /// Passive skill of this character.
    /// </summary>
    public Skill passiveRaceSkill
    {
        get
        {
            if (characterRace != null)
            {
                return characterRace.passiveSkill;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Total skillpoints this character has.
    /// </summary>
    public int skillPoints
    {
        get
        {
            // One point per level after the first, plus points granted by skills.
            return this.Level - 1 + GetSP();
        }
    }

    /// <summary>
    /// Unused skillpoints.
    /// </summary>
    public int availableSkillPoints
    {
        get
        {
            int used = 0;
            foreach (Skill s in skills)
            {
                used += s.level;
            }
            return (skillPoints - used);
        }
    }

    /// <summary>
    /// Used skillpoints.
    /// </summary>
    public int UsedSkillPoints
    {
        get
        {
            int used = 0;
            foreach (Skill s in skills)
            {
                used += s.level;
            }
            return used;
        }
    }

    /// <summary>
    /// Try to spend an skillpoint on one of the Character's skills and upgrade it.
    /// </summary>
    /// <param name="skill">Skill to try to upgrade.</param>
    /// <returns>True if happens.</returns>
    public bool UpgradeSkill(Skill skill)
    {
        Skill s = skills.Find((Skill x) => x == skill);
        if ((s != null) && (availableSkillPoints > 0))
        {
            // The permanent visual is created only on the first point, and only for characters in
            // the party.
            if (s.PermanentEffect && (s.level == 0) && GameManager.Instance.players.ContainsValue(this))
            {
                s.CreatePermanentVisualEffect();
            }
            s.level++;
            UpdateStats();
            return true;
        }

        return false;
    }

    /// <summary>
    /// List of equiped items.
    /// </summary>
    public List<Item> EquippedItems
    {
        get;
        private set;
    }

	public List<Item> EquippedItemsFilttered
    {
        get;
        private set;
    }

    /// <summary>
    /// Equipment changes refresh the cached slots, recompute stats and save.
    /// </summary>
    private void UpdateInventory()
    {
        trinkets = Equipment.Trinkets;
        mainHand = Equipment.MainHand;
        offHand = Equipment.OffHand;
        armor = Equipment.Armor;

        EquippedItems = Equipment.GetAllEquipedItems();
        // Empty slots are null in EquippedItems; the filtered list leaves them out.
        EquippedItemsFilttered = EquippedItems.FindAll((Item X) => X != null);

        UpdateStats();

        SaveManager.Instance.SaveItems();
        SaveManager.Instance.SaveCharacters();
    }

    public void Equip(Item item, int itemIndex)
    {
        Equipment.EquipItem(item, itemIndex);
    }

	public bool Unequip(Item item, int itemIndex)
	{
		if (item == null)
		{
			return false;
		}
		return Equipment.UnequipItem(item, itemIndex);
	}
	
	public void MoveEquipment(Item itemToMove, int itemIndex, int newIndex)
	{
		if (itemIndex == newIndex)
		{
			return;
		}
		
		Equipment.MoveEquipment(itemToMove, itemIndex, newIndex);
	}
	
    /// <summary>
    /// Returns the sum of all item attributes that are activated only with condition
    /// </summary>
    /// <param name="attribute">Attribute to check</param>
    /// <param name="isFloat">Float value or integer</param>
    /// <returns>Sum integer representation</returns>
    private float GetConditionalBonuses(Condition con, ItemAttributeType attribute, bool isFloat)
    {
        float retVal = 0;
        if (con == null)
        {
            return retVal;
        }
        // An item counts if any of its attributes is tied to this condition type, and then its
        // full value for the given attribute is added.
        foreach (Item i in EquippedItemsFilttered)
        {
            if (i.Attributes.Find((ItemAttribute x) => x.condition != null && 
                                  x.condition.condition == con.condition) != null)
            {
                if (isFloat)
                {
                    retVal += i.GetFloatAttribute(attribute);
                }
                else
                {
                    retVal += i.GetIntAttribute(attribute);
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Returns the sum of all item attributes that are activated only with condition
    /// </summary>
    /// <param name="attribute">Attribute to check</param>
    /// <returns>Sum integer representation</returns>
    private int GetConditionalBonusesInt(Condition con, ItemAttributeType attribute)
    {
        return Mathf.RoundToInt(GetConditionalBonuses(con, attribute, false));
    }

    /// <summary>
    /// Returns the sum of all item attributes
    /// </summary>
    /// <param name="attribute">Attribute to check</param>
    /// <param name="isFloat">Float value or integer</param>
    /// <returns>Sum</returns>
    private float GetItemBonuses(ItemAttributeType attribute, bool isFloat)
    {
        float retVal = 0;
        // Negative MP bonuses from items are ignored once a learned skill ignores the armor mana
        // penalty.
        bool ignoreNegativeBonuses = ShouldIgnoreNegativeBonuses(attribute);
        foreach(Item i in EquippedItemsFilttered)
        {
            float itemInstanceBonus = 0;
            if (isFloat)
            {
                itemInstanceBonus = i.GetFloatAttribute(attribute);
            }
            else
            {
                itemInstanceBonus = i.GetIntAttribute(attribute);
            }

            if (ignoreNegativeBonuses && itemInstanceBonus < 0)
            {
                continue;
            }

            retVal += itemInstanceBonus;
        }
        return retVal;
    }

    private int GetItemBonusesInt(ItemAttributeType attribute)
    {
        return Mathf.RoundToInt(GetItemBonuses(attribute, false));
    }

    private bool ShouldIgnoreNegativeBonuses(ItemAttributeType attribute)
    {
        switch (attribute)
        {
            case ItemAttributeType.ExtraMp:
            case ItemAttributeType.ExtraMpPercentage:
                return FindLearnedSkills((Skill X) =>
                    X.IgnoreArmorManaPenalty).Count > 0;

            default:
                return false;
        }
    }

    private bool GetItemBonusesBool(ItemAttributeType attribute)
    {
        // Goodies count as equipment for these flags.
        foreach (Item i in EquippedItemsFilttered)
        {
            if (i.GetBoolAttribute(attribute))
            {
                return true;
            }
        }

        // Handle goodies as if they were equipment

        if (GoodieManager.Instance != null && GoodieManager.Instance.GetPassiveBonusBool(attribute))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the sum of all passive skill values of the given skill type.
    /// </summary>
    /// <param name="skill">Skill type to check</param>
    /// <returns>Sum</returns>
    private float GetPassiveSkillBonuses(SkillsEnum skill)
    {
        // Sums always-on passives and their callbacks; each callback first takes its parent's
        // level.
        float retVal = 0;
        foreach(Skill s in PassiveAlwaysOn)
        {
            retVal += s.GetSkillValue(skill);
            Skill callback = s.passiveCallBackSkill;
            if (callback != null)
            {
                callback.level = s.level;
                retVal += callback.GetSkillValue(skill);
            }
        }
        return retVal;
    }

    private int GetPassiveSkillBonusesInt(SkillsEnum skill)
    {
        return Mathf.RoundToInt(GetPassiveSkillBonuses(skill));
    }

    private bool GetPassiveSkillBonusesBool(SkillsEnum skill)
    {
        foreach (Skill s in PassiveAlwaysOn)
        {
            if (s.GetChildSkillValueBool(skill))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the sum of all attributes from this character and items and goodies
    /// </summary>
    /// <param name="attribute">Attribute to check</param>
    /// <param name="roll">Condition type if any</param>
    /// <returns>Sum</returns>
    private float GetAllPassiveBonuses(SkillsEnum skill, ItemAttributeType attribute,
                                       Condition.AttributeRollType roll = Condition.AttributeRollType.None)
    {
        return GetAllPassiveBonuses(skill, attribute, true, roll);
    }

    /// <summary>
    /// Returns the sum of all attributes from this character and items and goodies
    /// </summary>
    /// <param name="attribute">Attribute to check</param>
    /// <param name="roll">Condition type if any</param>
    /// <returns>Sum</returns>
    private int GetAllPassiveBonusesInt(SkillsEnum skill, ItemAttributeType attribute,
                                        Condition.AttributeRollType roll = Condition.AttributeRollType.None)
    {
        return Mathf.RoundToInt(GetAllPassiveBonuses(
            skill, attribute, false, roll));
    }


    /// <summary>
    /// Returns the sum of all attributes from this character and items
    /// </summary>
    /// <param name="attribute">Attribute to check</param>
    /// <param name="isFloat">Float value or integer</param>
    /// <param name="roll">Condition type if any</param>
    /// <returns>Sum</returns>
    private float GetAllPassiveBonuses(SkillsEnum skill, ItemAttributeType attribute, bool isFloat,
                               Condition.AttributeRollType roll = Condition.AttributeRollType.None)
    {
        float retVal = 0;
        foreach (Buff b in buffs)
        {
            retVal += b.GetBonus(skill, roll);
        }

        // Buffs count for everyone, but passive skills, items and goodies add bonuses only for
        // players.
        if (isPlayer)
        {
            if (skill != SkillsEnum.None)
            {
                retVal += GetPassiveSkillBonuses(skill);
            }

            retVal += GetItemBonuses(attribute, isFloat);

            retVal += (GoodieManager.Instance == null) ? 0 :
                GoodieManager.Instance.GetPassiveBonus(attribute);
        }

        return retVal;
    }
    
    private bool HasPassiveBonus(SkillsEnum skill, ItemAttributeType attribute)
    {
        if (GetPassiveSkillBonusesBool(skill))
        {
            return true;
        }

        if (GetItemBonusesBool(attribute))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Equipped items count.
    /// </summary>
    public int EquippedItemsCount
    {
        get
        {
            return EquippedItemsFilttered.Count;
        }
    }

    /// <summary>
    /// Removes every equipped item.
    /// </summary>
    public void RemoveEquippedItems(bool forced)
    {
        // UpdateInventory builds a new filtered list, so if unequipping raises EquipmentChanged
        // the loop keeps walking the old list.
        foreach (Item item in EquippedItemsFilttered)
        {
            Equipment.UnequipItem(item, -1, forced);
        }
    }

    public IEnumerator TutorialTakeActionRolls(bool playerRollSuccess)
    {
        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.PlayInitiative(Position, isPlayer);
        yield return StartCoroutine(UpdateCharacter(playerRollSuccess));
        hud.UpdateBattleHUDs(null);
        if (isDead || hpTarget == 0)
        {
            yield break;
        }
    }

    public IEnumerator TutorialTakeAction()
    {
        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.PlayInitiative(Position, isPlayer);

        if (!HasCondition(Condition.ConditionType.Stun))
        {
            myTurn = true;
            yield return StartCoroutine(Action());
            myTurn = false;
        }
        else
        {
            RemoveCondition(Condition.ConditionType.Stun);
        }

        hud.UpdateBattleHUDs(null);
    }

    /// <summary>
    /// A fixed-damage attack with the same critical handling as AttackTarget, minus charms and
    /// counter buffs.
    /// </summary>
    public IEnumerator TutorialAttackTarget(Character targetChar, 
                                            int dmg, 
                                            bool crit, 
                                            string effect, 
                                            string audioEffect = "")
    {
        target = targetChar;
        int TotalDamage = dmg;
        yield return StartCoroutine(targetChar.DelayedDamage(TotalDamage, effect, audioEffect));

        if (crit)
        {
            targetChar.ShowFloater(Language.Get("Battle_Floater_Critical"), 0f);
            targetChar.CreateEffect("critical", false, "critical-hit");
            
            yield return new WaitForSeconds(DelayManager.Instance.CharacterCriticalEffectDelay);

            if (isPlayer && criticalConditions.Count > 1)
            {
                Debug.LogError(
                    "Critical con error: " + name
                    );
                for (int i = 0; i != criticalConditions.Count; i++)
                {
                    Debug.LogError(
                        criticalConditions[i].name
                        );
                }
            }

            bool mainHandHasWeapon = (mainHand != null && mainHand.CriticalConditions.Count > 0);
            bool offHandHasWeapon = (offHand != null && offHand.CriticalConditions.Count > 0);

            if (trinkets.Length > 0)
            {
                List<Condition> conditions = new List<Condition>();
                foreach (Item trinket in trinkets)
                {
                    if (trinket == null)
                    {
                        continue;
                    }
                    conditions.AddRange(trinket.CriticalConditions);
                }

                foreach (Condition condition in conditions)
                {
                    yield return new WaitForSeconds(
                        DelayManager.Instance.CharacterConditionDelay);
                    ApplyCriticalToTarget(targetChar, condition, 1);
                }
            }

			if (mainHandHasWeapon && offHandHasWeapon)
			{
				// 50% chance per hand
				if (UnityEngine.Random.Range(0, 2) < 1)
				{
					mainHandHasWeapon = false;
				}
				else
				{
					offHandHasWeapon = false;
				}
			}

            if (mainHandHasWeapon && !offHandHasWeapon)
            {
                yield return StartCoroutine(
                               ApplyWeaponCriticalEffects(mainHand, targetChar));
            }
            else if (!mainHandHasWeapon && offHandHasWeapon != false)
            {
                yield return StartCoroutine(
                               ApplyWeaponCriticalEffects(offHand, targetChar));
            }
            else if (isPlayer && ConditionUnarmed != null)
            {
                // Player clawing with its fingers
                yield return new WaitForSeconds(
                               DelayManager.Instance.CharacterConditionDelay);
                ApplyCriticalToTarget(targetChar, ConditionUnarmed, 1);
            }

            Condition con = GetRandomCriticalCondition(criticalConditions);
            if (con != null)
            {
                yield return new WaitForSeconds(
                               DelayManager.Instance.CharacterConditionDelay);
                ApplyCriticalToTarget(targetChar, con, 1);
            }
        }
    }

    /// <summary>
    /// Percentage of the blacksmith's cost reduction.
    /// <returns>Percentage.</returns>
    /// </summary>
    public float PassiveLessBlacksmithCost()
    {
        return GetAllPassiveBonuses(SkillsEnum.LessBlacksmithCost,
                    ItemAttributeType.LessBlacksmithCost);
    }

    /// <summary>
    /// Percentage of effect boost on potions.
    /// <returns>Percentage.</returns>
    /// </summary>
    public float PassiveExtraPotionEffect()
    {
        return GetAllPassiveBonuses(SkillsEnum.ExtraPotionEffect,
                    ItemAttributeType.ExtraPotionEffect);
    }

    /// <summary>
    /// Percentage of the resurrection cost reduction.
    /// <returns>Percentage.</returns>
    /// </summary>
    public float PassiveLessResurectCost()
    {
        return GetAllPassiveBonuses(SkillsEnum.PassiveLessResurectCost,
                    ItemAttributeType.LessResurrectCost);
    }

    /// <summary>
    /// Percentage of the cost reduction of buying characters
    /// <returns>Percentage.</returns>
    /// </summary>
    public float PassiveLessPlayerCost()
    {
        return GetPassiveSkillBonuses(SkillsEnum.LessPlayerCost);
    }

    /// <summary>
    /// Percentage of the shop cost reduction.
    /// <returns>Percentage.</returns>
    /// </summary>
    public float PassiveLessShopCost()
    {
        return GetPassiveSkillBonuses(SkillsEnum.PassiveLessShopCost);
    }
    
    /// <summary>
    /// Percentage of the bonus for gold gain.
    /// <returns>Percentage.</returns>
    /// </summary>
    public float PassiveExtraGold()
    {
        return GetAllPassiveBonuses(SkillsEnum.ExtraGold, ItemAttributeType.ExtraGold);
    }

    /// <summary>
    /// Bonus for bestiary xp gain.
    /// </summary>
    public float BestiaryXpBonus
    {
        get
        {
            return GetAllPassiveBonuses(
                        SkillsEnum.PassiveBestiaryXpBonus,
                        ItemAttributeType.BestiaryXpBonus);
        }
    }

    /// <summary>
    /// Total of HP to recover after battle.
    /// <returns>Flat value.</returns>
    /// </summary>
    public float HpStealPercent
    {
        get
        {
            return PassiveHPSteal();
        }
    }

    /// <summary>
    /// Total of MP to recover after battle.
    /// <returns>Flat value.</returns>
    /// </summary>
    public float MpStealPercent
    {
        get
        {
            return PassiveMPSteal();
        }
    }

    /// <summary>
    /// Range for physical damage.
    /// <returns>Percentage.</returns>
    /// </summary>
    public float DmgRange
    {
        get
        {
            // The character's own 0.25 plus the global and passive ranges, as a fraction either
            // side of base attack.
            return dmgRange + GameManager.Instance.dmgRange + PassiveDamageRange();
        }
    }

    /// <summary>
    /// True if this Character can use ranged physical attacks on a monster.
    /// <returns></returns>
    /// </summary>
    public bool CanAttackBackRow
    {
        get
        {
            return GetItemBonusesBool(ItemAttributeType.CanAttackBackRow);
        }
    }

    /// <summary>
    /// True if this Character HP earns +100%.
    /// <returns></returns>
    /// </summary>
    public bool DoubleHp
    {
        get
        {
            return GetItemBonusesBool(ItemAttributeType.DoubleHp);
        }
    }

    /// <summary>
    /// True if this Character MP is +100%.
    /// <returns></returns>
    /// </summary>
    public bool DoubleMp
    {
        get
        {
            return GetItemBonusesBool(ItemAttributeType.DoubleMp);
        }
    }

    /// <summary>
    /// True if this Character physical damage is always full.
    /// <returns></returns>
    /// </summary>
    public bool AlwaysFullDamage
    {
        get
        {
            return GetItemBonusesBool(ItemAttributeType.AlwaysFullDamage);
        }
    }

    /// <summary>
    /// Bonus drops quantity in battle.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int BetterItemDropBonus
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.BetterItemDropBonus);
        }
    }

    /// <summary>
    /// Bonus for secret encounters in exploration.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int IncreasedSecretEncounterChance
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.IncreasedSecretEncounterChance);
        }
    }

    /// <summary>
    /// Bonus for physical damage to monsters with worst initiative.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int DamageBonusToWorseInitiative
    {
        get
        {
            return GetPassiveSkillBonusesInt(SkillsEnum.ExtraDamageToWorseInitiative);
        }
    }

    public int PassiveExtraSkillDuration()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.ExtraSkillDuration
        );
    }

    /// <summary>
    /// Bonus for all skills (rage is ignored).
    /// <returns>Flat bonus.</returns>
    /// </summary>
    public int PassiveIncreaseAllSkills()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.None,
                    ItemAttributeType.IncreaseAllSkills);
    }

    /// <summary>
    /// Hp to recover after battle.
    /// <returns>Percentage of MaxHp.</returns>
    /// </summary>
    public int HpRecoveryAfterBattle
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.HealHpAfterBattle) + 
                   HealHpMpAfterBattle;
        }
    }

    /// <summary>
    /// Mp to recover after battle.
    /// <returns>Percentage of MaxMp.</returns>
    /// </summary>
    public int MpRecoveryAfterBattle
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.HealMpAfterBattle) +
                   HealHpMpAfterBattle;
        }
    }

    /// <summary>
    /// Hp to recover after attack.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int HpRecoveryOnAttack
    {
        get
        {
            return GetItemBonusesInt(ItemAttributeType.HealHpOnAttack);
        }
    }

    /// <summary>
    /// Mp to recover after attack.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int MpRecoveryOnAttack
    {
        get
        {
            return GetItemBonusesInt(ItemAttributeType.HealMpOnAttack);
        }
    }


    /// <summary>
    /// Bonus for the number of trinket slots. 
    /// <returns>Flat value.</returns>
    /// </summary>
    public int ExtraTrinketSlots
    {
        get
        {
            return GetPassiveSkillBonusesInt(SkillsEnum.ExtraTrinketSlots);
        }
    }

    /// <summary>
    /// Magic damage bonus. 
    /// <returns>Flat value.</returns>
    /// </summary>
    public int SpellDamageBonus
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.SpellDamageBonus,
                    ItemAttributeType.SpellDamageBonus);
        }
    }

    /// <summary>
    /// Critical attack percentage. 
    /// <returns>Flat value.</returns>
    /// </summary>
    public int CriticalChance
    {
        get
        {
            // Senses plus passive critical bonus, times the multiplier, clamped to 0..100: (6 + 4)
            // x 2 = 20.
            return Mathf.Clamp((GetCritical() + PassiveCritical()) * _criticalChanceMultiplier, 0, 100);
        }
    }

    /// <summary>
    /// Bonus for hands slots. 
    /// <returns>Flat value.</returns>
    /// </summary>
    public int ExtraHandSlots
    {
        get
        {
            return GetPassiveSkillBonusesInt(SkillsEnum.ExtraHandSlots);
        }
    }

    /// <summary>
    /// Bonus for shop level when buying. 
    /// <returns>Flat value.</returns>
    /// </summary>
    public int ShopLevelBonus
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.ShopLevelBonus);
        }
    }

    /// <summary>
    /// Total of body, senses and mind defense. 
    /// <returns>Flat value.</returns>
    /// </summary>
    public int ResistDamage
    {
        get
        {
            // Never negative; monsters also get the global enemy resistance.
            return Mathf.Max(resistDamage + PassiveResistDamage() +
                    ((this is MonsterCharacter) ? GameManager.Instance.GetEnemyResistDamage() : 0), 0);
        }
    }

    /// <summary>
    /// Base senses obtained by the character, including buffs from trinkets
    /// </summary>
    /// <value>How many senses</value>
    public int basesenses
    {
        get
        {
            return _basesenses;
        }
    }

    /// <summary>
    /// Base body obtained by the character, including buffs from trinkets
    /// </summary>
    /// <value>How many body</value>
    public int basebody
    {
        get
        {
            return _basebody;
        }
    }

    /// <summary>
    /// Base mind attribute obtained by the character, including buffs from trinkets
    /// </summary>
    /// <value>How many mind</value>
    public int basemind
    {
        get
        {
            return _basemind;
        }
    }

    /// <summary>
    /// Threat value for taunt defense. 
    /// <returns>Flat value.</returns>
    /// </summary>
    public int aggro
    {
        get
        {
            // Zero under cover, otherwise at least 1.
            return (!underCover) ? Mathf.Max(GetAggro() +
                    PassiveAggro(), 1) : 0;
        }
    }

    /// <summary>
    /// Luck value for chests and isolated rooms.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int Luck
    {
        get
        {
            return PassiveLuck();
        }
    }

    /// <summary>
    /// Bonus for travel scene.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int BonusToTravelRoll
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                    ItemAttributeType.BonusToTravelRoll);
        }
    }

    /// <summary>
    /// Bonus for rest scene.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int BonusToRestRoll
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.BonusToRestRoll);
        }
    }

    /// <summary>
    /// Bonus for investigation scene.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int BonusToInvestigateRoll
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.BonusToInvestigateRoll);
        }
    }

    /// <summary>
    /// Bonus for escape scene.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int BonusToEscapeRoll
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                    ItemAttributeType.BonusToEscapeRoll);
        }
    }

    /// <summary>
    /// Bonus for conditions resists.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int BonusToResistRoll
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                    ItemAttributeType.BonusToResistRoll);
        }
    }

    /// <summary>
    /// Additional enemies by level.
    /// <returns>Flat value.</returns>
    /// </summary>
    public int ExtraEnemyCount
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                    ItemAttributeType.ExtraEnemyCount);
        }
    }

    /// <summary>
    /// Max HP of the character, automatically updated whenever equipment, buffs or skills change.
    /// </summary>
    public int maxHP
    {
        get;
        private set;
    }

    /// <summary>
    /// Max MP of the character. Automatically updated whenever equipment, buffs or skills change.
    /// </summary>
    public int maxMP
    {
        get;
        private set;
    }

    private float PassiveHPPercentage()
    {
        return GetAllPassiveBonuses(SkillsEnum.None,
                        ItemAttributeType.ExtraHpPercentage);
    }

    private float PassiveMPPercentage()
    {
        return GetAllPassiveBonuses(SkillsEnum.None,
                        ItemAttributeType.ExtraMpPercentage);
    }

    private float PassiveDamageRange()
    {
        return GetAllPassiveBonuses(SkillsEnum.None,
                        ItemAttributeType.DamageRange);
    }

    private float PassiveHPSteal()
    {
        return GetAllPassiveBonuses(SkillsEnum.HpSteal,
                        ItemAttributeType.HpSteal);
    }

    private float PassiveMPSteal()
    {
        return GetAllPassiveBonuses(SkillsEnum.MpSteal,
                        ItemAttributeType.MpSteal);
    }

    private float PassiveExtraXP()
    {
        return GetAllPassiveBonuses(SkillsEnum.ExtraXp, ItemAttributeType.ExtraXP);
    }

    private int ExtraDamageToFullHP
    {
        get
        {
            return GetPassiveSkillBonusesInt(SkillsEnum.ExtraDamageToFullHP);
        }
    }

    private int PassiveResistDamage()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.DamageResistance,
                        ItemAttributeType.ResistDamage);
    }

    private int PassiveInitiative()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Initiative,
                        ItemAttributeType.Initiative);
    }

    private int PassiveCritical()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Critical,
                        ItemAttributeType.Critical);
    }

    private int PassiveAttack()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.AttackStat,
                        ItemAttributeType.Damage);
    }

    private int PassiveSenses()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Senses,
                        ItemAttributeType.Senses);
    }

    private int PassiveAggro()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Aggro, ItemAttributeType.Threat);
    }

    private int PassiveMaxHP()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Hp,
                        ItemAttributeType.ExtraHP);
    }

    /// <summary>
    /// Get the total max mp from passive sources.
    /// </summary>
    private int PassiveMaxMP()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Mp,
                        ItemAttributeType.ExtraMp);
    }

    private int PassiveBody()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Body,
                        ItemAttributeType.Body);
    }

    private int PassiveMind()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Mind,
                        ItemAttributeType.Mind);
    }

    private int PassiveLuck()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Lucky,
                        ItemAttributeType.Lucky);
    }

    /// <summary>
    /// Recover Hp And Mp when counter the enemy is used.
    /// </summary>
    /// <returns>Flat value.</returns>
    public int RecoverHpMpOnCover()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.None,
                    ItemAttributeType.RecoverHpMpOnCover);
    }

    public int SuddenDeathLessConditions()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.None,
                    ItemAttributeType.SuddenDeathLessCondition);
    }

    /// <summary>
    /// Bonus for item selling price.
    /// </summary>
    /// <returns>Percentage value.</returns>
    public float IncreaseSellingPrice()
    {
        return GetAllPassiveBonuses(SkillsEnum.None,
                    ItemAttributeType.IncreaseSellingPrice);
    }

    /// <summary>
    /// Adjacent enemies bonus
    /// </summary>
    /// <returns>Integer.</returns>
    public int AdjancentEnemiesToAllEnemies()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.None,
                    ItemAttributeType.AdjancentEnemiesToAllEnemies);
    }

    /// <summary>
    /// Consumable item drop bonus
    /// </summary>
    /// <returns>Chanece, in percent.</returns>
    public float ReplenishConsumable()
    {
        return GetAllPassiveBonuses(SkillsEnum.None,
                    ItemAttributeType.ReplenishConsumable);
    }

    /// <summary>
    /// Bonus for passive 54 if some of the equipments is not equipped.
    /// </summary>
    /// <returns>Flat value.</returns>
    private int PassiveDamageBonus()
    {
        // Flat damage per empty weapon slot: 2 per slot with two empty slots adds 4.
        int perSlot = DamageBonusEmptyHand();
        return perSlot * Equipment.Weapons.FindAll((Item x) => x == null).Count;
    }

    /// <summary>
    /// Bonus for hands the character doesn't have equipment in.
    /// </summary>
    /// <returns>Flat value.</returns>
    private int DamageBonusEmptyHand()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.DamageBonusEmptyHand,
                 ItemAttributeType.Nothing);
    }

    /// <summary>
    /// Bonus for damage cap percentage ([0.5, 0.7, 0.9])
    /// </summary>
    /// <returns>Flat value.</returns>
    private float DamageResistanceCap
    {
        get
        {
            float val = GetAllPassiveBonuses(SkillsEnum.DamageResistanceCap,
                        ItemAttributeType.Nothing);
            // Defaults to 0.5 when no passive sets a cap.
            return val > 0 ? val : .5f;
        }
    }

    /// <summary>
    /// Enemy bonus from brutal assault.
    /// </summary>
    /// <returns>Flat value.</returns>
    public int EnemyResistDamage()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.EnemyResistDamage);
    }

    /// <summary>
    /// Super effective bonus.
    /// </summary>
    /// <returns>Percentage value.</returns>
    public float SuperEffectiveBonus
    {
        get
        {
            return GetAllPassiveBonuses(SkillsEnum.None,
                    ItemAttributeType.SuperEffectiveBonus);
        }
    }

    /// <summary>
    /// Recovery after a critical.
    /// </summary>
    /// <returns>Percentage of MaxHp to recover.</returns>
    public int HealHpOnCritical
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.HealHpOnCritical);
    }
    }

    /// <summary>
    /// Damage percentage bonus to target with a condition.
    /// </summary>
    /// <returns>Percentage value.</returns>
    public float AttackBonusToCondition(Condition con)
    {
        return GetConditionalBonuses(
            con, ItemAttributeType.AttackBonusToCondition, true);
    }

    /// <summary>
    /// Bonus on conditions while suffering a given conditino
    /// </summary>
    /// <returns>Flat value</returns>
    public int BonusToConditionResistRoll(Condition con)
    {
        return GetConditionalBonusesInt(
            con, ItemAttributeType.BonusToConditionResistRoll);
    }

    /// <summary>
    /// Bonus to discount mana costs.
    /// </summary>
    /// <returns>Flat reduction.</returns>
    public int BonusToManaCosts
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.BonusToSkillCosts);
        }
    }

    /// <summary>
    /// If the damage will ignore armor bonus.
    /// </summary>
    /// <returns>If it ignores the bonus.</returns>
    public bool ArmorPiercing
    {
        get
        {
            return GetItemBonusesBool(ItemAttributeType.ArmorPiercing);
        }
    }

    /// <summary>
    /// Bonus to items that allow attack to dragons
    /// /// </summary>
    /// <returns>Percentage value</returns>
    public float AttackBonusToDragon
    {
        get
        {
            return GetAllPassiveBonuses(SkillsEnum.None,
                        ItemAttributeType.AttackBonusToDragon);
        }
    }

    /// <summary>
    /// Confusion to both parties at turn 1
    /// /// </summary>
    /// <returns>Conf level, 0 for no confusion</returns>
    public int StartOfBattleConfusionBoth
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.StartOfBattleConfusionBoth);
        }
    }

    /// <summary>
    /// Charms that appaer as items
    /// </summary>
    /// <returns>True if so</returns>
    public bool CharmsAsItemDrops
    {
        get
        {
            return GetItemBonusesBool(ItemAttributeType.CharmsAsItemDrops);
        }
    }

    /// <summary>
    /// Bonus that uses mana for basic attack damage
    /// /// </summary>
    /// <returns>Flat value, 0 for none</returns>
    public int UseMpForBasicAttackDamage
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.UseMpForBasicAttackDamage);
        }
    }

    
    /// <summary>
    /// Hp and Mp to recover after battle
    /// /// </summary>
    /// <returns>Flat value, 0 for none</returns>
    public int HealHpMpAfterBattle
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None,
                        ItemAttributeType.HealHpMpAfterBattle);
        }
    }
    
    /// <summary>
    /// Double bestiary bonus damage 
    /// <returns>Mpre than 0 means yes</returns>
    /// </summary>
    public bool DoubleBestiaryBonusDamage
    {
        get
        {
            return GetItemBonusesBool(ItemAttributeType.DoubleBestiaryBonusDamage);
        }
    }
    
    /// <summary>
    /// Bonus to the racial attributes
    /// <returns>Flat value, 0 for none</returns>
    /// </summary>
    public int BonusToRacialAttribute
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, 
                        ItemAttributeType.BonusToRacialAttribute);
        }
    }

    /// <summary>
    /// Updates stat fields of the character.
    /// </summary>
    protected void UpdateStats()
    {
        UpdateMaxHP();
        UpdateMaxMP();
    }

    /// <summary>
    /// Updates the maximum hp of the character after taking into account his equipment, buffs and skills.
    /// </summary>
    public void UpdateMaxHP()
    {
        int oldHP = maxHP;

        int baseMaxHP = GetBaseMaxHP();
        int passiveMaxHP = PassiveMaxHP();
        float maxHPPercent = 1.0f + PassiveHPPercentage();
        // Flat bonuses come before the percentage: (30 + 5) x 1.1 = 38.5, which RoundToInt takes
        // to 38 because halves round to even. Doubling then gives 76.
        maxHP = Mathf.RoundToInt((baseMaxHP + passiveMaxHP) * maxHPPercent);

        if (DoubleHp)
        {
            maxHP *= 2;
        }

        // A lower maximum pulls current HP down; a higher one does not raise it.
        hpTarget = Mathf.Min(maxHP, hpTarget);

        if (oldHP != maxHP)
        {
            FireEvent(HPChanged, this);
        }
    }



    /// <summary>
    /// Updates the maximum MP of the character after taking into account his equipment, buffs and skills.
    /// </summary>
    public void UpdateMaxMP()
    {
        // Monsters always have 0 MP.
        if (this is MonsterCharacter)
        {
            maxMP = 0;
            return;
        }

        int oldMP = maxMP;

        int baseMaxMP = GetBaseMaxMP();
        int passiveMaxMP = PassiveMaxMP();
        float maxMPPercent = 1.0f + PassiveMPPercentage();
        maxMP = Mathf.RoundToInt((baseMaxMP + passiveMaxMP) * maxMPPercent);
        if (DoubleMp)
        {
            maxMP *= 2;
        }

        mpTarget = Mathf.Min(maxMP, mpTarget);

        if (oldMP != maxMP)
        {
            FireEvent(MPChanged, this);
        }
    }

    public int initiative
    {
        get
        {
            int passiveInit = PassiveInitiative();
            return (sensestotal + passiveInit);
        }
    }

    /// <summary>
    /// Power level, used for the end of monster dialog.
    /// </summary>
    public float PowerLevel
    {
        get
        {
            // A weighted sum of stats; monsters also add 20 per skill and their attacks scaled by
            // the crit multiplier.
            float powerLevel = 0;
            powerLevel += maxHP;
            powerLevel += resistDamage * 6;
            powerLevel += bodytotal * 3;
            powerLevel += mindtotal * 2;
            powerLevel += sensestotal * 3;
            if (!isPlayer)
            {
                powerLevel += skills.Count * 20;
                powerLevel += (this as MonsterCharacter).numberOfAttacks * AttackMax *
                              3 *
                              (.75f + ((this as MonsterCharacter)._criticalChanceMultiplier * .25f));
            }
            else
            {
                powerLevel += AttackMax * 3;
            }
            return powerLevel;
        }
    }

    /// <summary>
    /// Bonus for a single skill, used mainly for the Luteling.
    /// </summary>
    public int PassiveIncreaseOneSkill(string name)
    {
        int retVal = 0;
        // Only items naming a skill the character has count, and only for players.
        if (!skills.Exists((Skill X) => X.name == name))
        {
            return retVal;
        }

        if (isPlayer)
        {
            foreach (Item i in EquippedItemsFilttered)
            {
                retVal += (i.GetStringAttribute(ItemAttributeType.IncreaseOneSkill) != name) ? 0 :
                          i.GetIntAttribute(ItemAttributeType.IncreaseOneSkill);
            }
        }
        return retVal;
    }

    /// <summary>
    /// Attack power.
    /// </summary>
    public int AttackMin
    {
        get
        {
            float dmg = GetBaseAttack();

            // Base 10 with range 0.25 gives 7.5, rounded to 8, then flat bonuses are added; a
            // range above 1 is caught by the floor of 1.
            dmg *= (1.0f - DmgRange);
            dmg = Mathf.RoundToInt(dmg);

            dmg += PassiveAttack();

            dmg += PassiveDamageBonus();

            return Mathf.Max(Mathf.RoundToInt(dmg), 1);
        }
    }

	public int AttackMax
	{
		get
		{
			float dmg = GetBaseAttack();

            // Base 10 with range 0.25 gives 12.5, which rounds to 12 because halves round to even.
            dmg *= (1.0f + DmgRange); 
            dmg = Mathf.RoundToInt(dmg);

            dmg += PassiveAttack();

            dmg += PassiveDamageBonus();

			return Mathf.Max(Mathf.RoundToInt(dmg), 1);
		}
	}

    public int GetRandomAttackValue
    {
        get
        {
            return UnityEngine.Random.Range(AttackMin, AttackMax + 1); // +1 as the max value of Random.Range is exclusive
        }
    }

    /// <summary>
    /// Base attack power.
    /// </summary>
    private int GetBaseAttack()
    {
        // Players count half their level: level 6 with Body 8 gives 3 + 8 = 11. Elites then get
        // x1.5.
        float dmg = Level;

        if (this is PlayerCharacter)
        {
            dmg *= 0.5f;
        }

        dmg += bodytotal;

        if (isElite)
        {
            dmg *= 1.5f;
        }

        return Mathf.RoundToInt(dmg);
    }

    /// <summary>
    /// Base maximum HP.
    /// </summary>
    public int GetBaseMaxHP()
    {
        float retval = 0f;

        // Same as (Level + 1) x Body - Level + Mind: level 5, Body 4 and Mind 3 give 22, never
        // less than 1.
        retval += (Level * bodytotal) - Level + bodytotal + mindtotal;
        
        if (isElite)
        {
            retval *= 1.5f;
        }

        return Mathf.RoundToInt(Mathf.Max(retval, 1f));
    }

    /// <summary>
    /// Base maximum MP.
    /// </summary>
    public int GetBaseMaxMP()
    {
        float retval = 0f;

        // Mirrors max HP with Mind: level 5, Mind 4 and Body 3 give 22.
        retval += (Level * mindtotal) - Level + bodytotal + mindtotal;

        if (isElite)
        {
            retval *= 1.5f;
        }

        return Mathf.RoundToInt(Mathf.Max(retval, 1f));
    }

    /// <summary>
    /// Base aggro.
    /// </summary>
    public int GetAggro()
    {
        return Mathf.Max(1, bodytotal);
    }

    /// <summary>
    /// Base critical.
    /// </summary>
    public int GetCritical()
    {
        return sensestotal;
    }

    /// <summary>
    /// Total SP from passive skills.
    /// </summary>
    public int GetSP()
    {
        // Both the class and race passives must be set here.
        int retVal = 0;
        retVal += passiveSkill.Sp;
        retVal += passiveRaceSkill.Sp;

        foreach (Skill s in skills)
        {
            retVal += s.Sp;
        }

        return (retVal);
    }

    /// <summary>
    /// Events are queued and sent once at the end of the frame rather than at once. Several changes
    /// in the same frame reach listeners as a single call, after all of them have been applied.
    /// Nothing is queued while the GameObject is inactive, so those notifications are lost.
    /// </summary>
    protected void FireEvent(Action<Character> action, Character args)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Duplicates are matched by delegate, so HPChanged raised five times in one frame is sent
        // once. The first arguments kept are always this character anyway.
        if (action != null && actions.Find(pair => pair.x == action) == null)
        {
            actions.Add(new Pair<Action<Character>, Character>(action, args));
        }

        // Only one flush coroutine runs at a time; later calls in the same frame just add to the
        // list it will drain.
        if (eventsCoroutine == null)
        {
            eventsCoroutine = InvokeEventsDelayed();
            StartCoroutine(eventsCoroutine);
        }
    }

    private IEnumerator InvokeEventsDelayed()
    {
        // Waiting for end of frame lets every stat change made this frame, including by other
        // coroutines, land before listeners read the character.
        yield return new WaitForEndOfFrame();

        foreach (Pair<Action<Character>, Character> pair in actions)
        {
            pair.x(pair.y);
        }
        // The list is cleared and the coroutine reference reset only after every queued event has
        // been sent.
        actions.Clear();
        eventsCoroutine = null;
    }

    /// <summary>
    /// Unity stops this object's coroutines when it is disabled, so pending events are dropped and
    /// the reference is reset so the next FireEvent starts a new flush.
    /// </summary>
    private void OnDisable()
    {
        actions.Clear();
        eventsCoroutine = null;
    }

    /// List holding the floaters.
    private List<FloaterInfo> _floaterQueue;
    private List<BlinkInfo> _blinkQueue;

    /// Conditions this character had at the start of current turn
    private List<Condition> _conditionsAtStartOfTurn;

    /// Auxiliar variable for delayed damage.
    private float _delayedDamageDelayTime;

    /// Battle range for dmg.
    private float dmgRange;

    /// Auxiliar variable for effect direction.
    private bool _invertEffect;
    /// True if floaters are activate.
    private bool _showingFloaters;
    /// True once the character has been initialized.
    private bool _initialized;
    /// True to activate death animation.
    private bool _deathMark;
    /// Auxiliar variable to blink.
    private bool _blinking;

    /// Damage last received
    private int _damageReceived;

    /// <summary>
    /// Level of the character.
    /// </summary>
    [SerializeField]
    protected int level;

    /// <summary>
    /// If defeating this monster counts in the monster manual.
    /// </summary>
    public bool showInMonsterManual;

    /// <summary>
    /// True if the Character is dead.
    /// </summary>
    private bool _isDead;

    private struct BlinkInfo
    {
        public Color color;
        public float duration;

        public BlinkInfo(Color color, float duration)
        {
            this.color = color;
            this.duration = duration;
        }
    }

    private class FloaterInfo
    {
        public FloaterInfo(string text,
                           float sizeModifier,
                           Color color,
                           bool useHalfBold,
                           bool enableColorTween)
        {
            Text = text;
            SizeModifier = sizeModifier;
            Color = color;
            UseHalfBold = useHalfBold;
            EnableColorTween = enableColorTween;
        }

        public string Text {
            get; private set;
        }

        public Color Color {
            get; private set;
        }

        public float SizeModifier {
            get; private set;
        }

        public bool UseHalfBold {
            get; private set;
        }

        public bool EnableColorTween {
            get; private set;
        }
    }

    public enum EnemySize
    {
        M,
        L,
        XL,
        XXL
    }
    
    /// <summary>
    /// Coroutine used for HP tween.
    /// </summary>
    private IEnumerator _hpTween;

    /// <summary>
    /// Target value for HP.
    /// </summary>
    private int _hpTarget;

    /// <summary>
    /// Coroutine used for MP tween.
    /// </summary>
    private IEnumerator _mpTween;

    /// <summary>
    /// Target value for MP.
    /// </summary>
    private int _mpTarget;

    /// <summary>
    /// Coroutine used for experience tween.
    /// </summary>
    private IEnumerator _xpTween;

    /// <summary>
    /// Target value for experience.
    /// </summary>
    private int _xpTarget;

    /// <summary>
    /// Remembers that immortality was active, so its end is announced only once.
    /// </summary>
    private bool wasImmortal;

    /// <summary>
    /// Events waiting for the end-of-frame flush, each at most once.
    /// </summary>
    private List<Pair<Action<Character>, Character>> actions;
	private IEnumerator eventsCoroutine;
}
