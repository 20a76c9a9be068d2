/// <summary>
/// The kind of one step (sub-encounter) of a secret encounter.
/// </summary>
public enum SecretEncounterType
{
	Battle,
	AttributeRoll,
	Treasure,
	Riddle,
	Jackpot,
	Dungeon,
	Options
}
