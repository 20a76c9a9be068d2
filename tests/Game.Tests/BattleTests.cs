using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Creating a battle at the Dungeon Master's table, fighting it through the player's battle bar,
/// its outcomes (victory, flight, defeat, game over, resurrection) and the bestiary entry.
/// </summary>
public class BattleTests
{
	#region helpers
	/// <summary>
	/// A new game whose intro is skipped (as the status bar's skip does), two characters made as
	/// the new player screen makes them in the two chairs open at the start (a warrior in chair 1,
	/// a mage or the class given in chair 3), at a place with monsters (Rat, Goblin, Slime).
	/// Shared with BattleRulesTests.
	/// </summary>
	internal static void NewParty(string place = "Place_SteamFlats", string secondClass = "Mage")
	{
		GameRun.Start();
		GameManager.Instance.CreateNewGame(0);
		EngineHost.RunSeconds(2);
		GameManager.Instance.SkipIntro();
		EngineHost.RunSeconds(1);
		var lib = GameLibrary.Instance;
		GameManager.Instance.CreateNewPlayer(lib.GetPlayerByName("Player-Jock"), lib.GetClassByName("Warrior"), lib.GetRaceByName("Race-Human"), 1);
		GameManager.Instance.CreateNewPlayer(lib.GetPlayerByName("Player-Bookworm"), lib.GetClassByName(secondClass), lib.GetRaceByName("Race-Elf"), 3);
		GameManager.Instance.ChangePlace(place);
		EngineHost.RunSeconds(1);
		PartyAt.SettleBackground();
	}

