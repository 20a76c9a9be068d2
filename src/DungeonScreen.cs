/*
 * Draws a dungeon floor's map as a scrollable screen of room icons and lets the player move to an
 * adjacent room by tapping or by using a controller. CreateDungeonVisuals must run before the
 * screen is enabled: it reads the current Dungeon from GameManager, builds one clickable icon per
 * room keyed by room index, and places the stairs markers. OnEnable then shows or hides icons by
 * visited state and the map flag, places the current-room marker and the neighbour arrows, and
 * registers for input. The cannotChangeRoom flag blocks room changes and exiting while a move is
 * under way, and OnEnable clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SaveData;

public class DungeonScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener
{
    public UILabel dungeonName;
    public Transform nest;
    public Transform currRoomArrow;
    public UISprite dungeonMap;
    public GameObject mapIconPrefab;
    public UISprite bg;

    public Dungeon currPlace;

    /// <summary>
    /// Maps each room index to its icon. Keys run from 0 to rooms.Count - 1 because
    /// CreateDungeonVisuals adds them in that order, and other methods index into it by room index,
    /// roomId and ladder index.
    /// </summary>
    private Dictionary<int, GameObject> iconPositions = new Dictionary<int, GameObject>();

    public GameObject scrollable;

    public UIScrollView scrollPanel;

    public List<DungeonRoomsHelper> dungeons = new List<DungeonRoomsHelper>();

    public GameObject stairsDownPrefab;
    public GameObject stairsUpPrefab;
    UISprite entrance;
    UISprite exit;

    /// <summary>
    /// Pool of eight arrow sprites, created on the first build and reused on later builds.
    /// </summary>
    List<UISprite> arrows = new List<UISprite>();

    /// <summary>
    /// Set by ChooseRoom while a move is under way. It blocks further room choices, exiting and
    /// left-stick selection.
    /// </summary>
    public bool cannotChangeRoom;

    public GameObject buttons;
    public GameObject controllerBG;

    void Awake()
    {
        // Anchors the background to the main camera with fixed pixel insets on each side.
        this.bg.SetAnchor(Camera.main.gameObject, 10, 40, -10, -45);
    }

    public void CreateDungeonVisuals()
    {
        this.currPlace = GameManager.Instance.placeGO.GetComponent<Dungeon>();

        this.dungeonMap.spriteName = currPlace.dungeonMap;
        this.dungeonMap.MakePixelPerfect();
        this.dungeonMap.transform.localScale = Vector3.one;

        // The map is square, 66 units per room on each side. For example, 5 rooms gives 330 by
        // 330.
        this.dungeonMap.SetDimensions(this.currPlace.currentFloor.rooms.Count * 2 * 33, this.currPlace.currentFloor.rooms.Count * 2 * 33);

        // Destroys the previous floor's icons. Connection markers are parented to their icons, so
        // they are destroyed with them.
        for (int i = this.iconPositions.Count - 1; i > -1; i--)
        {
            GameObject.Destroy(this.iconPositions[i].gameObject);
            this.iconPositions[i] = null;
        }
        this.iconPositions.Clear();

        if (this.arrows.Count == 0)
        {
            for (int j = 0; j < 8; j++)
            {
                UISprite arrowSprite = (Instantiate(Resources.Load("DungeonArrow")) as GameObject).GetComponent<UISprite>();
                arrowSprite.transform.parent = this.nest.transform;
                arrowSprite.transform.localScale = Vector3.one;
                arrowSprite.gameObject.SetActive(false);
                this.arrows.Add(arrowSprite);
            }
        }

        for (int i = 0; i < this.currPlace.currentFloor.rooms.Count; i++)
        {
            DungeonRoom X = this.currPlace.currentFloor.rooms[i];
            var rm = (GameObject)Instantiate(this.mapIconPrefab, Vector3.zero, Quaternion.identity);
            rm.transform.parent = this.nest;
            // Icon positions are offsets from the lower-left corner of the map's bounds, measured
            // relative to the map's parent. z = -1 keeps the icon in front of the map.
            rm.transform.localPosition = new Vector3(this.dungeonMap.CalculateBounds(this.dungeonMap.transform.parent).min.x + X.iconPos.x, this.dungeonMap.CalculateBounds(this.dungeonMap.transform.parent).min.y + X.iconPos.y, -1f);
            rm.transform.localScale = Vector3.one;
         
            this.iconPositions.Add(i, rm);

            this.iconPositions[i].SetActive(true);

            // A click calls ChooseRoom with this room's index.
            rm.GetComponent<JalririaSimpleButton>().SetClickDelegate("ChooseRoom", this, new object[] { i });
             
            rm.GetComponent<UISprite>().spriteName = X.spritename;
            rm.transform.GetChild(0).GetComponent<UISprite>().spriteName = X.childspritename;


            rm.GetComponent<UISprite>().MakePixelPerfect();
            rm.transform.GetChild(0).GetComponent<UISprite>().MakePixelPerfect();

            if (X.showdoor)
            {
                var cm = Instantiate(Resources.Load("DungeonConnectionMarker")) as GameObject;
                cm.transform.parent = this.nest;
                cm.transform.localPosition = new Vector3(this.dungeonMap.CalculateBounds(this.dungeonMap.transform.parent).min.x + X.doorIcon.x, this.dungeonMap.CalculateBounds(this.dungeonMap.transform.parent).min.y + X.doorIcon.y, -1f);
                cm.transform.localScale = Vector3.one;
                // The marker is reparented only after it has been positioned under nest, so it
                // keeps its map position and is removed along with the room icon.
                cm.transform.parent = rm.transform;
                cm.GetComponent<UISprite>().spriteName = currPlace.graphicsSetName + "_doorway";
                if (X.rotateDoor)
                {
                    cm.transform.Rotate(0, 0, 90);
                }
            }
        }

        // The stairs markers are created once and only moved on later builds. The entrance always
        // sits on room 0.
        if (this.entrance == null)
        {
            this.entrance = (Instantiate(this.stairsDownPrefab) as GameObject).GetComponent<UISprite>();
            this.entrance.transform.parent = this.nest.transform;
            this.entrance.transform.localScale = Vector3.one;
        }
        this.entrance.transform.position = this.iconPositions[0].transform.position;
        this.entrance.spriteName = currPlace.graphicsSetName + "_stairsdown";

        if (this.exit == null)
        {
            this.exit = (Instantiate(this.stairsUpPrefab) as GameObject).GetComponent<UISprite>();
            this.exit.transform.parent = this.nest.transform;
            this.exit.transform.localScale = Vector3.one;
        }

        // GetLadder returns a room index, or a negative value when this floor has none. In that
        // case the exit keeps its previous position, and OnEnable hides it.
        if (currPlace.GetLadder(this.currPlace.currentFloor) > -1)
        {
            this.exit.transform.position = this.iconPositions[this.currPlace.GetLadder(this.currPlace.currentFloor)].transform.position;
            this.exit.spriteName = currPlace.graphicsSetName + "_stairsdown";
        }   
    }

    void OnEnable()
    {
        // Shows either the on-screen buttons or the controller background, matching the current
        // input mode.
        OnControllerChange();

        for (int i = 0; i < this.currPlace.currentFloor.rooms.Count; i++)
        {
            // The icon's first child is shown only for rooms not yet visited.
            if (this.currPlace.currentFloor.visitedRooms.Contains(i))
            {
                this.iconPositions[i].transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                this.iconPositions[i].transform.GetChild(0).gameObject.SetActive(true);
            }

            // This sets the base visibility of every icon from the dungeon's showMap flag. The
            // next loop then overrides it for rooms already reached.
            if (!currPlace.showMap)
            {
                this.iconPositions[i].SetActive(false);
            }
            else
            {
                this.iconPositions[i].SetActive(true);
            }
        }

        for (int i = 0; i < this.currPlace.currentFloor.visitedRooms.Count; i++)
        {
            // Visited rooms and all of their neighbours stay visible even when showMap is off.
            // This relies on each room's roomId matching its icon index.
            this.iconPositions[this.currPlace.currentFloor.rooms[this.currPlace.currentFloor.visitedRooms[i]].roomId].SetActive(true);
            this.currPlace.currentFloor.rooms[this.currPlace.currentFloor.visitedRooms[i]].nearbyRooms.ForEach(X =>
            {

                this.iconPositions[X.roomId].SetActive(true);

            }
            );
        }

        UpdateCurrentPosMarker();
        UpdateArrows();

        if (this.currPlace.GetLadder(this.currPlace.currentFloor) > -1)
        {
            // The exit marker is visible only when the ladder room's icon is visible.
            this.exit.gameObject.SetActive(this.iconPositions[this.currPlace.GetLadder(this.currPlace.currentFloor)].activeSelf);
        }
        else
        {
            this.exit.gameObject.SetActive(false);
        }

        // Colliders are resized after the icons have been resized and shown, so the click areas
        // match the sprites.
        foreach (var b in this.nest.GetComponentsInChildren<JalririaSimpleButton>())
        {
            b.ButtonSprite.ResizeCollider();
        }

        if (this.scrollPanel.panel != null)
        {
            // Scrolls so the current room marker is centred. This is skipped when the scroll view
            // has no panel.
            JalririaNGUITools.CenterScrollViewOnLocalPos(this.scrollPanel, this.currRoomArrow.localPosition);
        }

        if (this.currPlace.floorCount > 1)
        {
            // The floor number shown is floorIndex + startingFloor. For example, index 0 with a
            // starting floor of 1 shows "1". It appears only for multi-floor dungeons.
            this.dungeonName.text = this.currPlace.placeName + "\n " + Language.Get("Dungeon_Floor", "Interface") + " " + (this.currPlace.floorIndex + this.currPlace.startingFloor).ToString(); 
        }
        else
        {
            this.dungeonName.text = this.currPlace.placeName;
        }

        // Clears any lock left by an earlier ChooseRoom.
        this.cannotChangeRoom = false;

        if (this.currPlace != null)
        {
            this.currPlace.DungeonScreenOpened();
        }
        // Paired with UnregisterListener in OnDisable.
        JalririaInputManager.RegisterListener(this);
    }

    void UpdateCurrentPosMarker()
    {
        // The marker copies the current room icon's local position. Both are children of nest.
        this.currRoomArrow.localPosition = this.iconPositions[this.currPlace.roomIndex].transform.localPosition;
    }

    /// <summary>
    /// Places one arrow on each border between the current room and a neighbour, up to the eight
    /// pooled arrows. Any unused arrows are hidden.
    /// </summary>
    void UpdateArrows()
    {
        for (int i = 0; i < this.arrows.Count; i++)
        {
            if (i < this.currPlace.currentRoom.nearbyRooms.Count)
            {
                // mycell is the neighbour's cell nearest the current room's first cell. othercell
                // is the current room's cell nearest that cell, giving the pair of cells on either
                // side of the border.
                Cell mycell = Dungeon.GetNearestCellInCollection(this.currPlace.currentRoom.nearbyRooms[i].ownCells, this.currPlace.currentRoom.ownCells[0]);
                Cell othercell = Dungeon.GetNearestCellInCollection(this.currPlace.currentRoom.ownCells, mycell);

                // Cell centres on a 33-unit grid, offset by 17. For example, cell (2, 0) maps to
                // (83, 17).
                Vector2 mypos = new Vector2(17 + (33 * mycell.x), 17 + (33 * mycell.y));
                Vector2 otherpos = new Vector2(17 + (33 * othercell.x),  17 + (33 * othercell.y));

                // Starts the arrow at the midpoint between the two cell centres, measured from the
                // map's lower-left corner.
                this.arrows[i].transform.localPosition = new Vector2(this.dungeonMap.CalculateBounds(this.dungeonMap.transform.parent).min.x, this.dungeonMap.CalculateBounds(this.dungeonMap.transform.parent).min.y) + Vector2.Lerp(otherpos, mypos, 0.5f);

                // The arrow is pushed 11 units toward the neighbour's cell and turned to 0, 180,
                // 270 or 90 degrees depending on the direction. If the cells differ on both axes,
                // neither branch runs: the arrow stays at the midpoint and keeps its previous
                // rotation.
                if (mypos.x == otherpos.x)
                {
                    if (mypos.y > otherpos.y)
                    {
                        this.arrows[i].transform.localPosition += new Vector3(0f, 11);
                        this.arrows[i].transform.rotation = Quaternion.Euler(Vector3.zero);
                    }
                    else
                    {
                        this.arrows[i].transform.localPosition += new Vector3(0f, -11);
                        this.arrows[i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
                    }

                }
                else if (mypos.y == otherpos.y)
                {
                    if (mypos.x > otherpos.x)
                    {
                        this.arrows[i].transform.localPosition += new Vector3(11, 0f);
                        this.arrows[i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, 270));
                    }
                    else
                    {
                        this.arrows[i].transform.localPosition += new Vector3(-11, 0f);
                        this.arrows[i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
                    }
                }

                this.arrows[i].gameObject.SetActive(true);
            }
            else
            {
                this.arrows[i].gameObject.SetActive(false);
            }
        }
    }

    public void ClearDungeonInformations()
    {
        this.dungeons.Clear();
    }

    /// <summary>
    /// Moves to room id only if it neighbours the current room. Choosing the current room or a
    /// non-neighbour releases the lock right away.
    /// </summary>
    public void ChooseRoom(int id)
    {
        if (this.cannotChangeRoom)
        {
            return;
        }
        // The lock stays set after a successful move, until OnEnable clears it.
        this.cannotChangeRoom = true;

        if (id == this.currPlace.roomIndex)
        {
            this.cannotChangeRoom = false;
            return;
        }

        DungeonFloor X = this.currPlace.currentFloor;

        bool visited = X.visitedRooms.Contains(id);
        bool neighbour = X.rooms[this.currPlace.roomIndex].nearbyRooms.Contains(X.rooms[id]);
        if (neighbour)
        {
            this.currPlace.GoToRoom(id);
            UpdateCurrentPosMarker();
            // Arrows are refreshed only when the target room was already visited before the move.
            if (visited)
            {
                UpdateArrows();
            }
        }
        else
        {
            this.cannotChangeRoom = false;
        }

    }

    public void OnControllerChange()
    {
        NGUITools.SetActive(this.buttons, !MasterManager.Instance.controllerPanels);
        NGUITools.SetActive(this.controllerBG, MasterManager.Instance.controllerPanels);
    }

    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Accept / Confirm":
                ControllerSelector.Instance.Select(false);
                ControllerSelector.Instance.Reset();
                break;
            case "Action3":
                this.Exit();
                break;
            case "Cancel / Close":
                this.Close();
                break;
            default:
                // Other events return here, so the tap sound plays only for the three handled
                // keys.
                return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }

    List<JalririaSimpleButton> GetButtons()
    {
        // Collects the active room buttons whose intParamValue matches the current room or one of
        // its neighbours. These are the only icons the controller may select.
        List<JalririaSimpleButton> newList = new List<JalririaSimpleButton>();
        List<int> nearbyrooms = this.GetNearbyRoomsIds();
        newList.AddRange(nest.GetComponentsInChildren<JalririaSimpleButton>(false));
        newList.RemoveAll(X => !nearbyrooms.Contains(X.GetDataholder().intParamValue));
        
        return newList;
    }

    List<int> GetNearbyRoomsIds()
    {
        List<int> newlist = new List<int>();
        this.currPlace.currentRoom.nearbyRooms.ForEach(X =>
                {
                    newlist.Add(X.roomId);
            
                }
            );
        // The current room is included so the selector can start on it.
        newlist.Add(this.currPlace.currentRoom.roomId);

        return newlist;
    }

    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt)
        {
            case "leftstick":
                // While a move is locked, any non-zero stick movement is ignored.
                if (cannotChangeRoom && movement != Vector2.zero)
                {
                    break;
                }

                // The selector is set up on first use, starting on the current room's button among
                // the reachable buttons.
                if (!ControllerSelector.Instance.Initialized)
                {
                    List<JalririaSimpleButton> test = this.GetButtons();
                    int index = test.FindIndex(x => x.GetDataholder().intParamValue == this.currPlace.currentRoom.roomId);
                    ControllerSelector.Instance.Init(false, true, index, test.ToArray());
                }

                ControllerSelector.Instance.Move(movement);
                break;
            case "rightstick":
                // The right stick scrolls the map without changing the selection.
                Helper.ControllerScroll(this.scrollPanel, movement.x, movement.y);
                break;
            default:
                return;
        }
    }


    void OnDisable()
    {
        // Also runs when the screen is closed, so the selector is closed and listeners are removed
        // however the screen is hidden.
        ControllerSelector.Instance.Close(false);
        ScreenHelper.Instance.Trigger(PanelStates.Background);
        JalririaInputManager.UnregisterListener(this);
    }

    public void Close()
    {
        ControllerSelector.Instance.Close(false);
        this.gameObject.SetActive(false);
    }

    public void Exit()
    {
        // Ignored while a room change is under way.
        if (this.cannotChangeRoom)
        {
            return;
        }

        StartCoroutine(ExitDungeon());
    }

    IEnumerator ExitDungeon()
    {
        var options = new Popup.QuestionOptions();
        var popup = PopupQuestion.Show(options.Title(Language.Get("Dungeon_Exit", "Interface")).Message(Language.Get("Dungeon_Quit_Message", "Interface")));

        yield return StartCoroutine(popup.Result.Wait);
        if (popup.Result.Value.data.yes)
        {
            // The lock is checked again because a move may have started while the question was
            // open.
            if(!this.cannotChangeRoom)
            {
                this.currPlace.Exit(false);
                this.gameObject.SetActive(false);
            }
        }
    }
}
