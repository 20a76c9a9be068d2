/*
 * A game is set up afresh before each test, and the daily challenge screen is opened and closed
 * through GameManager.ToggleDailyQuests. The active list is read from the shared save: each look
 * fills empty slots up to four with challenges whose ids count up, and the passing of days adds
 * one challenge per day. Progress comes from StatsCenter.TravelledRoute, and the claim pays gold
 * and drops the challenge. Picking a reward type when every recipe is unlocked is checked without
 * the screen.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Challenge = SaveData.DailyChallenge;

public class DailyChallengeTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so this setup runs before every test: fresh run,
	/// new game, intro skipped.
	/// </summary>
	public DailyChallengeTests()
	{
		// StatsCenter's events are static and every DailyChallengeScreen.Awake subscribes to them;
		// earlier tests' screens are dropped so that one route counts once.
		typeof(StatsCenter).GetField("TravelledRouteEvent", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, (Action)(() => { }));
		GameRun.Start();
		GameManager.Instance.CreateNewGame(0);
		GameRun.Do("wait 1");
		GameManager.Instance.SkipIntro();
		GameRun.Do("wait 1");
		PartyAt.SettleBackground();
	}

	static DailyChallengeScreen Screen
	{
		get { return ScreenHelper.Instance.GetScreen<DailyChallengeScreen>("Panel-DailyChallenge"); }
	}

	static System.Collections.Generic.List<Challenge> Active
	{
		get { return SaveManager.Instance.SharedSave.ActiveDailyChallenges; }
	}

	[Fact]
	public void TodaysChallengeIsMadeTakenOnCompletedAndItsRewardClaimedOnce()
	{
		GameManager.Instance.ToggleDailyQuests();
		GameRun.Do("wait 0.5");
		Assert.Equal(PanelStates.DailyChallenge, ScreenHelper.Instance.CurrentPanelState);
		// The first look fills every slot.
		Assert.Equal(4, Active.Count);
		Assert.Equal(new[] { 1, 2, 3, 4 }, Active.ConvertAll(c => c.id));

		// The first one: travel two routes for gold.
		Challenge challenge = Active[0];
		// The first challenge is forced to need two routes for gold. Any other route challenge
		// becomes a crafting one, so that only this one takes the routes travelled below.
		challenge.type = Challenge.ChallengeType.TravelRoutes;
		challenge.totalRequired = 2;
		challenge.rewardType = Challenge.RewardType.Gold;
		foreach (Challenge other in Active)
			if (other != challenge && other.type == Challenge.ChallengeType.TravelRoutes)
				other.type = Challenge.ChallengeType.CraftItems;
		// The screen is closed while the route is travelled and opened again, so its claim button
		// shows the new count.
		GameManager.Instance.ToggleDailyQuests();
		StatsCenter.TravelledRoute();
		GameManager.Instance.ToggleDailyQuests();
		GameRun.Do("wait 0.5");
		Assert.Equal(1, challenge.completedSoFar);
		// At one of two, the claim button stays disabled.
		Assert.False(HostConsole.Find("Panel-DailyChallenge/Button-Claim").GetComponent<JalririaSimpleButton>().IsEnabled);

		// Two more routes would make three, but progress stops at totalRequired, which is 2.
		StatsCenter.TravelledRoute();
		StatsCenter.TravelledRoute();
		Assert.Equal(2, challenge.completedSoFar); // completed ones count no further
		GameManager.Instance.ToggleDailyQuests();
		GameManager.Instance.ToggleDailyQuests();
		GameRun.Do("wait 0.5");
		int gold = SaveManager.Instance.SharedSave.Gold;

		GameRun.Do("click Panel-DailyChallenge/Button-Claim", "wait 0.5");
		Assert.Contains("The party gets " + challenge.RewardGold() + " gold.", HostConsole.Show());
		GameRun.Do("click Panel-Alert(Clone)/Button-Ok", "wait 0.5");

		// The pay is 25 gold times the bonus: a rewardBonus of 2 gives 50 gold.
		Assert.Equal(gold + 25 * challenge.rewardBonus, SaveManager.Instance.SharedSave.Gold);
		Assert.DoesNotContain(challenge, Active);
		// The same day brings no new challenge in its place.
		Assert.Equal(3, Active.Count);
	}

	[Fact]
	public void AnUnfinishedChallengeCannotBeClaimed()
	{
		GameManager.Instance.ToggleDailyQuests();
		GameRun.Do("wait 0.5");
		// With no progress, calling Claim directly must leave the list and the gold as they were.
		Active[0].completedSoFar = 0;
		int gold = SaveManager.Instance.SharedSave.Gold;

		Screen.Claim();
		GameRun.Do("wait 0.5");

		Assert.Equal(4, Active.Count);
		Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);
	}

	[Fact]
	public void WithNoRecipeLeftToUnlockARecipeRewardIsRolledAgainIntoGoldOrAnItem()
	{
		foreach (CraftRecipe recipe in CraftRecipeStorage.Instance.recipes)
			SaveManager.Instance.CampaignSave.UnlockedRecipes.Add(recipe.Id);

		// An empty list is passed as the second argument, and 100 ids give many chances for a
		// Recipe reward to show up.
		for (int id = 1; id <= 100; id++)
			Assert.NotEqual(Challenge.RewardType.Recipe, DailyChallengeExt.CreateRandom(id, new System.Collections.Generic.List<Challenge.ChallengeType>()).rewardType);
	}

	[Fact]
	public void EachNewDayAddsAChallengeUpToFour()
	{
		GameManager.Instance.ToggleDailyQuests();
		GameRun.Do("wait 0.5");
		GameManager.Instance.ToggleDailyQuests();
		// The first look made ids 1 to 4. Removing three of them leaves id 4 alone.
		Active.RemoveRange(0, 3);
		// Two days have passed since the last look.
		SaveManager.Instance.SharedSave.FirstDailyChallengeCheck = DateTime.UtcNow.AddDays(-2).AddHours(-1);
		SaveManager.Instance.SharedSave.LastDailyChallengeCheck = SaveManager.Instance.SharedSave.FirstDailyChallengeCheck;

		GameManager.Instance.ToggleDailyQuests();
		GameRun.Do("wait 0.5");

		// Two days passed since the last check, so two challenges join id 4, taking the next ids,
		// 5 and 6.
		Assert.Equal(3, Active.Count);
		Assert.Equal(new[] { 4, 5, 6 }, Active.ConvertAll(c => c.id));
		// No two active challenges of one kind.
		Assert.Equal(3, Active.ConvertAll(c => c.type).Distinct().Count());
	}
}
