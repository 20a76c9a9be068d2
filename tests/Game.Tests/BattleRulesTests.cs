using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules under a battle: initiative and the turn order, the monsters' choice of target,
/// conditions and buffs from skills and criticals (start, tick, end), the bestiary page of a
/// monster met and the victory panel's texts.
/// </summary>
public class BattleRulesTests
{
	#region helpers
	/// <summary>
	/// A new game with the intro skipped, a warrior in chair 1 and a second character (a mage,
	/// or the class given) in chair 3, at a place with monsters (Rat, Goblin, Slime).
	/// </summary>
	static void NewParty(string secondClass = "Mage")
	{
		BattleTests.NewParty("Place_SteamFlats", secondClass);
	}

	static BattleScreen CreateBattleScreen { get { return ScreenHelper.Instance.GetScreen<BattleScreen>("Panel-Battle"); } }
	static PlayerBattleScreen PlayerBattle { get { return ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle"); } }
	static MonsterManager Monsters { get { return GameManager.Instance.monsterManager; } }
	static Character Knight { get { return GameManager.Instance.players[1]; } }
	static Character Second { get { return GameManager.Instance.players[3]; } }

	static int MonsterIndex()
	{
		return (int)typeof(BattleScreen).GetField("_monsterIndex", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(CreateBattleScreen);
	}

	/// <summary>Opens the create-battle menu and adds the place's monsters with the given names.</summary>
	static void CreateBattle(params string[] names)
	{
		MasterManager.Instance.Battle();
		EngineHost.RunSeconds(0.5f);
		foreach (string name in names) {
			ShowMonster(name);
			GameRun.Do("click Panel-Battle/AddMonster", "wait 0.3");
		}
	}

	/// <summary>Steps the create-battle screen's list to the monster with that name.</summary>
	static void ShowMonster(string name)
	{
		Assert.Contains(name, CreateBattleScreen.placeMonsters.Select(m => m.name));
		while (CreateBattleScreen.placeMonsters[MonsterIndex()].name != name)
			GameRun.Do("click Panel-Battle/NextMonster", "wait 0.3");
	}

	static bool BarShown { get { return PlayerBattle.gameObject.activeInHierarchy && PlayerBattle.bar.activeInHierarchy; } }

	/// <summary>Runs the battle a frame at a time until done; on a player's turn (the battle bar
	/// shown) the action is played once.</summary>
	static bool PlayUntil(Func<bool> done, Action onPlayerTurn, float maxSeconds = 90f)
	{
		for (int frame = 0; frame < maxSeconds * 30; frame++) {
			if (done())
				return true;
			if (BarShown && onPlayerTurn != null) {
				onPlayerTurn();
				EngineHost.RunSeconds(0.2f);
			}
			EngineHost.Step();
		}
		return done();
	}

	static void Defend()
	{
		GameRun.Do("click Panel-PlayerBattle/Bar/DefendButton", "wait 0.1");
	}

	/// <summary>The active player's skill button with that name, then the target: a monster's
	/// slot or a chair.</summary>
	static void CastOn(string skill, Character target)
	{
		var button = PlayerBattle.GetComponentsInChildren<PlayerBattle_Button>().First(b => b.skill != null && b.skill.name == skill);
		UICamera.Click(button.gameObject);
		GameRun.Do("wait 0.2");
		if (target is MonsterCharacter)
			GameRun.Do("click MonsterSlots/Slot" + target.Position, "wait 0.1");
		else
			MasterManager.Instance.Chair(target.Position);
	}

	/// <summary>The character whose turn it is, or null before the first turn.</summary>
	static Character TurnOf()
	{
		try {
			return BattleManager.Instance.ActiveCharacter;
		} catch (ArgumentOutOfRangeException) {
			return null;
		}
	}

	/// <summary>A monster given body enough to outlast a few spells, and a party body enough to
	/// outlast its blows.</summary>
	static MonsterCharacter Sturdy(MonsterCharacter m)
	{
		m.body += 15;
		foreach (Character c in new List<Character>(GameManager.Instance.players.Values) { m }) {
			if (c != m)
				c.body += 100;
			c.UpdateMaxHP();
			c.hp = c.hpTarget = c.maxHP;
		}
		return m;
	}

	/// <summary>Learns the skill as the character sheet does, at level 2.</summary>
	static Skill Learn(Character c, string skill)
	{
		c.Level = 2;
		var s = c.skills.First(x => x.name == skill);
		Assert.True(c.UpgradeSkill(s));
		return s;
	}
	#endregion

	[Fact]
	public void TurnsAreTakenInTheOrderTheInitiativeRolled()
	{
		NewParty();
		CreateBattle("Rat", "Goblin");
		// Bodies enough that nobody falls in the two rounds watched (the monsters' blows may fell
		// a new mage): the order of turns is what is tested.
		foreach (Character p in GameManager.Instance.players.Values) {
			p.body += 100;
			p.UpdateMaxHP();
			p.hp = p.hpTarget = p.maxHP;
		}
		GameRun.Do("click Panel-Battle/StartBattle");
		var order = BattleManager.Instance.Initiative.Characters.ToList();
		Assert.Equal(4, order.Count);
		// Highest initiative (senses plus a d12) first.
		Assert.Equal(order.OrderByDescending(c => c.auxInitiative).Select(c => c.auxInitiative), order.Select(c => c.auxInitiative));

		var taken = new List<Character>();
		Assert.True(PlayUntil(() => {
			var c = TurnOf();
			if (c != null && (taken.Count == 0 || taken[taken.Count - 1] != c))
				taken.Add(c);
			return taken.Count > order.Count;
		}, () => {
			// The bar is the one of the character whose turn it is.
			Assert.Same(TurnOf(), PlayerBattle.ActivePlayer);
			Defend();
		}));

		// One round in that order, then the next round starts again at the top.
		Assert.Equal(order, taken.Take(order.Count));
		Assert.Same(order[0], taken[order.Count]);
		Assert.Equal(2, BattleManager.Instance.Initiative.roundNumber);
	}

	[Fact]
	public void InitiativeIsSensesPlusADozenSidedDieAndSkipsTheDead()
	{
		NewParty();
		CreateBattle("Rat", "Goblin");
		var roll = new InitiativeRoll();
		var fighters = new List<Character>(Monsters.GetAllMonsters(false)) { Knight, Second };
		Second.senses += 30;
		for (int i = 0; i < 20; i++) {
			roll.Reset();
			roll.AddCharacters(fighters);
			roll.Roll();
			Assert.All(fighters, c => Assert.InRange(c.auxInitiative, c.initiative + 1, c.initiative + 12));
			Assert.Same(Second, roll.Characters.First());
		}
		// Dead characters get no turn: the one after the quick one comes next.
		Second.isDead = true;
		roll.NextTurn();
		Assert.Same(roll.Characters.ElementAt(1), roll.CharWithTurn);
		Assert.Equal(1, roll.roundNumber);
	}

	[Fact]
	public void MonstersStrikeThoseOutOfCoverAndAnyoneWhenAllTakeCover()
	{
		NewParty();
		CreateBattle("Goblin");
		var goblin = (MonsterCharacter)Monsters.GetAllMonsters(false)[0];

		Knight.underCover = true;
		for (int i = 0; i < 30; i++)
			Assert.Equal(Second.Position, goblin.RandomAggro());

		// With everyone in cover a living one is still struck; never the dead.
		Second.underCover = true;
		Knight.isDead = true;
		for (int i = 0; i < 30; i++)
			Assert.Equal(Second.Position, goblin.RandomAggro());
	}

	[Fact]
	public void AFireballSetsItsTargetBurningEachRoundUntilItShakesItOff()
	{
		NewParty();
		CreateBattle("Slime");
		var slime = Sturdy((MonsterCharacter)Monsters.GetAllMonsters(false)[0]);
		// No mind to resist the spell, and (for now) no shaking off the flames.
		slime.mind = -40;
		slime.cantHealFrom = Condition.ConditionType.Burn;
		var mage = Second;
		Learn(mage, "Fireball");
		GameRun.Do("click Panel-Battle/StartBattle");

		bool cast = false;
		Assert.True(PlayUntil(() => cast && slime.HasCondition(Condition.ConditionType.Burn), () => {
			if (TurnOf() == mage && !cast) {
				CastOn("Fireball", slime);
				cast = true;
			} else
				Defend();
		}, 40f), "burn: dead=" + slime.isDead + " hp=" + slime.hpTarget + "/" + slime.maxHP + " party=" + GameManager.Instance.PlayersAlive());
		var burn = slime.conditions.First(c => c.condition == Condition.ConditionType.Burn);
		int perRound = slime.ConditionDamages[burn];
		Assert.True(perRound > 0);

		// On each of the slime's turns the flames hurt it by their magnitude.
		for (int round = 0; round < 2; round++) {
			int hp = slime.hpTarget;
			Assert.True(PlayUntil(() => TurnOf() == slime, Defend, 30f));
			Assert.True(PlayUntil(() => TurnOf() != slime, null, 30f), "round " + round + ": dead=" + slime.isDead + " hp=" + slime.hpTarget + "/" + slime.maxHP + " per=" + perRound + " was=" + hp + " party=" + GameManager.Instance.PlayersAlive());
			Assert.Equal(hp - perRound, slime.hpTarget);
			Assert.True(slime.HasCondition(Condition.ConditionType.Burn));
		}

		// A body that always saves puts the fire out on its next turn, without damage.
		slime.cantHealFrom = Condition.ConditionType.None;
		slime.body = 40;
		int before = slime.hpTarget;
		Assert.True(PlayUntil(() => TurnOf() == slime, Defend, 30f));
		Assert.True(PlayUntil(() => TurnOf() != slime, null, 30f));
		Assert.False(slime.HasCondition(Condition.ConditionType.Burn));
		Assert.Equal(before, slime.hpTarget);
	}

	[Fact]
	public void AFrostboltStunsAMonsterWhichThenLosesItsNextTurn()
	{
		NewParty();
		CreateBattle("Goblin");
		var goblin = Sturdy((MonsterCharacter)Monsters.GetAllMonsters(false)[0]);
		// A monster with no mind cannot resist the spell.
		goblin.mind = -40;
		var mage = Second;
		Learn(mage, "Frostbolt");
		GameRun.Do("click Panel-Battle/StartBattle");

		bool cast = false;
		Assert.True(PlayUntil(() => cast && goblin.HasCondition(Condition.ConditionType.Stun), () => {
			if (TurnOf() == mage && !cast) {
				CastOn("Frostbolt", goblin);
				cast = true;
			} else
				Defend();
		}, 40f), "stun: dead=" + goblin.isDead + " hp=" + goblin.hpTarget + "/" + goblin.maxHP + " party=" + GameManager.Instance.PlayersAlive() + " cast=" + cast);

		int hp = Knight.hpTarget + mage.hpTarget;
		Assert.True(PlayUntil(() => TurnOf() == goblin, Defend, 30f));
		Assert.True(PlayUntil(() => TurnOf() != goblin, null, 30f));
		// The stun is spent and nobody was struck.
		Assert.False(goblin.HasCondition(Condition.ConditionType.Stun));
		Assert.Equal(hp, Knight.hpTarget + mage.hpTarget);
	}

	[Fact]
	public void ASlimesCriticalWoundsAndPoisons()
	{
		NewParty();
		CreateBattle("Slime");
		var slime = (MonsterCharacter)Monsters.GetAllMonsters(false)[0];
		// Senses make criticals: with this many every hit is one.
		slime.senses = 200;
		Assert.Equal(100, slime.CriticalChance);
		GameRun.Do("click Panel-Battle/StartBattle");

		Func<Character> poisoned = () => GameManager.Instance.players.Values.FirstOrDefault(p => p.HasCondition(Condition.ConditionType.Poison));
		Assert.True(PlayUntil(() => poisoned() != null, Defend, 40f));
		var victim = poisoned();
		Assert.True(victim.HasCondition(Condition.ConditionType.Wound) || victim.isDead);
		var poison = victim.conditions.First(c => c.condition == Condition.ConditionType.Poison);
		// Level 1 from the slime's list: the base damage once.
		Assert.Equal(poison.BaseDamage, victim.ConditionDamages[poison]);
	}

	[Fact]
	public void PoisonDrainsManaBeforeHitPoints()
	{
		NewParty();
		var mage = Second;
		var poison = GameLibrary.Instance.conditions.First(c => c.condition == Condition.ConditionType.Poison);
		Condition.Create(mage, poison, 5);
		var applied = mage.conditions.First(c => c.condition == Condition.ConditionType.Poison);
		Assert.Equal(5 * poison.BaseDamage, mage.ConditionDamages[applied]);
		mage.mp = mage.mpTarget = 2;
		int hp = mage.hpTarget;

		// The damage-only update that a stunned bearer gets on its turn.
		mage.StartCoroutine(applied.UpdateCondition(false, mage.ConditionDamages, true));
		EngineHost.RunSeconds(2);

		int damage = 5 * poison.BaseDamage;
		Assert.Equal(0, mage.mpTarget);
		Assert.Equal(hp - (damage - 2), mage.hpTarget);
	}

	[Fact]
	public void AConditionWithoutARollEndsWhenItsTimerRunsOut()
	{
		NewParty();
		var knight = Knight;
		var wound = UnityEngine.Object.Instantiate(GameLibrary.Instance.conditions.First(c => c.condition == Condition.ConditionType.Wound));
		wound.attributeRoll = Condition.AttributeRollType.None;
		Condition.Create(knight, wound, 1);
		var applied = knight.conditions.Single();
		Assert.Equal(2, applied.timer);

		applied.StartCoroutine(applied.UpdateCondition(false, knight.ConditionDamages, false));
		EngineHost.RunSeconds(2);
		Assert.Contains(applied, knight.conditions);
		applied.StartCoroutine(applied.UpdateCondition(false, knight.ConditionDamages, false));
		EngineHost.RunSeconds(2);
		Assert.Empty(knight.conditions);
	}

	[Fact]
	public void BlessRaisesTheBodyOfItsTargetForItsDuration()
	{
		NewParty("Cleric");
		var cleric = Second;
		var bless = Learn(cleric, "Bless");
		CreateBattle("Rat");
		var knight = Knight;
		int body = knight.bodytotal;
		GameRun.Do("click Panel-Battle/StartBattle");

		bool cast = false;
		Assert.True(PlayUntil(() => cast && knight.buffs.Count > 0, () => {
			if (TurnOf() == cleric && !cast) {
				CastOn("Bless", knight);
				cast = true;
			} else
				Defend();
		}, 40f));
		Assert.Equal(body + bless.Body, knight.bodytotal);
		int turns = knight.buffs[0].timer;
		Assert.Equal(bless.Duration, turns);

		// The buff counts down at the start of each of the knight's turns and then ends.
		for (int i = 0; i < turns; i++) {
			Assert.True(PlayUntil(() => TurnOf() == knight, Defend, 30f));
			EngineHost.RunSeconds(0.5f);
			if (i < turns - 1) {
				Assert.Equal(body + bless.Body, knight.bodytotal);
				Assert.True(PlayUntil(() => TurnOf() != knight, Defend, 30f));
			}
		}
		Assert.Empty(knight.buffs);
		Assert.Equal(body, knight.bodytotal);
	}

	[Fact]
	public void AMonsterSlainGetsItsBestiaryPageAndTheVictoryPanelTellsTheSpoils()
	{
		NewParty();
		CreateBattle("Rat");
		GameRun.Do("click Panel-Battle/StartBattle");
		Assert.True(PlayUntil(() => ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory, () => {
			GameRun.Do("click Panel-PlayerBattle/Bar/AttackButton", "wait 0.1");
			if (ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").activeInHierarchy)
				GameRun.Do("click MonsterSlots/Slot" + Monsters.GetAllMonsters(false)[0].Position);
		}, 120f));
		EngineHost.RunSeconds(1.5f);

		var victory = ScreenHelper.Instance.GetScreen<VictoryScreen>("Panel-Victory");
		Assert.Matches(@"^The party gets \d+ experience\.$", victory.xp.text);
		Assert.True(victory.gold.text == string.Empty || victory.gold.text.StartsWith("The party gets "));
		GameRun.Do("click Panel-Victory/Continue", "wait 1");

		// The create-battle screen's Bestiary button opens the page of the monster shown.
		MasterManager.Instance.Battle();
		EngineHost.RunSeconds(0.5f);
		ShowMonster("Rat");
		GameRun.Do("click Panel-Battle/MonsterManual", "wait 0.5");
		Assert.Equal(PanelStates.Bestiary, ScreenHelper.Instance.CurrentPanelState);
		var manual = ScreenHelper.Instance.GetScreen<MonsterManualScreen>("Panel-MonsterManual");
		Func<string, string> label = f => ((UILabel)typeof(MonsterManualScreen).GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(manual)).text;
		Assert.Equal(Language.Get("Monster_Name_Rat"), label("_titleLabel"));
		Assert.Equal("Kills: 1", label("_slayedLabel"));
		Assert.Equal(1, MonsterManual.Instance.GetMonsterInfo("Rat").KillCount);
	}
}
