/*
 * Tests of the chat balloons, each driven only through clicks, waits and engine frames, with the
 * shown balloon read back from its label: the intro played through to the table, a conversation
 * line that waits for the next button, skipping the intro, a timed one-off remark and a second
 * conversation queued behind a first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChatTests
{
	/// <summary>
	/// Finds the cloned balloon by its object name, so it is null whenever no balloon is on screen.
	/// </summary>
	static GameObject Balloon { get { return GameObject.Find("Panel-ChatBalloon(Clone)"); } }

	/// <summary>
	/// The text of the balloon on screen, or null. Shared with EndingTests and SecretEncounterTests.
	/// </summary>
	internal static string BalloonText()
	{
		GameObject balloon = Balloon;
		return balloon == null ? null : balloon.transform.Find("Background/Balloon/Text").GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Starts the game and loads a save from the load-game panel, which reaches the intro's first
	/// balloon after some seconds.
	/// </summary>
	static void NewGame()
	{
		GameRun.Start();
		GameRun.Do("click Panel-Menu/Button-NewGame", "wait 2",
			"click Panel-LoadGame/Buttons/LoadGameButton(Clone)/Button");
	}

	[Fact]
	public void IntroShowsItsChatsBalloonByBalloonThroughTheTutorialBattleToTheTable()
	{
		NewGame();
		string sheet = GameManager.Instance.currentCampaign.name;
		var seen = new List<string>();
		// Plays as a player would: the next-chat button for each balloon, the attack button on
		// the paper knight's turns, the monster when a target is asked for.
		for (int frame = 0; frame < 30 * 150 && ScreenHelper.Instance.CurrentPanelState != PanelStates.DungeonMasterMenu; frame++) {
			string text = BalloonText();
			// A text is recorded only when it differs from the last one recorded, so a balloon
			// that stays up over many frames is listed once.
			if (text != null && (seen.Count == 0 || seen[seen.Count - 1] != text))
				seen.Add(text);
			// Only one button is clicked per frame, checked in this order: next chat, then attack,
			// then the first monster slot when a target is asked for.
			if (HostConsole.Find("Panel-GoToNextChat/Button") != null)
				GameRun.Do("click Panel-GoToNextChat/Button");
			else if (HostConsole.Find("Panel-PlayerBattle/Bar/AttackButton") != null)
				GameRun.Do("click Panel-PlayerBattle/Bar/AttackButton");
			else if (HostConsole.Find("Panel-PlayerChooseTarget") != null)
				GameRun.Do("click MonsterSlots/Slot0");
			EngineHost.Step();
		}

		Assert.Equal(PanelStates.DungeonMasterMenu, ScreenHelper.Instance.CurrentPanelState);
		// Compares against the campaign's own texts through its sheet: the first balloon, one in
		// the middle and the last before the table.
		Assert.Equal(Language.Get("Campaign01_Cinematic01_1", sheet), seen[0]);
		Assert.Contains(Language.Get("Campaign01_Cinematic01_12", sheet), seen);
		Assert.Equal(Language.Get("Campaign01_Cinematic01_20", sheet), seen[seen.Count - 1]);
		Assert.True(SaveManager.Instance.IntroShown);
		// The paper knight only visits: the table is empty for the player's own party.
		Assert.Empty(GameManager.Instance.players);
		Assert.False(ChatManager.Instance.IsInChat);
		Assert.Null(Balloon);
	}

	[Fact]
	public void AConversationLineWaitsForTheNextButton()
	{
		NewGame();
		GameRun.Do("wait 8");
		string sheet = GameManager.Instance.currentCampaign.name;
		Assert.Equal(Language.Get("Campaign01_Cinematic01_1", sheet), BalloonText());
		Assert.True(ChatManager.Instance.IsInChat);

		// Twenty seconds without a click leave the same line up, so a conversation line has no
		// reading timeout.
		GameRun.Do("wait 20");
		Assert.Equal(Language.Get("Campaign01_Cinematic01_1", sheet), BalloonText());

		GameRun.Do("click Panel-GoToNextChat/Button", "wait 0.5");
		Assert.Equal(Language.Get("Campaign01_Cinematic01_2", sheet), BalloonText());
	}

	[Fact]
	public void SkippingTheIntroInAChatTakesTheBalloonAwayAndEndsTheChat()
	{
		NewGame();
		GameRun.Do("wait 8");
		Assert.NotNull(Balloon);

		PartyAt.SettleBackground();
		GameRun.Do("click Panel-StatusBar/skipIntroBtn", "wait 2");
		Assert.Null(Balloon);
		Assert.Null(HostConsole.Find("Panel-GoToNextChat/Button"));
		Assert.False(ChatManager.Instance.IsInChat);
		Assert.True(SaveManager.Instance.IntroShown);
		Assert.Equal(GameManager.Instance.currentCampaign.initialPlace, GameManager.Instance.Place);
	}

	[Fact]
	public void AOneOffRemarkClosesAfterItsReadingTimeWithoutTheNextButton()
	{
		NewGame();
		GameRun.Do("wait 8");
		PartyAt.SettleBackground();
		GameRun.Do("click Panel-StatusBar/skipIntroBtn", "wait 2");
		// A remark of under 30 letters stays the shortest time, 1.5 seconds.
		var remark = new Chat { key = "Handbook_Title", sheet = "Handbook", speaker = Speaker.Master };
		ChatManager.Instance.StartCoroutine(ChatManager.Instance.InstantiateBaloonPub(remark));
		// Seen at one second and gone at two, which brackets the 1.5 second reading time.
		GameRun.Do("wait 1");
		Assert.Equal(remark.Text, BalloonText());
		Assert.Null(HostConsole.Find("Panel-GoToNextChat/Button"));
		GameRun.Do("wait 1");
		Assert.Null(Balloon);
	}

	[Fact]
	public void AConversationAddedWhileAnotherIsShowingWaitsItsTurnAndTheFirstKeepsItsCallback()
	{
		NewGame();
		GameRun.Do("wait 8");
		PartyAt.SettleBackground();
		GameRun.Do("click Panel-StatusBar/skipIntroBtn", "wait 2");
		string sheet = GameManager.Instance.currentCampaign.name;
		// Builds one master's line per number from the campaign's intro keys.
		List<Chat> Lines(params int[] numbers) => numbers.Select(n => new Chat { key = "Campaign01_Cinematic01_" + n, sheet = sheet, speaker = Speaker.Master }).ToList();
		// The count that the first conversation's listener is told before each of its lines ends.
		var counts = new List<int>();
		ChatManager.Instance.ChatUpdated += counts.Add;

		ChatManager.Instance.AddChat(Lines(1, 2), new GameObject("Listener"));
		GameRun.Do("wait 0.5");
		ChatManager.Instance.AddChat(Lines(3), null);
		// Three clicks end the three lines: two from the first conversation, then the queued one.
		for (int i = 0; i < 3; i++)
			GameRun.Do("click Panel-GoToNextChat/Button", "wait 0.5");

		// Only the first conversation has a listener, so only its two lines report counts, here 2
		// and then 1.
		Assert.Equal(new[] { 2, 1 }, counts);
		Assert.False(ChatManager.Instance.IsInChat);
	}
}
