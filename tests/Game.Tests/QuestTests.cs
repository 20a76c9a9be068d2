using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A new game with a party of two at a chosen place: the intro is skipped the game's own way
/// (GameManager.SkipIntro), the characters are made as NewPlayerScreen makes them.
/// </summary>
public static class QuestParty
{
	public static void NewGame(string place = "Place_SpawnPointVillage", int gold = 0)
	{
		GameRun.Start();
		GameManager.Instance.CreateNewGame(0);
		EngineHost.RunSeconds(2);
		GameManager.Instance.SkipIntro();
		EngineHost.RunSeconds(1);
		GameManager.Instance.CreateNewPlayer(GameLibrary.Instance.playersTypes[0], GameLibrary.Instance.playersClass[0], GameLibrary.Instance.playersRaces[0], 1);
		GameManager.Instance.CreateNewPlayer(GameLibrary.Instance.playersTypes[1], GameLibrary.Instance.playersClass[1], GameLibrary.Instance.playersRaces[1], 2);
		GameManager.Instance.ChangePlace(place);
		if (gold > 0)
			GameManager.Instance.GainGold(gold);
		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
		EngineHost.RunSeconds(1);
		PartyAt.SettleBackground();
	}
}

public class QuestTests
{
	/// <summary>Plays on as a player would, for up to the given seconds or until done: the
	/// next-chat button, the first chat option, the attack button and a monster to hit, the
	/// terrain description's close button, the victory's Continue.</summary>
	internal static void PlayUntil(System.Func<bool> done, float seconds = 120)
	{
		string[] buttons = { "Panel-GoToNextChat/Button", "Panel-ChatBalloonOption(Clone)/OptionListItem(Clone)", "Panel-PlayerBattle/Bar/AttackButton",
			"MonsterSlots/Slot1", "MonsterSlots/Slot2", "MonsterSlots/Slot3", "MonsterSlots/Slot4", "TerrainEffectHud/Description/ButtonsBG/Button-Close", "Panel-Victory/Continue" };
		for (int f = 0; f < 30 * seconds && !done(); f++) {
			foreach (string button in buttons)
				if (HostConsole.Find(button) != null && (!button.StartsWith("MonsterSlots") || HostConsole.Find("Panel-PlayerChooseTarget") != null))
					GameRun.Do("click " + button);
			EngineHost.Step();
		}
	}

	[Fact]
	public void ANewGamesTutorialPaysItsPrizeInTheVillageAndTheFirstQuestIsReachedWithoutCheats()
	{
		NewGameTests.StartNewGame();
		GameRun.Do("click Panel-Scene/Chair1/Button", "wait 1", "click Buttons/Button-Add", "wait 1", "click Button-Yes", "wait 2",
			"click Panel-Scene/Chair3/Button", "wait 1", "click Buttons/Button-Add", "wait 1", "click Button-Yes", "wait 2",
			"click Panel-Scene/Master", "wait 1", "click Panel-Master/questBtn", "wait 1");
		Quest quest = GameManager.Instance.CurrentQuest;
		Assert.Equal("C1MQ00_Slay", quest.name);
		Assert.Equal(QuestState.Active, quest.questState);
		Assert.Equal("Place_ThroneRoom", quest.where.name);
		Assert.Equal("C1MQ00_Slay", SaveManager.Instance.CampaignSave.CurrentQuest.Name);

		PlayUntil(() => GameManager.Instance.CurrentQuest == null && ScreenHelper.Instance.CurrentPanelState == PanelStates.Background);

		// The end chat takes the party to the village, where the prize is paid.
		Assert.Equal("Place_SpawnPointVillage", GameManager.Instance.Place);
		Assert.True(SaveManager.Instance.TutorialShown);
		Assert.True(GameManager.Instance.isInitialQuestCompleted());
		Assert.Equal(1, ItemParty.Count("Dagger"));
		int gold = SaveManager.Instance.SharedSave.Gold;
		Assert.True(gold < GameManager.Instance.PlaceTravelCost);

		// Sold at the village shop, the prize pays the trip.
		PartyAt.SettleBackground();
		GameRun.Do("wait 2", "click Panel-Scene/Master", "wait 1", "click Panel-Master/enchanterBtn", "wait 1");
		NewShopScreen shop = ScreenHelper.Instance.GetScreen<NewShopScreen>("Panel-NewShop");
		UICamera.Click(shop.inventory.inventorySlots[shop.inventory.GetItemIndex(ItemParty.Item("Dagger"))].gameObject);
		GameRun.Do("wait 0.2", "click Panel-NewShop/BuyButton", "wait 0.5");
		ItemParty.Answer(true);
		gold += ItemParty.Item("Dagger").SellPrice;
		Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);

		GameRun.Do("click Panel-NewShop/CloseButton", "wait 1");
		GameRun.Do("click Panel-Master/questBtn", "wait 1");
		var rats = ScreenHelper.Instance.GetScreen("Panel-QuestCreate").GetComponentsInChildren<ListBoxButton>().First(b => b.label.text.StartsWith("Rats in the Fields"));
		UICamera.Click(rats.button.gameObject);
		GameRun.Do("wait 0.3", "click Panel-QuestCreate/Button-Create", "wait 2");
		PlayUntil(() => HostConsole.Find("Panel-Quest/Background/ButtonsBG/Button-Accept") != null, 10);
		GameRun.Do("click Panel-Quest/Background/ButtonsBG/Button-Accept", "wait 1", "click Nest/Steam Flats/Button", "wait 1", "click Button-Travel", "wait 8");

		Assert.Equal("Place_SteamFlats", GameManager.Instance.Place);
		Assert.Equal("Quest01", GameManager.Instance.CurrentQuest.name);
		Assert.Equal(gold - GameManager.Instance.PlaceTravelCost, SaveManager.Instance.SharedSave.Gold);
	}

	[Fact]
	public void OnceTheInitialQuestIsDoneThePlaceListsItsQuestsAndOneIsAccepted()
	{
		QuestParty.NewGame();
		GameManager.Instance.AddQuestCompleted(GameManager.Instance.currentCampaign.initialQuest.name);
		GameManager.Instance.AddQuestCompleted("Quest01");

		// Quest02 and Quest03 start in the village and need Quest01; Quest01 is done, so it is gone.
		var offered = GameManager.Instance.placeGO.GetQuests().Select(q => q.name).OrderBy(n => n).ToList();
		Assert.Equal(new[] { "Quest02", "Quest03" }, offered);

		ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
		EngineHost.RunSeconds(1);
		Assert.True(ScreenHelper.Instance.GetScreen("Panel-QuestCreate").activeSelf);
		ScreenHelper.Instance.GetScreen<QuestCreateScreen>("Panel-QuestCreate").Create();
		EngineHost.RunSeconds(1);

		Quest quest = GameManager.Instance.CurrentQuest;
		Assert.Contains(quest.name, offered);
		Assert.Equal(QuestState.Active, quest.questState);
	}

	[Fact]
	public void AQuestWhosePrerequisiteIsNotDoneIsNotOffered()
	{
		QuestParty.NewGame();

		Assert.DoesNotContain(GameManager.Instance.placeGO.GetQuests(), q => q.name == "Quest02" || q.name == "Quest03");
		Assert.Contains(GameManager.Instance.placeGO.GetQuests(), q => q.name == "Quest01");
	}
}
