/*
 * Tests of the tavern, where characters leave and rejoin the party. Each test starts a new game,
 * seats characters with Seat, opens the tavern through MasterManager and then dismisses, recruits
 * or drags the character strip. The checks look at the players table keyed by chair, the tavern
 * list and each character's Position.
 */
using UnityEngine;
using Xunit;

public class TavernTests
{
	/// <summary>
	/// Finds the type, class and race by name in the library's lists, so a misspelt name finds
	/// nothing.
	/// </summary>
	static void Seat(string type, string klass, string race, int chair)
	{
		GameLibrary lib = GameLibrary.Instance;
		GameManager.Instance.CreateNewPlayer(lib.playersTypes.Find(x => x.name == type),
			lib.playersClass.Find(x => x.name == klass), lib.playersRaces.Find(x => x.name == race), chair);
	}

	[Fact]
	public void DismissToTheTavernAndRecruitBack()
	{
		NewGameTests.StartNewGame();
		Seat("Player-Jock", "Mage", "Race-Elf", 1);
		Seat("Player-Rocker", "Warrior", "Race-Human", 3);
		// The character at chair 3 is kept so the later checks can tell it is the same object
		// after its trip to the tavern and back.
		Character bard = GameManager.Instance.players[3];
		MasterManager.Instance.Tavern();
		GameRun.Do("wait 1");
		Assert.Equal(PanelStates.Tavern, ScreenHelper.Instance.CurrentPanelState);

		GameRun.Do("click RemoveButtons/Button-Remove3", "wait 1");
		Assert.False(GameManager.Instance.players.ContainsKey(3));
		Assert.Same(bard, GameManager.Instance.tavernPlayers[0]);
		Assert.Equal(5, bard.Position);

		// The tavern's first character is recruited to chair 0, so the one dismissed from chair 3
		// comes back at a different chair.
		GameRun.Do("click AddButtons/Button-Add0", "wait 1");
		Assert.Same(bard, GameManager.Instance.players[0]);
		Assert.Empty(GameManager.Instance.tavernPlayers);
		Assert.Equal(0, bard.Position);
	}

	[Fact]
	public void AFullTableRefusesARecruitWithTheMessage()
	{
		NewGameTests.StartNewGame();
		SaveManager.Instance.CampaignSave.NewGamePlus = 1;   // five seats
		string[] types = { "Player-Jock", "Player-Rocker", "Player-Bookworm", "Player-Goth", "Player-Surfer" };
		for (int i = 0; i < 5; i++)
			Seat(types[i], "Warrior", "Race-Human", i);
		MasterManager.Instance.Tavern();
		GameRun.Do("wait 1", "click RemoveButtons/Button-Remove0", "wait 1");
		Character waiting = GameManager.Instance.tavernPlayers[0];
		// A new character in the freed chair fills the table back to five, so the waiting one has
		// no seat.
		Seat("Player-Jock", "Mage", "Race-Elf", 0);

		GameManager.Instance.AddCharacterToGroup(-1, 0);
		GameRun.Do("wait 1");

		Assert.Equal(5, GameManager.Instance.players.Count);
		Assert.Same(waiting, GameManager.Instance.tavernPlayers[0]);
		Assert.Contains(Language.Get("Tavern_Max", "Interface"), HostConsole.Show());
	}

	[Fact]
	public void DraggingTheStripSelectsTheCharacterNearestTheCentre()
	{
		NewGameTests.StartNewGame();
		SaveManager.Instance.CampaignSave.NewGamePlus = 1;
		Seat("Player-Jock", "Mage", "Race-Elf", 0);
		Seat("Player-Rocker", "Warrior", "Race-Human", 1);
		Seat("Player-Bookworm", "Cleric", "Race-Human", 2);
		Seat("Player-Goth", "Warrior", "Race-Elf", 3);
		MasterManager.Instance.Tavern();
		// Dismissing chairs 2 and 3 puts two characters in the tavern before the strip is dragged.
		GameRun.Do("wait 1", "click RemoveButtons/Button-Remove2", "wait 1", "click RemoveButtons/Button-Remove3", "wait 1");
		TavernScreen tavern = ScreenHelper.Instance.GetScreen<TavernScreen>("Panel-Tavern");
		GameRun.Do("wait 1");
		string before = tavern.playerDescriptionLabel.text;

		// What TavernSlotDrag passes on while a slot is dragged.
		tavern.StartDragCharacters();
		tavern.DragCharacters(1000f);
		tavern.FinishDragCharacters();
		string after = tavern.playerDescriptionLabel.text;
		// Dragging back by the same amount, with no finish, already restores the first
		// description, so the label follows the strip during the drag.
		tavern.DragCharacters(-1000f);

		Assert.NotEqual(before, after);
		Assert.Equal(before, tavern.playerDescriptionLabel.text);
	}
}
