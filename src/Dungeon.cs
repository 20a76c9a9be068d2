/*
 * Builds and runs a multi-floor dungeon. Start first sets up one end-event slot per floor: quest
 * end events for quest dungeons, or a boss battle on the last floor. It then either restores a
 * saved layout or grows each floor on a square cell grid from 2x2, two-cell and one-cell rooms,
 * with an end room, a ladder room and randomly rolled traps, battles, events and treasures.
 * Entering a room starts the EnterRoom, MoveToNextEvent and ChatEnded coroutines, which play the
 * room's events in order and save when the room is cleared. A room's roomType is the slot of its
 * next event, and 5 marks it cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class Dungeon : Place
{
    #region Inspector Variables

    /// <summary>
    /// Added once per floor in Level. For example, a base level of 5, a modifier of 2 and
    /// floorIndex 3 give 5 + 2*3 = 11, before the New Game Plus bonus.
    /// </summary>
    public int levelModifier; // default level modifier per floor.
    public Quest DungeonQuest;
    public List<DungeonFloor> floors;

    /// <summary>
    /// Used only in FloorText, so the first floor can be shown under a number other than 1.
    /// </summary>
    public int startingFloor = 1;

    /// <summary>
    /// The four probabilities are cumulative thresholds on a 0-99 roll in GetRandomEvents. If they
    /// add up to less than 100, the rest of the range leaves that event slot empty.
    /// </summary>
    [Range(0, 100)]
    public int trapsProbability = 20;
    [Range(0, 100)]
    public int battlesProbability = 20;
    [Range(0, 100)]
    public int eventsProbability = 20;
    [Range(0, 100)]
    public int treasuresProbability = 20;

    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public string dungeonMap;
    /// <summary>
    /// Sets every room budget for a floor: medium = 2b+1, small = 3b+2, and the grid side is twice
    /// their sum. For example, b = 2 gives 5 medium and 8 small rooms on a 30x30 grid.
    /// </summary>
    public int bigRooms;

    /// <summary>
    /// Indexed by floorIndex. A floor with no entry, or with an empty list, falls back to the
    /// place's own monsters in GetMonsters.
    /// </summary>
    public List<DungeonEnemies> monsterByDungeonFloor = new List<DungeonEnemies>();

    /// <summary>
    /// Number of floors to generate. It is also the length of the per-floor slot lists in endEvents
    /// and _questEndEvents.
    /// </summary>
    public int floorCount;
    public List<string> backgrounds;

    /// <summary>
    /// Restored from the save and set by the ShowMap reward.
    /// </summary>
    public bool showMap = true;

    public float powerlevelModifier = 0;

    /// <summary>
    /// When true, HasTrap shows a "trap removed" chat instead of rolling and dealing damage. The
    /// RemoveTraps reward sets it and the save keeps it.
    /// </summary>
    public bool trapsRemoved = false;

    public string graphicsSetName;

    // Dungeon end events.
    public List<DungeonEvent> endEvents;

    /// <summary>
    /// Per-floor quest end events, indexed by floor. Allocated only when Start runs for a quest
    /// dungeon. Slots stay null for floors that have no matching end event.
    /// </summary>
    private List<DungeonEvent> _questEndEvents;
    /// <summary>
    /// If not empty, Start builds a battle end event for the last floor that spawns all of these
    /// characters by name.
    /// </summary>
    public List<Character> dungeonBoss;

    #endregion
    #region Private Variables

    /// <summary>
    /// Size codes still in budget: 0 = big, 1 = medium, 2 = small. The growth loop in CreateRooms
    /// runs until this list is empty, and UpdateAvailableSizes rebuilds it after each placement.
    /// </summary>
    private List<int> _availabeSizes = new List<int>();
    /// <summary>
    /// Scratch state for FindPath and FindPathList. Because it is shared, those two methods are not
    /// reentrant.
    /// </summary>
    private List<int> _roomChecked = new List<int>();
    private List<int> _path = new List<int>();

    /// <summary>
    /// One entry per trap sprung during the current room visit. EnterRoom clears it. HaveBattle
    /// turns each entry into conditions on the players who failed that trap's roll.
    /// </summary>
    private List<BattleCondition> _battleEffects = new List<BattleCondition>();

    /// <summary>
    /// Backing field for AllowMasterMenu. Write through the property so MasterManager stays in
    /// step.
    /// </summary>
    private bool _allowMasterMenu = true;

    /// <summary>
    /// Set by Exit. ChatEnded checks it after an event resolves so it stops moving on to further
    /// events.
    /// </summary>
    private bool _exit;

    /// <summary>
    /// Remaining room budget for each size on the floor being generated. Each one goes down only
    /// when a room of that size is actually placed.
    /// </summary>
    private int _mediumrooms;
    private int _smallrooms;
    private int _bigrooms;

    /// <summary>
    /// Makes sure StatsCenter.StartedDungeon is reported only once. Loading a saved dungeon also
    /// sets it, so a resumed run is not counted again.
    /// </summary>
    private bool _dungeonStarted;
    /// <summary>
    /// Passed to StatsCenter.EndedDungeon in OnDisable.
    /// </summary>
    private bool _dungeonVictory;

    #endregion

    #region Custom Variables

    /// <summary>
    /// Index into currentFloor.rooms. Generation gives each room a roomId equal to its position in
    /// that list, so the code uses ids and indices interchangeably.
    /// </summary>
    public int roomIndex { get; set; }
    /// <summary>
    /// Room that the last GoToRoom left. A lost battle sends the party back here.
    /// </summary>
    public int previousRoom { get; set; }
    public int floorIndex { get; set; }

    /// <summary>
    /// Written by the SetSuccess callback from the dice screen and read right after the roll in the
    /// Roll case of ChatEnded.
    /// </summary>
    private int _rollsuccesses = -1;

    /// <summary>
    /// Copies of the container's chat pools, refilled after generation or loading. _emptyRoomChat
    /// is used for rooms without events, and _nextEventChat is played between two events in the
    /// same room.
    /// </summary>
    private List<Chat> _emptyRoomChat;
    private List<Chat> _nextEventChat;

    /// <summary>
    /// Sub-event picked for the current event. When null, ChatEnded is still at the event level and
    /// must choose one. After the sub-event and its reward have run, it is reset to null.
    /// </summary>
    private DungeonSubEvent _currentTempEvent;

    /// <summary>
    /// Set right after a floor change and cleared by the next GoToRoom. While it is set, a
    /// ChangeFloor event that reaches ChatEnded does nothing.
    /// </summary>
    private bool _justChangedFloor = false;

    public DungeonRoom currentRoom
    {
        get
        {
            // Returns null instead of throwing while floors are being built or when the index is
            // out of range.
            if (currentFloor != null && currentFloor.rooms != null && roomIndex >= 0 && roomIndex < currentFloor.rooms.Count)
            {
                return currentFloor.rooms[roomIndex];
            }
            return null;
        }
    }

    public DungeonFloor currentFloor
    {
        get
        {
            // Returns null if floors are not yet built or floorIndex is out of range.
            if (floors != null && floorIndex >= 0 && floorIndex < floors.Count)
            {
                return floors[floorIndex];
            }
            return null;
        }
    }

    public override int Level
    {
        get
        {
            // Each New Game Plus cycle adds 30. For example, base 5, modifier 2 on floor 1 with
            // one New Game Plus cycle gives 5 + 2 + 30 = 37.
            return level + (levelModifier * floorIndex) + (30 * SaveManager.Instance.CampaignSave.NewGamePlus);
        }
    }

    private bool AllowMasterMenu
    {
        get { return _allowMasterMenu; }
        // Every write also sets MasterManager's availability. HandleAvailableSetTo uses this value
        // to undo outside changes.
        set
        {
            _allowMasterMenu = value;
            MasterManager.Instance.IsAvailable = _allowMasterMenu;
        }
    }

    public string FloorText
    {
        get
        {
            string text = placeName;
            // The level suffix appears only for dungeons with more than one floor. For example,
            // floorIndex 1 with startingFloor 1 shows "Name - Level 2".
            if (floorCount > 1)
            {
                text += " - Level " + (floorIndex + startingFloor);
            }
            return text;
        }
    }

    /*************
     * IS_QUEST_DUNGEON 
     *************/
    public bool IsQuestDungeon
    {
        // True only while the current quest is a Dungeon quest and the party has reached its
        // destination. Start, loading and battle handling all branch on this.
        get
        {
            return GameManager.Instance.CurrentQuest != null
                && GameManager.Instance.CurrentQuest.questType == QuestType.Dungeon
                && GameManager.Instance.CurrentQuest.IsAtDestination;
        }
    }

    /*************
     * SHOW_ICON_PLACE 
     *************/
    public bool ShowDungeonIcon
    {
        // Shown when there is no linked quest, once that quest is completed, or while it is the
        // current quest. Quests are matched by QuestNameId.
        get
        {
            if (DungeonQuest == null)
            {
                return true;
            }
            else
            {
                //If the quest is compleated its not null.
                if (GameManager.Instance.IsQuestCompleted(DungeonQuest.QuestNameId()) || //Show it only in the corresponding quest and not before and after.
                    (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.QuestNameId() == DungeonQuest.QuestNameId()))
                {
                    return true;
                }

            }


            return false;
        }
    }

    #endregion

    /// <summary>
    /// Builds the monster pool for random encounters here. It uses the current floor's list or the
    /// place's list, skipping names that do not resolve. Hunt and Collect quest targets for this
    /// place are then added when not already present.
    /// </summary>
    public override List<Character> GetMonsters()
    {
        List<Character> monsterList = new List<Character>();

        // floorIndex selects the per-floor list. A missing or empty entry falls through to the
        // place-wide monsters.
        if (floorIndex < monsterByDungeonFloor.Count
            && monsterByDungeonFloor[floorIndex].monsters != null
            && monsterByDungeonFloor[floorIndex].monsters.Count > 0)
        {
            foreach (string m in monsterByDungeonFloor[floorIndex].monsters)
            {
                Character c = GameLibrary.Instance.GetMonster(m);
                if (c != null)
                {
                    monsterList.Add(c);
                }
            }
        }
        else
        {
            foreach (string m in monsters)
            {
                Character c = GameLibrary.Instance.GetMonster(m);
                if (c != null)
                {
                    monsterList.Add(c);
                }
            }
        }

        // For a Hunt quest, it adds either the named target or every monster listed as dropping
        // the quest item, depending on whatWhatInMonstersThatDrop.
        if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.questType == QuestType.Hunt && GameManager.Instance.CurrentQuest.where.name == this.name)
        {
            if (!GameManager.Instance.CurrentQuest.whatInMonstersThatDrop)
            {
                Character monster = GameLibrary.Instance.GetMonster(GameManager.Instance.CurrentQuest.what);
                if (!monsterList.Contains(monster))
                {
                    monsterList.Add(monster);
                }
            }
            else
            {
                foreach (string m in GameManager.Instance.CurrentQuest.monstersThatDrop)
                {
                    Character monster = GameLibrary.Instance.GetMonster(m);
                    if (!monsterList.Contains(monster))
                    {
                        monsterList.Add(monster);
                    }
                }
            }
        }


        // For a Collect quest, it always adds the monsters that drop the item.
        if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.questType == QuestType.Collect && GameManager.Instance.CurrentQuest.where.name == this.name)
        {
            for (int m = 0; m < GameManager.Instance.CurrentQuest.monstersThatDrop.Count; m++)
            {
                Character monster = GameLibrary.Instance.GetMonster(GameManager.Instance.CurrentQuest.monstersThatDrop[m]);
                if (!monsterList.Contains(monster))
                {
                    monsterList.Add(monster);
                }
            }
        }

        return monsterList;
    }

    /// <summary>
    /// Sets up the end events before generating or loading floors. Both AddEndEventToThisDungeon
    /// and the loader look up events in these lists by floor index.
    /// </summary>
    private void Start()
    {
        for (int i = 0; i < 5; i++)
        {
            GameManager.Instance.AddPlaceVisited(name);
        }

        // Starts each run with no pending trap conditions.
        _battleEffects = new List<BattleCondition>();

        if (endEvents == null)
        {
            endEvents = new List<DungeonEvent>();
        }

        // Quest dungeons fill one null slot per floor before CreateEndEventsForQuests, so it can
        // assign by index. Other dungeons get one slot per floor in endEvents, with only the last
        // floor holding a boss battle.
        if (IsQuestDungeon)
        {
            _questEndEvents = new List<DungeonEvent>();
            for (int i = 0; i < floorCount; i++)
            {
                _questEndEvents.Add(null);
            }
            CreateEndEventsForQuests();
        }
        else
        {
            // Adds one entry per floor, so endEvents[f] is floor f's end event, or null if it has
            // none.
            for (int i = 0; i < floorCount; i++)
            {
                // If boss is given and if this is the last floor.
                if (i == floorCount - 1 && dungeonBoss != null && dungeonBoss.Count > 0)
                {
                    // make new
                    DungeonEvent tempEvent = new DungeonEvent();
                    tempEvent.dungeonEventType = DungeonEventType.Battle;

                    DungeonSubEvent tempSubEvent = new DungeonSubEvent();
                    tempSubEvent.dungeonEventType = DungeonSubEventType.Battle;
                    // Builds a string such as "[Battle][BossA][BossB]". HaveBattle removes
                    // "[Battle]", splits on '[' and spawns each name.
                    tempSubEvent.eventAttribute1 = "[Battle]";

                    for (int j = 0; j < dungeonBoss.Count; j++)
                    {
                        tempSubEvent.eventAttribute1 += "[" + dungeonBoss[j].name + "]";
                    }

                    tempSubEvent.chats = new List<Chat>();
                    tempSubEvent.chats.Add(DungeonEventsContainer.Instance.bossbattleChats.GetRandomItem());

                    tempEvent.dungeonEvents.Add(tempSubEvent);
                    // DECID -1 is a placeholder. AddEndEventToThisDungeon changes it to the floor
                    // index, which is the value the save stores for EndEvents.
                    tempEvent.DECID = -1;
                    tempEvent.source = DRESource.EndEvents;

                    endEvents.Add(tempEvent);
                }
                else
                {
                    endEvents.Add(null);
                }
            }
        }

        // The screen is fetched up front because its visuals are rebuilt only after the floors
        // exist.
        DungeonScreen ds = ScreenHelper.Instance.GetScreen("Panel-Dungeon").GetComponent<DungeonScreen>();

        // A matching save restores the layout and re-enters the saved room. Otherwise new floors
        // are generated and the party starts in room 0, which on floor 0 is the first generated
        // room marked as the entrance.
        if (!LoadPreviousDungeon())
        {
            CreateFloors(floorCount);
            GoToRoom(0);
        }
        else
        {
            _dungeonStarted = true;
        }

        ds.CreateDungeonVisuals();
    }

    /// <summary>
    /// Reports the dungeon start to StatsCenter only the first time. Later calls just keep the flag
    /// set.
    /// </summary>
    public void DungeonScreenOpened()
    {
        if (!_dungeonStarted)
        {
            StatsCenter.StartedDungeon();
        }
        _dungeonStarted = true;
    }

    /// <summary>
    /// Rebuilds floors from SaveData. This runs only if the active place object is a dungeon and
    /// the saved dungeon has the same place name and the same quest status as now. Returns false if
    /// no restore happened.
    /// </summary>
    private bool LoadPreviousDungeon()
    {
        if (GameManager.Instance.placeGO.GetComponent<Dungeon>() != null)
        {
            SaveData.Dungeon dungeon = SaveManager.Instance.CampaignSave.CurrentDungeon;
            if (dungeon != null && dungeon.PlaceName == GameManager.Instance.Place && this.IsQuestDungeon == dungeon.IsQuestDungeon)
            {
                roomIndex = dungeon.RoomIndex;
                floorIndex = dungeon.FloorIndex;
                showMap = dungeon.ShowMap;
                trapsRemoved = dungeon.TrapRemoved;

                // Replaces whatever floors came from the Inspector with the saved floors.
                floors = new List<DungeonFloor>();

                foreach (SaveData.DungeonFloor dfloor in dungeon.Floors)
                {
                    DungeonFloor tempFloor = new DungeonFloor();
                    tempFloor.floorIndex = dfloor.floorIndex;
                    tempFloor.visitedRooms = dfloor.visitedRooms;
                    if (tempFloor.visitedRooms == null)
                    {
                        tempFloor.visitedRooms = new List<int>();
                    }
                    tempFloor.rooms = new List<DungeonRoom>();

                    // Create Cells
                    _bigrooms = bigRooms;
                    // Same budget formulas as CreateRooms, so the restored grid has the same size
                    // as the generated one. For example, bigRooms 2 gives a 30x30 grid.
                    _mediumrooms = (_bigrooms * 2) + 1;
                    _smallrooms = (_bigrooms * 3) + 2;
                    int size = (_bigrooms + _mediumrooms + _smallrooms) * 2;

                    tempFloor._cells = new int[size, size];

                    for (int i = 0; i < tempFloor._cells.GetUpperBound(0); i++)
                    {
                        for (int j = 0; j < tempFloor._cells.GetUpperBound(1); j++)
                        {
                            // Only marks cells as empty (-1). The restored rooms keep their
                            // positions in ownCells.
                            tempFloor._cells[i, j] = -1;
                        }
                    }

                    foreach (SaveData.DungeonRoom droom in dfloor.rooms)
                    {
                        DungeonRoom tempRoom = new DungeonRoom();
                        tempRoom.ownCells = droom.ownCells;
                        tempRoom.openNearbyNeigbours = new List<SaveData.Cell>();
                        tempRoom.dungeonEvents = new List<DungeonEvent>();
                        tempRoom.nearbyRooms = new List<DungeonRoom>();
                        tempRoom.roomId = droom.roomId;
                        tempRoom.isEntrance = droom.isEntrance;
                        // The background is not saved, so a new random one is chosen on load.
                        tempRoom.background = backgrounds.GetRandomItem();
                        tempRoom.roomSize = droom.roomSize;
                        tempRoom.roomType = droom.roomType;
                        tempRoom.rotateIcon = droom.rotateIcon;
                        tempRoom.rotateDoor = droom.rotateDoor;
                        tempRoom.showdoor = droom.showdoor;
                        tempRoom.iconPos = new Vector2(droom.iconPosX, droom.iconPosY);
                        tempRoom.doorIcon = new Vector2(droom.doorIconX, droom.doorIconY);
                        // Sprite names come from roomSize and rotateIcon, so they need no saved
                        // data.
                        SetRoomGraphics(tempRoom);

                        if (droom.dungeonEvents != null)
                        {
                            foreach (SaveData.DungeonEvent de in droom.dungeonEvents)
                            {
                                // What DECID means depends on source. For DEC it is an index into
                                // the matching container list; for EndEvents and Quest it is the
                                // floor index.
                                int ID = de.DECID;
                                DRESource source = (DRESource)de.source;
                                DungeonEventType det = (DungeonEventType)de.dungeonEventType;

                                Debug.Log("DECID: " + de.DECID + " Source: " + (DRESource)de.source + " Type: " + (DungeonEventType)de.dungeonEventType);


                                DungeonEvent tempEvent;

                                if (source == DRESource.DEC)
                                {
                                    switch (det)
                                    {
                                        case DungeonEventType.Trap:
                                            // The saved index picks the template in the container
                                            // list for that event type, and a clone of it is
                                            // rebuilt.
                                            tempEvent = DungeonEventsContainer.Instance.traps[ID].Clone();
                                            break;
                                        case DungeonEventType.Battle:
                                            tempEvent = DungeonEventsContainer.Instance.battles[ID].Clone();
                                            // Restores the stacked difficulty or bonus into each
                                            // sub-event's eventAttribute2, as generation did.
                                            // HaveBattle and GiveTreasure read it from there.
                                            tempEvent.stacked = de.stacked;
                                            tempEvent.dungeonEvents.ForEach((X) => X.eventAttribute2 = tempEvent.stacked);
                                            break;
                                        case DungeonEventType.Treasure:
                                            tempEvent = DungeonEventsContainer.Instance.treasures[ID].Clone();
                                            tempEvent.stacked = de.stacked;
                                            tempEvent.dungeonEvents.ForEach((X) => X.eventAttribute2 = tempEvent.stacked);
                                            break;
                                        default:
                                            tempEvent = DungeonEventsContainer.Instance.events[ID].Clone();
                                            break;
                                    }
                                }
                                else if (source == DRESource.EndEvents)
                                {
                                    // Reuses the same instance stored in endEvents. This keeps the
                                    // reference checks against endEvents[last] in
                                    // CheckIfAllRoomsVisited and ChatEnded working after a load.
                                    tempEvent = endEvents[ID];
                                    tempEvent.DECID = ID;
                                    tempEvent.source = source;
                                }
                                else if (source == DRESource.Quest && this.IsQuestDungeon)
                                {
                                    // The quest end event is matched by reference against
                                    // _questEndEvents[last] to detect quest victory, so the shared
                                    // instance is needed here too.
                                    tempEvent = _questEndEvents[ID];
                                    tempEvent.DECID = ID;
                                    tempEvent.source = source;
                                }
                                else //Generated Ladder Event
                                {
                                    // Make generated ladder event
                                    tempEvent = new DungeonEvent();
                                    // Other sources, such as the generated ladder event, are
                                    // rebuilt as a bare event of the saved type. ChangeFloor needs
                                    // nothing more.
                                    tempEvent.dungeonEventType = det;
                                    tempEvent.DECID = ID;
                                    tempEvent.source = source;

                                }

                                tempRoom.dungeonEvents.Add(tempEvent);
                            }
                        }

                        tempFloor.rooms.Add(tempRoom);
                    }

                    // Neighbours are linked in a second pass, once every room exists. The saved
                    // neighbour lists hold positions in tempFloor.rooms.
                    for (int i = 0; i < tempFloor.rooms.Count; i++)
                    {
                        if (dfloor.rooms[i].nearbyRooms != null)
                        {
                            for (int j = 0; j < dfloor.rooms[i].nearbyRooms.Count; j++)
                            {
                                tempFloor.rooms[i].nearbyRooms.Add(tempFloor.rooms[dfloor.rooms[i].nearbyRooms[j]]);
                            }
                        }
                    }

                    floors.Add(tempFloor);
                }

                // Refills the chat pools, just as generation does.
                _emptyRoomChat = new List<Chat>(DungeonEventsContainer.Instance.emptyRoomChats);
                _nextEventChat = new List<Chat>(DungeonEventsContainer.Instance.nextEventChats);

                // Re-enters the saved room. GoToRoom sets previousRoom to the saved roomIndex and
                // starts EnterRoom.
                GoToRoom(roomIndex);
                return true;
            }
        }
        return false;
    }

    private void OnEnable()
    {
        // OnEnable and OnDisable pair the subscription, so the handler is removed when the dungeon
        // is disabled.
        MasterManager.AvailableSetTo += HandleAvailableSetTo;
    }


    private void OnDisable()
    {
        MasterManager.AvailableSetTo -= HandleAvailableSetTo;

        // The dungeon end is reported only if the party visited more than one room on the first
        // floor.
        if (floors[0].visitedRooms.Count > 1)
        {
            StatsCenter.EndedDungeon(_dungeonVictory);
        }
    }


    /// <summary>
    /// If something else changes master-menu availability, it is set back to the dungeon's own
    /// AllowMasterMenu value.
    /// </summary>
    private void HandleAvailableSetTo(bool obj)
    {
        if (obj != AllowMasterMenu)
        {
            MasterManager.Instance.IsAvailable = AllowMasterMenu;
        }
    }

    /// <summary>
    /// Marks victory if the current event is the last floor's end event. It then reports full
    /// completion only when every floor's visited list has as many entries as that floor has rooms.
    /// </summary>
    void CheckIfAllRoomsVisited()
    {
        // Matched by reference. This relies on the loader reusing the endEvents instances.
        if (endEvents != null && endEvents.Count > 0 && currentRoom.currentEvent == endEvents[endEvents.Count - 1])
        {
            _dungeonVictory = true;
        }

        bool visited = true;
        foreach (DungeonFloor floor in floors)
        {
            Debug.Log("Visited rooms: " + floor.visitedRooms.Count + " Floor Rooms: " + floor.rooms.Count);
            if (floor.visitedRooms.Count != floor.rooms.Count)
            {
                visited = false;
            }
        }

        if (visited)
        {
            Debug.Log("Report to Stats Center Dungeon Completed");
            StatsCenter.DungeonCompleted();
        }
    }

    #region Floors Dungeon Creation

    /// <summary>
    /// Builds each floor by calling CreateRooms until it finishes without an exception. Each
    /// attempt resets the floor's rooms, grid and budgets, so a failed attempt leaves nothing
    /// behind.
    /// </summary>
    private void CreateFloors(int fcount)
    {
        floors = new List<DungeonFloor>();
        for (int f = 0; f < fcount; f++)
        {
            DungeonFloor tempFloor = new DungeonFloor();
            tempFloor.floorIndex = f;

            bool success = false;

            while (!success)
            {
                try
                {
                    // An open cell at the grid's edge can push a two-cell or 2x2 room past the
                    // array bounds and throw. The exception is caught and the whole floor is
                    // rebuilt.
                    CreateRooms(bigRooms, tempFloor);
                    success = true;
                }
                catch
                {
                    Debug.LogWarning("DungeonGenerationFailure at floor " + f + ", Retrying.");
                }
            }

            floors.Add(tempFloor);
        }

    }

    /// <summary>
    /// Grows one floor from a seed room outward through open neighbour cells until the size budgets
    /// run out. It then picks an end room and ladder, rolls events for the other rooms, and merges
    /// or trims repeated battles, treasures and traps.
    /// </summary>
    private void CreateRooms(int roomCount, DungeonFloor floor)
    {

        _bigrooms = roomCount;
        _mediumrooms = (_bigrooms * 2) + 1;
        _smallrooms = (_bigrooms * 3) + 2;
        int size = (_bigrooms + _mediumrooms + _smallrooms) * 2;

        floor.rooms = new List<DungeonRoom>();
        floor._cells = new int[size, size];

        //Setting up empty map

        for (int i = 0; i < floor._cells.GetUpperBound(0); i++)
        {
            for (int j = 0; j < floor._cells.GetUpperBound(1); j++)
            {
                floor._cells[i, j] = -1;
            }
        }

        // Turns the fresh budgets into the list of sizes the growth loop may still place.
        UpdateAvailableSizes();

        int beginRoomCount = 0;


        //Add a starting room to the first floor
        // dont do this since the first floor has no walkie open
        if (floor.floorIndex > 0)
        {
            // Floors after the first start with a one-cell entrance room 0 at the grid centre. It
            // holds a ChangeFloor event that leads back up, and it does not use up the small-room
            // budget.
            DungeonRoom firstRoom = new DungeonRoom();
            firstRoom.roomId = 0;
            firstRoom.isEntrance = true;
            firstRoom.background = backgrounds.GetRandomItem();
            firstRoom.roomSize = 2;
            firstRoom.ownCells = new List<SaveData.Cell>();
            firstRoom.openNearbyNeigbours = new List<SaveData.Cell>();
            firstRoom.dungeonEvents = new List<DungeonEvent>();

            DungeonEvent tempEvent = new DungeonEvent();
            tempEvent.dungeonEventType = DungeonEventType.ChangeFloor;
            firstRoom.dungeonEvents.Add(tempEvent);

            CreateSmallRoom(firstRoom, null, floor);
            firstRoom.roomType = 0;
            firstRoom.nearbyRooms = new List<DungeonRoom>();
            UpdateAvailableSizes();
            floor.rooms.Add(firstRoom);
            UpdateAvailableSizes();
            beginRoomCount = 1;
        }


        // Seed room. On upper floors it is room 1 and is attached to the entrance. On floor 0 it
        // is room 0, placed at the centre and marked as the entrance.
        DungeonRoom tRoom = new DungeonRoom();
        tRoom.roomId = beginRoomCount;
        tRoom.isEntrance = beginRoomCount > 0 ? false : true;
        tRoom.background = backgrounds.GetRandomItem();
        // The integer overload of Random.Range excludes the upper bound, so the size is 0, 1 or 2.
        tRoom.roomSize = Random.Range(0, 3);
        tRoom.ownCells = new List<SaveData.Cell>();
        tRoom.openNearbyNeigbours = new List<SaveData.Cell>();
        tRoom.dungeonEvents = new List<DungeonEvent>();

        if (tRoom.roomSize == 0)
        {
            if (beginRoomCount > 0)
            {
                CreateBigRoom(tRoom, floor.rooms[0], floor);
            }
            else
            {
                CreateBigRoom(tRoom, null, floor);
            }
            _bigrooms--;
        }
        else if (tRoom.roomSize == 1)
        {
            if (beginRoomCount > 0)
            {
                CreateMediumRoom(tRoom, floor.rooms[0], floor);
            }
            else
            {
                CreateMediumRoom(tRoom, null, floor);
            }
            _mediumrooms--;
        }
        else if (tRoom.roomSize == 2)
        {
            if (beginRoomCount > 0)
            {
                CreateSmallRoom(tRoom, floor.rooms[0], floor);
            }
            else
            {
                CreateSmallRoom(tRoom, null, floor);
            }
            _smallrooms--;
        }



        // roomType 0 means the first event in the room is still pending.
        tRoom.roomType = 0; // There should be at least one veryfirst room

        tRoom.nearbyRooms = new List<DungeonRoom>();

        UpdateAvailableSizes();

        floor.rooms.Add(tRoom);

        UpdateAvailableSizes();

        // Set first room neibours to each other
        if (beginRoomCount > 0)
        {
            // Links the entrance and seed room both ways, because movement and FindPath read
            // nearbyRooms in either direction.
            floor.rooms[0].nearbyRooms.Add(floor.rooms[1]);
            floor.rooms[1].nearbyRooms.Add(floor.rooms[0]);
        }

        // Each pass picks a random existing room and, if it still has open cells, tries to attach
        // a new room to it. Passes that place nothing simply repeat. The loop ends only when all
        // three budgets reach zero.
        while (_availabeSizes.Count > 0)
        {
            DungeonRoom neighbour;
            if (beginRoomCount <= 0)
            {
                neighbour = floor.rooms.GetRandomItem();
            }
            else
            {
                // Starting at 1 keeps new rooms from attaching to the entrance, so on upper floors
                // it keeps its single neighbour.
                neighbour = floor.rooms[Random.Range(1, floor.rooms.Count)];
            }


            if (neighbour.openNearbyNeigbours.Count > 0)
            {
                CreateRoom(neighbour, floor);
                UpdateAvailableSizes();
            }
        }

        // Picks the end room, gives it the floor's end event and, on every floor but the last,
        // attaches the ladder room.
        int endroomid = AddEndEventToThisDungeon(floor);

        // A working copy of the generic events, so each one can appear at most once per floor.
        // GetRandomEvents removes every event it picks.
        List<DungeonEvent> dontRepeatForThisFloor = new List<DungeonEvent>(DungeonEventsContainer.Instance.events);

        foreach (DungeonRoom dRoom in floor.rooms)
        {
            // Room 0, the end room and any room with a ChangeFloor event keep their fixed events.
            // A big room gets 4 event slots, a medium room 2 and a small room 1.
            if (dRoom.roomId == 0 || dRoom.roomId == endroomid || dRoom.dungeonEvents.FindIndex((X) => X.dungeonEventType == DungeonEventType.ChangeFloor) > -1)
            {
                continue;
            }
            int eventCount = 1;
            if (dRoom.roomSize == 0)
            {
                eventCount = 4;
            }
            else if (dRoom.roomSize == 1)
            {
                eventCount = 2;
            }

            // GetRandomEvents can return fewer events than slots, so some rooms end up with no
            // events.
            dRoom.dungeonEvents = GetRandomEvents(eventCount, ref dontRepeatForThisFloor);
        }

        foreach (DungeonRoom room in floor.rooms)
        {
            if (room.dungeonEvents.Count > 1)
            {
                // Sorting by type groups events of the same kind together and makes them play in
                // enum order.
                room.dungeonEvents.Sort((x, y) => x.dungeonEventType.CompareTo(y.dungeonEventType));
            }
        }

        // Merges several battles in one room into one harder battle. For example, 3 battles give
        // difficulty 45; the two later battles are removed, and the first one keeps "45" in each
        // sub-event's eventAttribute2 and in stacked.
        foreach (DungeonRoom room in floor.rooms)
        {
            if (room.roomId == 0 || room.roomId == endroomid)
            {
                continue;
            }

            int battleCount = 0;
            room.dungeonEvents.ForEach(delegate(DungeonEvent obj)
            {
                if (obj.dungeonEventType == DungeonEventType.Battle)
                {
                    battleCount++;
                }
            });

            if (battleCount == 0)
            {
                continue;
            }

            // 15 per battle. A RandomBattle later divides this by 100, so a single battle is
            // passed 0.15.
            int battleDifficulty = 15 * battleCount;
            for (int i = room.dungeonEvents.Count - 1; i >= 0; i--)
            {
                if (room.dungeonEvents[i].dungeonEventType == DungeonEventType.Battle)
                {
                    if (battleCount > 1)
                    {
                        Debug.Log("Battle stacked @ fid: " + floor.floorIndex + " rid: " + room.roomId);
                        battleCount -= 1;
                        room.dungeonEvents.RemoveAt(i);
                    }
                    else
                    {
                        room.dungeonEvents[i].dungeonEvents.ForEach(delegate (DungeonSubEvent X) { X.eventAttribute2 = battleDifficulty.ToString(); });
                    }
                }
            }

            room.dungeonEvents.ForEach(delegate(DungeonEvent obj)
            {
                if (obj.dungeonEventType == DungeonEventType.Battle)
                {
                    obj.stacked = battleDifficulty.ToString();
                }
            });
        }

        // Merges treasures the same way. The bonus is count - 1, so 3 treasures leave one treasure
        // with bonus "2", and a single treasure gets "0". GiveTreasure adds this bonus to the item
        // count and the item level.
        foreach (DungeonRoom room in floor.rooms)
        {
            int treasurecount = 0;
            room.dungeonEvents.ForEach(delegate(DungeonEvent obj)
            {
                if (obj.dungeonEventType == DungeonEventType.Treasure)
                {
                    treasurecount++;
                }
            });
            if (treasurecount == 0)
            {
                continue;
            }
            int treasureBonus = treasurecount - 1;
            for (int i = room.dungeonEvents.Count - 1; i >= 0; i--)
            {
                if (room.dungeonEvents[i].dungeonEventType == DungeonEventType.Treasure)
                {
                    if (treasurecount > 1)
                    {
                        treasurecount -= 1;
                        room.dungeonEvents.RemoveAt(i);
                    }
                    else
                    {
                        room.dungeonEvents[i].dungeonEvents.ForEach(delegate (DungeonSubEvent X) { X.eventAttribute2 = treasureBonus.ToString(); });
                    }
                    
                }
            }

            room.dungeonEvents.ForEach(delegate (DungeonEvent obj)
            {
                if (obj.dungeonEventType == DungeonEventType.Treasure)
                {
                    obj.stacked = treasureBonus.ToString();
                }
            });
        }

        // Rooms with three or more traps are cut down to two. Scanning from the end removes the
        // later trap entries, so 4 traps lose their last two.
        foreach (DungeonRoom room in floor.rooms)
        {
            int trapcount = 0;
            room.dungeonEvents.ForEach(delegate (DungeonEvent obj)
            {
                if (obj.dungeonEventType == DungeonEventType.Trap)
                {
                    trapcount++;
                }
            });
            if (trapcount < 3)
            {
                continue;
            }
            for (int i = room.dungeonEvents.Count - 1; i >= 0; i--)
            {
                if (room.dungeonEvents[i].dungeonEventType == DungeonEventType.Trap && trapcount > 2)
                {
                    room.dungeonEvents.RemoveAt(i);
                    trapcount--;
                }
            }
        }

        // Refreshes the chat pools for the new layout.
        _emptyRoomChat = new List<Chat>(DungeonEventsContainer.Instance.emptyRoomChats);
        _nextEventChat = new List<Chat>(DungeonEventsContainer.Instance.nextEventChats);
    }

    /// <summary>
    /// Looks up one quest end event per floor under the key "&lt;quest
    /// name&gt;_Level&lt;n&gt;_Endroom", where n starts at 1. The lookup sheet depends on the
    /// quest's campaign. Found events get DECID = floor index and go into the matching
    /// _questEndEvents slot.
    /// </summary>
    private void CreateEndEventsForQuests()
    {
        for (int i = 0; i < floorCount; i++)
        {
            string questNameKey = GameManager.Instance.CurrentQuest.name + "_Level" + (i + 1) + "_Endroom";
            DungeonEvent KeyEndEvent;
            if (GameManager.Instance.CurrentQuest._campaign == CAMPAIGN.expansion1)
            {
                KeyEndEvent = DungeonEventsContainer.Instance.GetEndEvent(questNameKey, "Expansion1", true);
            }
            else if (GameManager.Instance.CurrentQuest._campaign == CAMPAIGN.expansion2)
            {
                KeyEndEvent = DungeonEventsContainer.Instance.GetEndEvent(questNameKey, "Expansion2", true);
            }
            else if (GameManager.Instance.CurrentQuest._campaign == CAMPAIGN.expansion3)
            {
                KeyEndEvent = DungeonEventsContainer.Instance.GetEndEvent(questNameKey, "Expansion3", true);
            }
            else
            {
                KeyEndEvent = DungeonEventsContainer.Instance.GetEndEvent(questNameKey, GameManager.Instance.currentCampaign.name, true);
            }

            foreach (AdditionalDialogue addDia in GameManager.Instance.CurrentQuest.additionalDialogues)
            {
                // Extra quest dialogue is added only if its localization key contains this floor's
                // key.
                if (KeyEndEvent != null && addDia.UseAdditionalDialogue && addDia.localizationKey.Contains(questNameKey))
                {
                    // Extra dialogue is only added when this floor has an end event to hold
                    // it.
                    addDia.AddAdditionalDialogue(KeyEndEvent.eventChats);
                }
            }

            if (KeyEndEvent != null)
            {
                KeyEndEvent.DECID = i;
                _questEndEvents[i] = KeyEndEvent;
            }
        }
    }
    /// <summary>
    /// Picks an end room far from the start. Every room is scored by FindPathList toward room 0 (or
    /// room 1 when floorIndex is above zero), the list is sorted farthest first, and one of the top
    /// four is chosen at random. That room's events are replaced by the floor's end event, and on
    /// every floor but the last a one-cell ladder room is attached to it. Returns the end room's
    /// id.
    /// </summary>
    private int AddEndEventToThisDungeon(DungeonFloor floor)
    {
        //Make List

        List<DHC> distanceToHere = new List<DHC>();
        foreach (DungeonRoom room in floor.rooms)
        {
            DHC tempDHC = new DHC();
            if (floorIndex <= 0)
            {
                tempDHC.distance = FindPathList(room.roomId, 0, floor);
            }
            else
            {
                tempDHC.distance = FindPathList(room.roomId, 1, floor);
            }
            tempDHC.roomid = room.roomId;
            distanceToHere.Add(tempDHC);
        }
        //order in decreased distance to find the last room
        distanceToHere.Sort((x, y) => y.distance.CompareTo(x.distance));

        // The integer range 0-3 picks one of the four most distant rooms, so a floor needs at
        // least four rooms here.
        int findex = Random.Range(0, 4);

        // Rerolls only while the pick is room 0 with more than one neighbour and no open cells
        // left.
        while (distanceToHere[findex].roomid == 0 && floor.rooms[distanceToHere[findex].roomid].nearbyRooms.Count > 1 &&
            floor.rooms[distanceToHere[findex].roomid].openNearbyNeigbours.Count == 0)
        {
            findex = Random.Range(0, 4);
        }

        // Any events already placed in the chosen room are dropped, so it holds only the end
        // event, if the floor has one.
        floor.rooms[distanceToHere[findex].roomid].dungeonEvents = new List<DungeonEvent>();

        if (IsQuestDungeon)
        {
            if (_questEndEvents[floor.floorIndex] != null)
            {
                if (floor.floorIndex != floorCount - 1)
                {
                    floor.rooms[distanceToHere[findex].roomid].dungeonEvents.Add(_questEndEvents[floor.floorIndex]);
                }
                else
                {
                    floor.rooms[distanceToHere[findex].roomid].dungeonEvents.Add(_questEndEvents[floor.floorIndex]);
                }
            }
        }
        else
        {
            if (endEvents != null && endEvents.Count > floor.floorIndex && endEvents[floor.floorIndex] != null)
            {
                floor.rooms[distanceToHere[findex].roomid].dungeonEvents.Add(endEvents[floor.floorIndex]);
                // Records the source and floor index so the save can find this exact instance
                // again in endEvents.
                endEvents[floor.floorIndex].source = DRESource.EndEvents;
                endEvents[floor.floorIndex].DECID = floor.floorIndex;
            }
        }

        // Every floor but the last gets a one-cell ladder room attached only to the end room. Its
        // ChangeFloor event leads down, and its id is the next index in rooms.
        if (floor.floorIndex < floorCount - 1)
        {
            //to nextroom
            DungeonRoom nexRoom = new DungeonRoom();
            nexRoom.roomId = floor.rooms.Count;
            nexRoom.nearbyRooms = new List<DungeonRoom>();
            nexRoom.background = backgrounds.GetRandomItem();
            nexRoom.openNearbyNeigbours = new List<SaveData.Cell>();
            nexRoom.ownCells = new List<SaveData.Cell>();


            nexRoom.roomSize = 2;
            nexRoom.dungeonEvents = new List<DungeonEvent>();
            CreateSmallRoom(nexRoom, floor.rooms[distanceToHere[findex].roomid], floor);
            DungeonEvent tempEvent = new DungeonEvent();
            tempEvent.source = DRESource.Generated;
            tempEvent.DECID = -1;
            tempEvent.dungeonEventType = DungeonEventType.ChangeFloor;
            nexRoom.dungeonEvents.Add(tempEvent);


            nexRoom.nearbyRooms.Add(floor.rooms[distanceToHere[findex].roomid]);

            floor.rooms[distanceToHere[findex].roomid].nearbyRooms.Add(nexRoom);

            floor.rooms.Add(nexRoom);
        }

        return distanceToHere[findex].roomid;
    }

    /// <summary>
    /// Returns how many rooms are on a route from orig to dest, counting both ends. FindPath works
    /// backward from dest, each time adding one room next to the previous route end, until orig is
    /// reached. For a chain 0-1-2-3, FindPathList(3, 0) adds 1, then 2, then 3, and returns 4. The
    /// search is depth-first, so the route found may not be the shortest.
    /// </summary>
    private int FindPathList(int orig, int dest, DungeonFloor floor)
    {
        _path.Clear();
        _roomChecked.Clear();
        int failsave = 0;
        while (!_path.Contains(orig))
        {
            _roomChecked.Clear();
            // Stops after 101 rounds if orig is never reached. The count then comes from whatever
            // route has been built so far.
            if (failsave > 100)
            {
                Debug.Log("No real path found fallback to straight line");
                break;
            }
            if (_path.Count == 0)
            {
                FindPath(orig, dest, floor);
            }
            else
            {
                FindPath(orig, _path[_path.Count - 1], floor);
            }

            failsave++;
        }

        List<int> retval = new List<int>();

        retval.Add(dest);
        retval.AddRange(_path);

        return retval.Count;
    }

    /// <summary>
    /// Depth-first search from originID. It adds to _path only the first room it finds that touches
    /// destinationID, not the rooms on the way there. _roomChecked stops it from revisiting rooms
    /// within one search.
    /// </summary>
    private void FindPath(int originID, int destinationID, DungeonFloor floor)
    {
        _roomChecked.Add(originID);
        if (floor.rooms[originID].nearbyRooms.Exists((X) => X.roomId == destinationID))
        {
            _path.Add(originID);
            return;
        }
        else
        {
            for (int i = 0; i < floor.rooms[originID].nearbyRooms.Count; i++)
            {
                if (_roomChecked.Contains(floor.rooms[originID].nearbyRooms[i].roomId))
                {
                    continue;
                }
                else
                {
                    int temp = _path.Count;
                    FindPath(floor.rooms[originID].nearbyRooms[i].roomId, destinationID, floor);
                    // As soon as a deeper call has added a room, the other branches are skipped.
                    if (temp != _path.Count)
                    {
                        break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// For each slot it rolls 0-99 against the cumulative thresholds. With 20 each: 0-19 trap,
    /// 20-39 battle, 40-59 event, 60-79 treasure, 80-99 nothing. If a band's container list is
    /// empty, the roll falls through to the next band.
    /// </summary>
    private List<DungeonEvent> GetRandomEvents(int roomcount, ref List<DungeonEvent> dontRepeatForThisFloor)
    {
        List<DungeonEvent> randomEvents = new List<DungeonEvent>();
        for (int i = 0; i < roomcount; i++)
        {

            int random = Random.Range(0, 100);

            if (random < trapsProbability && DungeonEventsContainer.Instance.traps.Count > 0)
            {
                randomEvents.Add(DungeonEventsContainer.Instance.traps.GetRandomItem().Clone());
            }
            else if (random < trapsProbability + battlesProbability && DungeonEventsContainer.Instance.battles.Count > 0)
            {
                randomEvents.Add(DungeonEventsContainer.Instance.battles.GetRandomItem().Clone());
            }
            else if (random < trapsProbability + battlesProbability + eventsProbability && DungeonEventsContainer.Instance.events.Count > 0)
            {
                // Once the per-floor generic events are used up, this slot stays empty instead of
                // trying another type.
                if (dontRepeatForThisFloor.Count > 0)
                {
                    int index = dontRepeatForThisFloor.GetRandomIndex();

                    DungeonEvent tempEvent = dontRepeatForThisFloor[index].Clone();
                    randomEvents.Add(tempEvent);
                    dontRepeatForThisFloor.RemoveAt(index);
                }
            }
            else if (random < trapsProbability + battlesProbability + eventsProbability + treasuresProbability && DungeonEventsContainer.Instance.treasures.Count > 0)
            {
                randomEvents.Add(DungeonEventsContainer.Instance.treasures.GetRandomItem().Clone());
            }

        }
        return randomEvents;
    }

    /// <summary>
    /// Tells whether any open cell next to neighbour can start a room of this size. A small room
    /// needs any open cell. A big room needs a free 2x2 block growing toward +x and +y. A medium
    /// room checks the cell and both its +x and +y cells.
    /// </summary>
    private bool CheckThatNeibourHasRoom(DungeonRoom neighbour, int size, DungeonFloor floor)
    {
        if (neighbour.openNearbyNeigbours.Count == 0)
        {
            return false;
        }
        else if (neighbour.openNearbyNeigbours.Count > 0 && size == 2)
        {
            return true;
        }
        else if (size == 0)
        {
            foreach (SaveData.Cell t in neighbour.openNearbyNeigbours)
            {
                if (t.x + 1 <= floor._cells.GetUpperBound(0) && t.y + 1 <= floor._cells.GetUpperBound(1) && floor._cells[t.x, t.y] == -1 && floor._cells[t.x + 1, t.y] == -1
                        && floor._cells[t.x, t.y + 1] == -1 && floor._cells[t.x + 1, t.y + 1] == -1)
                {
                    return true;
                }
            }
        }
        else if (size == 1)
        {
            foreach (SaveData.Cell t in neighbour.openNearbyNeigbours)
            {
                if (t.x + 1 <= floor._cells.GetUpperBound(0) && t.y + 1 <= floor._cells.GetUpperBound(1) && floor._cells[t.x, t.y] == -1 && floor._cells[t.x + 1, t.y] == -1 && floor._cells[t.x, t.y + 1] == -1)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the list of size codes whose budget is still above zero. The growth loop stops when
    /// it is empty.
    /// </summary>
    private void UpdateAvailableSizes()
    {
        _availabeSizes.Clear(); //reset availiable sizes
        if (_bigrooms > 0)
        {
            _availabeSizes.Add(0);
        }


        if (_mediumrooms > 0)
        {
            _availabeSizes.Add(1);
        }

        if (_smallrooms > 0)
        {
            _availabeSizes.Add(2);
        }
    }

    /// <summary>
    /// Tries to attach one room of a random remaining size to neighbour. If no open cell fits that
    /// size, it returns without adding anything or using budget, and the growth loop tries again.
    /// </summary>
    private void CreateRoom(DungeonRoom neighbour, DungeonFloor floor)
    {
        DungeonRoom tRoom = new DungeonRoom();
        tRoom.roomId = floor.rooms.Count; // Always has to be equal
        tRoom.nearbyRooms = new List<DungeonRoom>();
        tRoom.background = backgrounds.GetRandomItem();
        tRoom.openNearbyNeigbours = new List<SaveData.Cell>();
        tRoom.ownCells = new List<SaveData.Cell>();
        tRoom.roomSize = _availabeSizes.GetRandomItem();
        tRoom.dungeonEvents = new List<DungeonEvent>();


        // This check runs before any cells are claimed, so a rejected size leaves the grid and the
        // other rooms unchanged.
        if (!CheckThatNeibourHasRoom(neighbour, tRoom.roomSize, floor))
        {
            return;
        }
        else
        {
            if (tRoom.roomSize == 0)
            {
                CreateBigRoom(tRoom, neighbour, floor);
                _bigrooms -= 1;
            }
            else if (tRoom.roomSize == 1)
            {
                CreateMediumRoom(tRoom, neighbour, floor);
                _mediumrooms -= 1;
            }
            else if (tRoom.roomSize == 2)
            {
                CreateSmallRoom(tRoom, neighbour, floor);
                _smallrooms -= 1;
            }
        }

        // Rooms are linked both ways, because paths and floor changes read nearbyRooms from either
        // side.
        tRoom.nearbyRooms.Add(neighbour);
        neighbour.nearbyRooms.Add(tRoom);

        floor.rooms.Add(tRoom);
    }

    /// <summary>
    /// Picks the sprite names from the room's size. For medium rooms, rotateIcon picks the 2x1
    /// (horizontal) art over the 1x2 art.
    /// </summary>
    private void SetRoomGraphics(DungeonRoom room)
    {
        if (room.roomSize == 0)
        {
            room.spritename = graphicsSetName + "_2x2";
            room.childspritename = "dungeon_darken_2x2";
        }
        else if (room.roomSize == 1)
        {
            if (room.rotateIcon)
            {
                room.spritename = graphicsSetName + "_2x1";
                room.childspritename = "dungeon_darken_2x1";
            }
            else
            {
                room.spritename = graphicsSetName + "_1x2";
                room.childspritename = "dungeon_darken_1x2";
            }
        }
        else
        {
            room.spritename = graphicsSetName + "_1x1";
            room.childspritename = "dungeon_darken_1x1";
        }
    }

    /// <summary>
    /// Adds each empty four-way neighbour of the room's cells to its openNearbyNeigbours, skipping
    /// cells outside the grid. These are the cells that later rooms can grow into.
    /// </summary>
    private void CheckNearbyCells(DungeonRoom room, DungeonFloor floor)
    {
        foreach (SaveData.Cell temp in room.ownCells)
        {
            if (temp.x - 1 >= 0)
            {
                if (floor._cells[temp.x - 1, temp.y] == -1)
                {
                    room.openNearbyNeigbours.Add(new SaveData.Cell(temp.x - 1, temp.y));
                }
            }

            if (temp.x + 1 <= floor._cells.GetUpperBound(0))
            {
                if (floor._cells[temp.x + 1, temp.y] == -1)
                {
                    room.openNearbyNeigbours.Add(new SaveData.Cell(temp.x + 1, temp.y));
                }
            }

            if (temp.y + 1 <= floor._cells.GetUpperBound(1))
            {
                if (floor._cells[temp.x, temp.y + 1] == -1)
                {
                    room.openNearbyNeigbours.Add(new SaveData.Cell(temp.x, temp.y + 1));
                }
            }

            if (temp.y - 1 >= 0)
            {
                if (floor._cells[temp.x, temp.y - 1] == -1)
                {
                    room.openNearbyNeigbours.Add(new SaveData.Cell(temp.x, temp.y - 1));
                }

            }
        }
    }

    /// <summary>
    /// Claims a 2x2 block whose corner is one of the neighbour's open cells, or the grid centre
    /// when there is no neighbour. If any of the four cells is taken, it tries again with a new
    /// random pick. It then records the open cells, icon position, graphics and door.
    /// </summary>
    private void CreateBigRoom(DungeonRoom room, DungeonRoom neigbour, DungeonFloor floor)
    {
        //Pick a Position available and fill cells with room id, use open nearby cells
        int xPos = 0;
        int yPos = 0;
        int rp = 0;

        if (neigbour == null)
        {
            Debug.Log("neigbour == null");
            // GetUpperBound gives the last index. On a 30x30 grid that is 29, and 29/2 = 14.5
            // becomes 14 because Mathf.RoundToInt rounds halves to even.
            xPos = Mathf.RoundToInt(floor._cells.GetUpperBound(0) / 2f);
            yPos = Mathf.RoundToInt(floor._cells.GetUpperBound(1) / 2f);
        }
        else
        {
            rp = neigbour.openNearbyNeigbours.GetRandomIndex();
            xPos = neigbour.openNearbyNeigbours[rp].x;
            yPos = neigbour.openNearbyNeigbours[rp].y;
        }

        if (floor._cells[xPos, yPos] == -1 && floor._cells[xPos + 1, yPos] == -1 && floor._cells[xPos + 1, yPos + 1] == -1 && floor._cells[xPos, yPos + 1] == -1)
        {
            floor._cells[xPos, yPos] = room.roomId;
            floor._cells[xPos + 1, yPos] = room.roomId;
            floor._cells[xPos + 1, yPos + 1] = room.roomId;
            floor._cells[xPos, yPos + 1] = room.roomId;
            room.ownCells.Add(new SaveData.Cell(xPos, yPos));
            room.ownCells.Add(new SaveData.Cell(xPos + 1, yPos));
            room.ownCells.Add(new SaveData.Cell(xPos + 1, yPos + 1));
            room.ownCells.Add(new SaveData.Cell(xPos, yPos + 1));

            // Removes the claimed cells from every room's open list, so no other room tries to
            // grow into them.
            RemoveFromCellsFromOpenNearbyNeighbourList(room, floor);
        }
        else
        {
            CreateBigRoom(room, neigbour, floor);
            return;
        }

        CheckNearbyCells(room, floor);
        // Cells are 33 units apart. A 2x2 icon is centred on the block, so x = 10 gives 34 + 330 =
        // 364.
        room.iconPos = new Vector2(34 + (33 * xPos), 34 + (33 * yPos));

        SetRoomGraphics(room);

        if (neigbour != null)
        {
            room.showdoor = true;

            // The door joins the neighbour cell closest to the room's first cell with the room
            // cell closest to that neighbour cell.
            SaveData.Cell compcell = GetNearestCellInCollection(neigbour.ownCells, room.ownCells[0]);
            SaveData.Cell oCell = GetNearestCellInCollection(room.ownCells, compcell);

            Vector2 iPos = new Vector2(17 + (33 * compcell.x), 17 + (33 * compcell.y));
            Vector2 oPos = new Vector2(17 + (33 * oCell.x), 17 + (33 * oCell.y));
            room.doorIcon = SetDoorPos(oPos, iPos);

            // If the door has no vertical offset from the neighbour cell, the two cells share a
            // row, and the door is marked to be rotated.
            if (room.doorIcon.y == iPos.y)
            {
                room.rotateDoor = true;
            }
        }
    }

    /// <summary>
    /// Same steps as CreateBigRoom for a two-cell room. Each attempt picks a new orientation: 0 =
    /// horizontal (x and x+1), 1 = vertical (y and y+1).
    /// </summary>
    private void CreateMediumRoom(DungeonRoom room, DungeonRoom neigbour, DungeonFloor floor)
    {
        int xPos = 0;
        int yPos = 0;
        int random = Random.Range(0, 2);

        if (neigbour == null)
        {
            xPos = Mathf.RoundToInt(floor._cells.GetUpperBound(0) / 2f);
            yPos = Mathf.RoundToInt(floor._cells.GetUpperBound(1) / 2f);
        }
        else
        {
            SaveData.Cell temp = neigbour.openNearbyNeigbours.GetRandomItem();
            xPos = temp.x;
            yPos = temp.y;
        }

        if (random == 0)
        {
            if (floor._cells[xPos, yPos] == -1 && floor._cells[xPos + 1, yPos] == -1)
            {
                floor._cells[xPos, yPos] = room.roomId;
                floor._cells[xPos + 1, yPos] = room.roomId;
                room.ownCells.Add(new SaveData.Cell(xPos, yPos));
                room.ownCells.Add(new SaveData.Cell(xPos + 1, yPos));

                RemoveFromCellsFromOpenNearbyNeighbourList(room, floor);
            }
            else
            {
                CreateMediumRoom(room, neigbour, floor);
                return;
            }
        }
        else
        {
            if (floor._cells[xPos, yPos] == -1 && floor._cells[xPos, yPos + 1] == -1)
            {
                floor._cells[xPos, yPos] = room.roomId;
                floor._cells[xPos, yPos + 1] = room.roomId;
                room.ownCells.Add(new SaveData.Cell(xPos, yPos));
                room.ownCells.Add(new SaveData.Cell(xPos, yPos + 1));
                RemoveFromCellsFromOpenNearbyNeighbourList(room, floor);
            }
            else
            {
                CreateMediumRoom(room, neigbour, floor);
                return;
            }
        }

        CheckNearbyCells(room, floor);

        if (random == 0)
        {
            room.rotateIcon = true;
            // A horizontal icon is centred between its two cells. At x = 10, y = 5 it lands at
            // (363, 182).
            room.iconPos = new Vector2(33 + (33 * xPos), 17 + (33 * yPos));
        }
        else
        {
            room.iconPos = new Vector2(17 + (33 * xPos), 34 + (33 * yPos));
        }

        SetRoomGraphics(room);

        if (neigbour != null)
        {
            room.showdoor = true;

            SaveData.Cell comped = GetNearestCellInCollection(neigbour.ownCells, room.ownCells[0]);
            SaveData.Cell oCell = GetNearestCellInCollection(room.ownCells, comped);

            Vector2 oPos = new Vector2(17 + (33 * comped.x), 17 + (33 * comped.y));
            Vector2 iPos = new Vector2(17 + (33 * oCell.x), 17 + (33 * oCell.y));
            // Both points are cell centres, 17 + 33 * index. SetDoorPos moves from the room's cell
            // toward the neighbour's cell.
            room.doorIcon = SetDoorPos(iPos, oPos);

            if (room.doorIcon.y == oPos.y)
            {
                room.rotateDoor = true;
            }
        }
    }

    /// <summary>
    /// One-cell version of the same steps. The icon sits at the cell centre, so the door is
    /// measured straight from iconPos.
    /// </summary>
    private void CreateSmallRoom(DungeonRoom room, DungeonRoom neigbour, DungeonFloor floor)
    {
        int xPos = 0;
        int yPos = 0;

        if (neigbour == null)
        {
            xPos = Mathf.RoundToInt(floor._cells.GetUpperBound(0) / 2f);
            yPos = Mathf.RoundToInt(floor._cells.GetUpperBound(1) / 2f);
        }
        else
        {
            SaveData.Cell temp = neigbour.openNearbyNeigbours.GetRandomItem();
            xPos = temp.x;
            yPos = temp.y;
        }

        // An occupied start cell leads to a retry with a new random open cell of the neighbour.
        if (floor._cells[xPos, yPos] == -1)
        {
            floor._cells[xPos, yPos] = room.roomId;
            room.ownCells.Add(new SaveData.Cell(xPos, yPos));

            RemoveFromCellsFromOpenNearbyNeighbourList(room, floor);
        }
        else
        {
            CreateSmallRoom(room, neigbour, floor);
            return;
        }
        CheckNearbyCells(room, floor);
        room.iconPos = new Vector2(17 + (33 * xPos), 17 + (33 * yPos));

        SetRoomGraphics(room);

        if (neigbour != null)
        {
            room.showdoor = true;

            //Find nearest Cell
            SaveData.Cell compcell = GetNearestCellInCollection(neigbour.ownCells, room.ownCells[0]);
            Vector2 iPos = new Vector2(17 + (33 * compcell.x), 17 + (33 * compcell.y));
            Vector2 oPos = room.iconPos;
            room.doorIcon = SetDoorPos(oPos, iPos);
            if (room.doorIcon.y == iPos.y)
            {
                room.rotateDoor = true;
            }
        }
    }

    /// <summary>
    /// Once a room claims its cells, they are no longer open for any room already on the floor. The
    /// room being placed is not yet in floor.rooms.
    /// </summary>
    private void RemoveFromCellsFromOpenNearbyNeighbourList(DungeonRoom room, DungeonFloor floor)
    {
        foreach (SaveData.Cell ta in room.ownCells)
        {
            foreach (DungeonRoom temp in floor.rooms)
            {
                temp.openNearbyNeigbours.Remove(ta);

            }
        }
    }

    /// <summary>
    /// Moves a cell centre halfway toward a neighbouring cell to place the door icon. For example,
    /// own (17, 17) with neighbour (50, 17) gives (34, 17). A diagonal neighbour moves it in both x
    /// and y.
    /// </summary>
    private Vector2 SetDoorPos(Vector2 ownpos, Vector2 neighbourCellPos)
    {
        int X = 0;
        int Y = 0;

        if (ownpos.x < neighbourCellPos.x)
        {
            X = 17;
        }
        else if (ownpos.x > neighbourCellPos.x)
        {
            X = -16;
        }

        if (ownpos.y < neighbourCellPos.y)
        {
            Y = 16;
        }
        else if (ownpos.y > neighbourCellPos.y)
        {
            Y = -17;
        }

        return new Vector2(ownpos.x + X, ownpos.y + Y);
    }

    /// <summary>
    /// Returns the cell in cells with the smallest Manhattan distance to compare; the first one
    /// wins a tie. Distances of 100 or more are never picked, so the result is null then, or when
    /// cells is empty.
    /// </summary>
    public static SaveData.Cell GetNearestCellInCollection(List<SaveData.Cell> cells, SaveData.Cell compare)
    {
        SaveData.Cell compCell = null;
        int distance = 100;
        foreach (SaveData.Cell cell in cells)
        {
            int calcDistance = Mathf.Abs(cell.x - compare.x) + Mathf.Abs(cell.y - compare.y);
            if (calcDistance < distance)
            {
                compCell = cell;
                distance = calcDistance;
            }
        }
        return compCell;
    }

    #endregion

    #region Dungeon Trap Effect

    /// <summary>
    /// The trap visual currently on screen. CreateDungeonEffect sets it, and RemoveDungeonEffect
    /// moves and destroys it, so the two calls must come in pairs.
    /// </summary>
    GameObject trapeffect;
    Effect fxEffect;

    /// <summary>
    /// Picks the roll attribute by substring in the sub-event's attribute string. Anything else
    /// falls back to a single generic die.
    /// </summary>
    private AttributeRollType GetRollType(DungeonSubEvent evt)
    {
        if (evt.eventAttribute1.Contains("Body"))
        {
            return AttributeRollType.Body;
        }
        else if (evt.eventAttribute1.Contains("Mind"))
        {
            return AttributeRollType.Mind;
        }
        else if (evt.eventAttribute1.Contains("Senses"))
        {
            return AttributeRollType.Senses;
        }

        return AttributeRollType.GenericOneDie;
    }

    /// <summary>
    /// Option and Roll events store the attribute name as eventOptions[0], matched exactly. For
    /// Roll events, eventOptions[1] holds the number of successes needed.
    /// </summary>
    private AttributeRollType GetRollType(DungeonEvent evt)
    {
        if (evt.eventOptions[0] == "Body")
        {
            return AttributeRollType.Body;
        }
        else if (evt.eventOptions[0] == "Mind")
        {
            return AttributeRollType.Mind;
        }
        else if (evt.eventOptions[0] == "Senses")
        {
            return AttributeRollType.Senses;
        }

        return AttributeRollType.GenericOneDie;
    }

    /// <summary>
    /// Loads the prefab "Effects/dungeon-fx/trap-&lt;name in lower case&gt;", sets its label from
    /// "Trap_&lt;name&gt;" in DynamicDescriptions, and parents it under the combat effects panel.
    /// Only the first path segment (index 0) is played here. Its time is added to Lifetime so a
    /// later Destroy waits for the movement.
    /// </summary>
    private void CreateDungeonEffect(string fxname)
    {
        trapeffect = Instantiate(Resources.Load("Effects/dungeon-fx/trap-" + fxname.ToLower())) as GameObject;
        fxEffect = trapeffect.GetComponent<Effect>();

        UILabel effectLabel = trapeffect.transform.FindChild("traptext").GetComponent<UILabel>();
        effectLabel.text = Language.Get("Trap_" + fxname, "DynamicDescriptions");

        trapeffect.transform.parent = CombatEffectsPanel.Instance.transform;
        trapeffect.transform.localScale = Vector3.one;

        if (fxEffect.HasPath)
        {
            float delay = 0;
            for (int i = 0; i < 1; ++i)
            {
                Vector3 origin = fxEffect.points[i];
                Vector3 target = fxEffect.targets[i];
                Vector3 point1 = origin;
                Vector3 point2 = target;
                float time = fxEffect.times[i];
                iTween.EaseType easetype = fxEffect.easings[i];

                if (i == 0)
                {
                    trapeffect.transform.localPosition = point1;
                }

                iTween.MoveTo(trapeffect, iTween.Hash("position", point2, "time", time, "easetype", easetype,
                "islocal", true, "delay", delay));

                delay += time;
            }
            fxEffect.Lifetime += delay;
        }
    }

    /// <summary>
    /// Plays path segment 1 to move the effect out, then destroys it once Lifetime, which includes
    /// both segments, has passed.
    /// </summary>
    private void RemoveDungeonEffect()
    {
        if (fxEffect.HasPath)
        {
            float delay = 0;
            for (int i = 1; i < 2; ++i)
            {
                Vector3 origin = fxEffect.points[i];
                Vector3 target = fxEffect.targets[i];
                Vector3 point1 = origin;
                Vector3 point2 = target;
                float time = fxEffect.times[i];
                iTween.EaseType easetype = fxEffect.easings[i];

                if (i == 0)
                {
                    trapeffect.transform.localPosition = point1;
                }

                iTween.MoveTo(trapeffect, iTween.Hash("position", point2, "time", time, "easetype", easetype,
                "islocal", true, "delay", delay));

                delay += time;
            }
            fxEffect.Lifetime += delay;
        }

        Destroy(trapeffect, fxEffect.Lifetime);
    }

    #endregion

    #region Dungeon

    /// <summary>
    /// Marks the room visited, reporting it to StatsCenter the first time. It then records where
    /// the party came from and starts EnterRoom.
    /// </summary>
    public void GoToRoom(int index)
    {
        _justChangedFloor = false;

        if (!floors[floorIndex].visitedRooms.Contains(index))
        {
            StatsCenter.ExploredDungeonRoom();
            floors[floorIndex].visitedRooms.Add(index);
        }

        previousRoom = roomIndex;
        roomIndex = index;
        StartCoroutine(EnterRoom());
    }

    /// <summary>
    /// Searches the rooms of floors[floorIndex] for a room that is not an entrance and holds a
    /// ChangeFloor event, which is the ladder down. Returns its roomId, or -1 if there is none.
    /// </summary>
    public int GetLadder(DungeonFloor floor)
    {
        foreach (DungeonRoom r in floors[floorIndex].rooms)
        {
            foreach (DungeonEvent e in r.dungeonEvents)
            {
                if (e.dungeonEventType == DungeonEventType.ChangeFloor && !r.isEntrance)
                {
                    // Change floor to this room instead
                    return r.roomId;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Stops the dungeon coroutines and moves to the first place connected by road. The saved
    /// dungeon is cleared only if the new place is not a dungeon itself.
    /// </summary>
    public void Exit(bool succeeded)
    {
        _exit = true;
        StopAllCoroutines();
        GameManager.Instance.ChangePlace(ConnectedByRoad[0], true, false);

        if (GameManager.Instance.placeGO.GetComponent<Dungeon>() == null)
        {
            SaveManager.Instance.CampaignSave.CurrentDungeon = null;
            SaveManager.Instance.SaveCampaignToDisk();
        }

        ScreenHelper.Instance.GetScreen("Panel-Dungeon").GetComponent<DungeonScreen>().ClearDungeonInformations();
    }

    void Travel(string placename)
    {

    }

    void Stay()
    {

    }

    void ChatUpdated()
    {

    }

    /// <summary>
    /// Called by the dice screen with the number of successes. Read in the Roll case of ChatEnded.
    /// </summary>
    void SetSuccess(int successes)
    {
        _rollsuccesses = successes;
    }

    /// <summary>
    /// Called by the dice screen with one success flag per living player. The flags go into the
    /// newest BattleCondition, which HasTrap adds just before the roll.
    /// </summary>
    void SetPlayersList(List<bool> list)
    {
        _battleEffects[_battleEffects.Count - 1].battleEffectTargets = new List<bool>(list);
    }

    #region Private Methods

    /// <summary>
    /// Refreshes the background, drops trap conditions from the last room and waits one second. If
    /// the room still has events to play, they start. A non-entrance room with no events shows an
    /// empty-room chat and is marked cleared. Any other room, such as a cleared room or the floor-0
    /// entrance, just saves and unlocks movement.
    /// </summary>
    private IEnumerator EnterRoom()
    {
        Debug.Log("Enter room fid: " + floorIndex + " rid: " + roomIndex);
        AllowMasterMenu = false;
        backgroundImage = currentRoom.background;
        DrawBackground.Instance.ForceBackgroundRefresh();
        _battleEffects.Clear();

        yield return new WaitForSeconds(1f);

        // Lines the event pointer up with roomType, so a room left part-way through resumes at its
        // next unplayed event.
        currentRoom.currentEventIndex = currentRoom.roomType; // reset this block just to be safe
        if (currentRoom.roomType < 5 && currentRoom.dungeonEvents.Count > currentRoom.roomType)
        {
            ScreenHelper.Instance.GetScreen<DungeonScreen>("Panel-Dungeon").Close();
            yield return StartCoroutine(MoveToNextEvent());
        }
        else if (currentRoom.roomType == 0 && !currentRoom.isEntrance)
        {
            ScreenHelper.Instance.GetScreen<DungeonScreen>("Panel-Dungeon").Close();
            yield return StartCoroutine(ShowChat(_emptyRoomChat.GetRandomItem()));
            currentRoom.roomType = 5;
            AllowMasterMenu = true;
            CheckIfAllRoomsVisited();
            Debug.Log("Empty room! DungeonRoom Cleared saving progression");
            SaveManager.Instance.SaveCurrentDungeon();
        }
        else
        {
            CheckIfAllRoomsVisited();
            Debug.Log("Room visited! DungeonRoom Cleared saving progression");
            SaveManager.Instance.SaveCurrentDungeon();
            ScreenHelper.Instance.GetScreen<DungeonScreen>("Panel-Dungeon").cannotChangeRoom = false;
            AllowMasterMenu = true;
        }
    }

    private IEnumerator ShowChat(Chat chat)
    {
        List<Chat> tempChat = new List<Chat>();
        tempChat.Add(chat);
        ChatManager.Instance.AddChat(tempChat);

        while (ChatManager.Instance.IsInChat || ChatManager.Instance.HasChat(tempChat))
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    private IEnumerator ShowChat(List<Chat> chat, GameObject go = null)
    {
        ChatManager.Instance.AddChat(chat, go);

        while (ChatManager.Instance.IsInChat || ChatManager.Instance.HasChat(chat))
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Loads the event at slot roomType, plays its chats (adding one random chat set in front, if
    /// it has any) and passes control to ChatEnded. With no event left at that slot, it unlocks the
    /// master menu and room changes.
    /// </summary>
    private IEnumerator MoveToNextEvent()
    {
        Debug.Log("MoveToNextEvent fid: " + floorIndex + " rid: " + roomIndex + " rtype: " + currentRoom.roomType + " eid: " + currentRoom.currentEventIndex);

        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.DungeonMasterMenu)
        {
            ScreenHelper.Instance.Trigger(PanelStates.Background);
        }

        // Waits one frame after switching away from the master menu panel, so that panel change
        // goes through first.
        yield return new WaitForEndOfFrame();

        currentRoom.currentEventIndex = currentRoom.roomType;
        if (currentRoom.roomType < 5 && currentRoom.dungeonEvents.Count > currentRoom.roomType)
        {
            if (currentRoom.HasEvents)
            {
                currentRoom.currentEvent = currentRoom.dungeonEvents[currentRoom.currentEventIndex];
                if (currentRoom.currentEvent.HasChat)
                {
                    if (currentRoom.currentEvent.randomizedEventChats != null && currentRoom.currentEvent.randomizedEventChats.Count > 0)
                    {
                        currentRoom.currentEvent.eventChats.InsertRange(0, currentRoom.currentEvent.randomizedEventChats.GetRandomItem());
                    }   
                    yield return StartCoroutine(ShowChat(currentRoom.currentEvent.eventChats,gameObject));
                }
                else
                {
                    StartCoroutine(ChatEnded());
                }
            }
            else
            {
                CheckIfAllRoomsVisited();
                Debug.Log("Setting mastermenu active just to be sure.");
                AllowMasterMenu = true;
            }
        }
        else
        {
            CheckIfAllRoomsVisited();
            AllowMasterMenu = true;
            ScreenHelper.Instance.GetScreen<DungeonScreen>("Panel-Dungeon").cannotChangeRoom = false;
        }
    }

    /// <summary>
    /// Has two phases. While _currentTempEvent is null, it turns the current event into one
    /// sub-event (by choice, dice roll, floor change or random pick), plays that sub-event's chats
    /// and calls itself again. Once a sub-event is set, it runs the battle, treasure, trap or
    /// end-room action and any reward. It then moves to the next event in the room or marks the
    /// room cleared and saves.
    /// </summary>
    public IEnumerator ChatEnded()
    {
        if (_currentTempEvent != null)
        {
            switch (_currentTempEvent.dungeonEventType)
            {
                case DungeonSubEventType.EndRoom:

                    if (IsQuestDungeon)
                    {
                        _dungeonVictory = true;
                        GameManager.Instance.CurrentQuest.questState = QuestState.Success;
                        GameManager.Instance.CurrentQuest.ShowChatAndUpdateQuestState();
                    }

                    break;
                case DungeonSubEventType.Battle:
                    yield return StartCoroutine(HaveBattle());
                    break;
                case DungeonSubEventType.Treasure:
                    yield return StartCoroutine(GiveTreasure());
                    break;
                case DungeonSubEventType.Trap:
                    yield return StartCoroutine(HasTrap(null));
                    break;
            }
            if (_currentTempEvent.HasReward)
            {
                yield return StartCoroutine(GiveReward());
            }
        }
        else
        {
            if (currentRoom.currentEvent == null)
            {
                // A null event slot is skipped by moving roomType on to the next slot.
                currentRoom.roomType += 1;
                StartCoroutine(MoveToNextEvent());
                yield break;
            }

            switch (currentRoom.currentEvent.dungeonEventType)
            {
                case DungeonEventType.Option:
                    List<string> options = new List<string>();
                    foreach (string option in currentRoom.currentEvent.eventOptions)
                    {
                        options.Add(Language.Get(option, "Dungeons"));
                    }

                    ChatBalloonOption optionBalloon = ChatBalloonOption.Create(options, true, false);
                    yield return new WaitForSeconds(Time.deltaTime);

                    while (optionBalloon._selection == -1)
                    {
                        yield return 0;
                    }

                    if (optionBalloon._selection == 0)
                    {
                        // subEventCounts splits dungeonEvents into groups by outcome. With counts
                        // [2, 3], the first option picks index 0 or 1, and any other choice picks
                        // index 2, 3 or 4.
                        _currentTempEvent = currentRoom.currentEvent.dungeonEvents[Random.Range(0, currentRoom.currentEvent.subEventCounts[0])];
                    }
                    else
                    {
                        _currentTempEvent = currentRoom.currentEvent.dungeonEvents[Random.Range(currentRoom.currentEvent.subEventCounts[0], currentRoom.currentEvent.subEventCounts[0] + currentRoom.currentEvent.subEventCounts[1])];
                    }
                    Destroy(optionBalloon.gameObject);
                    break;
                case DungeonEventType.MultilineOption:
                    List<string> multilineOptions = new List<string>();
                    foreach (string multilineOption in currentRoom.currentEvent.eventOptions)
                    {
                        multilineOptions.Add(Language.Get(multilineOption, "Dungeons"));
                    }

                    ChatBalloonOption multilineBalloon = ChatBalloonOption.Create(multilineOptions, true, false);
                    yield return new WaitForSeconds(Time.deltaTime);

                    while (multilineBalloon._selection == -1)
                    {
                        yield return 0;
                    }

                    // In a multiline option, the choice index is the sub-event index. An index
                    // outside the list leaves _currentTempEvent unchanged.
                    if (multilineBalloon._selection > -1 && multilineBalloon._selection < currentRoom.currentEvent.dungeonEvents.Count)
                    {
                        _currentTempEvent = currentRoom.currentEvent.dungeonEvents[multilineBalloon._selection];
                        Destroy(multilineBalloon.gameObject);
                    }
                    else
                    {
                        Debug.Log("Error: No sub event found.");
                    }
                    break;
                case DungeonEventType.Roll:
                    AttributeRollType rollType = GetRollType(currentRoom.currentEvent);
                    RollPartyDicesScreen rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>("Panel-RollPartyDices");
                    rollScreen.SetColliderActive();
                    rollScreen.SetNumber(SetSuccess, rollType, -1);
                    yield return StartCoroutine(rollScreen.RollPartyDices(null, 0.4f, false, true));

                    int successes = _rollsuccesses;
                    // Reaching the needed successes picks from the first group, and anything less
                    // picks from the second. For example, 3 needed and 3 rolled counts as success.
                    int neededSuccesses = int.Parse(currentRoom.currentEvent.eventOptions[1]);
                    if (successes >= neededSuccesses)
                    {
                        _currentTempEvent = currentRoom.currentEvent.dungeonEvents[Random.Range(0, currentRoom.currentEvent.subEventCounts[0])];
                    }
                    else
                    {
                        _currentTempEvent = currentRoom.currentEvent.dungeonEvents[Random.Range(currentRoom.currentEvent.subEventCounts[0], currentRoom.currentEvent.subEventCounts[0] + currentRoom.currentEvent.subEventCounts[1])];
                    }
                    break;
                case DungeonEventType.ChangeFloor:
                    if (_justChangedFloor)
                    {
                        yield break;
                    }

                    // Asks for confirmation only in rooms with more than one neighbour. Generated
                    // entrance and ladder rooms have exactly one neighbour, so they change floor
                    // without asking.
                    if (currentRoom.nearbyRooms.Count > 1)
                    {
                        PopupQuestion question = PopupQuestion.Show(new Popup.QuestionOptions()
                            .Title(Language.Get("Dungeon_ChangeFloor_Title", "Interface"))
                            .Message(Language.Get(currentRoom.isEntrance ? "Dungeon_ChangeFloor_Up" : "Dungeon_ChangeFloor_Down", "Interface")));
                        yield return StartCoroutine(question.Result.Wait);

                        if (!question.Result.Value.data.yes)
                        {
                            AllowMasterMenu = true;
                            yield break;
                        }
                    }

                    DungeonScreen dungeonScreen = ScreenHelper.Instance.GetScreen("Panel-Dungeon").GetComponent<DungeonScreen>();
                    dungeonScreen.Close();

                    List<Chat> moveChat = new List<Chat>();
                    moveChat.Add(currentRoom.isEntrance ? DungeonEventsContainer.Instance.moveDownChats[0] : DungeonEventsContainer.Instance.moveUpChats[0]);
                    yield return StartCoroutine(ShowChat(moveChat, null));

                    if (currentRoom.isEntrance)
                    {
                        // From an entrance, the party goes to the previous floor and lands in the
                        // ladder room's first neighbour. The ladder itself is marked visited.
                        floorIndex -= 1;
                        if (!currentFloor.visitedRooms.Contains(GetLadder(currentFloor)))
                        {
                            currentFloor.visitedRooms.Add(GetLadder(currentFloor));
                        }
                        GoToRoom(currentFloor.rooms[GetLadder(currentFloor)].nearbyRooms[0].roomId);
                    }
                    else
                    {
                        // From a ladder, the party goes to the next floor and lands in the first
                        // neighbour of the entrance room 0, which is marked visited.
                        floorIndex += 1;
                        if (!currentFloor.visitedRooms.Contains(0))
                        {
                            currentFloor.visitedRooms.Add(0);
                        }
                        GoToRoom(currentFloor.rooms[0].nearbyRooms[0].roomId);
                    }

                    ScreenHelper.Instance.GetScreen<SceneSubPanels>("Panel-Scene").ShowPlaceName(FloorText);
                    // Set after GoToRoom, because GoToRoom clears it.
                    _justChangedFloor = true;
                    AllowMasterMenu = true;
                    dungeonScreen.CreateDungeonVisuals();
                    yield break;
                default:
                    if (currentRoom.HasSubEvents)
                    {
                        // Events with sub-events pick one at random.
                        _currentTempEvent = currentRoom.currentEvent.dungeonEvents[Random.Range(0, currentRoom.currentEvent.dungeonEvents.Count)];
                    }
                    else
                    {
                        // An event without sub-events clears the room. If it is the last floor's
                        // quest end event or the last endEvents entry, the run counts as won.
                        currentRoom.roomType = 5;
                        if (IsQuestDungeon)
                        {
                            if (currentRoom.currentEvent == _questEndEvents[_questEndEvents.Count - 1])
                            {
                                _dungeonVictory = true;
                                GameManager.Instance.CurrentQuest.questState = QuestState.Success;
                                GameManager.Instance.CurrentQuest.ShowChatAndUpdateQuestState();
                                currentRoom.roomType = 5;
                            }
                        }
                        else if (endEvents != null && endEvents.Count > 0 && currentRoom.currentEvent == endEvents[endEvents.Count - 1])
                        {
                            _dungeonVictory = true;
                        }
                        AllowMasterMenu = true;
                        yield break;
                    }
                    break;
            }

            // Plays the chosen sub-event's chats, or calls ChatEnded again straight away, this
            // time with _currentTempEvent set.
            if (_currentTempEvent.chats != null && _currentTempEvent.chats.Count > 0)
            {
                yield return StartCoroutine(ShowChat(_currentTempEvent.chats, gameObject));
            }
            else
            {
                StartCoroutine(ChatEnded());
            }
            yield break;
        }

        // After Exit, the room is not advanced or saved.
        if (_exit)
        {
            AllowMasterMenu = true;
            yield break;
        }

        _currentTempEvent = null;

        // If more events remain, a between-events chat plays and roomType moves on one slot.
        // Otherwise the room is marked cleared (5) and the dungeon is saved.
        if (currentRoom.dungeonEvents.Count > currentRoom.currentEventIndex + 1)
        {
            Debug.Log("Line 1504: Go to next chat");
            yield return StartCoroutine(ShowChat(_nextEventChat.GetRandomItem()));
            currentRoom.roomType += 1;
            StartCoroutine(MoveToNextEvent());
        }
        else
        {
            currentRoom.roomType = 5; // Clear
            AllowMasterMenu = true;
            Debug.Log("Chat ended events over! DungeonRoom Cleared saving progression");
            CheckIfAllRoomsVisited();
            SaveManager.Instance.SaveCurrentDungeon();
        }
    }

    /// <summary>
    /// Carries out the current sub-event's reward type. eventAttribute1 holds the main value and
    /// eventAttribute2 an optional second one.
    /// </summary>
    IEnumerator GiveReward()
    {
        Debug.Log("GiveReward");
        List<Item> itemsDropped = new List<Item>();

        switch (_currentTempEvent.dungeonRewardType)
        {
            case DungeonRewardType.Gold:
            case DungeonRewardType.XP:
            case DungeonRewardType.Item:
                int xp = _currentTempEvent.dungeonRewardType == DungeonRewardType.XP ? int.Parse(_currentTempEvent.eventAttribute1) : 0;
                int gold = 0;
                int gold2 = 0;
                if (_currentTempEvent.dungeonRewardType == DungeonRewardType.Gold)
                {
                    gold = int.Parse(_currentTempEvent.eventAttribute1);
                    // An upper bound in eventAttribute2 turns a fixed amount into an inclusive
                    // range. For example, "10" and "20" give Random.Range(10, 21), so 10 to 20.
                    if (!string.IsNullOrEmpty(_currentTempEvent.eventAttribute2) && int.TryParse(_currentTempEvent.eventAttribute2, out gold2))
                    {
                        gold = Random.Range(gold, gold2 + 1);
                    }
                }

                if (_currentTempEvent.dungeonRewardType == DungeonRewardType.Item)
                {
                    int howMany = 0;
                    // A number in eventAttribute2 means that many copies of the item named in
                    // eventAttribute1. Otherwise a non-empty eventAttribute2 is itself the item
                    // name.
                    if (int.TryParse(_currentTempEvent.eventAttribute2, out howMany))
                    {
                        for (int i = 0; i < howMany; i++)
                        {
                            itemsDropped.Add(GameLibrary.Instance.GetItem(_currentTempEvent.eventAttribute1));
                        }
                    }
                    else if (_currentTempEvent.eventAttribute2 != string.Empty)
                    {
                        itemsDropped.Add(GameLibrary.Instance.GetItem(_currentTempEvent.eventAttribute2));
                    }
                }

                // Gold is scaled by Helper.GoldPct before bonuses are worked out, so the bonus is
                // based on the scaled amount.
                gold = Mathf.RoundToInt(gold * Helper.GoldPct);

                int totalGoldItemBonusAmount;
                Helper.CalculateCharacterGoldBonuses(gold, out totalGoldItemBonusAmount);
                List<VictoryScreen.Bonus> goldBonuses = new List<VictoryScreen.Bonus>();
                goldBonuses.Add(new VictoryScreen.Bonus("Victory_GoldItemBonus", totalGoldItemBonusAmount));

                int playerCharacterBonus = Mathf.FloorToInt(xp * GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupXPBonus, false));
                List<VictoryScreen.Bonus> listBonusXp = new List<VictoryScreen.Bonus>();
                listBonusXp.Add(new VictoryScreen.Bonus("Victory_PartyGroupBonus", playerCharacterBonus));

                // The victory screen runs before anything is granted, so experience, gold and
                // items are added after it closes.
                yield return StartCoroutine(ShowVictoryScreen(xp, listBonusXp, gold, goldBonuses, itemsDropped));

                GameManager.Instance.DistributeExp(xp);
                GameManager.Instance.GainGold(gold + totalGoldItemBonusAmount, false);

                foreach (Item item in itemsDropped)
                {
                    GameManager.Instance.AddItemToInventory(item);
                    StatsCenter.PartyGainedNewItem(item);
                }
                break;
            case DungeonRewardType.Heal:
            case DungeonRewardType.HealEnergy:
            case DungeonRewardType.Damage:
            case DungeonRewardType.DamageEnergy:
                // Heals or damages health or energy of every living player by the same amount.
                int value = int.Parse(_currentTempEvent.eventAttribute1);
                foreach (Character c in GameManager.Instance.GetAlivePlayers())
                {
                    if (_currentTempEvent.dungeonRewardType == DungeonRewardType.Heal)
                    {
                        c.Heal(value);
                    }
                    else if (_currentTempEvent.dungeonRewardType == DungeonRewardType.HealEnergy)
                    {
                        c.RecoverMana(value);
                    }
                    else if (_currentTempEvent.dungeonRewardType == DungeonRewardType.Damage)
                    {
                        c.ApplyDamage(value,string.Empty,false,false);
                    }
                    else if (_currentTempEvent.dungeonRewardType == DungeonRewardType.DamageEnergy)
                    {
                        c.DamageMP(value);
                    }
                }
                break;
            case DungeonRewardType.ShowMap:
                showMap = true;
                break;
            case DungeonRewardType.RemoveTraps:
                trapsRemoved = true;
                break;
            case DungeonRewardType.Battle:
                yield return StartCoroutine(HaveBattle());
                break;
            case DungeonRewardType.Trap:
                DungeonSubEvent temp = new DungeonSubEvent();
                temp.dungeonEventType = DungeonSubEventType.Trap;
                // Removes the "[Trap]" tag and runs HasTrap on a new sub-event, leaving
                // _currentTempEvent unchanged.
                temp.eventAttribute1 = _currentTempEvent.eventAttribute1.Replace("[Trap]", string.Empty);
                yield return StartCoroutine(HasTrap(temp));
                break;
            case DungeonRewardType.ExitDungeon:
                Exit(true);
                break;
        }
    }

    /// <summary>
    /// First applies each queued trap condition, at its level, to living players whose flag is
    /// false. Flags are counted over living players in slots 0-4. Then it starts either a random
    /// encounter or a battle against named monsters. A loss sends the party back to the previous
    /// room. A quest win against the quest target marks the quest as succeeded.
    /// </summary>
    IEnumerator HaveBattle()
    {
        if (_battleEffects.Count > 0)
        {
            foreach(BattleCondition bs in _battleEffects)
            {
                int effectIndex = 0;
                for (int i = 0; i < 5; ++i)
                {
                    if (GameManager.Instance.players.ContainsKey(i))
                    {
                        if(!GameManager.Instance.players[i].isDead)
                        {
                            if (!bs.battleEffectTargets[effectIndex])
                            {
                                Condition.Create(GameManager.Instance.players[i], GameLibrary.Instance.conditions.Find((X) => X.name == bs.battleEffect), bs.battleEffectLevel);
                            }
                            ++effectIndex;
                        }
                    }
                }
            }
        }

        if (_currentTempEvent.eventAttribute1.Contains("RandomBattle"))
        {
            // eventAttribute2 holds the stacked difficulty, so "45" is passed as 0.45.
            yield return StartCoroutine(BattleManager.Instance.DungeonRandomEncounter(int.Parse(_currentTempEvent.eventAttribute2) / 100f));
        }
        else
        {
            GameManager.Instance.monsterManager.Reset();

            string enemyname = _currentTempEvent.eventAttribute1.Replace("[Battle]", string.Empty);
            // For example, "[Battle][Goblin][Orc]" loses its tag to become "[Goblin][Orc]".
            // Splitting on '[' gives "", "Goblin]" and "Orc]", which are cleaned to Goblin and
            // Orc.
            string[] substrings = enemyname.Split("[".ToCharArray());
            if (substrings.Length > 1)
            {
                foreach (string ss in substrings)
                {
                    if (ss == string.Empty)
                        continue; // start of line begind closed []

                    string monstername = ss;
                    monstername = monstername.Replace("[", string.Empty);
                    monstername = monstername.Replace("]", string.Empty);
                    GameManager.Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster(monstername));
                }
            }
            else
            {
                // A single bare name is spawned as many times as the number in eventAttribute2, or
                // once if that is not a number.
                enemyname = enemyname.Replace("[", string.Empty);
                enemyname = enemyname.Replace("]", string.Empty);
                int count = 0;

                if (!int.TryParse(_currentTempEvent.eventAttribute2, out count))
                {
                    count = 1;
                }

                for (int i = 0; i < count; i++)
                {
                    GameManager.Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster(enemyname));
                }
            }

            GameManager.Instance.monsterManager.UpdateAllPositions(true);
            DungeonMasterAnimationController.Instance.ChangeMoodToDefault();

            NPCscreen.Instance.Close();

            // Start Chat if is EC2.
            if (IsQuestDungeon)
            {
                // The event's battleChats hold three chat lists: battle start, half health and
                // quarter health. They are given to the quest for this fight and cleared again
                // afterwards.
                if (currentRoom.currentEvent.battleChats != null)
                {
                    currentRoom.currentEvent.battleChats[0].ForEach((X) => Debug.Log(X.Text));
                    GameManager.Instance.CurrentQuest.chatBattleStart = currentRoom.currentEvent.battleChats[0];
                    GameManager.Instance.CurrentQuest.chatBattleHalfHP = currentRoom.currentEvent.battleChats[1];
                    GameManager.Instance.CurrentQuest.chatBattleQuarterHP = currentRoom.currentEvent.battleChats[2];
                    GameManager.Instance.CurrentQuest.chatBattleStart.ForEach((X) => Debug.Log(X.Text));
                }

                bool questHasBattleStartDialog = false;
                if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.chatBattleStart != null && GameManager.Instance.CurrentQuest.chatBattleStart.Count > 0)
                {
                    questHasBattleStartDialog = true;
                }

                if (questHasBattleStartDialog)
                {
                    // The flag is set only while the pre-battle quest chat plays.
                    MasterManager.Instance.inBattleChat = true;
                    yield return StartCoroutine(ShowChat(GameManager.Instance.CurrentQuest.chatBattleStart, null));
                    MasterManager.Instance.inBattleChat = false;
                }
                
            }

            yield return StartCoroutine(BattleManager.Instance.BattleMode(IsQuestDungeon));

            if (IsQuestDungeon && currentRoom.currentEvent.battleChats != null)
            {
                GameManager.Instance.CurrentQuest.chatBattleStart = null;
                GameManager.Instance.CurrentQuest.chatBattleHalfHP = null;
                GameManager.Instance.CurrentQuest.chatBattleQuarterHP = null;
            }
        }

        if (!BattleManager.Instance.WonLastFight)
        {
            AllowMasterMenu = true;
            // The room is removed from the visited list, so it counts as unexplored again, and the
            // party goes back to where it came from.
            currentFloor.visitedRooms.Remove(roomIndex);
            GoToRoom(previousRoom);
        }
        else
        {
            // Winning a fight whose enemy string contains the quest's target marks the quest as
            // succeeded.
            if (IsQuestDungeon && _currentTempEvent.eventAttribute1.Contains(GameManager.Instance.CurrentQuest.what) && !string.IsNullOrEmpty(GameManager.Instance.CurrentQuest.what))
            {
                // Make it the end room when the final boss has been killed.

                _dungeonVictory = true;

                GameManager.Instance.CurrentQuest.questState = QuestState.Success;
                GameManager.Instance.CurrentQuest.ShowChatAndUpdateQuestState();
            }
        }
    }

    /// <summary>
    /// Splits eventAttribute1 on '[' and removes the brackets. For example, "[X][Item][3]" becomes
    /// X, Item, 3. A number at index 2 means random items; a name at index 2 with a count at index
    /// 3 means fixed items. For [Gold], index 2 is the amount.
    /// </summary>
    IEnumerator GiveTreasure()
    {
        List<Item> dropitems = new List<Item>();
        int gold = 0;

        string[] attributes = _currentTempEvent.eventAttribute1.Split("[".ToCharArray(),System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < attributes.Length; i++)
        {
            attributes[i] = attributes[i].Replace("[", string.Empty);
            attributes[i] = attributes[i].Replace("]", string.Empty);
        }

        //Chest Attribute
        int itemcount = 0;
        if (_currentTempEvent.eventAttribute1.Contains("[Item]"))
        {
            if (int.TryParse(attributes[2], out itemcount))
            {
                // The parsed count is replaced by the stacked bonus + 1. A bonus of "2" at Level
                // 10 gives 3 random items at level 12.
                itemcount = int.Parse(_currentTempEvent.eventAttribute2) + 1;
                int levelmod = Level + int.Parse(_currentTempEvent.eventAttribute2);
                for (int i = 0; i < itemcount; i++)
                {
                    dropitems.Add(GameManager.Instance.GetRandomRewardItem(DropType.All, levelmod));
                }

            }
            else if (attributes.Length > 3 && int.TryParse(attributes[3], out itemcount))
            {
                Item item = GameLibrary.Instance.GetItem(attributes[2]);
                for (int i = 0; i < itemcount; i++)
                {
                    dropitems.Add(item);
                }
            }
            else
            {
                Debug.Log("Item attribute invalid: " + _currentTempEvent.eventAttribute1);
            }
        }
        else if (_currentTempEvent.eventAttribute1.Contains("[Gold]"))
        {
            gold = int.Parse(attributes[2]);
        }
        else
        {
            Debug.Log("Treasure type not implemented: " + _currentTempEvent.eventAttribute1);
        }

        // Same gold scaling and bonus steps as GiveReward. The gold is added only if the chest
        // held any.
        gold = Mathf.RoundToInt(gold * Helper.GoldPct);

        int totalGoldItemBonusAmount;
        Helper.CalculateCharacterGoldBonuses(gold, out totalGoldItemBonusAmount);
        List<VictoryScreen.Bonus> goldBonuses = new List<VictoryScreen.Bonus>();
        goldBonuses.Add(new VictoryScreen.Bonus("Victory_GoldItemBonus", totalGoldItemBonusAmount));

        yield return StartCoroutine(ShowVictoryScreen(0, null, gold, goldBonuses, dropitems));

        foreach(Item di in dropitems)
        {
            GameManager.Instance.AddItemToInventory(di);
            StatsCenter.PartyGainedNewItem(di);
        }

        if (gold > 0)
        {
            GameManager.Instance.GainGold(gold + totalGoldItemBonusAmount,false);
        }
    }

    /// <summary>
    /// Rolls the party's resistance against a trap described as [Trap][damage][condition][level].
    /// Living players who fail take damage plus Level and are marked for the condition in the next
    /// battle. If a second trap in the room has the same condition as the first, the two are
    /// merged. A full party wipe ends the run.
    /// </summary>
    IEnumerator HasTrap(DungeonSubEvent temp)
    {
        if(temp == null)
        {
            temp = _currentTempEvent;
        }

        if (!trapsRemoved)
        {
            // The entry is added before the roll, so the SetPlayersList callback fills this entry.
            _battleEffects.Add(new BattleCondition());

            RollPartyDicesScreen rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>("Panel-RollPartyDices");
            rollScreen.SetColliderActive();
            rollScreen.SetNumberReturnList(SetPlayersList, GetRollType(temp), -1);

            // For example, "[Trap][12][Poison][2]" splits into Trap, 12, Poison, 2. Failing
            // players take 12 + Level damage, and the condition level is 2, or 1 if none is given.
            List<string> trapInfo = new List<string>(temp.eventAttribute1.Split("[]".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries));

            ScreenHelper.Instance.GetScreen("Panel-CombatEffects").gameObject.SetActive(true);
            CreateDungeonEffect( trapInfo[2] );//Array { [Trap] , TrapDmg , TrapEffect , Lvl }

            // The condition name must be in the game's conditions list. Bonuses from that list
            // help the roll.
            int[] helpRolls = GameManager.Instance.GetBonusesToResistRoll(GameLibrary.Instance.conditions.Find((X) => X.name == trapInfo[2]));
            yield return StartCoroutine(rollScreen.RollPartyDices(helpRolls, 0.4f,true,true)); // unlikley that there will be more rolls
            RemoveDungeonEffect();

            _battleEffects[_battleEffects.Count - 1].battleEffect = GameLibrary.Instance.conditions.Find((X) => X.name == trapInfo[2]).name;

            if (trapInfo.Count > 3)
            {
                _battleEffects[_battleEffects.Count - 1].battleEffectLevel = int.Parse(trapInfo[3]);
            }
            else
            {
                _battleEffects[_battleEffects.Count - 1].battleEffectLevel = 1;
            }

            // damage partymembers who failed
            int index = 0;
            for (int i = 0; i < 5; ++i)
            {
                if (GameManager.Instance.players.ContainsKey(i))
                {
                    if (!GameManager.Instance.players[i].isDead)
                    {
                        if (!_battleEffects[_battleEffects.Count - 1].battleEffectTargets[index])
                        {
                            GameManager.Instance.players[i].ApplyDamage(int.Parse(trapInfo[1]) + Level, GameLibrary.Instance.conditions.Find((X) => X.name == trapInfo[2]).effect, false);
                        }
                        ++index;
                    }
                }
            }


            // Only the first two entries are compared. A player who resisted either trap is
            // spared, so [T, F] merged with [F, T] gives [T, T], and only players who failed both
            // stay targets.
            if (_battleEffects.Count > 1 && _battleEffects[0].battleEffect == _battleEffects[1].battleEffect)
            {
                for (int i = 0; i < _battleEffects[1].battleEffectTargets.Count; ++i)
                {
                    if (_battleEffects[1].battleEffectTargets[i])
                    {
                        _battleEffects[0].battleEffectTargets[i] = true;
                    }
                }
                //combine targets
                _battleEffects.RemoveAt(_battleEffects.Count - 1);
            }
            
            // Gives the dice results time to show before the trap result is handled.
            yield return new WaitForSeconds(1.5f); // after dice results are shown close the panel or it might instantly disapear
            if (GameManager.Instance.PlayersAlive() == 0)
            {
                ChatManager.Instance.RandomChat(ChatCategory.DungeonFailure);
                Exit(false);
            }
        }
        else
        {
            // Instead of rolling, the master says a prebuilt line from the Dungeons sheet.
            Chat dungeonTrapRemoved = new Chat();
            dungeonTrapRemoved.key = "TrapRemoved_1";
            dungeonTrapRemoved.sheet = "Dungeons";
            dungeonTrapRemoved.speaker = Speaker.Master;
            yield return StartCoroutine(ShowChat(dungeonTrapRemoved));
        }
    }

    #endregion
    #endregion

    /// <summary>
    /// Monster names for one floor. Used through monsterByDungeonFloor.
    /// </summary>
    [System.Serializable]
    public class DungeonEnemies
    {
        public List<string> monsters;
    }

    /// <summary>
    /// Pairs a room id with its FindPathList count, so AddEndEventToThisDungeon can sort rooms by
    /// distance.
    /// </summary>
    private class DHC
    {
        public int distance;
        public int roomid;
    }

    /// <summary>
    /// Shows the treasure-style victory screen with its jingle, then brings back the place's music.
    /// </summary>
    IEnumerator ShowVictoryScreen(int xp, List<VictoryScreen.Bonus> xpbonuses, int gold, List<VictoryScreen.Bonus> goldbonuses, List<Item> items)
    {
        yield return StartCoroutine(VictoryScreen.ShowAsync(xp, xpbonuses, gold, goldbonuses, items, VictoryType.Treasure, VictoryJingle.Treasure));

        MediaLibrary.Instance.PlayMusicFromPlace();
    }

    /// <summary>
    /// One sprung trap: the condition's name and level, and one flag per living player in slot
    /// order. True means the player resisted and is spared both the damage and the condition.
    /// </summary>
    class BattleCondition
    {
        public string battleEffect;
        public int battleEffectLevel;
        public List<bool> battleEffectTargets;
    }
}
