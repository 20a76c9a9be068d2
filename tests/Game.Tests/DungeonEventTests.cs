using System;
using System.Collections.Generic;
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
	static PlayerBattleScreen PlayerBattle { get { return ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle"); } }

	/// <summary>
	/// Puts a copy of the container's event of this type (as the floor's generation does) into a
	/// neighbour of the entrance, in place of what it held, and returns that room.
	/// </summary>
	static DungeonRoom PutEvent(Dungeon crypt, DungeonEventType type)
	{
		DungeonRoom room = crypt.currentRoom.nearbyRooms[0];
		room.dungeonEvents.Clear();
		room.dungeonEvents.Add(DungeonEventsContainer.Instance.events.Single(e => e.dungeonEventType == type).Clone());
		room.roomType = 0;
		return room;
	}

	/// <summary>
	/// Clicks the room on the map and plays it: reads on through chats, picks the given option
	/// when the option balloon shows (clicking its item), leaves victory screens, until the room
	/// is cleared and the master menu is free again.
	/// </summary>
	static void PlayRoom(int room, int option = -1)
	{
		CryptParty.OpenMap();
		CryptParty.Map.ChooseRoom(room);
		for (float t = 0; t < 30; t += 0.25f) {
			if (ChatManager.Instance.IsInChat)
				ChatManager.Instance.GoToNextChat();
			ChatBalloonOption balloon = UnityEngine.Object.FindObjectOfType<ChatBalloonOption>();
			if (balloon != null && option >= 0 && balloon._selection == -1)
				UICamera.Click(balloon.GetComponentsInChildren<OptionListItem>()[option].gameObject);
			if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory)
				ScreenHelper.Instance.Trigger(PanelStates.Back);
			EngineHost.RunSeconds(0.25f);
			Dungeon d = CryptParty.Dungeon;
			if (d.roomIndex == room && d.currentRoom.roomType == 5 && !ChatManager.Instance.IsInChat
				&& ScreenHelper.Instance.CurrentPanelState != PanelStates.Victory && MasterManager.Instance.IsAvailable)
				return;
		}
	}

	/// <summary>Runs the battle until done; on a player's turn the given action is played.</summary>
	static bool Fight(Func<bool> done, Action onPlayerTurn, float maxSeconds = 120f)
	{
		for (float t = 0; t < maxSeconds; t += 0.25f) {
			if (done())
				return true;
			if (PlayerBattle.gameObject.activeInHierarchy && PlayerBattle.bar.activeInHierarchy)
				onPlayerTurn();
			EngineHost.RunSeconds(0.25f);
		}
		return done();
	}

	/// <summary>The battle bar's attack, then a click on the first living monster's slot.</summary>
	static void Attack()
	{
		GameRun.Do("click Panel-PlayerBattle/Bar/AttackButton", "wait 0.1");
		MonsterManager mm = GameManager.Instance.monsterManager;
		var target = mm.GetAllMonsters(false).FirstOrDefault(m => !m.isDead && mm.IsOpenToAttack(m.Position));
		if (target != null && ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").activeInHierarchy)
			GameRun.Do("click MonsterSlots/Slot" + target.Position, "wait 0.1");
	}

	static Dictionary<int, int> Hps() { return GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hp); }
	#endregion

	[Fact]
	public void AFailedTrapRollHurtsEachCharacterByTheTrapsDamagePlusTheDungeonLevel()
	{
		CryptParty.Start();
		CryptParty.NewParty();
		Dungeon crypt = CryptParty.Enter(100, 0, 0, 0);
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

		PlayRoom(room);

		Assert.Equal(room, crypt.roomIndex);
		Assert.Equal(5, crypt.currentRoom.roomType);
		Assert.Equal(expected, GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hpTarget));
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void AWonRoomBattleClearsTheRoomAndThePartyMovesOn()
	{
		CryptParty.Start();
		CryptParty.NewParty();
		Dungeon crypt = CryptParty.Enter(0, 100, 0, 0);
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

		Assert.True(Fight(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory, Attack));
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
		CryptParty.Start();
		CryptParty.NewParty();
		Dungeon crypt = CryptParty.Enter(0, 100, 0, 0);
		int room = CryptParty.RoomWith(DungeonEventType.Battle);
		foreach (Character p in GameManager.Instance.players.Values)
			p.hpTarget = 1;
		CryptParty.Go(room);
		Assert.True(MasterManager.Instance.IsInBattleMode);

		// The party only takes cover until the monsters have struck everyone down.
		Assert.True(Fight(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.Defeat,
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
	public void TheStrangersFirstOptionPaysItsGoldTimesTheGoldRate()
	{
		CryptParty.Start();
		CryptParty.NewParty();
		Dungeon crypt = CryptParty.Enter(0, 0, 0, 0);
		DungeonRoom room = PutEvent(crypt, DungeonEventType.Option);
		Assert.Equal(new[] { "DungeonEvent_3_2_Option_1", "DungeonEvent_3_2_Option_2" }, room.dungeonEvents[0].eventOptions);
		int gold = SaveManager.Instance.SharedSave.Gold;
		var hp = GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hpTarget);

		PlayRoom(room.roomId, 0);

		Assert.Equal(5, room.roomType);
		Assert.Equal(gold + Mathf.RoundToInt(25 * Helper.GoldPct), SaveManager.Instance.SharedSave.Gold);
		Assert.Equal(hp, GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hpTarget));
		Assert.Null(UnityEngine.Object.FindObjectOfType<ChatBalloonOption>());
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void AFailedChallengeRollHurtsEveryCharacter()
	{
		CryptParty.Start();
		CryptParty.NewParty();
		Dungeon crypt = CryptParty.Enter(0, 0, 0, 0);
		DungeonRoom room = PutEvent(crypt, DungeonEventType.Roll);
		MasterManager.Instance.cheatRolls = 1;
		int gold = SaveManager.Instance.SharedSave.Gold;
		var hp = GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hpTarget - 3);

		PlayRoom(room.roomId);

		Assert.Equal(5, room.roomType);
		Assert.Equal(hp, GameManager.Instance.players.ToDictionary(p => p.Key, p => p.Value.hpTarget));
		Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);
		Assert.Empty(CryptParty.Problems);
	}

	[Fact]
	public void AChallengeWithEnoughSuccessesPaysItsGold()
	{
		CryptParty.Start();
		CryptParty.NewParty();
		Dungeon crypt = CryptParty.Enter(0, 0, 0, 0);
		DungeonRoom room = PutEvent(crypt, DungeonEventType.Roll);
		MasterManager.Instance.cheatRolls = 20;
		int gold = SaveManager.Instance.SharedSave.Gold;

		PlayRoom(room.roomId);

		Assert.Equal(5, room.roomType);
		Assert.Equal(gold + Mathf.RoundToInt(40 * Helper.GoldPct), SaveManager.Instance.SharedSave.Gold);
		Assert.Empty(CryptParty.Problems);
	}
}
