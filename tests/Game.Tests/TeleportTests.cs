using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Teleport and air travel from the map, the travel die on the road, and what the new place asks
/// for (background and music). The party is made by PartyAt (RestSearchTests.cs).
/// </summary>
public class TeleportTests
{
	/// <summary>Opens the map from the master menu, picks a place and presses Travel.</summary>
	static void TravelTo(string placeLabel, float seconds = 8)
	{
		GameRun.Do("click Panel-Master/mapBtn", "wait 1", "click Nest/" + placeLabel + "/Button", "wait 1", "click Button-Travel", "wait " + seconds);
		PartyAt.SettleBackground();
	}

	/// <summary>Runs the action and gives the backgrounds that DrawBackground was asked for.</summary>
	static List<string> BackgroundsAskedWhile(System.Action action)
	{
		var asked = new List<string>();
		System.Action<string> record = b => asked.Add(b);
		DrawBackground.BackgroundChanged += record;
		try {
			action();
		} finally {
			DrawBackground.BackgroundChanged -= record;
		}
		return asked;
	}

	[Fact]
	public void TheVillagesTeleportTakesThePartyToTheCryptInOneLeg()
	{
		PartyAt.Place("Place_SpawnPointVillage", gold: 100);
		// A dungeon is never rolled for: even a die that would ambush on the road does nothing.
		MasterManager.Instance.cheatRolls = 2;

		List<string> backgrounds = BackgroundsAskedWhile(() => TravelTo("Old Crypt"));

		Assert.Equal("Place_OldCrypt", GameManager.Instance.Place);
		// One leg (the road goes through Steam Flats: two legs, and a visit there).
		Assert.Equal(100 - GameManager.Instance.PlaceTravelCost, SaveManager.Instance.SharedSave.Gold);
		Assert.False(GameManager.Instance.IsPlaceVisited("Place_SteamFlats"));
		Assert.Empty(GameManager.Instance.monsterManager.GetAllMonsters(true));
		// The crypt is a dungeon: entering its first room draws its background once more.
		Assert.NotEmpty(backgrounds);
		Assert.All(backgrounds, b => Assert.Equal("Background_OldCrypt", b));
		Assert.Equal("music-dungeon1", MediaLibrary.Instance.CurrentMusic.clip.name);
		Assert.Equal(PanelStates.DungeonMasterMenu, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void AirTravelToOrientingVillageOpensOnceTheFirstQuestIsDone()
	{
		PartyAt.Place("Place_SpawnPointVillage", gold: 100);
		GameRun.Do("click Panel-Master/mapBtn", "wait 1");
		Assert.DoesNotContain("Nest/Orienting Village", HostConsole.Show());
		GameRun.Do("click Button-Close", "wait 1");

		GameManager.Instance.AddQuestCompleted("Quest01");
		List<string> backgrounds = BackgroundsAskedWhile(() => TravelTo("Orienting Village"));

		Assert.Equal("Place_OrientingVillage", GameManager.Instance.Place);
		// By air in one leg; by road it is two, through Steam Flats.
		Assert.Equal(100 - GameManager.Instance.PlaceTravelCost, SaveManager.Instance.SharedSave.Gold);
		Assert.False(GameManager.Instance.IsPlaceVisited("Place_SteamFlats"));
		Assert.Equal(new[] { "Background_OrientingVillage" }, backgrounds);
		Assert.Equal("music-bigtown", MediaLibrary.Instance.CurrentMusic.clip.name);
	}

	[Fact]
	public void ABadTravelRollAmbushesThePartyOnTheRoad()
	{
		PartyAt.Place("Place_SpawnPointVillage", gold: 100);
		// Steam Flats has monsters: the die is rolled, and 2 is at or under the ambush number.
		MasterManager.Instance.cheatRolls = 2;

		TravelTo("Steam Flats", 5);

		Assert.Equal("Place_SteamFlats", GameManager.Instance.Place);
		Assert.Equal(100 - GameManager.Instance.PlaceTravelCost, SaveManager.Instance.SharedSave.Gold);
		Assert.NotEmpty(GameManager.Instance.monsterManager.GetAllMonsters(true));
		Assert.False(MasterManager.Instance.IsAvailable);
		Assert.StartsWith("music-battle", MediaLibrary.Instance.CurrentMusic.clip.name);
	}
}