	static BattleScreen CreateBattleScreen { get { return ScreenHelper.Instance.GetScreen<BattleScreen>("Panel-Battle"); } }
	static PlayerBattleScreen PlayerBattle { get { return ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle"); } }
	static MonsterManager Monsters { get { return GameManager.Instance.monsterManager; } }

	/// <summary>Opens the create-battle menu (the master menu's battle button) and adds the
	/// monsters shown at the given indexes of the place's list (sorted by level).</summary>
	static void CreateBattle(params int[] monsterIndexes)
	{
		MasterManager.Instance.Battle();
		EngineHost.RunSeconds(0.5f);
		foreach (int index in monsterIndexes) {
			while (CreateBattleScreen.placeMonsters[Index(CreateBattleScreen)].name != CreateBattleScreen.placeMonsters[index].name)
				GameRun.Do("click Panel-Battle/NextMonster", "wait 0.3");
			GameRun.Do("click Panel-Battle/AddMonster", "wait 0.3");
		}
	}

	static int Index(BattleScreen screen)
	{
		return (int)typeof(BattleScreen).GetField("_monsterIndex", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(screen);
	}

	/// <summary>Runs the battle in steps of a quarter second until done or maxSeconds pass; on
	/// each player's turn (the battle bar shown) the action is played.</summary>
	internal static bool PlayUntil(Func<bool> done, Action onPlayerTurn, float maxSeconds = 120f)
	{
		for (float t = 0; t < maxSeconds; t += 0.25f) {
			if (done())
				return true;
			if (PlayerBattle.gameObject.activeInHierarchy && PlayerBattle.bar.activeInHierarchy && onPlayerTurn != null)
				onPlayerTurn();
			EngineHost.RunSeconds(0.25f);
		}
		return done();
	}

	/// <summary>The player's attack: the bar's attack button, then (with more than one monster)
	/// a click on the first living monster's slot.</summary>
	internal static void Attack()
	{
		GameRun.Do("click Panel-PlayerBattle/Bar/AttackButton", "wait 0.1");
		var target = Monsters.GetAllMonsters(false).FirstOrDefault(m => !m.isDead && Monsters.IsOpenToAttack(m.Position));
		if (target != null && ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").activeInHierarchy)
			GameRun.Do("click MonsterSlots/Slot" + target.Position, "wait 0.1");
	}

	static bool InBattle { get { return MasterManager.Instance.IsInBattleMode; } }

	/// <summary>Answers the open question popup (yes or no) with its own button.</summary>
	static void Answer(bool yes)
	{
		GameRun.Do("wait 0.5", "click Panel-Question(Clone)/" + (yes ? "Button-Yes" : "Button-No"), "wait 0.5");
	}
	#endregion

	[Fact]
	public void CreateBattlePicksMonstersOfThePlaceAndShowsTheirDifficulty()
	{
		NewParty();

		CreateBattle(0, 0);

		Assert.Equal(PanelStates.CreateBattleMenu, ScreenHelper.Instance.CurrentPanelState);
		var picked = Monsters.GetAllMonsters(false);
		Assert.Equal(2, picked.Count);
		Assert.All(picked, m => Assert.Contains(m.name, GameManager.Instance.placeGO.GetMonsters().Select(x => x.name)));
		float difficulty = GameManager.Instance.GetBattleDifficulty();
		Assert.Equal(Mathf.Clamp(difficulty, 0.02f, 0.98f), CreateBattleScreen.difficultyBar.value, 2);

		// A tap on a picked monster takes it out again.
		GameRun.Do("click MonsterSlots/Slot" + picked[0].Position, "wait 0.3");
		Assert.Equal(1, Monsters.MonstersAlive);
		Assert.True(GameManager.Instance.GetBattleDifficulty() < difficulty);
	}

	[Fact]
	public void AttackingMonstersWinsExperienceGoldTheBestiaryEntryAndTheirDroppedItems()
	{
		NewParty();
		int gold = SaveManager.Instance.SharedSave.Gold;
		CreateBattle(0);
		string monster = Monsters.GetAllMonsters(false)[0].name;
		Assert.Equal(0, MonsterManual.Instance.GetMonsterInfo(monster).KillCount);

		GameRun.Do("click Panel-Battle/StartBattle");
		Assert.True(PlayUntil(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory, Attack));

		Assert.True(BattleManager.Instance.WonLastFight);
		Assert.Equal(1, MonsterManual.Instance.GetMonsterInfo(monster).KillCount);
		GameRun.Do("wait 1.5", "click Panel-Victory/Continue", "wait 1");
		Assert.NotEqual(PanelStates.Victory, ScreenHelper.Instance.CurrentPanelState);
		Assert.All(GameManager.Instance.players.Values, p => Assert.True(p.experience > 0));
		Assert.True(SaveManager.Instance.SharedSave.Gold > gold);

		// A monster drops an item one time in five: fights with two monsters, each with a rested party,
		// go on until one has, ten at most.
		for (int fight = 0; fight < 10 && BattleManager.Instance.itemsDropped.Count == 0; fight++) {
			foreach (Character player in GameManager.Instance.players.Values)
				player.FullHeal();
			CreateBattle(0, 0);
			GameRun.Do("click Panel-Battle/StartBattle");
			Assert.True(PlayUntil(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory, Attack));
			GameRun.Do("wait 1.5", "click Panel-Victory/Continue", "wait 1");
		}

		Assert.NotEmpty(BattleManager.Instance.itemsDropped);
		Assert.All(BattleManager.Instance.itemsDropped, i => Assert.True(GameManager.Instance.itemInventory.ContainsKey(i)));
		Assert.Empty(GameManager.Instance.itemStash);
	}

	[Fact]
	public void AMageCastsASpellOnAMonsterForItsEnergyCost()
	{
		NewParty();
		CreateBattle(0, 0);
		// Skills come with levels: at level 2 the mage learns Fireball (as the character sheet does).
		var mage = GameManager.Instance.players[3];
		mage.Level = 2;
		Assert.True(mage.UpgradeSkill(mage.skills.First(x => x.name == "Fireball")));
		int mp = 0, cost = 0;
		GameRun.Do("click Panel-Battle/StartBattle");

		// The knight takes cover; the mage clicks the Fireball button, then a monster's slot.
		Character target = null;
		Assert.True(PlayUntil(() => target != null, () => {
			if (PlayerBattle.ActivePlayer != mage || target != null) {
				GameRun.Do("click Panel-PlayerBattle/Bar/DefendButton", "wait 0.1");
				return;
			}
			mp = mage.mp;
			var fireball = PlayerBattle.GetComponentsInChildren<PlayerBattle_Button>().First(b => b.skill != null && b.skill.name == "Fireball");
			cost = fireball.skill.ManaCost;
			UICamera.Click(fireball.gameObject);
			GameRun.Do("wait 0.2");
			target = Monsters.GetAllMonsters(false).First(m => !m.isDead);
			GameRun.Do("click MonsterSlots/Slot" + target.Position, "wait 0.1");
		}, 60f));
		EngineHost.RunSeconds(3);

		Assert.True(cost > 0);
		Assert.Equal(mp - cost, mage.mp);
		Assert.True(target.isDead || target.hp < target.maxHP);
	}

	[Fact]
	public void AfterAnUntargetedSkillIsCancelledATapOnAMonsterStillClosesTheBattleScreen()
	{
		NewParty();
		CreateBattle(0, 0);
		var knight = GameManager.Instance.players[1];
		knight.Level = 2;
		Assert.True(knight.UpgradeSkill(knight.skills.First(x => x.name == "Taunt")));
		GameRun.Do("click Panel-Battle/StartBattle");

		// The knight picks Taunt (his own side only), taps it again to cancel, then attacks a monster.
		bool tapped = false;
		Assert.True(PlayUntil(() => tapped, () => {
			if (PlayerBattle.ActivePlayer != knight) {
				GameRun.Do("click Panel-PlayerBattle/Bar/DefendButton", "wait 0.1");
				return;
			}
			var taunt = PlayerBattle.GetComponentsInChildren<PlayerBattle_Button>().First(b => b.skill != null && b.skill.name == "Taunt");
			UICamera.Click(taunt.gameObject);
			GameRun.Do("wait 0.2");
			UICamera.Click(taunt.gameObject);
			GameRun.Do("wait 0.2", "click Panel-PlayerBattle/Bar/AttackButton", "wait 0.1");
			GameRun.Do("click MonsterSlots/Slot" + Monsters.GetAllMonsters(false).First(m => !m.isDead).Position, "wait 0.1");
			tapped = true;
		}, 60f));

		// The screen heard the tap: it closed at once, while the knight's blow is still under way.
		Assert.Same(knight, BattleManager.Instance.ActiveCharacter);
		Assert.False(PlayerBattle.gameObject.activeSelf);
	}

	[Fact]
	public void DrinkingAPotionInBattleHealsAndEndsTheTurn()
	{
		NewParty();
		var potion = GameLibrary.Instance.GetItem("HealthPotion");
		GameManager.Instance.AddItemToInventory(potion, 2);
		var knight = GameManager.Instance.players[1];
		knight.hpTarget = 2;
		// Senses enough for the first turn, before a blow can fell him at 2 hit points.
		knight.senses += 30;
		EngineHost.RunSeconds(1);
		CreateBattle(0);
		GameRun.Do("click Panel-Battle/StartBattle");

		bool drunk = false;
		Assert.True(PlayUntil(() => drunk, () => {
			if (PlayerBattle.ActivePlayer != knight || drunk) {
				GameRun.Do("click Panel-PlayerBattle/Bar/DefendButton", "wait 0.1");
				return;
			}
			GameRun.Do("click Panel-PlayerBattle/Bar/UseItemsButton", "wait 0.3", "click UseItemListItem(Clone)");
			Answer(true);
			drunk = true;
		}, 60f));
		EngineHost.RunSeconds(1.5f);

		Assert.Equal(1, GameManager.Instance.itemInventory[potion]);
		Assert.True(knight.hp > 2);
		Assert.NotSame(knight, BattleManager.Instance.ActiveCharacter);
	}

	[Fact]
	public void FleeingEndsTheBattleWithoutVictoryOrDefeat()
	{
		NewParty();
		CreateBattle(0, 0);
		GameRun.Do("click Panel-Battle/StartBattle");

		bool asked = false;
		Assert.True(PlayUntil(() => !InBattle && asked, () => {
			if (asked) return;
			GameRun.Do("click Panel-PlayerBattle/Bar/FleeButton");
			Answer(true);
			asked = true;
		}));

		Assert.False(BattleManager.Instance.WonLastFight);
		// Still set when the battle has ended: the wave quests read it to stop their waves.
		Assert.True(MasterManager.Instance.runFromBattle);
		Assert.True(GameManager.Instance.PlayersAlive() > 0);
		Assert.NotEqual(PanelStates.Defeat, ScreenHelper.Instance.CurrentPanelState);
		Assert.NotEqual(PanelStates.Victory, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void ALostBattleShowsDefeatAndADeadCharacterIsResurrectedForItsCost()
	{
		NewParty();
		CreateBattle(0);
		foreach (var p in GameManager.Instance.players.Values) p.hpTarget = 1;
		EngineHost.RunSeconds(1);
		GameRun.Do("click Panel-Battle/StartBattle");

		// The party only takes cover until the monsters have struck everyone down.
		Assert.True(PlayUntil(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.Defeat,
			() => GameRun.Do("click Panel-PlayerBattle/Bar/DefendButton", "wait 0.1")));
		Assert.Equal(0, GameManager.Instance.PlayersAlive());
		Assert.False(BattleManager.Instance.WonLastFight);

		GameRun.Do("click Panel-Defeat/Continue", "wait 1");
		Assert.Equal(PanelStates.Background, ScreenHelper.Instance.CurrentPanelState);

		// A level 1 character costs nothing to bring back; the chair asks first.
		var knight = GameManager.Instance.players[1];
		Assert.Equal(0, GameManager.Instance.ResurectCost(knight.Level));
		MasterManager.Instance.Chair(1);
		Answer(true);
		Assert.False(knight.isDead);
		Assert.Equal(1, knight.hp);
	}

	[Fact]
	public void WithTheWholePartyDeadAndNoGoldForAResurrectionTheGameIsOver()
	{
		NewParty();
		GameManager.Instance.SpendGold(SaveManager.Instance.SharedSave.Gold);
		foreach (var p in GameManager.Instance.players.Values) {
			p.Level = 5;
			p.isDead = true;
		}
		ScreenHelper.Instance.Trigger(PanelStates.Defeat);
		GameRun.Do("wait 0.5", "click Panel-Defeat/Continue", "wait 0.5");

		MasterManager.Instance.Chair(1);
		EngineHost.RunSeconds(0.5f);

		Assert.Equal(PanelStates.GameOver, ScreenHelper.Instance.CurrentPanelState);
		// Continuing brings everyone back with 1 hit point.
		GameRun.Do("click Panel-GameOver/Continue");
		Answer(true);
		Assert.All(GameManager.Instance.players.Values, p => Assert.False(p.isDead));
	}

	[Fact]
	public void ResurrectionCostsTwiceTheLevelLessFiveAndNeverLessThanNothing()
	{
		NewParty();
		var gm = GameManager.Instance;
		Assert.Equal(0, gm.ResurectCost(1));
		Assert.Equal(0, gm.ResurectCost(2));
		Assert.Equal(1, gm.ResurectCost(3));
		Assert.Equal(15, gm.ResurectCost(10));
	}

	[Fact]
	public void BattleDifficultyIsTheSquaredPowerRatioHalvedWithinItsBounds()
	{
		NewParty();
		var gm = GameManager.Instance;
		// Equal power gives 1, halved.
		Assert.Equal(0.5f, gm.GetBattleDifficulty(100f, 100f, 1), 3);
		// Twice the power gives 4, capped at 2, halved to 1.
		Assert.Equal(1f, gm.GetBattleDifficulty(200f, 100f, 1), 3);
		// A weak group still counts 0.05 a monster before halving.
		Assert.Equal(0.1f, gm.GetBattleDifficulty(1f, 100f, 4), 3);
		// Large powers are scaled down together, keeping the ratio.
		Assert.Equal(gm.GetBattleDifficulty(150f, 200f, 1), gm.GetBattleDifficulty(150000f, 200000f, 1), 3);
		// No monsters: no difficulty.
		Assert.Equal(0f, gm.GetBattleDifficulty());
	}
}
