/*
 * Plain data holders for a dungeon. Rooms link to nearby rooms, keep a list of events along with a
 * current event and its index, own grid cells, and record where their map icon and door appear and
 * whether each is rotated. A floor groups its rooms with unique items, the ids of visited rooms
 * and a two-dimensional cell grid.
 */
using System.Collections.Generic;
using UnityEngine;
using SaveData;

public class DungeonRoom
{
    public int roomId = 0;
    public int roomSize = 0;
    public string background;
    public bool isEntrance = false;
    public int roomType = 0;
    public List<DungeonRoom> nearbyRooms = null;
    public List<DungeonEvent> dungeonEvents = null;

    public bool HasEvents
    {
        get
        {
            return dungeonEvents != null && dungeonEvents.Count > 0;
        }
    }

    public DungeonEvent currentEvent = null;
    public int currentEventIndex = 0;
    public List<Cell> openNearbyNeigbours = null;
    public bool HasSubEvents
    {
        get
        {
            // Sub-events are the nested events of the current event only.
            return currentEvent != null && currentEvent.dungeonEvents != null && currentEvent.dungeonEvents.Count > 0;
        }
    }
    
    public List<Cell> ownCells = null;
    
    public Vector2 iconPos;
    public string spritename;
    public string childspritename;
    public bool rotateIcon = false;

    public Vector2 doorIcon;
    public bool showdoor = false;
    public bool rotateDoor = false;
}

[System.Serializable]
public class DungeonFloor
{
    public int floorIndex;
    public List<Item> uniqueItems = null;
    public List<DungeonRoom> rooms = null;
    public List<int> visitedRooms = new List<int>();
    public int[,] _cells = null;
}
