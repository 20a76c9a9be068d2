/// <summary>
/// Where a dungeon event came from, so that a loaded dungeon can make it again. Saved as an int
/// (SaveData.DungeonEvent.source). DEC: DungeonEventsContainer's lists; EndEvents: a floor's end event;
/// Generated (the default): made by the dungeon (floor changes; a lower floor's entrance event sets
/// no source); Quest: the current quest's events.
/// </summary>
public enum DRESource
{
	Generated,
	DEC,
	EndEvents,
	Quest
}
