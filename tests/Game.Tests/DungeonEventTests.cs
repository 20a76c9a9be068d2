using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// What a crypt room holds besides treasure: traps and their rolls, a room battle won or lost,
/// and the container's challenge (roll) and character (option) events with their rewards.
/// Setup as in DungeonTests (CryptParty).
/// </summary>
public class DungeonEventTests
{
	#region helpers
	/// <summary>
	/// A new party in a crypt that rolled nothing; a copy of the container's event of this type
	/// (as the floor's generation makes it) goes into a neighbour of the entrance, in place of what
	/// it held. Returns that room.
	/// </summary>
	static DungeonRoom PutEvent(DungeonEventType type)
	{
		Dungeon crypt = CryptParty.NewPartyIn(0, 0, 0, 0);
		DungeonRoom room = crypt.currentRoom.nearbyRooms[0];
		room.dungeonEvents.Clear();
		room.dungeonEvents.Add(DungeonEventsContainer.Instance.events.Single(e => e.dungeonEventType == type).Clone());
		room.roomType = 0;
		return room;
	}
	#endregion

	[Fact]
	public void AFailedTrapRollHurtsEachCharacterByTheTrapsDamagePlusTheDungeonLevel()
	{
		Dungeon crypt = CryptParty.NewPartyIn(100, 0, 0, 0);
		// Every die shows 1: each character fails its Body roll (20 less its Body total).
		MasterManager.Instance.cheatRolls = 1;
		int room = CryptParty.RoomWith(DungeonEventType.Trap);
		var expected = GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hpTarget);
		foreach (DungeonEvent trap in crypt.currentFloor.rooms[room].dungeonEvents) {
			// "[Trap][damage][condition][level][roll]"
			int damage = int.Parse(trap.dungeonEvents[0].eventAttribute1.Split('[', ']').Where(s => s != "").ElementAt(1)) + crypt.Level;
			foreach (int slot in expected.Keys.ToList())
				expected[slot] = Mathf.Max(0, expected[slot] - damage);
		}

		CryptParty.Go(room);

