/// <summary>
/// The kind of an event in a dungeon room. Saved as an int (SaveData.DungeonEvent.dungeonEventType).
/// A room plays its events in this order (Dungeon sorts them by type), so traps come before the
/// battle that their conditions carry into. A plain narration event keeps the default, RandomRoll:
/// it is taken back from the container's events on loading and is not stacked as a battle.
/// </summary>
public enum DungeonEventType
{
	RandomRoll,
	Trap,
	Battle,
	Treasure,
	Option,
	MultilineOption,
	Roll,
	ChangeFloor
}
