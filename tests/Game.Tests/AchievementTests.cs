using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

public class AchievementTests : IDisposable
{
	/// <summary>
	/// A signed-in social platform that keeps what the game reports to it.
	/// </summary>
	class SignedIn : ISocialPlatform, ILocalUser
	{
		public readonly List<string> Reported = new List<string>();
		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return true; } }
		public void Authenticate(Action<bool> callback) { }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { Reported.Add(achievementID + " " + progress); }
		public void ReportScore(long score, string board, Action<bool> callback) { Reported.Add(board + " score " + score); }
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
	}

	// The ids that the game's platform (Google Play) gives these achievements.
	const string BigSpender = "CgkIpojOrOEMEAIQGg";
	const string Kills = "CgkIpojOrOEMEAIQAg";

	public AchievementTests()
	{
		GameRun.Start();
	}

	public void Dispose()
	{
		Social.Active = null;
	}

	static int Progress(AchievementID id)
	{
		int value;
		return SaveManager.Instance.SharedSave.Achievements.Progress.TryGetValue(id, out value) ? value : 0;
	}

	[Fact]
	public void PlayIsCountedInTheSharedSaveWhileNoPlatformIsSignedIn()
	{
		Assert.False(Social.localUser.authenticated);
		GameManager.Instance.GainGold(150);

		// A goodie bought in the shop: gold spent and a goodie unlocked.
		GameRun.Do("click Panel-Menu/Button-Shop", "wait 0.5", "click Panel-GoodieShop/buyButton", "wait 0.5",
			"click Panel-Question(Clone)/Button-Yes", "wait 0.5");
		StatsCenter.KilledMonster(null);
		StatsCenter.KilledMonster(null);

		// Kept on disk with the shared save: the game ended and started again on the same folder reads them.
		EngineHost.Quit();
		GameRun.Start(Application.persistentDataPath);
		Assert.Equal(100, Progress(AchievementID.TheBigSpender));
		Assert.Equal(1, Progress(AchievementID.FengShuiMaster));
		Assert.Equal(2, Progress(AchievementID.MonstersKilled));
	}

	[Fact]
	public void AnAchievementIsReportedWhenItsThresholdIsReached()
	{
		var platform = new SignedIn();
		Social.Active = platform;
		GameManager.Instance.GainGold(9001);

		Assert.True(GameManager.Instance.SpendGold(9000));
		Assert.DoesNotContain(BigSpender + " 100", platform.Reported);
		Assert.True(GameManager.Instance.SpendGold(1));
		Assert.Contains(BigSpender + " 100", platform.Reported);

		// Kills go to the leaderboard as the running total.
		StatsCenter.KilledMonster(null);
		StatsCenter.KilledMonster(null);
		Assert.Contains(Kills + " score 2", platform.Reported);
	}

	[Fact]
	public void ProgressMadeSignedOutIsReportedWhenTheGrantsAreConfirmed()
	{
		GameManager.Instance.GainGold(9001);
		GameManager.Instance.SpendGold(9001);
		Assert.Equal(9001, Progress(AchievementID.TheBigSpender));

		var platform = new SignedIn();
		Social.Active = platform;
		KoPP2Achievements.ConfirmAchievementsGranted();

		Assert.Contains(BigSpender + " 100", platform.Reported);
		// Nothing short of its threshold, and no leaderboard, is reported.
		Assert.Single(platform.Reported);
	}
}
