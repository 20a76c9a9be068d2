using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests that start the game against the servers' stand-in, started in-process on a free port
/// for each test and stopped after it; shared by the magazine and debug tools tests.
/// </summary>
public abstract class ServerGameTests : IDisposable
{
	protected readonly GameServer server = new GameServer();

	protected ServerGameTests()
	{
		server.Start(0);
		Environment.SetEnvironmentVariable("GAME_SERVER", server.Url);
		GameRun.Start();
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
		server.Dispose();
	}
}

public class MagazineTests : ServerGameTests
{
	static MagazineScreen Screen
	{
		get { return ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine"); }
	}

	/// <summary>
	/// Runs frames until the condition holds (the server answers in real time), at most 10 s.
	/// </summary>
	internal static void StepUntil(Func<bool> condition)
	{
		var watch = Stopwatch.StartNew();
		while (!condition() && watch.Elapsed.TotalSeconds < 10) {
			EngineHost.Step();
			System.Threading.Thread.Sleep(5);
		}
	}

	[Fact]
	public void StatusBarOpensTheMagazineWithItsArticlesAndTheNewsFeed()
	{
		GameRun.Do("click Panel-StatusBar/magazineBtn", "wait 1");

		Assert.Equal(PanelStates.Magazine, ScreenHelper.Instance.CurrentPanelState);
		string shown = HostConsole.Show();
		Assert.Contains("The Guild Gazette", shown);
		Assert.Contains("Fist of +1 Fury", shown);
		Assert.Equal(new[] { "Mag1_Article1", "Mag1_Article2", "Mag1_Article3", "Mag1_Article4", "Mag2_Article1", "Mag3_Article1" },
			Screen.GetMagazines().Select(a => a.id));

		// The feed comes from the server's stand-in; the news view opens once it has arrived.
		GameObject loading = Screen.tweetLoadingIndicator;
		StepUntil(() => !loading.activeSelf);
		Assert.False(loading.activeSelf);
		GameRun.Do("click Panel-Magazine/MagazinesView/Button-News", "wait 0.5");
		Assert.Contains("Patch notes: the goblins have learned to count to four.", HostConsole.Show());

		// A cover lists its articles with their prices.
		GameRun.Do("click Panel-StatusBar/magazineBtn", "wait 0.5", "click Holder/Magazine(Clone)", "wait 0.5");
		shown = HostConsole.Show();
		Assert.Contains("The Witch", shown);
		Assert.Contains("100 gold", shown);
	}

	[Fact]
	public void BuyingAClassArticleWithGoldMakesTheClassAvailable()
	{
		CharacterClass witch = GameLibrary.Instance.playersClass.Find(c => c.name == "Witch");
		Assert.False(witch.IsUnlocked);
		GameManager.Instance.GainGold(150);
		int gold = SaveManager.Instance.SharedSave.Gold;

		GameRun.Do("click Panel-StatusBar/magazineBtn", "wait 0.5", "click Holder/Magazine(Clone)", "wait 0.5");
		GameObject button = ArticleButton("The Witch");
		Click(button);
		GameRun.Do("click Panel-Question(Clone)/Button-Yes", "wait 0.5");

		Assert.Equal(gold - 100, SaveManager.Instance.SharedSave.Gold);
		Assert.True(GameManager.Instance.IsMagazineContentUnlocked("Mag1_Article3"));
		Assert.True(witch.IsUnlocked);
		Assert.Equal("Unlocked", button.GetComponentInChildren<UILabel>().text);
	}

	[Fact]
	public void AnUnlockedArticlesButtonTakesNoSecondPurchase()
	{
		GameManager.Instance.GainGold(100);
		GameRun.Do("click Panel-StatusBar/magazineBtn", "wait 0.5", "click Holder/Magazine(Clone)", "wait 0.5");
		GameObject button = ArticleButton("Potion Bundle");
		Click(button);
		GameRun.Do("click Panel-Question(Clone)/Button-Yes", "wait 0.5");
		int gold = SaveManager.Instance.SharedSave.Gold;

		Click(button);

		Assert.DoesNotContain("Buy article", HostConsole.Show());
		Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);
	}

	[Fact]
	public void AnArticleTooDearIsNotBoughtAndNoGoldIsSpent()
	{
		GameRun.Do("click Panel-StatusBar/magazineBtn", "wait 0.5", "click Holder/Magazine(Clone)", "wait 0.5");
		int gold = SaveManager.Instance.SharedSave.Gold;
		Assert.True(gold < 100);

		Click(ArticleButton("The Witch"));

		// No buy question: the player is asked to get more gold instead.
		Assert.DoesNotContain("Buy article", HostConsole.Show());
		Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);
		Assert.False(GameManager.Instance.IsMagazineContentUnlocked("Mag1_Article3"));
	}

	[Fact]
	public void UnlockingAnExpansionByItsContentIdUnlocksItsArticleAndGoodies()
	{
		Assert.False(GameManager.Instance.IsExpansion1Unlocked);

		GameManager.Instance.UnlockExpansion("expansion005");

		Assert.True(GameManager.Instance.IsMagazineContentUnlocked("Mag2_Article1"));
		Assert.True(GameManager.Instance.IsExpansion1Unlocked);
		// An id that no article carries unlocks nothing.
		int unlocked = SaveManager.Instance.SharedSave.MagazineContentUnlocked.Count;
		GameManager.Instance.UnlockExpansion("expansion999");
		Assert.Equal(unlocked, SaveManager.Instance.SharedSave.MagazineContentUnlocked.Count);
	}

	/// <summary>
	/// What the host's click does, for a button whose path is not unique (every article's button
	/// is ContentItem(Clone)/UnlockButton).
	/// </summary>
	static void Click(GameObject button)
	{
		UICamera.Click(button);
		EngineHost.RunSeconds(0.5f);
	}

	static GameObject ArticleButton(string title)
	{
		foreach (TORVATRA_MagContentItem item in UnityEngine.Object.FindObjectsOfType<TORVATRA_MagContentItem>())
			if (item.gameObject.activeInHierarchy && item.title.text == title)
				return item.unlockButton.gameObject;
		throw new Xunit.Sdk.XunitException("no article " + title);
	}
}
