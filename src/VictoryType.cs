/// <summary>
/// What was won; it picks the title of the victory screen.
/// </summary>
public enum VictoryType
{
	Battle,
	Quest,
	SecretEncounter,
	Treasure
}
