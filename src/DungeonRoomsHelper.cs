using System.Collections.Generic;

/// <summary>
/// helper for dungeon randomization.
/// </summary>
public class DungeonRoomsHelper
{
    public string dungeonName;
    public List<DungeonRoom> dungeonRooms;
    public List<int> eventRooms;
    public List<int> visitedRooms;
    public int currentRoom;
}
