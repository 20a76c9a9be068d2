/// <summary>
/// The kind of a quest, which decides how its objective is met.
/// </summary>
public enum QuestType
{
	Collect,
	Travel,
	Dungeon,
	Option,
	Waves,
	CutScene,
	Deliver,
	Bribe,
	Craft,
	Battle,
	Locate,
	Hunt,
	Escort,
	Slay,
	Rescue,
	Credits
}
