/*
 * Runs one battle skill and reports its numbers. Per-level values come from child entries, which
 * are indexed by the effective Level, and dozens of properties read them. UseSkill is the main
 * coroutine. It runs any prefired skill first, then creates effects and picks the conditions to
 * heal. Next it applies the skill to each target: attack, damage, conditions, pull, fear, extra
 * action, shuffle and healing. After that it handles summons and cover, and last the callback and
 * passive-callback skills. The per-target steps share state kept on the instance (_effectGO,
 * _effectPlayed, superEffective, _healedConditions) and caster.target, which the callback paths
 * reassign. Description text is built by swapping bracket tags in localized strings for this
 * skill's values and those of its linked skills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Coroutines run through this component's StartCoroutine, and callback and prefired skills are
/// instantiated as GameObjects that carry their own Skill component.
/// </summary>
public class Skill : MonoBehaviour
{
	#region Public Members

	/// <summary>
	/// Raised at the start of UseSkill only when countAsUsed is true. Every event here starts with
	/// an empty delegate, so raising it without listeners does not throw.
	/// </summary>
	public static event Action<Skill> SkillUsed = delegate{};

	/// <summary>
	/// Raised by PlayEffectAt after the timeBeforeDamage wait, once an effect object exists.
	/// </summary>
	public static event Action<Skill> EffectCreated = delegate{};

	/// <summary>
	/// Raised as the last step of UseSkill, after callbacks, whatever countAsUsed was.
	/// </summary>
	public static event Action<Skill> SkillEnded = delegate{};

    /// <summary>
    /// Raised by DealDamage for attributeRollDamage skills; the argument is true when the target's
    /// saving throw failed and damage goes through.
    /// </summary>
    public event Action<bool> DamageThroughSavingThrow = delegate{};

	/// <summary>
	/// AttackTarget raises this before each swing only when it has a subscriber, then waits
	/// CallbackDamageDelay seconds.
	/// </summary>
	public event Action DamageDealt = delegate{};

    /// <summary>
    /// Raised by PullTarget when the target is a player or cannot be moved to the front row.
    /// </summary>
    public static event Action CancelCustomAnimationEffects = delegate {};

	/// <summary>
	/// Reset to 0 at the end of every UseSkill, so a delay set by a listener lasts for one use
	/// only.
	/// </summary>
	public float CallbackDamageDelay;
	/// <summary>
	/// Must be set before UseSkill or PassiveAction run. Callback and prefired instances copy it,
	/// and several properties check it for null.
	/// </summary>
	public Character caster = null;

	/// <summary>
	/// Receives HP and MP steal through BuffTarget. The callback paths set it when they redirect
	/// caster.target to an enemy.
	/// </summary>
	public Character secondaryTarget;
	/// <summary>
	/// Learned level. Level adds the caster's passive increases to it and clamps the sum, and most
	/// values read Level, not this field.
	/// </summary>
	public int level = 0;
	public string skillName;
	public SkillTargetType TargetType;
	public SkillTriggerType TriggerType;
	public float timeBeforeDamage = 0;
	/// <summary>
	/// Seconds waited before this skill runs as a passive fired through a callback.
	/// </summary>
	public float StartingDelay = 0;
	public float timeBetweenAttack = 0;
	/// <summary>
	/// When true, the fixed waits after each target, before callbacks and after saving throws are
	/// skipped.
	/// </summary>
	public bool _igoreDelays = false;
	/// <summary>
	/// Instances with this set destroy their own GameObject at the end of UseSkill. GiveExtraAction
	/// also uses it to look up the parent skill's effect.
	/// </summary>
	public bool ActivatedViaCallback;
	public string image;
	public bool HasEffect = true;
	/// <summary>
	/// When set, OnDestroy also destroys the effect object held in _effectGO.
	/// </summary>
	public bool PermanentEffect;
	public string effect;
	public string audioEffect;
	public string buffAudioEffect;
	public bool ShowWhenAttacking;
	public bool ShowEffectOnEveryTarget;
	/// <summary>
	/// PlayEffectAt skips after the first play in one use, and AttackTarget passes the effect name
	/// only on the first swing.
	/// </summary>
	public bool PlayEffectOnlyOnce;
	public bool ForceEffectOnCaster;
	public bool CanStack;
	/// <summary>
	/// Switches ApplyEffectOnAllTargets from position-based targeting to random picks. It also
	/// turns off the Range adjustments.
	/// </summary>
	public bool TargetRandomEnemy;
	/// <summary>
	/// With random targeting, false means each target is hit at most once and the count is capped
	/// by how many are alive. True allows repeats.
	/// </summary>
	public bool CanAttackSameRandomTarget;
	public bool performAttack;
	public bool damageHasNoRange;
	public bool isSpell;
	public bool _canTargetDead;
	public bool _ignoresStun; 
	public int manaCost;
	/// <summary>
	/// Counter skills are skipped by PassiveAction and by UsePassiveCallbackSkill.
	/// </summary>
	public bool counter;
	public bool canTargetBackRow;
	public bool rowTargeting;
	public bool attackDirectionLeftToRight;
	public bool changeSprite;
	/// <summary>
	/// HasSummon treats both an empty value and "0" as no summon.
	/// </summary>
	public string summonMinion = string.Empty;
	public bool resurect;
	public PassiveBonus passiveBonuses;
    /// <summary>
    /// Prefabs instantiated and run after this skill's effects. They also feed MaxLevel,
    /// ManaCostWithCb and the description tags.
    /// </summary>
    public List<GameObject> callbackSkills;
	/// <summary>
	/// When set, UseSkill and PassiveAction poll each frame until _effectGO is gone before running
	/// callbacks.
	/// </summary>
	public bool waitEffectBeforeCallback;
	public List<ChildSkill> childskills;
	/// <summary>
	/// Runs before this skill's own effects, at the effective Level. Caster and target are restored
	/// afterwards.
	/// </summary>
	public Skill prefiredSkill;
	/// <summary>
	/// Only its skillName is used; the caster's own learned skill with that name is the one that
	/// runs.
	/// </summary>
	public Skill passiveCallBackSkill;
	public AttributeRollType attributeRoll;
	/// <summary>
	/// PlayEffectAt plays only when this equals its argument. So when true, the effect appears only
	/// from DealDamage after an attribute roll that did not succeed.
	/// </summary>
	public bool showAfterSuccessfulRoll;
	/// <summary>
	/// Damage is gated by a saving throw in DealDamage; a successful throw cancels all of it.
	/// </summary>
	public bool attributeRollDamage;
	public Condition condition;
	/// <summary>
	/// PassiveAction does nothing unless the target has this condition.
	/// </summary>
	public Condition.ConditionType activationCondition;
	
	//this is condition for buff deactivation - Upgrade deactivation;
	public Buff.DeactivateCondition buffDeactivateCondition;
	public Condition.ConditionType immuneCondition;
	/// <summary>
	/// PassiveAction stops if the target had any of these conditions at the start of its turn.
	/// </summary>
	public List<Condition.ConditionType> _preventUsageConditions = new List<Condition.ConditionType>();

    /// <summary>
    /// Rebuilt by GetHealedConditions at the start of every UseSkill. ApplyHealingAndStatEffects
    /// uses and removes each target's entry once it is processed.
    /// </summary>
    private Dictionary<Character, List<Condition.ConditionType>> _healedConditions =
		new Dictionary<Character, List<Condition.ConditionType>>();

	/// <summary>
	/// Latest effect object from PlayEffectAt or CreatePermanentVisualEffect. Lasting buffs attach
	/// it, callbacks may wait for it to vanish, and GiveExtraAction reads its custom animation.
	/// </summary>
	private GameObject _effectGO;

	[ContextMenu("Upgrade")]
	public void Upgrade()
	{
	}

	/// <summary>
	/// Stolen HP and MP go to secondaryTarget when set, otherwise to the caster.
	/// </summary>
	public Character BuffTarget { get { return secondaryTarget == null ? caster : secondaryTarget; } }
	public string Description { get { return GetDynamicDescription(false); } }
	public string DescriptionDamage { get { return DynamicDescriptionDamage(); } }
	public string UpgradeQuestion
	{
		get
		{
			// Level 0 asks the "learn" question, and any higher level asks the "upgrade" question.
			return String.Format(Language.Get(level == 0 ? "Sheet_LearnSkillQuestion" : "Sheet_UpgradeSkillQuestion", "Interface"), SkillNameUpgrade);
		}
	}

	public string UpgradeDescription { get { return GetDynamicDescription(true); } }

	public string SkillName {
		// The localization key uses the GameObject name, not the skillName field.
		get { return Language.Get("Skill_Name_" + name, "Skills"); }
	}

	public String SkillNameUpgrade
	{
		get
		{
			// Keeps the text before the first "(". For passives it also drops the last character
			// of that text. For example, "Shield (Passive)" gives "Shield " and then "Shield".
			var name = SkillName.Split("(".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)[0];
			if(IsPassive) return name.Remove(name.Length - 1);

			return SkillName;
		}
	}

	public bool IgnoresStun
	{
		get
		{
			return _ignoresStun;
		}
	}

	private float _dmgRange = 0.1f;
	public int Level {
		get
		{
			// Adds the caster's bonus to all skills and to this skill by name, then clamps to [0,
			// MaxLevel]. For example, level 3 with +1 and +2 and MaxLevel 5 gives 5. Without a
			// caster the raw level is clamped.
			return Mathf.Max(0, Mathf.Min(level + ((caster != null) ? caster.PassiveIncreaseAllSkills() + caster.PassiveIncreaseOneSkill(name) : 0), MaxLevel));
		}
	}

	public int MaxLevel {
		get
		{
			// Uses the longest skillLevelValues array among own children. With no children it
			// looks at the children of every callback skill instead.
			var maxsubLevel = 0;
			if (childskills.Count > 0)
			{
				foreach (var childSkill in childskills)
				{
					if (childSkill.skillLevelValues.Length > maxsubLevel)
						maxsubLevel = childSkill.skillLevelValues.Length;
				}
			}
			else if (callbackSkills.Count > 0)
			{
				foreach (var cb in callbackSkills)
				{
					Skill skill = cb.GetComponent<Skill>();
					foreach (var childSkill in skill.childskills)
					{
						if (childSkill.skillLevelValues.Length > maxsubLevel)
							maxsubLevel = childSkill.skillLevelValues.Length;
					}
				}
			}
		    // A length of 15 or more becomes 15 plus 3 per unlocked expansion. With two expansions
		    // the cap is 21, even when an array holds more than 21 values.
		    if (maxsubLevel >= 15)
		    {
		        //extern skill capper
                int extensionModifier = 0;

		        if (GameManager.Instance.IsExpansion1Unlocked) extensionModifier += 3;
                if (GameManager.Instance.IsExpansion2Unlocked) extensionModifier += 3;
                if (GameManager.Instance.IsExpansion3Unlocked) extensionModifier += 3;

                maxsubLevel = 15 + extensionModifier;
            }
            
			// A skill with no level values still counts one level, so learning it once reaches the
			// maximum.
			if (maxsubLevel == 0)
				maxsubLevel = 1;

			return maxsubLevel;
		}
	}

    /// <summary>
    /// Compares the learned level, not Level, so caster bonuses do not make a skill count as maxed.
    /// </summary>
    public bool IsMaxLevel { get { return level == MaxLevel; } }

	/// <summary>
	/// Resurrection skills can always pick dead targets.
	/// </summary>
	public bool CanTargetDead { get { return _canTargetDead || resurect; } }

	/// <summary>
	/// Half-width of the damage spread, as a fraction. For example, Damage 20 with a range of 0.1 +
	/// 0.05 gives minDamage 17 and maxDamage 23; damageHasNoRange returns 20 for both.
	/// </summary>
	public float DmgRange { get { return _dmgRange + GameManager.Instance.dmgRange; } }

	/// <summary>
	/// Share of the caster's AttackMax that this attack passive deals as an extra hit, by level
	/// (the entry for Level-1, clamped); 0 or no entries means no extra hit.
	/// </summary>
	[SerializeField] float[] _additionalPhysicalDamageLevelPercentage = new float[0];
	/// <summary>
	/// Level 0 also clamps to the first entry.
	/// </summary>
	public float AdditionalPhysicalDamageLevelPercentage { get {
			if (_additionalPhysicalDamageLevelPercentage.Length == 0) { return 0; }
			return _additionalPhysicalDamageLevelPercentage[Mathf.Clamp(Level - 1, 0, _additionalPhysicalDamageLevelPercentage.Length - 1)];
		} }

	public int minDamage { get { return damageHasNoRange ? Damage : Mathf.RoundToInt(Damage * (1f - DmgRange)); } }

	public int maxDamage { get { return damageHasNoRange ? Damage : Mathf.RoundToInt(Damage * (1f + DmgRange)); } }

    public bool BlockAllDamage { get {
			return GetChildSkillValueBool(SkillsEnum.BlockAllDamage);
		} }
    
	/// <summary>
	/// The passive-bonus fields come first. A -1 from GetPassiveBonus means the type has no such
	/// field, and then the matching child values are summed.
	/// </summary>
	public float GetSkillValue(SkillsEnum type)
	{
		float result = GetPassiveBonus(type);
		return result == -1 ? GetChildSkillValue(type, false) : result;
	}

	/// <summary>
	/// Adds up every child entry of the type, so duplicate entries stack. With really false it
	/// returns 0 without looking, which SummonDamage uses when there is no summon.
	/// </summary>
	private float GetChildSkillValue(SkillsEnum type, bool getForNextLevel, bool really = true)
	{
		float result = 0;
		if (!really)
			return result;
		foreach (var child in childskills)
		{
			if (child.skill == type)
				result += !getForNextLevel ? PerLevel(child) : PerLevelNextLevel(child);
		}
		return result;
	}

	private float GetPassiveBonus(SkillsEnum skill)
	{
		switch (skill)
		{
			case SkillsEnum.PassiveExtraPotionEffect:
				return passiveBonuses.extraPotionEffect;
			case SkillsEnum.PassiveLessBlacksmithCost:
				return passiveBonuses.lessBlacksmithCost;
			case SkillsEnum.PassiveLessCraftingTime:
				return passiveBonuses.lessCraftingTime;
			case SkillsEnum.PassiveLessResurectCost:
				return passiveBonuses.lessResurectCost;
			case SkillsEnum.PassiveLessPlayerCost:
				return passiveBonuses.lessPlayerCost;
			case SkillsEnum.PassiveLessShopCost:
				return passiveBonuses.lessShopCost;
			case SkillsEnum.PassiveBestiaryXpBonus:
				return passiveBonuses.BestiaryXpBonus;
		    case SkillsEnum.PassiveShopLevelBonus:
		        return passiveBonuses.ShopLevelBonus;
        }
		// Sentinel telling GetSkillValue to fall back to child values.
		return -1;
	}

	/// <summary>
	/// Rounds the summed float to the nearest int.
	/// </summary>
	public int GetChildSkillValueInt(SkillsEnum type, bool getForNextLevel, bool really = true) 
		{ return Mathf.RoundToInt(GetChildSkillValue(type, getForNextLevel, really)); }

    /// <summary>
    /// Only the presence of a matching child entry matters; its values are ignored. A skill at
    /// effective Level 0 grants no flag.
    /// </summary>
    public  bool GetChildSkillValueBool(SkillsEnum type) 
	{
		if (Level == 0) { return false; }
		foreach (var child in childskills)
		{ if (child.skill == type) { return true; } }
		return false;
	}

	public float AttackBonusNextLevel { get { return GetChildSkillValue(SkillsEnum.Attack, true); } }
	public float SummonLevelNextLevel { get { return GetChildSkillValue(SkillsEnum.SummonLevel, true); } }
	/// <summary>
	/// Child values are stored as percentages and returned as fractions, for example 25 becomes
	/// 0.25.
	/// </summary>
	public float ExtraGoldNextLevel { get { return GetChildSkillValue(SkillsEnum.ExtraGold, true) / 100; } }
	public float ExtraXPNextLevel { get { return GetChildSkillValue(SkillsEnum.ExtraXp, true) / 100; } }
	public float HpStealNextLevel { get { return GetChildSkillValue(SkillsEnum.HpSteal, true); } }
	public float MpStealNextLevel { get { return GetChildSkillValue(SkillsEnum.MpSteal, true); } }
	public float DamageBonusOnConditions { get { return GetChildSkillValue(SkillsEnum.DamageBonusOnConditions, false); } }

	public float AttackBonus { get { return GetChildSkillValue(SkillsEnum.Attack, false); } }
	public float SummonLevel { get { return GetChildSkillValue(SkillsEnum.SummonLevel, false); } }
	public float ExtraGold { get { return GetChildSkillValue(SkillsEnum.ExtraGold, false) / 100; } }
	public float ExtraXP { get { return GetChildSkillValue(SkillsEnum.ExtraXp, false) / 100; } }
	public float HpSteal { get { return GetChildSkillValue(SkillsEnum.HpSteal, false); } }
	public float MpSteal { get { return GetChildSkillValue(SkillsEnum.MpSteal, false); } }
    public bool IgnoreArmorManaPenalty { get { return GetChildSkillValueBool(SkillsEnum.IgnoreArmorManaPenalty); } }
	public bool CanPullFromBackRow { get { return GetChildSkillValueBool(SkillsEnum.PullFromBackRow); } }
	public bool BlockPhysicalDamage { get { return GetChildSkillValueBool(SkillsEnum.BlockPhysicalDamage); } }
	public bool CanUseHpAsMp { get { return GetChildSkillValueBool(SkillsEnum.UseHpAsMp); } }
	public bool CanUseMpAsHp { get { return GetChildSkillValueBool(SkillsEnum.UseMpAsHp); } }
	public bool Cover { get { return GetChildSkillValueBool(SkillsEnum.Cover); } }
	public int ExtraDamageToWorseInitiativeNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ExtraDamageToWorseInitiative, true); } }
	public int ConditionDependedHealNextLevel { get { return GetChildSkillValueInt(SkillsEnum.SkillDependedHeal, true); } }
	public int ExtraDamageToFullHPNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ExtraDamageToFullHP, true); } }
	public int ConditionDamageNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ConditionDamage, true); } }
	public int ConditionRemoveNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ConditionRemove, true); } }
	public int ResistDamageNextLevel { get { return GetChildSkillValueInt(SkillsEnum.DamageResistance, true); } }
	public int AttackStatsNextLevel { get { return GetChildSkillValueInt(SkillsEnum.AttackStat, true); } }
	public int DamageMPPerNextLevel { get { return GetChildSkillValueInt(SkillsEnum.DamageMP, true); } }
	public int ExtraAttackNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ExtraAttack, true); } }
	public int RecoverManaNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ManaRecover, true); } }
	public int InitiativeNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Initiative, true); } }
	public int RollBonusNextLevel { get { return GetChildSkillValueInt(SkillsEnum.RollBonus, true); } }
	public int AggroPerNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Aggro, true); } }
	public int CriticalNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Critical, true); } }
	public int DurationNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Duration, true); } }
	public int DamageNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Damage, true); } }
	public int SensesNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Senses, true); } }
	public int BodyNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Body, true); } }
	public int HealNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Heal, true); } }
	public int MindNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Mind, true); } }
	public int HpNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Hp, true); } }
	public int MpNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Mp, true); } }
	public int SpNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Lucky, true); } }
	public int ExtraDamageToWorseInitiative { get { return GetChildSkillValueInt(SkillsEnum.ExtraDamageToWorseInitiative, false); } }
	public int RandomDamagingConditionLevel { get { return GetChildSkillValueInt(SkillsEnum.RandomDamagingCondition, false); } }
	public int ConditionDependedHeal { get { return GetChildSkillValueInt(SkillsEnum.SkillDependedHeal, false); } }
    public int SummonDamageThreshold { get { return GetChildSkillValueInt(SkillsEnum.SummonMinionDamageTreshold, false, HasSummon); } }
	public int RandomConditionLevel { get { return GetChildSkillValueInt(SkillsEnum.RandomCondition, false); } }
	public int ExtraDamageToFullHP { get { return GetChildSkillValueInt(SkillsEnum.ExtraDamageToFullHP, false); } }
	public int ConditionDamage { get { return GetChildSkillValueInt(SkillsEnum.ConditionDamage, false); } }
	public int ConditionRemove { get { return GetChildSkillValueInt(SkillsEnum.ConditionRemove, false); } }
	public int ResistDamage { get { return GetChildSkillValueInt(SkillsEnum.DamageResistance, false); } }
    public int SummonDamage { get { return GetChildSkillValueInt(SkillsEnum.SummonMinionDamage, false, HasSummon); } }
	public int AttackStats { get { return GetChildSkillValueInt(SkillsEnum.AttackStat, false); } }
	public int ExtraAttack { get { return GetChildSkillValueInt(SkillsEnum.ExtraAttack, false); } }
	public int RecoverMana { get { return GetChildSkillValueInt(SkillsEnum.ManaRecover, false); } }
	public int Initiative { get { return GetChildSkillValueInt(SkillsEnum.Initiative, false); } }
	public int RollBonus { get { return GetChildSkillValueInt(SkillsEnum.RollBonus, false); } }
	public int Critical { get { return GetChildSkillValueInt(SkillsEnum.Critical, false); } }
	public int DamageMP { get { return GetChildSkillValueInt(SkillsEnum.DamageMP, false); } }
	public int Duration { get { return GetChildSkillValueInt(SkillsEnum.Duration, false); } }
	/// <summary>
	/// Includes DamageToShuffled, so a shuffle skill deals its extra damage through the normal
	/// damage path.
	/// </summary>
	public int Damage { get { return GetChildSkillValueInt(SkillsEnum.Damage, false) + DamageToShuffled; } }
	public int Senses { get { return GetChildSkillValueInt(SkillsEnum.Senses, false); } }
	public int Aggro { get { return GetChildSkillValueInt(SkillsEnum.Aggro, false); } }
	
	public int Range {
		get
		{
			// The adjustments below apply only when the caster aims at a monster and targeting is
			// not random.
			int value = GetChildSkillValueInt(SkillsEnum.Range, false);
			if (caster != null && caster.target is MonsterCharacter &&
				TargetRandomEnemy == false)
			{
				bool limitAttackRange = BattleManager.Instance.LimitAttackRange && caster.isPlayer;
				bool adjecentEnemies = GameManager.Instance.GetAdjancentEnemiesToAllEnemies()>0;
		
				// With the battle's attack-range limit on, a player's range 1 or 5 drops to 0,
				// which means single target. The check below then no longer sees 1.
				if (value == 1 || value == 5)
				{
					if(limitAttackRange)
						value = 0;
				}
				if(value == 1 && adjecentEnemies)
				{
					// Targets all neighbouring enemies.
					value = 6;
				}
			}

			return value;
		}
	}

	public int Body { get { return GetChildSkillValueInt(SkillsEnum.Body, false); } }
	public int Heal { get { return GetChildSkillValueInt(SkillsEnum.Heal, false); } }
	public int Mind { get { return GetChildSkillValueInt(SkillsEnum.Mind, false); } }
	public int Hp { get { return GetChildSkillValueInt(SkillsEnum.Hp, false); } }
	public int Mp { get { return GetChildSkillValueInt(SkillsEnum.Mp, false); } }
	public int Sp { get { return GetChildSkillValueInt(SkillsEnum.Lucky, false); } }
	public int BonusDamageEmptyHand { get { return GetChildSkillValueInt(SkillsEnum.DamageBonusEmptyHand, false); } }
	public int DodgeDamageFromEnemiesWithConditions { get { return GetChildSkillValueInt(SkillsEnum.DodgeDamageFromEnemiesWithConditions, false); } }
	public int SwapHpMp { get { return GetChildSkillValueInt(SkillsEnum.SwapHpMp, false); } }
	public int SpellDamageBonus { get { return GetChildSkillValueInt(SkillsEnum.SpellDamageBonus, false); } }
	public bool DivideIncomingDamageHpMp { get { return GetChildSkillValueBool(SkillsEnum.DivideIncomingDamageHpMp); } }
	public bool Fear { get { return GetChildSkillValueBool(SkillsEnum.Fear); } }
	/// <summary>
	/// Active only with an AggroAsCritical entry; the caster's exposure fraction becomes a
	/// percentage, for example 0.35 gives 35.
	/// </summary>
	public int CriticalBonus { get { return GetChildSkillValueBool(SkillsEnum.AggroAsCritical)? Mathf.RoundToInt(Helper.Exposure(caster, false) * 100f):0; } }
	public bool ExtraAction { get { return GetChildSkillValueBool(SkillsEnum.ExtraAction); } }
	public bool ShufflePositions { get { return GetChildSkillValueBool(SkillsEnum.ShufflePositions); } }
	public int DamageToShuffled { get { return GetChildSkillValueInt(SkillsEnum.DamageToShuffled, false); } }

	public int ManaCost { get {
			// Base cost plus child ManaCost values. The caster's bonus is added only to a positive
			// cost, and a non-zero total adds Level. For example, 4 + 1 + bonus 2 at Level 3 gives
			// 10; a free skill stays 0.
			int cost = manaCost;
			cost += GetChildSkillValueInt(SkillsEnum.ManaCost, false);
						
			if (caster != null && cost > 0)
			{
				cost +=caster.BonusToManaCosts;
			}
			return cost == 0 ? 0 : cost + Level;
		} }
	public int ManaCostNextLevel { get {
			// Same as ManaCost but with next-level child values and Level + 1.
			int cost = manaCost;
			cost += GetChildSkillValueInt(SkillsEnum.ManaCost, true);
			
			if (caster != null && cost > 0)
			{
				cost +=caster.BonusToManaCosts;
			}
			
			return cost == 0 ? 0 : cost + Level + 1;
		} }
	
	/// <summary>
	/// Mana increase that the upgrade text shows for the next level, callbacks included.
	/// </summary>
	public int ManaCostIncreaseNextLevel { get { return (ManaCostWithCbNextLevel - ManaCostWithCb); } }
	public int ManaCostWithCb { get {
			// When this skill's own cost is 0, it takes the cost of the first callback whose cost
			// is positive; the loop stops once the cost is above 0.
			int cost = manaCost;
			cost += GetChildSkillValueInt(SkillsEnum.ManaCost, false);

            foreach (var cb in callbackSkills)
            {
                if (cost > 0)
                    break; 

                cost = cb.GetComponent<Skill>().manaCost;
                cost += cb.GetComponent<Skill>().GetChildSkillValueInt(SkillsEnum.ManaCost, false);
			}
			
			if (caster != null && cost > 0)
			{
				cost +=caster.BonusToManaCosts;
			}
			return cost == 0 ? 0 : cost + Level;
		} }
	
	public int ManaCostWithCbNextLevel { get {
	       // Next-level counterpart of ManaCostWithCb; the callbacks also report next-level
	       // values.
	       int cost = manaCost;
	       cost += GetChildSkillValueInt(SkillsEnum.ManaCost, true);

	       foreach (var cb in callbackSkills)
	       {
	           if (cost > 0)
	               break;

	           cost = cb.GetComponent<Skill>().manaCost;
	           cost += cb.GetComponent<Skill>().GetChildSkillValueInt(SkillsEnum.ManaCost, true);
            }

	       if (caster != null && cost > 0)
	       {
	           cost += caster.BonusToManaCosts;
	       }
	       
			return cost == 0 ? 0 : cost + Level + 1;
		} }

	/// <summary>
	/// Range 6 or more, including the adjacent-enemies case in Range, or a shuffle hits every
	/// target.
	/// </summary>
	public bool TargetsAll { get { return Range >= 6 || ShufflePositions; } }
	public bool IsTargetable { get { return !TargetsAll && !TargetsSelf && !TargetRandomEnemy; } }
	public bool IsActivable { get { return !IsPassive && Level > 0; } }
	/// <summary>
	/// Any trigger other than manual or random targeting counts as passive, so IsActivable is false
	/// for it.
	/// </summary>
	public bool IsPassive { get { return TriggerType != SkillTriggerType.SelectTarget && TriggerType != SkillTriggerType.RandomTarget; } }
	/// <summary>
	/// Steal skills count as enemy-targeting whatever TargetType says.
	/// </summary>
	public bool TargetsEnemies { get { return TargetType == SkillTargetType.TargetEnemy || HpSteal > 0 || MpSteal > 0; } }
	public bool TargetsSelf { get { return TargetType == SkillTargetType.TargetSelf; } }
	public bool TargetsParty { get { return TargetType == SkillTargetType.TargetParty || TargetType == SkillTargetType.TargetOthers; } }
	public bool TargetsAny { get { return Cheats.SkillsFreeTargeting; } }
	public bool IsBuff { get { return TargetsSelf || TargetsParty; } }

	/// <summary>
	/// Uses the value for Level - 1, clamped to the array. With 5 values, Level 0 reads index 0 and
	/// Level 7 reads index 4. A single value applies to every level. An empty array with Level 1 or
	/// more clamps to -1 and returns 0.
	/// </summary>
	public float PerLevel(ChildSkill cs)
	{
		int index = Mathf.Clamp(Level - 1, 0, cs.skillLevelValues.Length - 1);
		if(cs.skillLevelValues.Length == 1)
			index =  0;
		if(index < 0)
			return 0;
		return cs.skillLevelValues[index];
	}

	public float PerLevelNextLevel(ChildSkill cs)
	{
		// Index Level is the entry one past PerLevel's. At the last entry both return the same
		// value, so upgrade differences become 0.
		int index = Mathf.Clamp(Level, 0, cs.skillLevelValues.Length - 1);
		return cs.skillLevelValues[index];
	}

	public bool HasSummon
	{
		get {
			return !String.IsNullOrEmpty(summonMinion) && summonMinion !="0";
		}
	}

	/// <summary>
	/// Maps loop index i to a character. Range 0 always returns the current target.
	/// </summary>
	private Character GetNextTarget(int skillTargetIndex, bool rowTargetting)
	{
		if (Range == 0)
			return caster.target;

		if (TargetType == SkillTargetType.TargetOthers && caster.Position == skillTargetIndex)
			return null;

		Dictionary<int, Character> players = GameManager.Instance.players;
		Character target = null;

		bool rowTarget = rowTargeting && Range >= 5;
		bool targetIsMonster = caster.target is MonsterCharacter;

		bool rowTargetStep2 = targetIsMonster && rowTargetting;

		int targetIndex = -1;
		int calcBegin = rowTargetting ? (caster.target.Position % 2 == 0 ? 0 : 1) : 0;
		// Monster slots step by 2 and player slots by 1. For example, a monster target at 4 with
		// Range 1 starts at 2 and covers indices 2 to 6 over five steps. Whole-side and row
		// targeting start at 0, or at 1 for an odd row.
		int begin = !TargetsAll && !rowTarget ? caster.target.Position - (Range * (!targetIsMonster ? 1 : 2)) : calcBegin;
		targetIndex = begin + (skillTargetIndex * (!rowTargetStep2 ? 1 : 2));

		// Row targeting of players covers indices 0 upward directly.
		if (rowTarget && !targetIsMonster)
			targetIndex = skillTargetIndex;

		if (targetIsMonster)
		{
			target = GameManager.Instance.monsterManager.GetMonster(targetIndex);
		}
		else if (players.ContainsKey(targetIndex))
		{
			target = players[targetIndex];
		}

		return target;
	}
	/// <summary>
	/// Scans slots 0 to 4 and returns the first one that is occupied.
	/// </summary>
	private Character GetFirstPlayer()
	{
		for (int i = 0; i < 5; ++i)
		{
			if (GameManager.Instance.players.ContainsKey(i) && GameManager.Instance.players[i] != null)
				return GameManager.Instance.players[i];
		}
		return null;
	}

	/// <summary>
	/// Collects every condition on every living player, then removes random entries until
	/// ConditionRemove remain. For example, 5 conditions with ConditionRemove 2 means 3 are
	/// dropped.
	/// </summary>
	private Dictionary<Character, List<Condition.ConditionType>> GetHealedConditions()
	{
		if (ConditionRemove == 0)
			return new Dictionary<Character, List<Condition.ConditionType>>();

		Dictionary<Character, List<Condition.ConditionType>> potentialTargets =
			new Dictionary<Character, List<Condition.ConditionType>>();
		int maxTargets = 0;

		foreach (var player in GameManager.Instance.GetAlivePlayers())
		{
			foreach (var condition in player.conditions)
			{
				if(!potentialTargets.ContainsKey(player))
					potentialTargets.Add(player, new List<Condition.ConditionType>());

				potentialTargets[player].Add(condition.condition);
				maxTargets++;
			}
		}

		while (maxTargets > ConditionRemove)
		{
			// Each player is equally likely to be picked, however many conditions they have; a
			// player's last condition removes that player.
			Character player = potentialTargets.ElementAt(Random.Range(0, potentialTargets.Keys.Count)).Key;
			List<Condition.ConditionType> conditions = potentialTargets[player];
			if (conditions.Count == 1)
				potentialTargets.Remove(player);
			else
				conditions.RemoveAt(conditions.GetRandomIndex());

			maxTargets--;
		}

		return new Dictionary<Character, List<Condition.ConditionType>>(potentialTargets);
	}

	/// <summary>
	/// countAsUsed false (a counter fired by another's hit) runs the skill without raising
	/// SkillUsed or counting it in the stats.
	/// </summary>
	public IEnumerator UseSkill(bool countAsUsed = true)
	{
		// With countAsUsed false, SkillUsed and the stats entry are skipped.
		Debug.Log("Skill used: "+this.SkillName);
		if (countAsUsed)
		{
			SkillUsed(this);
			StatsCenter.UsedSkill(this);
		}

		if (prefiredSkill != null)
		{
			// Polls every 0.05 s until caster.mp equals caster.mpTarget, then runs the prefired
			// skill.
			while (caster.mpTarget != caster.mp)
				yield return new WaitForSeconds(0.05f);

			yield return StartCoroutine(UsePrefiredSkill(prefiredSkill.gameObject));
		}

		// Cleared per use so PlayEffectOnlyOnce plays once per use.
		_effectPlayed = false;

		// Summon skills show no per-target effect. Skills that hit every target share one effect,
		// which is created once and suppresses the per-target visual.
		bool applyEffect = !HasSummon;
		if (TargetsAll && !ShowEffectOnEveryTarget)
		{
			applyEffect = false;
			CreateEffect(effect, false, audioEffect, true, true);
		}

		// Chosen before targets are processed so that each target's step can remove its share.
		_healedConditions = GetHealedConditions();

		yield return StartCoroutine(ApplyEffectOnAllTargets(applyEffect));
		yield return StartCoroutine(ApplyTargetlessEffects());

		// The wait and the effect-lifetime poll come before callbacks so that callback visuals
		// follow this skill's effect.
		if (!_igoreDelays)
			yield return new WaitForSeconds(DelayManager.Instance.SkillWaitBeforeCBDelay);

		while (waitEffectBeforeCallback && _effectGO != null)
			yield return null;

		yield return StartCoroutine(UseCallbackSkills());
		yield return StartCoroutine(UsePassiveCallbackSkill());
		
		// The pre-shuffle positions serve only this use's targeting, so they are cleared once the
		// use is done.
		if (DamageToShuffled > 0)
			GameManager.Instance.monsterManager.PositionsBeforeShuffle.Clear();

		// Destroy takes effect after this frame, so the remaining lines still run.
		if (ActivatedViaCallback)
		{
			Destroy(gameObject);
		}

		CallbackDamageDelay = 0;

		SkillEnded(this);
	}

	private IEnumerator ApplyEffectOnAllTargets(bool showVisualEffect)
	{
		MonsterManager mm = GameManager.Instance.monsterManager;
		List<Character> attackedTargets = new List<Character>();
		Character target = null;
		bool targetIsMonster = caster.target is MonsterCharacter;
		// Random modes use Range as the number of picks.
		int targets = Range;
		
		if (!TargetRandomEnemy)
		{
			if (!rowTargeting)
			{
				// Position targeting covers Range slots on each side, with monster slots 2 apart.
				// Range 1 gives 3 players or 5 monsters, and Range 2 against monsters gives 9,
				// clamped to 7.
				targets = 1 + Range * (!targetIsMonster ? 2 : 4);
			}
			
			targets = Mathf.Clamp(targets, 1, 7);
		}
		else if (!CanAttackSameRandomTarget)
		{
			// Unique random picks are capped at the number alive. The lower bound Min(1, alive)
			// allows 0 when none are alive.
			if (targetIsMonster)
				targets = Mathf.Clamp(targets, Mathf.Min(1, mm.MonstersAlive), mm.MonstersAlive);
			else
				targets = Mathf.Clamp(targets, Mathf.Min(1, GameManager.Instance.PlayersAlive()), GameManager.Instance.PlayersAlive());
		}

		if (rowTargeting && Range >= 5 && !targetIsMonster)
		{
			// Player row targeting resets caster.target to the first occupied slot, and the skill
			// does not restore it.
			caster.target = GetFirstPlayer();
		}

		
		for (int i = 0; i < targets; ++i)
		{
			if (!TargetRandomEnemy)
			{
				target = GetNextTarget(i, rowTargeting);
			}
			else if (!CanAttackSameRandomTarget)
			{
				if (targetIsMonster)
					target = mm.GetAllMonsters(false).FindRandomItem(x => !attackedTargets.Contains(x));
				else
					target = GameManager.Instance.GetAlivePlayers().FindRandomItem(x => !attackedTargets.Contains(x));
				
				attackedTargets.Add(target);
			}
			else
			{
				if (targetIsMonster)
					target = mm.GetRandomAliveMonster();
				else
					target = GameManager.Instance.GetAlivePlayers().GetRandomItem();
			}

			if (target != null)
			{
				// Dead targets are hit only by skills that can target dead, and feared targets are
				// never hit.
				if (!target.isDead || CanTargetDead)
				{
					if (!target.isFeared)
					{
						// For shuffle damage, a target is skipped when the monster now in its old
						// slot is itself, meaning it was not moved.
						if (DamageToShuffled > 0 &&
						    target == GameManager.Instance.monsterManager.GetMonsterByFillOrder(GameManager.Instance
							    .monsterManager.PositionsBeforeShuffle[target]))
							continue;

						yield return StartCoroutine(ApplyEffectOnTarget(target, showVisualEffect, showVisualEffect));
						if(!_igoreDelays)
							yield return new WaitForSeconds(DelayManager.Instance.SkillApplyEffectDelay);
					}
				}
			}
		}
	}

	private IEnumerator ApplyEffectOnTarget(Character target, bool createVisualEffect, bool createAudioEffect)
	{
		// Recomputed per target: a monster listing this skillName among its vulnerabilities takes
		// the super-effective bonus.
		superEffective = false;
		if (target is MonsterCharacter)
		{
			(target as MonsterCharacter).Vulnerabilities.ForEach(obj =>
			{
				if (obj.skillName == skillName)
					superEffective = true;
			});
		}

		// Attack skills run as callbacks play no sound of their own.
		bool allowAudio = !performAttack || !ActivatedViaCallback;

		if (createVisualEffect)
			yield return StartCoroutine(PlayEffectAt(target, false));
		
		ApplyResurrection(target);
		if (!attributeRollDamage)
			if (allowAudio)
			if (createAudioEffect && audioEffect.Length > 0)
				MediaLibrary.Instance.PlayAudio(audioEffect, 0);

		// A buff is always added. Instant skills, with no Duration and no deactivate condition,
		// deactivate it again after their effects.
		Buff buff = ApplyBuffs(target, createVisualEffect);

		// Any on-being-attacked skill with a dodge value, against a caster who has conditions,
		// blocks the condition and displacement steps below. It does not block healing.
		bool targetDodged = false;
		foreach (var skill in target.SkillsTriggerOnBeingAttacked)
		{
			if (skill.DodgeDamageFromEnemiesWithConditions > 0 && caster.conditions.Count > 0)
			{
				targetDodged = true;
				break;
			}
		}

		if (Duration <= 0 && buff.deactivateCondition == Buff.DeactivateCondition.none)
		{
			yield return StartCoroutine(AttackTarget(target, createVisualEffect));
			yield return StartCoroutine(DealDamage(target, allowAudio && createAudioEffect && audioEffect.Length > 0));
			// The follow-up steps are skipped once either side has no one alive or the party has
			// run from battle.
			if (!targetDodged && GameManager.Instance.monsterManager.MonstersAlive > 0 &&
				GameManager.Instance.PlayersAlive() > 0 && !MasterManager.Instance.runFromBattle)
			//defeat tolerance
			{
				yield return StartCoroutine(ApplyCondition(target));
				yield return StartCoroutine(ApplyRandomCondition(target, RandomConditionLevel, false));
				yield return StartCoroutine(ApplyRandomCondition(target, RandomDamagingConditionLevel, true));
				yield return StartCoroutine(PullTarget(target));

				yield return StartCoroutine(FearTarget(target));

				yield return StartCoroutine(GiveExtraAction(target));

				yield return StartCoroutine(ShuffleEnemyPositions());
			}
			ApplyHealingAndStatEffects(target);
			buff.Deactivate();
		}
		// Buffs that end when conditions clear are dropped at once if the target already has none.
		if (buff.deactivateCondition == Buff.DeactivateCondition.noConditions)
		{
			if (target.conditions.Count == 0)
			{
				buff.Deactivate();
			}
		}
	}

	private void ApplyResurrection(Character target)
	{
		// Resurrection sets the target alive with hpTarget 1 and a death mark. When the battle
		// forbids resurrection, it instead fires the terrain effect that disables it and plays the
		// fail sound.
		if (resurect && target.isDead)
		{

		    if (BattleManager.Instance.DisableResurrection )
		    {
		        TerrainEffect te = BattleManager.Instance.terrainEffects.Find(X => X.disableResurrection);
				if(te != null)
					StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(te, true));
                
				MediaLibrary.Instance.PlayAudio("saving-throw-fail",0f);
                return;

            }

            MediaLibrary.Instance.PlayAudio("resurrect", 0);
			target.isDead = false;
			target.hpTarget = 1;

            target.HasDeathMark = true;
			HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
			hud.UpdatePlayerIndicators();
			hud.UpdateBattleHUDs(null);

			if (target.isPlayer)
				hud.PlayInitiative(target.Position, true);
		}
	}

	private Buff ApplyBuffs(Character target, bool hasEffect)
	{
		Buff buff = Buff.Create(this, target);

		// Only lasting buffs take the effect object, so it is tied to the buff's lifetime.
		if (hasEffect)
			if (Duration > 0 || buff.deactivateCondition != Buff.DeactivateCondition.none)
				buff.effect = _effectGO;

		target.AddBuff(buff, CanStack);
		return buff;
	}

	private IEnumerator AttackTarget(Character target, bool effectPlayed)
	{
		// Needs performAttack and a trigger or target type that permits passive attacks.
		if (!performAttack || !AllowPassiveAttacks)
			yield break;

		// When PlayEffectAt already showed the visual, the caster's attack gets an empty effect
		// name so it is not shown twice.
		bool ignoreEffect = effectPlayed;
		yield return null;
		// Swings ExtraAttack + 1 times, stopping once the target's hpTarget reaches 0. For
		// example, ExtraAttack 2 gives 3 swings.
		int i = ExtraAttack;

		while (i >= 0)
		{
			if (target.hpTarget == 0)
				break;

			if (AttackBonus <= -1)
				Debug.LogError(name + " attack bonus <= -1 must be an error!");

			if (DamageDealt.Target != null)
			{
				DamageDealt();
				yield return new WaitForSeconds(CallbackDamageDelay);
			}

			// Super-effective swings add 0.5 plus the caster's bonus to the attack multiplier.
			if (superEffective)
			{
				target.ShowFloater(Language.Get("Battle_Floater_SuperEffective"), 0, Color.white, false, true);
				yield return new WaitForSeconds(DelayManager.Instance.CharacterCriticalEffectDelay);
				yield return
					StartCoroutine(caster.AttackTarget(target, AttackBonus + 0.5f + caster.SuperEffectiveBonus, CriticalBonus,
						!ignoreEffect ? effect : String.Empty, audioEffect, false));
			}
			else
			{
				yield return StartCoroutine(caster.AttackTarget(target, AttackBonus, CriticalBonus, !ignoreEffect ? effect : String.Empty, audioEffect, false));
			}

			if (PlayEffectOnlyOnce)
				ignoreEffect = true;

			yield return new WaitForSeconds(timeBetweenAttack);
			i--;
		}
	}

	private IEnumerator DealDamage(Character target, bool playAudio)
	{
		if (Damage == 0 && DamageMP == 0)
			yield break;

		int damage = Damage;
		int damageMP = DamageMP;
		// A dodge plays its animation and zeroes both damage values; DamageTarget then ignores the
		// zeros.
		foreach (var skill in target.SkillsTriggerOnBeingAttacked)
		{
			if (skill.DodgeDamageFromEnemiesWithConditions > 0 && caster.conditions.Count > 0)
			{
				Vector3 intialPos = target.transform.localPosition;
				MediaLibrary.Instance.PlayAudioWithDelay(skill.audioEffect, 0f);
				StartCoroutine(skill.PlayEffectAt(target, false));
				iTween.MoveBy(target.gameObject, iTween.Hash("y", -0.05f, "time", 0.1f));
				yield return new WaitForSeconds(0.15f);
				iTween.PunchPosition(target.gameObject, iTween.Hash("y", 0.01f, "time", 0.3f));
				yield return new WaitForSeconds(0.35f);
				iTween.MoveBy(target.gameObject, iTween.Hash("y", 0.05f, "time", 0.1f));
				yield return new WaitForSeconds(0.3f);
				target.transform.localPosition = intialPos;
				damage = 0;
				damageMP = 0;
				break;
			}
		}
		
		if (attributeRollDamage)
		{
			bool savingThrowSuccess = false;

			// A successful throw ends DealDamage with no damage. Otherwise the after-roll effect
			// plays before damage.
			yield return StartCoroutine(DoSavingThrow(target, x => savingThrowSuccess = x));

			DamageThroughSavingThrow(!savingThrowSuccess);

			if (savingThrowSuccess)
				yield break;
		
			yield return StartCoroutine(PlayEffectAt(target, true));
		}

		if (superEffective)
		{
			target.ShowFloater(Language.Get("Battle_Floater_SuperEffective"), 0, Color.white, false, true);
			yield return new WaitForSeconds(DelayManager.Instance.CharacterCriticalEffectDelay);
			// Scales by 1.5 plus the caster's bonus. For example, 10 damage with bonus 0.2 gives
			// 17.
			DamageTarget(caster, target, Mathf.RoundToInt(damage * (1.5f + caster.SuperEffectiveBonus)), false);
			DamageTarget(caster, target, Mathf.RoundToInt(damageMP * (1.5f + caster.SuperEffectiveBonus)), true);
		}
		else
		{
			DamageTarget(caster, target, damage, false);
			DamageTarget(caster, target, damageMP, true);
		}
	}

	private void DamageTarget(Character caster, Character target, int damage, bool damageMP)
	{
		// Zero is skipped, so HP and MP damage can be sent separately.
		if (damage == 0)
			return;

		float calcDamage = damage;
		// A positive DamageBonusOnConditions multiplies damage against targets with conditions.
		// The spell bonus is added afterwards. For example, 10 × 1.5 + 3 gives 18.
		if (DamageBonusOnConditions > 0 && target.conditions.Count > 0)
		{
			calcDamage = calcDamage * DamageBonusOnConditions;
		}

		if (isSpell)
		{
			calcDamage += caster.SpellDamageBonus;
		}

		if (damageMP)
		{
			target.DamageMP((int)calcDamage);
			// Steals are based on the damage before the multiplier and spell bonus.
			StealMp(damage);
		}
		else
		{
			caster.DamageTarget(target, (int)calcDamage, String.Empty);
			StealHp(damage);
		}
	}

	private IEnumerator ApplyCondition(Character target)
	{
		if (condition == null)
			yield break;

        
        bool savingThrowSuccess = false;
		// The target's resistance bonus plus this skill's RollBonus goes into the throw. Without
		// an attributeRoll no throw happens, so the condition always applies.
		int bonus = target.BonusToConditionResistRoll(condition);
		yield return StartCoroutine(DoSavingThrow(target, x => savingThrowSuccess = x,bonus+RollBonus));

		if (savingThrowSuccess)
			yield break;

		// Applied with level -1. When the battle also inflicts random conditions, players get an
		// extra random one at level 2.
		Condition.Create(target, condition, -1, this);
		if (BattleManager.Instance.InflictRandomCondition && target.isPlayer)
			Condition.Create(target, GameLibrary.Instance.conditions.GetRandomItem(), 2, null);
	}

	private IEnumerator ApplyRandomCondition(Character target, int level, bool onlyDamaging)
	{
		// Level 0 means the skill has no random condition.
		if (level == 0)
			yield break;

		List<Condition> possibleConditions = new List<Condition>(GameLibrary.Instance.conditions);
		if (onlyDamaging)
		{
			// Damaging mode keeps only damaging conditions. The other mode drops non-damaging ones
			// the target already has, so damaging ones may repeat.
			possibleConditions.RemoveAll(X => !X.IsDamagingType);
		}
		else
		{
			possibleConditions.RemoveAll(X => target.HasCondition(X.condition) && !X.IsDamagingType);
		}
		
		

		if (possibleConditions.Count > 0)
		{
			Condition.Create(target, possibleConditions.GetRandomItem(), level, null);
		}
	}

	private IEnumerator PullTarget(Character target)
	{
		if (!CanPullFromBackRow)
			yield break;

		// Only monsters can be pulled; for players, custom animations are cancelled instead.
		if (target is PlayerCharacter)
		{
			CancelCustomAnimationEffects();
			yield break;
		}

		// A pull needs a free front-row slot and a failed saving throw. Without an attributeRoll
		// the throw never succeeds.
		if (GameManager.Instance.monsterManager.CanPullToFrontRow(target.Position))
		{
			bool savingThrowSuccess = false;
			yield return StartCoroutine(DoSavingThrow(target, x => savingThrowSuccess = x));
			
			if (savingThrowSuccess)
				yield break;
			
			ChatManager.Instance.RandomChat(ChatCategory.Thief_GrapplingHook, .75f, caster.Position);
			GameManager.Instance.monsterManager.PullToFrontRow(target.Position);
		}
		else
			CancelCustomAnimationEffects();
	}

	private IEnumerator FearTarget(Character target)
	{
		if (!Fear)
			yield break;

		// Monsters always resist fear.
		if (target is MonsterCharacter)
		{
			target.ShowFloater(Language.Get("Battle_Floater_Resisted"), 0, Color.yellow, false, false);
			yield break;
		}

		bool savingThrowSuccess = false;
		yield return StartCoroutine(DoSavingThrow(target, x => savingThrowSuccess = x));

		if (savingThrowSuccess)
			yield break;

		ChatManager.Instance.RandomChat(ChatCategory.FearOn, 1f, target.Position);
		// Feared characters are skipped by ApplyEffectOnAllTargets. After 1.25 s their sprites
		// fade to alpha 0 over 0.25 s.
		target.isFeared = true;

		yield return new WaitForSeconds(1.25f);
		foreach (var uis in target.GetComponentsInChildren<UISprite>())
			TweenColor.Begin(uis.gameObject, 0.25f, new Color(uis.color.r, uis.color.g, uis.color.b, 0f));

		HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
		hud.UpdatePlayerIndicators();
		hud.UpdateBattleHUDs(null);

		yield return new WaitForSeconds(0.25f);
	}

	private IEnumerator GiveExtraAction(Character target)
	{
		// Runs only for extra-action skills whose target can take an extra action.
		if (ExtraAction && target.CanTriggerExtraAction)
		{
			AnimalCompanion_CustomAnimationEffect acae = null;

			if (ActivatedViaCallback)
			{
				// A callback instance has no effect object of its own, so it borrows the effect of
				// the caster's skill that lists a callback with this skillName.
				foreach (Skill item in caster.skills)
				{
					if (item.callbackSkills.Find(x => x.GetComponent<Skill>().skillName == skillName) != null)
					{
						acae = item._effectGO.GetInterface<ICustomAnimationEffect>() as AnimalCompanion_CustomAnimationEffect;
						break;
					}
				}
			}
			else
			{
				acae = _effectGO.GetInterface<ICustomAnimationEffect>() as AnimalCompanion_CustomAnimationEffect;
			}

			if(acae != null)
				acae.Jump();

			target.ShowFloater(Language.Get("Battle_Floater_BonusAction"), 0, false);
			// The target's whole extra turn runs inside this coroutine before the skill continues.
			yield return StartCoroutine(target.Action());
		}
	}

	private IEnumerator ShuffleEnemyPositions()
	{
		if(!ShufflePositions)
			yield break;
		GameManager.Instance.monsterManager.ShufflePositions();
	}
	private void ApplyHealingAndStatEffects(Character target)
	{
		// Removes only the conditions chosen for this target in GetHealedConditions, then drops
		// its entry.
		if (_healedConditions.ContainsKey(target))
		{
			foreach (var condition in _healedConditions[target])
				target.RemoveCondition(condition);

			_healedConditions.Remove(target);
		}

		target.Heal(Heal);
		target.RecoverMana(RecoverMana);

		if (SwapHpMp > 0)
		{
			// Keeps each bar's fill fraction but swaps them. For example, HP 30/60 and MP 10/40
			// become HP 15 and MP 20.
			int actualHp = Mathf.RoundToInt(((float)target.hp / (float)target.maxHP) * target.maxMP);
			int actualMp = Mathf.RoundToInt(((float)target.mp / (float)target.maxMP) * target.maxHP);

			target.SetHealth(actualMp, true);
			target.SetMana(actualHp, true);
		}
	}

	private IEnumerator ApplyTargetlessEffects()
	{
		// SKILL_SUMMON
		if (HasSummon)
		{
			GameManager gm = GameManager.Instance;
			MonsterManager monsterManager = gm.monsterManager;

			// A player's summon is spawned, set up from this skill, given 2 s, then attacks a
			// random target.
			if (caster is PlayerCharacter)
			{
				PlayerSummon summon = Instantiate(GameLibrary.Instance.GetMonster(summonMinion)) as PlayerSummon;
				summon.Setup(this);

				yield return new WaitForSeconds(2f);

				yield return StartCoroutine(summon.AttackRandomTarget());
			}
			else if (caster is MonsterCharacter)
			{
				// A monster summon joins a back-row slot only if the manager allows it; its level
				// comes from SummonLevel when positive.
				if (monsterManager.CanAddMonster(summonMinion, false))
				{
					Character monster = GameLibrary.Instance.GetMonster(summonMinion);
					int position = monsterManager.TryGetFreeBackRowSlot();
					monsterManager.AddMonsterMidBattle(monster, position);
					monster = monsterManager.GetMonsterByFillOrder(position);
					MonsterCharacter summon = monster as MonsterCharacter;
					if (SummonLevel > 0)
					{
						summon.Level = (int) SummonLevel;
					}

					summon.CreateEffect(effect, false, string.Empty, false, false, null);
				}
			}
		}
		// Cover starts only in battle mode, for a player caster not already under cover.
		if (MasterManager.Instance.IsInBattleMode && Cover && caster is PlayerCharacter && !caster.underCover)
		{
			if (BattleManager.Instance.Initiative.CharWithTurn == caster)
			{
				//this is at the start of the turn, as caster has turn set, we won't mess that up.
				yield break;
			}

			(caster as PlayerCharacter).StartCover(false);
		}
	}

	private IEnumerator UseCallbackSkills()
	{
		foreach (var s in callbackSkills)
		{
			// Callbacks with other trigger types are not run here. The resisted-roll trigger, for
			// example, is run by DoSavingThrow.
			if (ActivatedViaTrigger(s.GetComponent<Skill>()))
				continue;
			GameObject go = Instantiate(s) as GameObject;
			go.transform.parent = caster.target.transform;
			Skill callback = go.GetComponent<Skill>();
			callback.caster = caster;
			// Callbacks get the learned level, not Level.
			callback.level = level;

			// A self-targeting callback sets caster.target to the caster, and this is not undone
			// afterwards.
			if (callback.TargetsSelf)
			{
				caster.target = caster;
			}
			else if (TargetsParty)
			{
				// A steal callback from a party skill is aimed at an enemy. Its original target
				// becomes secondaryTarget, so that target receives the stolen HP or MP.
				if (callback.HpSteal > 0 || callback.MpSteal > 0)
				{
					Character buffTarget = caster.target;
					caster.target = buffTarget is PlayerCharacter
						? GameManager.Instance.monsterManager.GetFirstTargetableMonster()
						: GameManager.Instance.GetAlivePlayers()[0];

					callback.secondaryTarget = buffTarget;
				}
			}
			yield return StartCoroutine(callback.UseSkill());
		}
	}

	private bool ActivatedViaTrigger(Skill skill)
	{
		// True for any trigger outside the four listed; those skills fire from other hooks.
		return !(skill.TriggerType == SkillTriggerType.PassiveAlwaysOn ||
		       skill.TriggerType == SkillTriggerType.RandomTarget || skill.TriggerType == SkillTriggerType.SelectTarget
		       || skill.TriggerType == SkillTriggerType.TriggerByCallback);
	}

	private IEnumerator UsePrefiredSkill(GameObject prefired)
	{
		// Unlike UseCallbackSkills, this path puts caster and caster.target back afterwards and
		// passes the effective Level.
		Character previousCaster = caster;
		Character previousTarget = caster.target;

		GameObject go = Instantiate(prefired) as GameObject;
		go.transform.parent = caster.target.transform;
		Skill callback = go.GetComponent<Skill>();
		callback.caster = caster;
		callback.level = Level;

		if (callback.TargetsSelf)
		{
			caster.target = caster;
		}
		else if (TargetsParty)
		{
			if (callback.HpSteal > 0 || callback.MpSteal > 0)
			{
				Character buffTarget = caster.target;
				caster.target = buffTarget is PlayerCharacter
					? GameManager.Instance.monsterManager.GetFirstTargetableMonster()
					: GameManager.Instance.GetAlivePlayers()[0];

				callback.secondaryTarget = buffTarget;
			}
		}

		yield return StartCoroutine(callback.UseSkill());

		caster = previousCaster;
		caster.target = previousTarget;
	}

	private IEnumerator UsePassiveCallbackSkill()
	{
		// Counter skills never fire as passive callbacks.
		if (passiveCallBackSkill == null || passiveCallBackSkill.counter)
			yield break;

		// Runs the caster's own learned copy, found by skillName, so its level and state are the
		// caster's; an unlearned copy does nothing.
		Skill tempCallBack = caster.skills.Find(X => X.skillName == passiveCallBackSkill.skillName);
		if (tempCallBack != null && tempCallBack.level > 0)
		{
			bool targetisEnemy = TargetIsEnemy(caster, caster.target);

			// Buff skills aimed at an enemy switch to the caster, and enemy skills aimed at an
			// ally switch to the first targetable monster.
			if (tempCallBack.TargetsSelf || tempCallBack.TargetsParty)
			{
				if (targetisEnemy)
					caster.target = caster;
			}
			else if (tempCallBack.TargetsEnemies && !targetisEnemy)
			{
				caster.target = GameManager.Instance.monsterManager.GetFirstTargetableMonster();
			}

			yield return StartCoroutine(tempCallBack.UseSkill());
		}
	}

	private bool TargetIsEnemy(Character caster, Character target)
	{
		bool casterIsPlayer = caster is PlayerCharacter;
		// A player's enemy is a monster, and a monster's enemy is a player.
		return casterIsPlayer ? target is MonsterCharacter : target is PlayerCharacter;
	}

	public IEnumerator PassiveAction(Character target)
	{
		// Always-on passives and counters have no action to run.
		if (counter || TriggerType == SkillTriggerType.PassiveAlwaysOn)
			yield break;

		foreach (Condition.ConditionType cond in _preventUsageConditions)
		{
			if (target.HadConditionStartOfTurn(cond))
				yield break;
		}

		if (!target.HasCondition(activationCondition))
			yield break;

		// Effect and sound play only when names are set. The callbacks that follow use the same
		// waits as UseSkill.
		bool playEffect = !String.IsNullOrEmpty(effect);
		bool playSound = !String.IsNullOrEmpty(audioEffect);
		yield return StartCoroutine(ApplyEffectOnTarget(target, playEffect, playSound));

		if (callbackSkills.Count > 0)
		{
			if (!_igoreDelays)
				yield return new WaitForSeconds(DelayManager.Instance.SkillWaitBeforeCBDelay);

			while (waitEffectBeforeCallback && _effectGO != null)
				yield return null;

			yield return StartCoroutine(UseCallbackSkills());
		}
	}

	private GameObject CreateEffect(string name, bool loop, string audioEffect = "", bool ignoreIfExists = false, bool dontSetDelay = false)
	{
		if (String.IsNullOrEmpty(name))
			return null;

		// The "-fx-" suffix is the name that ignoreIfExists checks under the combat-effects panel,
		// so at most one shared copy exists.
		string newName = name + "-fx-";
		Transform parent = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;
		if (ignoreIfExists && parent.FindChild(newName) != null)
			return null;

		GameObject go = Instantiate(MediaLibrary.Instance.GetEffectByName(name)) as GameObject;
		go.name = newName;
		// Placed at the effect's offset relative to this skill, then moved under the panel; the
		// recorded position is the base for path points.
		go.transform.SetParentKeepingLocalScale(transform);
		Effect effScript = go.GetComponent<Effect>();
		Vector3 originalPos = effScript.offset;
		go.transform.localPosition = originalPos;
		if (go.GetComponent<UISprite>() != null)
		{
			go.GetComponent<UISprite>().depth = 100;
		}
		go.transform.parent = parent;
		originalPos = go.transform.localPosition;
		if (audioEffect.Length > 0)
		{
			MediaLibrary.Instance.PlayAudioWithDelay(audioEffect, effScript.AudioDelay);
		}

		if (effScript.HasPath)
		{
			// Path segments are queued with cumulative delays. For example, times 0.2 and 0.3
			// start the second move at 0.2 s.
			float time = 0f;
			for (int i = 0; i < effScript.points.Count; ++i)
			{
				Vector3 point = effScript.points[i];
				Vector3 target = effScript.targets[i];
				Vector3 newPoint = originalPos + point;
				Vector3 newTarget = originalPos + target;
				float moveTime = effScript.times[i];
				iTween.EaseType easing = effScript.easings[i];

				if (i == 0)
					go.transform.localPosition = newPoint;

				iTween.MoveTo(go, iTween.Hash("position", newTarget, "time", moveTime, "easetype",
					easing, "islocal", true, "delay", time));
				time += moveTime;
			}
		}

		foreach (var sprite in go.GetComponentsInChildren<UISprite>())
			sprite.MakePixelPerfect();

		if (loop)
		{
			// Removing the timed self-destroy component keeps a looping effect alive until it is
			// destroyed elsewhere.
			DestroyImmediate(effScript.destroyOnTime);
		}

		return go;
	}

	public IEnumerator PlayEffectAt(Character target, bool showOnlyAfterSaveThrow)
	{
		// Skips when the skill has no effect or the roll timing does not match. It also skips
		// attack skills not shown when attacking, resurrection on living targets, and a repeat
		// play under PlayEffectOnlyOnce.
		if (!HasEffect || showAfterSuccessfulRoll != showOnlyAfterSaveThrow || (performAttack && !ShowWhenAttacking )
			|| (resurect && !target.isDead) || (PlayEffectOnlyOnce && _effectPlayed))
			yield break;

		// ForceEffectOnCaster shows the effect on the caster even when applying to others.
		if (ForceEffectOnCaster)
		{
			_effectGO = caster.CreateEffect(effect, false, caster: caster);
		}
		else
		{
			_effectGO = target.CreateEffect(effect, false, caster: caster);
		}

		if (TargetsAll && !ShowEffectOnEveryTarget)
		{
			// A single shared effect is moved to world x 0, then its local x is set to the
			// effect's offset.
			_effectGO.transform.position = new Vector3(0, _effectGO.transform.position.y, _effectGO.transform.position.z);
			_effectGO.transform.localPosition = new Vector3(_effectGO.GetComponent<Effect>().offset.x,
				_effectGO.transform.localPosition.y, _effectGO.transform.localPosition.z);
		}

		_effectPlayed = true;
		yield return new WaitForSeconds(timeBeforeDamage);

		if (EffectCreated != null)
			EffectCreated(this);
	}

	private bool AllowPassiveAttacks
	{
		get {
			// Enemy-targeting skills and the critical, damage and attack triggers may swing.
			return TriggerType == SkillTriggerType.TriggerOnCritical ||
				TriggerType == SkillTriggerType.TriggerOnDealingDamage ||
				TriggerType == SkillTriggerType.TriggerOnAttack ||
				TargetsEnemies;
		}
	}

	private IEnumerator DoSavingThrow(Character target, Action<bool> callback = null, int bonus = 0)
	{
		// With no attributeRoll nothing happens and the callback is never called, so callers keep
		// their default of false.
		if (attributeRoll != AttributeRollType.none)
		{
			bool savingThrowSuccess = target.SavingThrow(attributeRoll, bonus);

			yield return StartCoroutine(ShowSavingThrow(savingThrowSuccess, target));

			if (callback != null)
				callback(savingThrowSuccess);

			if (savingThrowSuccess)
			{
				target.ShowFloater(Language.Get("Battle_Floater_Resisted"), 0, Color.yellow, false, false);

				// A successful save also fires the first callback with the resisted-roll trigger,
				// at the learned level.
				GameObject resistedTrigger = callbackSkills.Find(x => x.GetComponent<Skill>().TriggerType == SkillTriggerType.TriggerAfterResistedRoll);
				if (resistedTrigger != null)
				{
					GameObject go = Instantiate(resistedTrigger) as GameObject;
					go.transform.parent = caster.target.transform;
					Skill cb = go.GetComponent<Skill>();
					cb.caster = caster;
					cb.level = level;
					yield return StartCoroutine(cb.UseSkill());
				}
			}
		}
	}

	private IEnumerator ShowSavingThrow(bool success, Character target)
	{
		// The effect name is "sts" or "stf" plus the lowercase roll type; GenericOneDie and none
		// show nothing.
		bool showThrow = attributeRoll != AttributeRollType.GenericOneDie && attributeRoll != AttributeRollType.none;
		string throwFxPrefix = success ? "sts" : "stf";

		if (showThrow)
		{
			target.CreateEffect(throwFxPrefix + attributeRoll.ToString().ToLower(), false, string.Empty, false, true, null);
			if (success)
				MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-success", .6f);
			else
				MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-fail", .6f);

			if (!_igoreDelays)
				yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);
		}
	}

	private void StealHp(int damage)
	{
		// HpSteal is a fraction of the damage, truncated. For example, 0.25 × 13 gives 3. No steal
		// happens when the receiver is dead.
		if (HpSteal > 0 && !BuffTarget.isDead)
			BuffTarget.Heal((int)(HpSteal * damage));
	}

	private void StealMp(int damage)
	{
		if (MpSteal > 0 && !BuffTarget.isDead)
			BuffTarget.RecoverMana((int)(MpSteal * damage));
	}

	#region Description - Legacy Stuff

	private string GetTranslationTag(ChildSkill cs, Type otherType = null)
	{
		if (cs == null)
		{
			// A null child entry with Condition or AttributeRollType returns a fixed tag. Other
			// child types map to "[Name]", with a few renamed.
			if (otherType == typeof (Condition))
				return "[Condition]";
			if (otherType == typeof(AttributeRollType))
				return "[AttributeRoll]";
		}

		switch (cs.skill)
		{
			case SkillsEnum.ExtraPotionEffect:
				return "[ExtraPotion]";
			case SkillsEnum.LessResurrectCost:
				return "[LessResurectCost]";
			case SkillsEnum.SkillDependedHeal:
				return "[ConditionDependedHeal]";
			case SkillsEnum.ManaRecover:
				return "[RecoverMana]";
			case SkillsEnum.Attack:
				return "[AttackBonus]";
			case SkillsEnum.Aggro:
				return "[Threat]";
			case SkillsEnum.Hp:
				return "[HP]";
			case SkillsEnum.SummonMinionDamage:
				return "[SummonDamage]";
			case SkillsEnum.SummonMinionDamageTreshold:
				return "[SummonDamageTreshold]";
		}

		return String.Format("[{0}]", cs.skill);
	}
	
	private string GetTranslationTagForCallback(ChildSkill cs, Type otherType = null)
	{
		string tag = GetTranslationTag(cs, otherType);
		// Marks tags for linked skills, for example "[Damage]" becomes "[cb:Damage]", so they do
		// not collide with the main skill's tags.
		tag = tag.Insert(1, "cb:");
		return tag;
	}

	private delegate string GetTagDelegate(ChildSkill cs, Type otherType = null);
	
	private string GetValueFor(ChildSkill cs, bool isUpgrade)
	{
		float value = 0f;
		switch (cs.skill)
		{
			case SkillsEnum.Attack:
			case SkillsEnum.DamageResistanceCap:
			case SkillsEnum.TriggerChance:
			case SkillsEnum.Critical:
			case SkillsEnum.HpSteal:
			case SkillsEnum.MpSteal:
			case SkillsEnum.ExtraPotionEffect:
			case SkillsEnum.LessBlacksmithCost:
			case SkillsEnum.LessResurrectCost:
			case SkillsEnum.LessPlayerCost:
				// Fractional types are shown as percentages, for example 0.15 shows "15%".
				// Critical is already stored in percent. Upgrade text shows only the difference
				// between levels.
				value = isUpgrade ? (PerLevelNextLevel(cs) - PerLevel(cs)) : PerLevel(cs);
				if (cs.skill != SkillsEnum.Critical)
					value *= 100;
				// The "#;#;0" pattern prints negative values without a minus sign.
				return value.ToString("#;#;0") + "%";
			case SkillsEnum.RollBonus:
				value = isUpgrade ? RollBonusNextLevel - RollBonus : RollBonus;
				// RollBonus keeps its sign, for example "-2".
				return value.ToString("#;-#;0");
			default:
				value = isUpgrade ? (PerLevelNextLevel(cs) - PerLevel(cs)) : PerLevel(cs);
				break;
		}

		// The format prints no decimal places.
		return value.ToString("#;#;0");
	}

	private string GetValueFor(Type valueType)
	{
		if(valueType == typeof(Condition))
			return GetConditionDD();
		if (valueType == typeof (AttributeRollType))
			return attributeRoll.ToString();

		return "[NOT IMPLEMENTED: " +valueType.ToString()+"]";
	}

	private void ReplaceTags(StringBuilder r, bool isUpgrade, bool isCallback = false)
	{
		GetTagDelegate del = null;
		if (isCallback)
			del = GetTranslationTagForCallback;
		else
			del = GetTranslationTag;

		// Condition and roll tags are replaced before child tags. Each replacement changes every
		// occurrence, so a second child of the same type finds nothing left to replace.
		if (condition != null)
			ReplaceTagWithValue(r, del(null, typeof (Condition)), GetValueFor(typeof (Condition)));
		if (attributeRoll != AttributeRollType.none)
			ReplaceTagWithValue(r, del(null, typeof(AttributeRollType)), GetValueFor(typeof(AttributeRollType)));
		
		foreach (var child in childskills)
		{
			ReplaceTagWithValue(r, del(child), GetValueFor(child, isUpgrade));
		}

		// Upgrade text for a skill that costs mana gets a localized mana line, filled with the
		// cost increase including callbacks.
		if (isUpgrade && ManaCost > 0)
        {
		    r.Append(" " + Language.Get("Skill_Upgrade_ManaCost", "Skills"));
            ReplaceTagWithValue(r, "[ManaCost]", ManaCostIncreaseNextLevel.ToString());
		}
	}

	private string GetDynamicDescription(bool isUpgrade)
	{
		string key = null;

		if (isUpgrade)
			key = "Skill_Upgrade_" + name.Replace("(Clone)", String.Empty);
		else
		{
			// The bestiary panel uses monster-specific keys; "(Clone)" is stripped so instances
			// map to the same key as their prefab.
			key = (ScreenHelper.Instance.CurrentPanelState != PanelStates.Bestiary 
				? "Skill_" : "Skill_Monster_") + name.Replace("(Clone)", String.Empty);
		}

		StringBuilder r = new StringBuilder(Language.Get(key, "Skills"));


		//now replace callbacks. We have to replace "mine" for everything and the 
		// small subset of the big set of skills with the word cb.

		ReplaceTags(r, isUpgrade);

		foreach (var cb in callbackSkills)
		{
			Skill skill = cb.GetComponent<Skill>();
			// Linked skills briefly take this level and caster so that their values compute. They
			// are then set to level 0 and no caster, whatever they held before.
			skill.level = level;
			skill.caster = caster;
			skill.ReplaceTags(r, isUpgrade, true);
			skill.level = 0;
			skill.caster = null;
		}

		if (passiveCallBackSkill != null)
		{
            passiveCallBackSkill.level = level;
            passiveCallBackSkill.caster = caster;
            passiveCallBackSkill.ReplaceTags(r, isUpgrade, true);
			passiveCallBackSkill.level = 0;
            passiveCallBackSkill.caster = null;
		}

		if (prefiredSkill != null)
		{
            prefiredSkill.level = level;
            prefiredSkill.caster = caster;
            prefiredSkill.ReplaceTags(r, isUpgrade, true);
            prefiredSkill.level = 0;
            prefiredSkill.caster = null;
        }

		return r.ToString();
	}

	/// <summary>
	/// Replaces the tag with value.
	/// </summary>
	/// <param name="r">r</param>
	/// <param name="p1">tag, expected with []</param>
	/// <param name="p2">value</param>
	/// <param name="ignoreValueColor">ignoreValueColor</param>
	private void ReplaceTagWithValue(StringBuilder r, string p1, string p2, bool ignoreValueColor = false)
	{
		if (!ignoreValueColor)
		{
			// Wraps the value in NGUI-style color markup unless ignoreValueColor is set.
			r.Replace(p1, "[30ffa1]" + p2 + "[-]");
		}
		else
		{
			r.Replace(p1, p2);
		}
	}
	
	private string GetConditionDD()
	{
		string result = String.Empty;
		// Returns the localized condition name, or an empty string when there is no condition.
		if (condition != null)
		{
			result += Language.Get("Condition_" + condition.condition + "_Name");
		}
		
		return result;
	}

	/// <summary>
	/// Returns a description of the supposed damage to happen.
	/// </summary>
	/// <returns></returns>
	private string DynamicDescriptionDamage()
	{
		//This is: AttackMin, AttackMax
		//minDamage, maxDamage
		int minDamage = 0;
		int maxDamage = 0;
		// Direct damage shows its spread plus the caster's spell bonus. Attack skills compute
		// (AttackMin + AttackStats) × (1 + ExtraAttack) × AttackBonus. For example, (10 + 2) × 2 ×
		// 1.5 gives 36.
		if (Damage > 0)
		{
			minDamage = this.minDamage + caster.SpellDamageBonus;
			maxDamage = this.maxDamage + caster.SpellDamageBonus;
		}
        else if (performAttack)
		{
		    float attackMin = caster.AttackMin + AttackStats;
			attackMin += attackMin * ExtraAttack;
			attackMin *= AttackBonus;
					
			minDamage = Mathf.RoundToInt(attackMin);
			
			float attackMax = caster.AttackMax + AttackStats;
			attackMax += attackMax * ExtraAttack;
			attackMax *= AttackBonus;

			maxDamage = Mathf.RoundToInt(attackMax);
		}
		string result = null;
		// Equal bounds show one number, and bounds that are both zero give empty text.
		string minmax = minDamage.ToString();
		if (minDamage != maxDamage)
		    minmax += "-" + maxDamage;
		    
		
		
		if (minDamage == 0 && maxDamage == 0)
			result = String.Empty;
		else
			result = Language.GetWithParams("ChooseTarget_Damage", "Interface", minmax);

        return result;
	}

    #endregion

    public void CreatePermanentVisualEffect()
	{
		// Creates the effect only once and only when a caster exists.
		if (_effectGO == null && caster != null)
			_effectGO = caster.CreateEffect(effect, false);
	}

	public void RemovePermanentVisualEffect()
	{
		if(_effectGO != null)
			Destroy(_effectGO);
	}

	private void OnDestroy()
	{
		// Permanent effects live outside this object's hierarchy, so they are destroyed along with
		// the skill.
		if (PermanentEffect && _effectGO != null)
			Destroy(_effectGO);
	}

	#region Children

	[Serializable]
	public class ChildSkill
	{
		public SkillsEnum skill;
		/// <summary>
		/// Holds one value per level starting at level 1; PerLevel reads index Level - 1.
		/// </summary>
		public float[] skillLevelValues = new float[15];
	}

	[Serializable]
	public class PassiveBonus
	{
		/// <summary>
		/// Read by GetSkillValue for the matching passive types.
		/// </summary>
		public float extraPotionEffect;
		public float lessBlacksmithCost;
		public float lessCraftingTime;
		public float lessResurectCost;
		public float lessPlayerCost;
		public float lessShopCost;
		public float BestiaryXpBonus;
		public int ShopLevelBonus;
	}

	#endregion

	/// <summary>
	/// Set by PlayEffectAt and cleared at the start of each UseSkill.
	/// </summary>
	private bool _effectPlayed;
	/// <summary>
	/// Set per target in ApplyEffectOnTarget and read by AttackTarget and DealDamage for that same
	/// target.
	/// </summary>
	private bool superEffective;
	#endregion
}
