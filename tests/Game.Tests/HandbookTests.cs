/*
 * The players' handbook screen is opened from a new game, through the status bar button or
 * GameManager.TogglePlayersHandbook, and its index, chapter paging and page bounds are checked.
 * Each title is the chapter number, ". " and the language table text for that chapter. The
 * Handbook property looks the panel up by name each time it is read.
 */
using UnityEngine;
using Xunit;

public class HandbookTests
{
	static PlayersHandbook Handbook { get { return ScreenHelper.Instance.GetScreen<PlayersHandbook>("Panel-PlayersHandbook"); } }

	[Fact]
	public void StatusBarButtonOpensTheHandbookOnItsIndexAndPagesThroughChapters()
	{
		NewGameTests.StartNewGame();
		// This state is kept so that closing the handbook can be shown to return to it.
		PanelStates before = ScreenHelper.Instance.CurrentPanelState;

		GameRun.Do("click Panel-StatusBar/handBookButton", "wait 1");
		Assert.Equal(PanelStates.Handbook, ScreenHelper.Instance.CurrentPanelState);
		// It opens on the chapter for the screen it was opened from; the index button shows the
		// index: one button a chapter, numbered, read from the language table.
		Assert.False(Handbook.nest.activeSelf);
		GameRun.Do("click Panel-PlayersHandbook/Button-Index", "wait 1");
		Assert.True(Handbook.nest.activeSelf);
		Assert.Equal(9, Handbook.nest.transform.childCount);
		string screen = HostConsole.Show();
		Assert.Contains("label \"1. " + Language.Get("Handbook_Chapter_1", "Handbook") + "\"", screen);
		Assert.Contains("label \"9. " + Language.Get("Handbook_Chapter_9", "Handbook") + "\"", screen);

		// A chapter button opens that chapter; the arrows page on and back; the index button returns.
		// (The chapter buttons share one path, so the second is pressed the way its delegate does.)
		Handbook.GotoChapter_Button(1);
		EngineHost.RunSeconds(1);
		Assert.Equal("2. " + Language.Get("Handbook_Chapter_2", "Handbook"), Handbook.title.text);
		Assert.False(Handbook.nest.activeSelf);
		GameRun.Do("click Panel-PlayersHandbook/Button-Next", "wait 1");
		Assert.Equal("3. " + Language.Get("Handbook_Chapter_3", "Handbook"), Handbook.title.text);
		// The content text is compared with its [newline] markers turned into line breaks, as the
		// screen shows it.
		Assert.Contains(Language.Get("Handbook_Chapter_3_Section_6_Content_1", "Handbook").Replace("[newline]", "\n"), HostConsole.Show());
		// Two steps back from chapter 3 reach chapter 1.
		GameRun.Do("click Panel-PlayersHandbook/Button-Previous", "click Panel-PlayersHandbook/Button-Previous", "wait 1");
		Assert.Equal("1. " + Language.Get("Handbook_Chapter_1", "Handbook"), Handbook.title.text);
		GameRun.Do("click Panel-PlayersHandbook/Button-Index", "wait 1");
		Assert.True(Handbook.nest.activeSelf);

		GameRun.Do("click Panel-PlayersHandbook/Button-Close", "wait 1");
		Assert.False(Handbook.gameObject.activeSelf);
		Assert.Equal(before, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void PagingStopsAtTheFirstAndLastChapter()
	{
		NewGameTests.StartNewGame();
		GameRun.Do("click Panel-StatusBar/handBookButton", "wait 1");
		// Index 8 is the ninth and last chapter. The next arrow is shown disabled, and clicking it
		// keeps the title at "9.".
		Handbook.GotoChapter(8);
		Assert.Equal("phb_arrow_right_disabled", Handbook.transform.Find("Button-Next").GetComponent<UISprite>().spriteName);
		GameRun.Do("click Panel-PlayersHandbook/Button-Next", "wait 1");
		Assert.Equal("9. " + Language.Get("Handbook_Chapter_9", "Handbook"), Handbook.title.text);

		// Index 0 is the first chapter. Clicking Previous there keeps the title at "1.".
		Handbook.GotoChapter(0);
		GameRun.Do("click Panel-PlayersHandbook/Button-Previous", "wait 1");
		Assert.Equal("1. " + Language.Get("Handbook_Chapter_1", "Handbook"), Handbook.title.text);
	}

	[Fact]
	public void OpenedFromTheMagazineItShowsTheMagazineChapter()
	{
		NewGameTests.StartNewGame();
		// With the magazine screen open, the handbook opens on chapter 8.
		ScreenHelper.Instance.Trigger(PanelStates.Magazine);
		EngineHost.RunSeconds(1);
		GameManager.Instance.TogglePlayersHandbook();
		EngineHost.RunSeconds(1);
		Assert.Equal("8. " + Language.Get("Handbook_Chapter_8", "Handbook"), Handbook.title.text);
	}
}
