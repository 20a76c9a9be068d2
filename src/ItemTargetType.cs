/// <summary>
/// Whom a usable item is used on.
/// </summary>
public enum ItemTargetType
{
	NoTarget,
	TargetSelf,
	TargetEnemies
}
