using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Secret encounters: the lost merchant of the Steam Flats, met on the road on a roll of 20,
/// its chats, its treasure step and its reward; the rules of requirements and penalties.
/// </summary>
public class SecretEncounterTests
{
	/// <summary>
	/// A party of two at the village, one of them level 2 (the merchant wants a party above level
	/// 1), every die a 20, on the road to the Steam Flats.
	/// </summary>
	static void TravelToSteamFlatsRollingTwenty(int level)
	{
		PartyAt.Place("Place_SpawnPointVillage", gold: 100);
		GameManager.Instance.players.Values.First().Level = level;
		MasterManager.Instance.cheatRolls = 20;
		GameRun.Do("click Panel-Master/mapBtn", "wait 1", "click Nest/Steam Flats/Button", "wait 1");
		// The roll screen seeds the random numbers with the whole seconds since the start; what a
		// 20 brings (free travel, an item, a secret encounter) is drawn from them. At 41 s it is
		// the secret encounter.
		while (Time.realtimeSinceStartup < 41.1f)
			EngineHost.Step();
		GameRun.Do("click Button-Travel", "wait 8");
	}

	/// <summary>Plays on as a player would, recording the balloons, until the master's menu.</summary>
	static List<string> PlayOn(float seconds = 60)
	{
		var seen = new List<string>();
		for (int f = 0; f < 30 * seconds && ScreenHelper.Instance.CurrentPanelState != PanelStates.DungeonMasterMenu; f++) {
			string text = ChatTests.BalloonText();
			if (text != null && (seen.Count == 0 || seen[seen.Count - 1] != text))
				seen.Add(text);
			if (HostConsole.Find("Panel-GoToNextChat/Button") != null)
				GameRun.Do("click Panel-GoToNextChat/Button");
			else if (HostConsole.Find("Panel-Alert(Clone)/Button-Ok") != null)
				GameRun.Do("click Panel-Alert(Clone)/Button-Ok");
			// The victory screen takes no click in its first second.
			else if (HostConsole.Find("Panel-Victory/Continue") != null && f % 45 == 0)
				GameRun.Do("click Panel-Victory/Continue");
			EngineHost.Step();
		}
		return seen;
	}

	[Fact]
	public void ARollOfTwentyOnTheRoadMeetsTheLostMerchantAndHisGifts()
	{
		TravelToSteamFlatsRollingTwenty(2);
		Assert.True(MasterManager.Instance.inSecretEncounter);
		SecretEncounter merchant = GameManager.Instance.currentSecretEncounter;
		Assert.Equal("SE_LostMerchant", merchant.QuestNameId());
		Assert.Equal("The Lost Merchant", merchant.secretEncounterName);
		Assert.Equal("Place_SteamFlats", GameManager.Instance.Place);
		// The leg is paid; the encounter saved with the campaign.
		Assert.Equal(100 - GameManager.Instance.PlaceTravelCost, SaveManager.Instance.SharedSave.Gold);
		Assert.Equal("SE_LostMerchant", SaveManager.Instance.CampaignSave.CurrentSecretEncounter.Name);

		List<string> seen = PlayOn();

		Assert.Equal(new[] { "A lost merchant waves at you.", "He opens his pack for you.", "Inside lies a blue potion, yours to keep.", "He gives you a potion and goes his way." }, seen);
		Assert.Equal(PanelStates.DungeonMasterMenu, ScreenHelper.Instance.CurrentPanelState);
		// One potion from the treasure step, one as the encounter's prize.
		Assert.Equal(2, GameManager.Instance.itemInventory.Single(x => x.Key.name == "ManaPotion").Value);
		Assert.True(GameManager.Instance.IsSecretEncounterCompleted("SE_LostMerchant"));
		Assert.False(MasterManager.Instance.inSecretEncounter);
		Assert.Null(GameManager.Instance.currentSecretEncounter);
		Assert.Null(SaveManager.Instance.CampaignSave.CurrentSecretEncounter);
		// Met once: a later 20 has nothing secret left to bring.
		Assert.Equal(string.Empty, GameManager.Instance.GetRandomSecretEncounter(SecretEncounterTriggerType.TriggerFromRoll20));
	}

	[Fact]
	public void APartyNotAboveTheMinimumLevelMeetsNobodyOnATwenty()
	{
		TravelToSteamFlatsRollingTwenty(1);

		Assert.False(MasterManager.Instance.inSecretEncounter);
		Assert.Null(GameManager.Instance.currentSecretEncounter);
		Assert.False(GameLibrary.Instance.GetSecretEncounter("SE_LostMerchant").RequirementsOK);
		// The draw that would have been the encounter is free travel instead.
		Assert.Equal("Place_SteamFlats", GameManager.Instance.Place);
		Assert.Equal(100, SaveManager.Instance.SharedSave.Gold);
		Assert.Equal(PanelStates.DungeonMasterMenu, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void AFailedRollStepCostsItsPenaltyAndTheEncounterGoesOn()
	{
		PartyAt.Place("Place_SteamFlats", gold: 100);
		GameManager.Instance.players.Values.First().Level = 2;
		// Every die a 1: nobody passes the roll.
		MasterManager.Instance.cheatRolls = 1;
		GameManager.Instance.CreateSecretEncounter("SE_LostMerchant");
		// Its step made a roll of the senses that costs 10 gold when failed, with no second try.
		SecretEncounter.SubSecretEncounter step = GameManager.Instance.currentSecretEncounter.subEncounters[0];
		step.secretEncounterType = SecretEncounterType.AttributeRoll;
		step.rollType = AttributeRollType.Senses;
		step.penalty = Penalty.LoseGold;
		step.amount = 10;

		List<string> seen = PlayOn();

		Assert.Equal(90, SaveManager.Instance.SharedSave.Gold);
		Assert.DoesNotContain("Inside lies a blue potion, yours to keep.", seen);
		Assert.Equal("He gives you a potion and goes his way.", seen.Last());
		// No treasure from the failed step; the encounter's own prize still comes.
		Assert.Equal(1, GameManager.Instance.itemInventory.Single(x => x.Key.name == "ManaPotion").Value);
		Assert.True(GameManager.Instance.IsSecretEncounterCompleted("SE_LostMerchant"));
		Assert.Equal(PanelStates.DungeonMasterMenu, ScreenHelper.Instance.CurrentPanelState);
	}
}
