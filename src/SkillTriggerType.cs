/// <summary>
/// When a skill acts: chosen by the player (SelectTarget, RandomTarget) or passive, on a trigger.
/// </summary>
public enum SkillTriggerType
{
	SelectTarget,
	RandomTarget,
	PassiveAlwaysOn,
	TriggerByCallback,
	TriggerOnCritical,
	TriggerOnDealingDamage,
	TriggerOnAttack,
	TriggerAfterResistedRoll,
	TriggerOnCover,
	TriggerOnReceivingDamage,
	TriggerOnDamageReceived,
	TriggerEveryTurn,
	TriggerOnCondition,
	TriggerOnSpendMana,
	TriggerOnOutOfHealth,
	TriggerOnOverSpendOfMana,
	TriggerOnBeingAttacked,
	TriggerStartOfBattle,
	TriggerAfterTurn,
	TriggerOnDeath
}
