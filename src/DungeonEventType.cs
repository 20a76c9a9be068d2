/// <summary>
/// The kind of an event in a dungeon room. Saved as an int (SaveData.DungeonEvent.dungeonEventType).
/// </summary>
public enum DungeonEventType
{
	Battle,
	Trap,
	Treasure,
	Option,
	MultilineOption,
	Roll,
	RandomRoll,
	ChangeFloor
}
