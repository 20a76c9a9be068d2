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
	}
}

public class QuestTests
{
	[Fact]
	public void TheQuestButtonStartsTheCampaignsInitialQuest()
	{
		QuestParty.NewGame();
		Assert.Contains("Panel-Master/questBtn", HostConsole.Show());

		GameRun.Do("click Panel-Master/questBtn", "wait 1");

		Quest quest = GameManager.Instance.CurrentQuest;
		Assert.NotNull(quest);
		Assert.Equal("Quest01", quest.name);
		Assert.Equal(QuestState.Active, quest.questState);
		Assert.Equal("Place_SteamFlats", quest.where.name);
		Assert.Equal("Quest01", SaveManager.Instance.CampaignSave.CurrentQuest.Name);
	}

	[Fact]
	public void OnceTheInitialQuestIsDoneThePlaceListsItsQuestsAndOneIsAccepted()
	{
		QuestParty.NewGame();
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
