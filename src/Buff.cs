/*
 * Carries stat modifiers from a skill or an item onto a Character as a child GameObject. Create
 * makes the child under the target, adds the component and calls Setup, which copies the source's
 * values. Activate registers the buff through AddBuff and grants its hp and mp once. UpdateBuff
 * runs once per round: it adds damage, heal and mana to the target's accumulators and counts the
 * timer down to Deactivate. Deactivate clamps hp and mp, unregisters the buff, releases the visual
 * effect and destroys the object. GetBonus lets callers read any modifier through SkillsEnum, and
 * operator + merges two buffs.
 */
using System;
using UnityEngine;

public class Buff : MonoBehaviour
{
	/// <summary>
	/// Chooses how the buff ends. In UpdateBuff only none makes the timer count down to Deactivate;
	/// every other value leaves the timer untouched there.
	/// </summary>
	public enum DeactivateCondition
	{
		none,
		waitForHeal,
		waitForPhysicalDamage,
		never,
		waitForAnyDamage,
		damageDepletesValue,
		noConditions,
		/// <summary>
		/// DeActivates next turn of caster.
		/// </summary>
		casterNextTurn
	};

	public Character target;
	/// <summary>
	/// Remaining rounds, decremented once per UpdateBuff; Deactivate runs when it reaches zero or
	/// below, but only under DeactivateCondition.none.
	/// </summary>
	public int timer;
	/// <summary>
	/// Per-round amount added to the target's acuDamage in UpdateBuff; zero or negative values are
	/// skipped.
	/// </summary>
	public int damage;
	public int attack;
	public int heal;
	public int recoverMana;
	/// <summary>
	/// Granted once as a heal in Activate when positive; when positive, Deactivate then clamps
	/// hpTarget to maxHP.
	/// </summary>
	public int hp;
	public int mp;
	public int sp;
	public float hpSteal;
	public float mpSteal;
	public int initiative;
	public int aggro;
	public int critical;
	public int damagePerformAttack;
	public float hpPercentage;
	public float mpPercentage;

	public int extraSkillDuration;

	public float attackbonusPercentage;
	public float healbonusPercentage;

	public int burnRollBonus;
	public int bodyRollBonus;
	public int mindRollBonus;
	public int sensesRollBonus;

	public int body;
	public int senses;
	public int mind;

	public int damageResistance;

	public string audioEffect;

	public GameObject effect;
	/// <summary>
	/// Source skill, set only by the skill Setup; it stays null for buffs built from an item, so
	/// Activate passes false for stacking.
	/// </summary>
	private Skill _skill;


	public DeactivateCondition deactivateCondition;

	public Skill Skill { get { return _skill; } }

	public static Buff Create(Skill skill, Character target)
	{
		GameObject go = new GameObject("buff-" + skill.name);
		go.transform.parent = target.transform;
		Buff newBuff = go.AddComponent<Buff>();
		newBuff.Setup(skill, target);

		return newBuff;
	}

	public static Buff Create(Item item, Character target)
	{
		GameObject go = new GameObject("buff-" + item.name);
		go.transform.parent = target.transform;
		Buff newBuff = go.AddComponent<Buff>();
		newBuff.Setup(item, target);

		return newBuff;
	}

