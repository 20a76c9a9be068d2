/// <summary>
/// Where a dungeon event came from, so that a loaded dungeon can make it again. Saved as an int
/// (SaveData.DungeonEvent.source). DEC: DungeonEventsContainer's lists; EndEvents: a floor's end event;
/// Generated: made by the dungeon (floor changes); Quest: the current quest's events.
/// </summary>
public enum DRESource
{
	DEC,
	EndEvents,
	Generated,
	Quest
}
