/// <summary>
/// The kind of a step of a dungeon event (DungeonSubEvent).
/// </summary>
public enum DungeonSubEventType
{
	DungeonEvent,
	Battle,
	Trap,
	Treasure,
	EndRoom
}