	/// <summary>
	/// Maps a SkillsEnum value to the matching field, widened to float; RollBonus defers to
	/// GetRollBonus with the roll argument, and unlisted values give 0. Lucky reads sp, and Attack
	/// reads attackbonusPercentage while AttackStat reads attack.
	/// </summary>
	public float GetBonus(SkillsEnum skill, Condition.AttributeRollType roll = Condition.AttributeRollType.None)
	{
		switch (skill)
		{
			case SkillsEnum.Damage:
				return damage;

			case SkillsEnum.AttackStat:
				return attack;

			case SkillsEnum.Heal:
				return heal;

			case SkillsEnum.ManaRecover:
				return recoverMana;

			case SkillsEnum.Hp:
				return hp;

			case SkillsEnum.Mp:
				return mp;

			case SkillsEnum.Lucky:
				return sp;

			case SkillsEnum.HpSteal:
				return  hpSteal;
				
			case SkillsEnum.MpSteal:
				return  mpSteal;

			case SkillsEnum.Initiative:
				return initiative;

			case SkillsEnum.Aggro:
				return aggro;

			case SkillsEnum.Critical:
				return critical;

			case SkillsEnum.Duration:
				return extraSkillDuration;

			case SkillsEnum.Attack:
				return attackbonusPercentage;

			case SkillsEnum.RollBonus:
				return GetRollBonus(roll);

			case SkillsEnum.Body:
				return body;
			case SkillsEnum.Senses:
				return senses;
			case SkillsEnum.Mind:
				return mind;
			case SkillsEnum.DamageResistance:
				return damageResistance;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Only Body, Mind and Senses have roll bonuses here; None and any other type give 0.
	/// </summary>
	public int GetRollBonus(Condition.AttributeRollType type)
	{
		switch (type)
		{
			case Condition.AttributeRollType.Body:
				return bodyRollBonus;
			case Condition.AttributeRollType.Mind:
				return mindRollBonus;
			case Condition.AttributeRollType.Senses:
				return sensesRollBonus;
			default:
				return 0;
		}


	}

	/// <summary>
	/// Only Aggro is writable; the value is truncated toward zero, so 2.9 becomes 2, and every
	/// other enum value is ignored.
	/// </summary>
	public void SetBonus(SkillsEnum skill, float value)
	{
		switch (skill)
		{
			case SkillsEnum.Aggro:
                aggro = (int)value;
				break;
		}

	}

	public void Setup(Skill skill, Character target)
	{
		_skill = skill;

		audioEffect = skill.buffAudioEffect;

		// Duration is extended by the caster's passive bonus, not the target's.
		timer = skill.Duration + skill.caster.PassiveExtraSkillDuration();
		// Integer Random.Range excludes the upper bound, so minDamage 2 and maxDamage 5 roll 2, 3
		// or 4, fixed once for the buff's whole life.
		damage = UnityEngine.Random.Range(skill.minDamage, skill.maxDamage);
		attack = skill.AttackStats;
		hp = skill.Hp;
		mp = skill.Mp;
		initiative = skill.Initiative;
		aggro = skill.Aggro;
		heal = skill.Heal;
		recoverMana = skill.RecoverMana;
		critical = skill.Critical;
		mpSteal = skill.MpSteal;
		hpSteal = skill.HpSteal;

		body = skill.Body;
		senses = skill.Senses;
		mind = skill.Mind;

		damageResistance = skill.ResistDamage;

		deactivateCondition = skill.buffDeactivateCondition;

		this.target = target;
	}

	public void Setup(Item item, Character target)
	{
		audioEffect = "";

		// Each item value is scaled by 1 plus the target's passive potion bonus and rounded, so
		// Duration 4 with a bonus of 0.25 gives 5 rounds; the steal and percentage values stay
		// unrounded floats.
		timer = Mathf.RoundToInt(item.Duration * (1 + target.PassiveExtraPotionEffect()));
		attack = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.Damage) * (1 + target.PassiveExtraPotionEffect()));
		hp = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.ExtraHP) * (1 + target.PassiveExtraPotionEffect()));
		mp = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.ExtraMp) * (1 + target.PassiveExtraPotionEffect()));
		aggro = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.Threat) * (1 + target.PassiveExtraPotionEffect()));
		heal = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.Heal) * (1 + target.PassiveExtraPotionEffect()));
		recoverMana = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.RecoverMana) * (1 + target.PassiveExtraPotionEffect()));
		critical = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.Critical) * (1 + target.PassiveExtraPotionEffect()));
		mpSteal = item.GetFloatAttribute(ItemAttributeType.MpSteal) * (1 + target.PassiveExtraPotionEffect());
		hpSteal = item.GetFloatAttribute(ItemAttributeType.HpSteal) * (1 + target.PassiveExtraPotionEffect());
		hpPercentage = item.GetFloatAttribute(ItemAttributeType.ExtraHpPercentage) * (1 + target.PassiveExtraPotionEffect());
		mpPercentage = item.GetFloatAttribute(ItemAttributeType.ExtraMpPercentage) * (1 + target.PassiveExtraPotionEffect());
		
		body = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.Body) * (1 + target.PassiveExtraPotionEffect()));
		senses = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.Senses) * (1 + target.PassiveExtraPotionEffect()));
		mind = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.Mind) * (1 + target.PassiveExtraPotionEffect()));

		damageResistance = Mathf.RoundToInt(item.GetIntAttribute(ItemAttributeType.ResistDamage) * (1 + target.PassiveExtraPotionEffect()));

		this.target = target;
	}

	/// <summary>
	/// Activate the specified target and effect.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="effect">Effect.</param>
	public void Activate(Character target, GameObject effect)
	{
		this.target = target;
		this.effect = effect;

		// Registers with the target before the immediate hp and mp grants; stacking is allowed
		// only when the source skill says so.
		target.AddBuff(this, _skill != null ? _skill.CanStack : false);

		if (hp > 0)
		{
			target.Heal(hp);
		}
		if (mp > 0)
		{
			target.RecoverMana(mp);
		}
	}

	/// <summary>
	/// Updates the buff by one round.
	/// </summary>
	public void UpdateBuff()
	{
		// Plays the skill's sound each round; item buffs set an empty string here, so they stay
		// silent.
		if (audioEffect.Length > 0)
		{
			MediaLibrary.Instance.PlayAudio(audioEffect, 0.0f);
		}


		// Amounts are only accumulated into the target's acu fields; nothing in this method
		// applies them.
		if (damage > 0)
		{
			target.acuDamage += damage;
		}

		if (heal > 0)
		{
			target.acuHeal += heal;
		}
		if (recoverMana > 0)
		{
			target.acuRecoverMana += recoverMana;
		}
		if (damagePerformAttack > 0)
		{
			target.acuDamage += damagePerformAttack;
		}

		if (deactivateCondition == DeactivateCondition.none)
		{
			timer--;
			if (timer <= 0)
			{
				Deactivate();
			}
		}
	}

	/// <summary>
	/// Deactivate this instance buff.
	/// </summary>
	public void Deactivate()
	{
		if (hp > 0)
		{
			// Clamps hpTarget to maxHP so a surplus from the activation heal is not left above the
			// maximum; mp is treated the same way below.
			target.hpTarget = Mathf.Min(target.hpTarget, target.maxHP);
		}
		if (mp > 0)
		{
			target.mpTarget = Mathf.Min(target.mpTarget, target.maxMP);
		}
		if (target != null && target.buffs != null)
		{
			target.RemoveBuff(this);
		}
		if (effect != null)
		{
			effect.GetComponent<Effect>().MarkedAsCanDestroy = true;
		}
		// Unity's overloaded comparison reports a destroyed component as null, so this skips a
		// second Destroy.
		if (this != null)
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Adds the specified buff to the current buff.
	/// </summary>
	/// <param name="current">Current.</param>
	/// <param name="addition">Addition.</param>
	public static Buff operator +(Buff current, Buff addition)
	{
		// Mutates and returns current rather than building a new Buff; timer, target, effect,
		// audio, source skill and deactivateCondition keep current's values.
		current.aggro += addition.aggro;
		current.attack += addition.attack;
		current.damage += addition.damage;
		current.heal += addition.heal;
		current.recoverMana += addition.recoverMana;
		current.hp += addition.hp;
		current.mp += addition.mp;
		current.sp += addition.sp;
		current.hpSteal += addition.hpSteal;
		current.mpSteal += addition.mpSteal;
		current.initiative += addition.initiative;
		current.critical += addition.critical;
		current.damagePerformAttack += addition.damagePerformAttack;
		current.hpPercentage += addition.hpPercentage;
		current.mpPercentage += addition.mpPercentage;
		current.extraSkillDuration += addition.extraSkillDuration;
		current.attackbonusPercentage += addition.attackbonusPercentage;
		current.healbonusPercentage += addition.healbonusPercentage;
		current.burnRollBonus += addition.burnRollBonus;
		current.bodyRollBonus += addition.bodyRollBonus;
		current.mindRollBonus += addition.mindRollBonus;
		current.sensesRollBonus += addition.sensesRollBonus;
		current.body += addition.body;
		current.senses += addition.senses;
		current.mind += addition.mind;
		current.damageResistance += addition.damageResistance;
		return current;
	}
}
