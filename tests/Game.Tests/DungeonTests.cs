using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A party of two (the opening quest done) that walks into the Old Crypt. The crypt's own settings
/// (event probabilities) may be set on the library's place before entering, as its content would.
/// </summary>
public static class CryptParty
{
	/// <summary>Exceptions and errors logged since Start.</summary>
	public static List<string> Problems = new List<string>();

	public static string Start(string dataDir = null)
	{
		dataDir = GameRun.Start(dataDir);
		Problems.Clear();
		Application.logMessageReceived += (m, s, t) => {
			if (t == LogType.Exception || t == LogType.Error)
				Problems.Add(t + ": " + m + "\n" + s);
		};
		return dataDir;
	}

	public static void NewParty()
	{
		GameManager.Instance.CreateNewGame(0);
		EngineHost.RunSeconds(3);
		StatusBar.Instance.SkipIntro();
		EngineHost.RunSeconds(1);
		GameLibrary lib = GameLibrary.Instance;
		GameManager.Instance.CreateNewPlayer(lib.playersTypes[0], lib.playersClass[0], lib.playersRaces[0], 1);
		GameManager.Instance.CreateNewPlayer(lib.playersTypes[1], lib.playersClass[1], lib.playersRaces[1], 3);
		GameManager.Instance.AddQuestCompleted(GameManager.Instance.currentCampaign.initialQuest.name);
		EngineHost.RunSeconds(1);
	}

	/// <summary>Sets the crypt's event probabilities (traps, battles, events, treasures) and enters it.</summary>
	public static Dungeon Enter(int traps, int battles, int events, int treasures)
	{
		Dungeon crypt = GameLibrary.Instance.GetPlace("Place_OldCrypt", true).GetComponent<Dungeon>();
		crypt.trapsProbability = traps;
		crypt.battlesProbability = battles;
		crypt.eventsProbability = events;
		crypt.treasuresProbability = treasures;
		GameManager.Instance.ChangePlace("Place_OldCrypt");
		EngineHost.RunSeconds(2);
		PartyAt.SettleBackground();
		return Dungeon;
	}

	/// <summary>Start, NewParty and Enter with these probabilities.</summary>
	public static Dungeon NewPartyIn(int traps, int battles, int events, int treasures)
	{
		Start();
		NewParty();
		return Enter(traps, battles, events, treasures);
	}

	public static Dungeon Dungeon { get { return GameManager.Instance.placeGO.GetComponent<Dungeon>(); } }

	public static DungeonScreen Map { get { return ScreenHelper.Instance.GetScreen<DungeonScreen>("Panel-Dungeon"); } }

	/// <summary>Opens the dungeon map as the master menu's dungeon button does.</summary>
	public static void OpenMap()
	{
		MasterManager.Instance.Dungeon();
		EngineHost.RunSeconds(0.5f);
	}

	/// <summary>
	/// Runs frames, reading on through the master's chats (the balloon's next button), picking the
	/// given option when the option balloon shows (clicking its item) and leaving a victory screen,
	/// until the room is cleared, a battle starts or the time is up.
	/// </summary>
	public static void Play(float seconds = 20, int option = -1)
	{
		for (float t = 0; t < seconds; t += 0.25f) {
			if (ChatManager.Instance.IsInChat)
				ChatManager.Instance.GoToNextChat();
			ChatBalloonOption balloon = UnityEngine.Object.FindObjectOfType<ChatBalloonOption>();
			if (balloon != null && option >= 0 && balloon._selection == -1)
				UICamera.Click(balloon.GetComponentsInChildren<OptionListItem>()[option].gameObject);
			if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory)
				ScreenHelper.Instance.Trigger(PanelStates.Back);
			EngineHost.RunSeconds(0.25f);
			if (MasterManager.Instance.IsInBattleMode)
				return;
			Dungeon d = Dungeon;
			if (d != null && d.currentRoom != null && d.currentRoom.roomType == 5 && !ChatManager.Instance.IsInChat
				&& ScreenHelper.Instance.CurrentPanelState != PanelStates.Victory && MasterManager.Instance.IsAvailable)
				return;
		}
	}

	/// <summary>Opens the map, clicks the room and plays it (picking the option given, if any).</summary>
	public static void Go(int room, int option = -1)
	{
		if (ScreenHelper.Instance.CurrentPanelState != PanelStates.Dungeon)
			OpenMap();
		Map.ChooseRoom(room);
		Play(option: option);
	}

	/// <summary>The rooms on the way from the current room to the target, through neighbours.</summary>
	public static List<int> PathTo(int target)
	{
		DungeonFloor floor = Dungeon.currentFloor;
		var from = new Dictionary<int, int> { { Dungeon.roomIndex, -1 } };
		var queue = new Queue<int>();
		queue.Enqueue(Dungeon.roomIndex);
		while (queue.Count > 0) {
			int r = queue.Dequeue();
			foreach (DungeonRoom n in floor.rooms[r].nearbyRooms)
				if (!from.ContainsKey(n.roomId)) {
					from[n.roomId] = r;
					queue.Enqueue(n.roomId);
				}
		}
		var path = new List<int>();
		for (int r = target; r != Dungeon.roomIndex; r = from[r])
			path.Insert(0, r);
		return path;
	}

	public static void WalkTo(int target)
	{
		foreach (int r in PathTo(target))
			Go(r);
	}

	public static int RoomWith(DungeonEventType type)
	{
		return Dungeon.currentRoom.nearbyRooms.First(r => r.dungeonEvents.Any(e => e.dungeonEventType == type)).roomId;
	}
}

