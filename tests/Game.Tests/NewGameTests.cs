/*
 * These xUnit tests drive a new game with scripted clicks and direct calls, then check the party
 * it builds. StartNewGame goes from the main menu into the first slot's campaign and past the
 * intro, and every test here calls it first. QuestTests also calls it. Seat skips the creator
 * screens by passing library entries, looked up by name, straight to CreateNewPlayer. The tests
 * then read seated characters back from GameManager's players by chair number.
 */
using UnityEngine;
using Xunit;

public class NewGameTests
{
	/// <summary>
	/// Main menu, New Game, the first (empty) slot, then the intro skipped with the status bar's
	/// skip button.
	/// </summary>
	internal static void StartNewGame()
	{
		GameRun.Start();
		GameRun.Do("click Panel-Menu/Button-NewGame", "wait 2",
			"click Panel-LoadGame/Buttons/LoadGameButton(Clone)/Button", "wait 8");
		// The background is settled after the load has had its wait and before the status bar's
		// skip button is clicked.
		PartyAt.SettleBackground();
		GameRun.Do("click Panel-StatusBar/skipIntroBtn", "wait 2");
	}

	static PlayerCharacter Seat(string type, string klass, string race, int chair)
	{
		GameLibrary lib = GameLibrary.Instance;
		// Type, class and race are each found by their name in the library's lists, so a name
		// missing from content gives no entry for that argument.
		GameManager.Instance.CreateNewPlayer(lib.playersTypes.Find(x => x.name == type),
			lib.playersClass.Find(x => x.name == klass), lib.playersRaces.Find(x => x.name == race), chair);
		// The character is read back by its chair number, which is the key CreateNewPlayer was
		// given.
		return (PlayerCharacter)GameManager.Instance.players[chair];
	}

	[Fact]
	public void NewGameCreatesACharacterInTheChosenChair()
	{
		StartNewGame();
		Assert.Equal(GameLibrary.Instance.campaigns[0], GameManager.Instance.currentCampaign);
		Assert.Equal(GameManager.Instance.currentCampaign.initialPlace, GameManager.Instance.Place);
		Assert.Empty(GameManager.Instance.players);
		Assert.True(SaveManager.Instance.IntroShown);

		// Chair 1 is clicked, so the character created from these clicks is read back from
		// players[1].
		GameRun.Do("click Panel-Scene/Chair1/Button", "wait 1",
			"click Panel-NewPlayer/Tab-Race", "wait 1", "click Race Dropdown/DropDownButton", "wait 1",
			"click Buttons/Button-Add", "wait 1", "click Button-Yes", "wait 2");

		PlayerCharacter pc = Assert.IsType<PlayerCharacter>(GameManager.Instance.players[1]);
		// The race dropdown leaves the first library race chosen.
		Assert.Equal(GameLibrary.Instance.playersRaces[0].name, pc.characterRace.name);
		Assert.Equal(1, pc.Level);
		Assert.True(pc.maxHP > 0);
		Assert.Equal(pc.maxHP, pc.hp);
		Assert.Equal(pc.characterClass.skills.Count, pc.skills.Count);
		Assert.False(GameManager.Instance.isInitialQuestCompleted());
		// The creator closes once the character is added.
		Assert.NotEqual(PanelStates.CreateCharacter, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void RaceAndClassGiveTheCharacterTheirStats()
	{
		StartNewGame();
		// Chairs 1 and 3 are used because these are the two chairs open without the unlock.
		PlayerCharacter elfMage = Seat("Player-Jock", "Mage", "Race-Elf", 1);
		PlayerCharacter humanWarrior = Seat("Player-Rocker", "Warrior", "Race-Human", 3);

		// Body and mind are 2 plus the class's plus the race's; at level 1 HP is 2 body - 1 + mind and
		// MP 2 mind - 1 + body. Elf Mage: body 2, mind 2 + 3 + 1. Human Warrior: body 2 + 3 + 1, mind 2 + 1.
		Assert.Equal(9, elfMage.maxHP);
		// Elf Mage: mind 6, so HP 2·2 − 1 + 6 = 9 and MP 2·6 − 1 + 2 = 13.
		Assert.Equal(13, elfMage.maxMP);
		// Human Warrior: body 6 and mind 3, so HP 2·6 − 1 + 3 = 14 and MP 2·3 − 1 + 6 = 11.
		Assert.Equal(14, humanWarrior.maxHP);
		Assert.Equal(11, humanWarrior.maxMP);
	}

	[Fact]
	public void WithoutTheUnlockOnlyTwoChairsOpenAndATakenClassIsNotOfferedAgain()
	{
		StartNewGame();
		Assert.False(MasterManager.Instance.canHave5Players);
		Assert.True(GameManager.Instance.Chairs[1].gameObject.activeSelf);
		Assert.True(GameManager.Instance.Chairs[3].gameObject.activeSelf);
		Assert.False(GameManager.Instance.Chairs[2].gameObject.activeSelf);

		// One member of each class: with every class at the table the creator has nothing to offer.
		Seat("Player-Jock", "Mage", "Race-Elf", 0);
		Seat("Player-Rocker", "Warrior", "Race-Human", 1);
		Seat("Player-Bookworm", "Cleric", "Race-Human", 3);
		// Opening the creator for chair 4 seats no one, so the count stays at 3, and the console
		// shows the localized no-classes text.
		MasterManager.Instance.Chair(4);
		GameRun.Do("wait 1");

		Assert.Equal(3, GameManager.Instance.players.Count);
		Assert.Contains(Language.Get("NewPlayer_NoClassesAvailable", "Interface"), HostConsole.Show());
	}

	[Fact]
	public void TheUnlockQuestOpensTheFifthSeat()
	{
		StartNewGame();
		Quest unlock = Resources.Load<GameObject>("Content/Quests/Quest03").GetComponent<Quest>();
		// The quest is checked to be the unlock quest before it is completed, so the chair checks
		// below rest on the right content.
		Assert.True(MasterManager.Instance.IsQuestPartyUnlockQuest(unlock.name));

		GameManager.Instance.AddQuestCompleted(unlock.name);
		// The wait leaves time for the unlock to reach the chairs before they are inspected.
		GameRun.Do("wait 3");

		Assert.True(MasterManager.Instance.canHave5Players);
		foreach (Transform chair in GameManager.Instance.Chairs)
			Assert.True(chair.gameObject.activeSelf, chair.name);
	}

	[Fact]
	public void WhileThePartyFormsTheSheetKeepsTheInventoryButtonHiddenWhenBrowsing()
	{
		StartNewGame();
		PlayerCharacter mage = Seat("Player-Jock", "Mage", "Race-Elf", 1);
		Seat("Player-Rocker", "Warrior", "Race-Human", 3);
		Assert.True(GameManager.Instance.FormingInitialParty);

		// The path is built from the character's object name under Chair1, because its class
		// sprite opens the sheet.
		GameRun.Do("click Chair1/" + mage.name + "/ClassSprite", "wait 1");
		Assert.Equal(PanelStates.CharacterSheet, ScreenHelper.Instance.CurrentPanelState);
		Assert.Null(HostConsole.Find("Panel-PlayerSheet/Buttons/Button-Inventory"));

		// Arrow-Right browses to the next character, and the inventory button stays hidden while
		// the party is forming.
		GameRun.Do("click Panel-PlayerSheet/Buttons/Arrow-Right", "wait 0.5");
		Assert.Null(HostConsole.Find("Panel-PlayerSheet/Buttons/Button-Inventory"));
	}
}
