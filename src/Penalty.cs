/// <summary>
/// What a failed sub-encounter of a secret encounter costs the party.
/// </summary>
public enum Penalty
{
	Damage,
	DamageMP,
	LoseGold
}
