/*
 * Makes a summoned monster fight for a player character. Setup links it to the caster, copies
 * level and damage from the summon skill, heals it and places it above the caster. Its attribute
 * totals gain bonuses from its level, its attack hops up, dashes to a random other monster and
 * returns, and it destroys its GameObject once the base death routine finishes. Start makes it
 * flicker into view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerSummon : MonsterCharacter
{
	public int Damage { get; private set; }
	public int DamageTreshold { get; private set; }

	[SerializeField] string _attackAudio = "character-attack";
	[SerializeField] int _gainBodyEveryNthLevel = 1;
	[SerializeField] int _gainSensesEveryNthLevel = 1;
	[SerializeField] int _gainMindEveryNthLevel = 1;

	PlayerCharacter _master;

	/// <summary>
	/// Integer division gives one bonus point per full step, so Level 7 with a step of 2 gives 3.
	/// Each step field must stay at least 1, or these getters throw.
	/// </summary>
	public int BodyLevelBonus { get { return Level / _gainBodyEveryNthLevel; } }
	public int SensesLevelBonus { get { return Level / _gainSensesEveryNthLevel; } }
	public int MindLevelBonus { get { return Level / _gainMindEveryNthLevel; } }

	public override int bodytotal { get { return base.bodytotal + BodyLevelBonus; } }
	public override int mindtotal { get { return base.mindtotal + MindLevelBonus; } }
	public override int sensestotal { get { return base.sensestotal + SensesLevelBonus; } }

	public override IEnumerator Die()
	{
		yield return base.Die();
		Destroy(gameObject);
	}
	
	/// <summary> Basically a second custom constructor after the Summon skill has been cast </summary>
	public void Setup(Skill summonSkill)
	{
		_master = summonSkill.caster as PlayerCharacter;
		_master.RegisterSummon(this);
		
		InitializeMonster();
		// Level is set after InitializeMonster and before FullHeal, so the heal runs at the
		// summon's final level.
		Level = summonSkill.Level;
		FullHeal();

		Damage = summonSkill.SummonDamage;
		DamageTreshold = summonSkill.SummonDamageThreshold;

		transform.SetParentKeepingLocalScale(_master.transform.parent);
		// The summon shares the caster's parent and is placed two sprite heights above the caster
		// in that parent's local space.
		transform.localPosition = _master.transform.localPosition + Vector3.up * Sprite.height * 2;
	}
	
	/// <summary>
	/// Runs one attack: four-times animation speed, a 10-unit hop, a frozen first frame during a
	/// 0.25 s dash to the target, then damage, and a 0.3 s return to the start position at idle
	/// speed. If no target is found, nothing moves.
	/// </summary>
	public IEnumerator AttackRandomTarget()
	{
		List<Character> targets = GameManager.Instance.monsterManager.GetAllMonsters();
		targets.Remove(this); // avoid targeting myself
		var target = targets.GetRandomItem();
		if (target == null)
			yield break;

		var startPosition = transform.localPosition;
		float delay = DelayManager.Instance.MonsterAttackDelay;

		uisa.framesPerSecond = idleFramerate * 4;
		TweenPosition.Begin(gameObject, delay, transform.localPosition + Vector3.up * 10);
		yield return new WaitForSeconds(delay);
		uisa.enabled = false;
		uis.spriteName = SpriteName + "01";
		
		Vector3 targetPosition = target.transform.position;
		
		// Shift target position higher for dragons
		if (target.isDragon)
			targetPosition = target.transform.TransformPoint(new Vector3(0, 100));
		
		// The final true makes this tween use world space, because targetPosition comes from world
		// coordinates, while the other tweens here use local positions.
		TweenPosition.Begin(gameObject, 0.25f, targetPosition, true);
		
		yield return new WaitForSeconds(0.25f);
		
		uisa.enabled = true;
		uisa.ResetToBeginning();
		uisa.framesPerSecond = idleFramerate * 4;
		
		yield return new WaitForSeconds(delay);
		
		MediaLibrary.Instance.PlayAudio(_attackAudio);
		
		target.ApplyDamage(Damage, "punch", true, false);
		
		yield return new WaitForSeconds(0.25f);
		
		uisa.enabled = false;
		uis.spriteName = SpriteName + "01";
		TweenPosition.Begin(gameObject, 0.3f, startPosition);
		yield return new WaitForSeconds(0.3f);
		
		uisa.enabled = true;
		uisa.framesPerSecond = idleFramerate;
	}

	/// <summary>
	/// While confused, the base targeting is used with no skill. Otherwise the summon picks an
	/// enemy monster, and only when no more than one monster is alive does it fall back to a random
	/// living player.
	/// </summary>
	protected override Character GetRandomTarget(Skill skill = null)
	{
		if (HasCondition(Condition.ConditionType.Confusion))
			return base.GetRandomTarget(null);

		MonsterManager mm = GameManager.Instance.monsterManager;
		// With more than one monster alive, the do-while loop repeats until the random pick is not
		// this summon.
		bool monstersAlive = mm.MonstersAlive > 1;

		if (monstersAlive)
		{
			Character target = null;
			do
			{
				target = mm.GetRandomAliveMonster();
			}
			while (target == this); // avoid targeting myself

			return target;
		}

		return GameManager.Instance.GetAlivePlayers()[Random.Range(0, GameManager.Instance.GetAlivePlayers().Count)];
	}

	/// <summary>
	/// Sets idle animation settings, then toggles every child sprite off for 0.05 s and back on six
	/// times. The visible gap grows as 0.05 × i, from 0 s up to 0.25 s. The null checks skip
	/// sprites destroyed during the waits.
	/// </summary>
	public IEnumerator Reveal()
	{
		uisa.namePrefix = SpriteName;
		uisa.framesPerSecond = idleFramerate;

		var sprites = new List<UISprite>();
		sprites.AddRange(GetComponentsInChildren<UISprite>());

		for (int i = 0; i < 6; i++)
		{
			sprites.ForEach(obj => { if (obj != null) obj.enabled = false; });

			yield return new WaitForSeconds(0.05f);
			
			sprites.ForEach(obj => { if (obj != null) obj.enabled = true; });
			
			yield return new WaitForSeconds(0.05f * i);
		}

		sprites.ForEach(obj => { if (obj != null) obj.enabled = true; });
	}
	
	void Start()
	{
		StartCoroutine(Reveal());
	}
}
