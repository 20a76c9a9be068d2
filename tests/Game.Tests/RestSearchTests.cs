using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A party of two at a place, the way a player gets there: a new game, the intro skipped, two
/// characters made as the character creator makes them, then the place changed and the dungeon
/// master's menu opened.
/// </summary>
public static class PartyAt
{
	public static void Place(string place, int gold = 0)
	{
		GameRun.Start();
		GameManager.Instance.CreateNewGame(0);
		EngineHost.RunSeconds(2);
		StatusBar.Instance.SkipIntro();
		EngineHost.RunSeconds(1);
		GameLibrary lib = GameLibrary.Instance;
		GameManager.Instance.CreateNewPlayer(lib.playersTypes[0], lib.playersClass[0], lib.playersRaces[0], 1);
		GameManager.Instance.CreateNewPlayer(lib.playersTypes[1], lib.playersClass[1], lib.playersRaces[1], 3);
		GameManager.Instance.ChangePlace(place);
		if (gold > 0)
			GameManager.Instance.GainGold(gold);
		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
		EngineHost.RunSeconds(1);
		SettleBackground();
	}

	/// <summary>Runs frames until the background's cover-and-swap has ended (at most 30 s).</summary>
	public static void SettleBackground()
	{
		for (int i = 0; i < 60 && DrawBackground.ChangingBackground; i++)
			EngineHost.RunSeconds(0.5f);
	}

	public static void Wound()
	{
		foreach (Character pc in GameManager.Instance.players.Values) {
			pc.SetHealth(1, true);
			pc.mp = pc.maxMP / 2;
			pc.mpTarget = pc.maxMP / 2;
		}
	}
}

public class RestSearchTests
{
	[Fact]
	public void TheInnRestoresThePartyAndReturnsToTheMenu()
	{
		PartyAt.Place("Place_SpawnPointVillage");
		PartyAt.Wound();
		int days = SaveManager.Instance.CampaignSave.CampaingDuration;
		Assert.Contains("Panel-Master/innBtn", HostConsole.Show());

		GameRun.Do("click Panel-Master/innBtn", "wait 1");
		Assert.Equal(PanelStates.Rest, ScreenHelper.Instance.CurrentPanelState);
		Assert.Contains("Inn", HostConsole.Show());
		GameRun.Do("wait 8");

		foreach (Character pc in GameManager.Instance.players.Values) {
			Assert.Equal(pc.maxHP, pc.hp);
			Assert.Equal(pc.maxMP, pc.mp);
		}
		Assert.Equal(days + 1, SaveManager.Instance.CampaignSave.CampaingDuration);
		Assert.Equal(PanelStates.DungeonMasterMenu, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void CampingWhereNobodyPassesTheSensesRollEndsInARandomEncounter()
	{
		PartyAt.Place("Place_SteamFlats");
		PartyAt.Wound();
		MasterManager.Instance.cheatRolls = 1;
		string menu = HostConsole.Show();
		Assert.Contains("Panel-Master/campBtn", menu);
		Assert.DoesNotContain("Panel-Master/innBtn", menu);

		GameRun.Do("click Panel-Master/campBtn", "wait 8");
		Assert.Equal(PanelStates.Popup, ScreenHelper.Instance.CurrentPanelState);
		Assert.Contains(Language.Get("Rest_RandomEncounter", "Interface"), HostConsole.Show());
		// Camping heals by half as much as the inn for those who failed: three passes of 5%.
		Character first = GameManager.Instance.players.Values.First();
		Assert.InRange(first.hp, 2, first.maxHP - 1);

		GameRun.Do("click Panel-Alert(Clone)/Button-Ok", "wait 3");

		Assert.NotEmpty(GameManager.Instance.monsterManager.GetAllMonsters(true));
		Assert.True(ScreenHelper.Instance.HistoryStackIncludes(PanelStates.BattleMode) || ScreenHelper.Instance.CurrentPanelState == PanelStates.BattleMode);
	}

	[Fact]
	public void SearchFindsTheVillagesSecretsClueByClue()
	{
		PartyAt.Place("Place_SpawnPointVillage", gold: 100);
		// Every die a 20: each of the two characters finds a clue a search.
		MasterManager.Instance.cheatRolls = 20;
		GameRun.Do("click Panel-Master/searchBtn", "wait 1");
		Assert.Equal(PanelStates.Search, ScreenHelper.Instance.CurrentPanelState);
		Assert.Contains("Clues: 0/4", HostConsole.Show());

		GameRun.Do("click Panel-Search/Buttons/Button-Search", "wait 6");

		Place village = GameManager.Instance.placeGO;
		Assert.Equal(2, GameManager.Instance.GetCluesFound(village));
		Assert.True(GameManager.Instance.IsSecretFound("VillageWell"));
		Assert.False(GameManager.Instance.IsSecretFound("VillageChest"));
		Assert.Equal(1, GameManager.Instance.itemInventory.Single(x => x.Key.name == "HealthPotion").Value);
		Assert.Equal(100 - SearchScreen.SearchCost, SaveManager.Instance.SharedSave.Gold);
		Assert.Contains("The old well", HostConsole.Show());

		GameRun.Do("click Panel-Search/Buttons/Button-Search", "wait 6");

		Assert.Equal(4, GameManager.Instance.GetCluesFound(village));
		Assert.True(GameManager.Instance.IsSecretFound("VillageChest"));
		Assert.Equal(100 - 2 * SearchScreen.SearchCost + 25, SaveManager.Instance.SharedSave.Gold);
		// The potion is not given twice, and with everything found the search button is gone.
		Assert.Equal(1, GameManager.Instance.itemInventory.Single(x => x.Key.name == "HealthPotion").Value);
		Assert.DoesNotContain("Button-Search", HostConsole.Show());

		GameRun.Do("click Panel-Search/Buttons/Button-Close", "wait 1");
		Assert.Equal(PanelStates.DungeonMasterMenu, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void SearchIsRefusedWhenGoldIsShort()
	{
		PartyAt.Place("Place_SpawnPointVillage", gold: SearchScreen.SearchCost - 1);
		MasterManager.Instance.cheatRolls = 20;
		GameRun.Do("click Panel-Master/searchBtn", "wait 1");
		var button = ScreenHelper.Instance.GetScreen("Panel-Search").transform.Find("Buttons/Button-Search").GetComponent<JalririaSimpleButton>();
		Assert.False(button.IsEnabled);

		// What the button would call: SpendGold refuses, nothing is rolled.
		ScreenHelper.Instance.GetScreen<SearchScreen>("Panel-Search").Search();
		GameRun.Do("wait 6");

		Assert.Equal(SearchScreen.SearchCost - 1, SaveManager.Instance.SharedSave.Gold);
		Assert.Equal(0, GameManager.Instance.GetCluesFound(GameManager.Instance.placeGO));
		Assert.False(GameManager.Instance.IsSecretFound("VillageWell"));
	}
}