		Assert.Equal(room, crypt.roomIndex);
		Assert.Equal(5, crypt.currentRoom.roomType);
		Assert.Equal(expected, GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hpTarget));
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void AWonRoomBattleClearsTheRoomAndThePartyMovesOn()
	{
		Dungeon crypt = CryptParty.NewPartyIn(0, 100, 0, 0);
		// A battle room with a way on (a dead end leads only back to the entrance).
		int room = crypt.currentRoom.nearbyRooms.First(r => r.nearbyRooms.Count > 1
			&& r.dungeonEvents.Any(e => e.dungeonEventType == DungeonEventType.Battle)).roomId;
		// The random encounter may bring up to six monsters that could fell a new party of two
		// before it acts: the party gets body enough to outlast their blows.
		foreach (Character p in GameManager.Instance.players.Values) {
			p.body += 100;
			p.UpdateMaxHP();
			p.hp = p.hpTarget = p.maxHP;
		}
		CryptParty.Go(room);
		Assert.True(MasterManager.Instance.IsInBattleMode);
		foreach (Character m in GameManager.Instance.monsterManager.GetAllMonsters(false))
			m.hpTarget = 1;

		Assert.True(BattleTests.PlayUntil(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory, BattleTests.Attack));
		GameRun.Do("wait 1.5", "click Panel-Victory/Continue", "wait 2");

		Assert.True(BattleManager.Instance.WonLastFight);
		Assert.False(MasterManager.Instance.IsInBattleMode);
		Assert.Equal(room, crypt.roomIndex);
		Assert.Equal(5, crypt.currentRoom.roomType);
		Assert.Equal(room, SaveManager.Instance.CampaignSave.CurrentDungeon.RoomIndex);
		int next = crypt.currentRoom.nearbyRooms.First(r => r.roomId != 0).roomId;
		CryptParty.Go(next);
		Assert.Equal(next, crypt.roomIndex);
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void ALostRoomBattleSendsThePartyBackToThePreviousRoomAndTheFightWaits()
	{
		Dungeon crypt = CryptParty.NewPartyIn(0, 100, 0, 0);
		int room = CryptParty.RoomWith(DungeonEventType.Battle);
		foreach (Character p in GameManager.Instance.players.Values)
			p.hpTarget = 1;
		CryptParty.Go(room);
		Assert.True(MasterManager.Instance.IsInBattleMode);

		// The party only takes cover until the monsters have struck everyone down.
		Assert.True(BattleTests.PlayUntil(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.Defeat,
			() => GameRun.Do("click Panel-PlayerBattle/Bar/DefendButton", "wait 0.1")));
		GameRun.Do("click Panel-Defeat/Continue", "wait 2");

		Assert.False(BattleManager.Instance.WonLastFight);
		Assert.Equal(0, crypt.roomIndex);
		Assert.DoesNotContain(room, crypt.currentFloor.visitedRooms);
		DungeonRoom lost = crypt.currentFloor.rooms[room];
		Assert.True(lost.roomType < 5);
		Assert.Contains(lost.dungeonEvents, e => e.dungeonEventType == DungeonEventType.Battle);
		Assert.True(MasterManager.Instance.IsAvailable);
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void ARoomWithTheStatueBeforeItsBattleStillPlaysTheBattle()
	{
		Dungeon crypt = CryptParty.NewPartyIn(0, 100, 0, 0);
		DungeonRoom room = crypt.currentFloor.rooms[CryptParty.RoomWith(DungeonEventType.Battle)];
		// The statue's type sorts before a battle, as the floor's generation orders a room.
		room.dungeonEvents.Insert(0, DungeonEventsContainer.Instance.events[0].Clone());

		CryptParty.Go(room.roomId);

		Assert.True(MasterManager.Instance.IsInBattleMode);
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void TheStrangersFirstOptionPaysItsGoldTimesTheGoldRate()
	{
		DungeonRoom room = PutEvent(DungeonEventType.Option);
		Assert.Equal(new[] { "DungeonEvent_3_2_Option_1", "DungeonEvent_3_2_Option_2" }, room.dungeonEvents[0].eventOptions);
		int gold = SaveManager.Instance.SharedSave.Gold;
		var hp = GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hpTarget);

		CryptParty.Go(room.roomId, 0);

		Assert.Equal(5, room.roomType);
		Assert.Equal(gold + Mathf.RoundToInt(25 * Helper.GoldPct), SaveManager.Instance.SharedSave.Gold);
		Assert.Equal(hp, GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hpTarget));
		Assert.Null(UnityEngine.Object.FindObjectOfType<ChatBalloonOption>());
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void AFailedChallengeRollPlaysItsFailedOutcomeWhicheverSecondTheDiceRollIn()
	{
		DungeonRoom room = PutEvent(DungeonEventType.Roll);
		DungeonEvent challenge = room.dungeonEvents[0];
		MasterManager.Instance.cheatRolls = 1;
		int gold = SaveManager.Instance.SharedSave.Gold;
		// The roll seeds the dice with the clock's whole seconds and the outcome is drawn after
		// it: the same challenge is met again, a second later each time.
		for (int i = 0; i < 3; i++) {
			foreach (Character p in GameManager.Instance.players.Values)
				p.hp = p.hpTarget = p.maxHP;
			room.dungeonEvents.Clear();
			room.dungeonEvents.Add(challenge.Clone());
			room.roomType = 0;
			EngineHost.RunSeconds(1);
			CryptParty.Go(room.roomId);
			Assert.Equal(5, room.roomType);
			Assert.All(GameManager.Instance.players.Values, p => Assert.Equal(p.maxHP - 3, p.hpTarget));
			Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);
			Assert.True(MasterManager.Instance.IsAvailable);
			CryptParty.Go(0);
		}
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void AChallengeWithEnoughSuccessesPaysItsGold()
	{
		DungeonRoom room = PutEvent(DungeonEventType.Roll);
		MasterManager.Instance.cheatRolls = 20;
		int gold = SaveManager.Instance.SharedSave.Gold;

		CryptParty.Go(room.roomId);

		Assert.Equal(5, room.roomType);
		Assert.Equal(gold + Mathf.RoundToInt(40 * Helper.GoldPct), SaveManager.Instance.SharedSave.Gold);
		Assert.Empty(CryptParty.Problems);
	}
}
