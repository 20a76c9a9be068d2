/// <summary>
/// Whom a skill is aimed at.
/// </summary>
public enum SkillTargetType
{
	TargetSelf,
	TargetEnemy,
	TargetEnemies,
	TargetParty,
	TargetOthers
}