public class DungeonTests
{
	[Fact]
	public void EnteringTheCryptBuildsItsFloorsAndTheMapMovesThePartyToANeighbour()
	{
		Dungeon crypt = CryptParty.NewPartyIn(0, 0, 0, 0);

		// Two floors of 1 big, 3 medium and 5 small rooms (bigRooms 1); floor 0 also has the
		// ladder room and floor 1 its entrance.
		Assert.Equal(2, crypt.floors.Count);
		Assert.All(crypt.floors, f => Assert.Equal(10, f.rooms.Count));
		Assert.Equal(0, crypt.floorIndex);
		Assert.Equal(0, crypt.roomIndex);
		Assert.True(crypt.currentRoom.isEntrance);
		Assert.Equal(new[] { 0 }, crypt.currentFloor.visitedRooms);
		Assert.True(crypt.GetLadder(crypt.currentFloor) > 0);
		DungeonEvent boss = crypt.floors[1].rooms.SelectMany(r => r.dungeonEvents).Single(e => e.source == DRESource.EndEvents);
		Assert.Equal("[Battle][CryptLord]", boss.dungeonEvents[0].eventAttribute1);

		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
		GameRun.Do("wait 0.5", "click Panel-Master/dungeonBtn", "wait 0.5");
		Assert.Equal(PanelStates.Dungeon, ScreenHelper.Instance.CurrentPanelState);
		Assert.Equal(10, CryptParty.Map.nest.GetComponentsInChildren<JalririaSimpleButton>().Length);

		int next = crypt.currentRoom.nearbyRooms[0].roomId;
		CryptParty.Map.ChooseRoom(next);
		CryptParty.Play();

		// An empty room plays its line and is cleared; the save follows the party.
		Assert.Equal(next, crypt.roomIndex);
		Assert.Equal(5, crypt.currentRoom.roomType);
		Assert.Contains(next, crypt.currentFloor.visitedRooms);
		Assert.Equal(next, SaveManager.Instance.CampaignSave.CurrentDungeon.RoomIndex);
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void ARoomThatIsNotANeighbourCannotBeEntered()
	{
		Dungeon crypt = CryptParty.NewPartyIn(0, 0, 0, 0);
		CryptParty.OpenMap();
		int far = crypt.currentFloor.rooms.First(r => r.roomId != 0 && !crypt.currentRoom.nearbyRooms.Contains(r)).roomId;

		CryptParty.Map.ChooseRoom(far);
		EngineHost.RunSeconds(2);

		Assert.Equal(0, crypt.roomIndex);
		Assert.DoesNotContain(far, crypt.currentFloor.visitedRooms);
		Assert.False(CryptParty.Map.cannotChangeRoom);
	}

	[Fact]
	public void TreasuresInOneRoomMergeIntoOneWithABonusAndTheChestPays()
	{
		Dungeon crypt = CryptParty.NewPartyIn(0, 0, 0, 100);

		// Every slot rolled a treasure: big rooms (4 slots) keep one with bonus 3, medium (2) one
		// with bonus 1, small ones bonus 0. The entrance, ladder and end rooms hold none.
		foreach (DungeonRoom r in crypt.currentFloor.rooms.Where(r => r.dungeonEvents.Any(e => e.dungeonEventType == DungeonEventType.Treasure))) {
			DungeonEvent t = Assert.Single(r.dungeonEvents);
			Assert.Equal((r.roomSize == 0 ? 3 : r.roomSize == 1 ? 1 : 0).ToString(), t.stacked);
		}

		int gold = SaveManager.Instance.SharedSave.Gold;
		int items = GameManager.Instance.itemInventory.Values.Sum();
		CryptParty.Go(CryptParty.RoomWith(DungeonEventType.Treasure));

		Assert.Equal(5, crypt.currentRoom.roomType);
		Assert.True(SaveManager.Instance.SharedSave.Gold > gold || GameManager.Instance.itemInventory.Values.Sum() > items);
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void ABattleRoomStartsAFightWithTheFloorsMonsters()
	{
		Dungeon crypt = CryptParty.NewPartyIn(0, 100, 0, 0);

		CryptParty.Go(CryptParty.RoomWith(DungeonEventType.Battle));

		Assert.True(MasterManager.Instance.IsInBattleMode);
		Assert.Equal(PanelStates.BattleMode, ScreenHelper.Instance.CurrentPanelState);
		var names = GameManager.Instance.monsterManager.GetAllMonsters(true).Select(m => m.name.Replace("(Clone)", "")).ToList();
		Assert.NotEmpty(names);
		Assert.All(names, n => Assert.Contains(n, new[] { "Rat", "Skeleton" }));
	}

	[Fact]
	public void TheLadderLeadsToTheNextFloorWhoseEndRoomHoldsTheBoss()
	{
		Dungeon crypt = CryptParty.NewPartyIn(0, 0, 0, 0);

		CryptParty.WalkTo(crypt.GetLadder(crypt.currentFloor));
		EngineHost.RunSeconds(1);
		CryptParty.Play();

		Assert.Equal(1, crypt.floorIndex);
		Assert.Equal(crypt.currentFloor.rooms[0].nearbyRooms[0].roomId, crypt.roomIndex);
		Assert.Contains(0, crypt.currentFloor.visitedRooms);

		int bossRoom = crypt.currentFloor.rooms.First(r => r.dungeonEvents.Any(e => e.source == DRESource.EndEvents)).roomId;
		CryptParty.WalkTo(bossRoom);

		Assert.True(MasterManager.Instance.IsInBattleMode);
		Assert.Contains(GameManager.Instance.monsterManager.GetAllMonsters(true), m => m.name.StartsWith("CryptLord"));
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void ADungeonInProgressIsSavedAndTheSameFloorsAreFoundAfterLoading()
	{
		string dir = CryptParty.Start();
		CryptParty.NewParty();
		SaveManager.Instance.TutorialShown = true;
		Dungeon crypt = CryptParty.Enter(30, 0, 40, 30);
		int next = crypt.currentRoom.nearbyRooms[0].roomId;
		// The room the party walks into is left empty (a rolled option event would wait on the
		// player's choice), so entering clears it; the other rooms keep what the floor rolled.
		crypt.currentFloor.rooms[next].dungeonEvents.Clear();
		CryptParty.Go(next);
		EngineHost.RunSeconds(2);
		Assert.False(MasterManager.Instance.IsInBattleMode);
		SaveManager.Instance.SaveCurrentDungeon();
		// A new game's slot reaches the shared save on disk only when something writes it (gold,
		// the load game screen); written here so the slot can be continued.
		SaveManager.Instance.SaveSharedToDisk();
		EngineHost.RunSeconds(0.5f);
		string Layout(Dungeon d) => string.Join(" | ", d.floors.Select(f => string.Join(";", f.rooms.Select(r =>
			r.roomId + ":" + string.Join(",", r.ownCells.Select(c => c.x + "." + c.y)) + ">" + string.Join(",", r.nearbyRooms.Select(n => n.roomId))
			+ "#" + string.Join(",", r.dungeonEvents.Select(e => e.dungeonEventType + "/" + e.DECID))))));
		string before = Layout(crypt);
		int[] visited = crypt.currentFloor.visitedRooms.ToArray();

		CryptParty.Start(dir);
		SaveManager.Instance.ContinueSavedGame(0);
		EngineHost.RunSeconds(3);

		Assert.Equal("Place_OldCrypt", GameManager.Instance.Place);
		Dungeon loaded = CryptParty.Dungeon;
		Assert.NotNull(loaded);
		Assert.Equal(0, loaded.floorIndex);
		Assert.Equal(next, loaded.roomIndex);
		Assert.Equal(before, Layout(loaded));
		Assert.Equal(visited, loaded.currentFloor.visitedRooms.ToArray());
		Assert.Equal(5, loaded.currentRoom.roomType);
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void LeavingTheCryptTakesTheRoadOutAndForgetsTheDungeon()
	{
		CryptParty.NewPartyIn(0, 0, 0, 0);
		CryptParty.OpenMap();

		CryptParty.Map.Exit();
		// The wait lets the background change finish (DrawBackground.ChangingBackground is static).
		GameRun.Do("wait 0.5", "click Panel-Question(Clone)/Button-Yes", "wait 4");

		Assert.Equal("Place_SteamFlats", GameManager.Instance.Place);
		Assert.Null(SaveManager.Instance.CampaignSave.CurrentDungeon);
		Assert.False(CryptParty.Map.gameObject.activeSelf);
	}
}
