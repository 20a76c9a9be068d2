/*
 * Drives the credits screen through the host's click and wait commands, then checks the panel
 * state, the skipChat flag, the dungeon master's availability and the campaign save that each way
 * into and out of the credits leaves behind. Ending fetches the credits screen by its panel name
 * so tests can read its flag and whether it is active. StartEndQuest copies the campaign's end
 * quest, makes it current, starts it and reads its opening chat to the end so the credits can
 * follow. The System screen's button opens the credits with skipChat set, while the end quest
 * opens them with skipChat false.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The ending and the credits: the System screen's Credits button, the credit roll, the ending
/// chats on the campaign's end quest, and New Game+ on the finished campaign's slot.
/// </summary>
public class EndingTests
{
	static EndingScreen Ending { get { return ScreenHelper.Instance.GetScreen<EndingScreen>("Panel-Credits"); } }

	/// <summary>The campaign's end quest made current as the cheat "credits=show" makes it.</summary>
	static Quest StartEndQuest()
	{
		Quest end = GameManager.Instance.currentCampaign.endQuest;
		// A scene copy is started rather than the campaign's own asset. The name is reset because
		// Instantiate adds "(Clone)", and later checks compare CurrentQuest.name with
		// endQuest.name.
		Quest quest = Object.Instantiate(end.gameObject).GetComponent<Quest>();
		quest.name = end.name;
		GameManager.Instance.CurrentQuest = quest;
		quest.Startup();
		// Its opening chat, read to the end.
		for (int i = 0; i < 30 * 30 && ChatManager.Instance.IsInChat; i++) {
			// The button is clicked only when it is on screen; otherwise the frame just steps.
			if (HostConsole.Find("Panel-GoToNextChat/Button") != null)
				GameRun.Do("click Panel-GoToNextChat/Button");
			EngineHost.Step();
		}
		// This one second lets whatever follows the chat run before the caller checks the panel
		// state.
		EngineHost.RunSeconds(1);
		return quest;
	}

	[Fact]
	public void CreditsFromTheMainMenusSettingsRollAndEndBackAtTheMenu()
	{
		GameRun.Start();
		GameRun.Do("click Panel-Menu/Button-Settings", "wait 1", "click Panel-System/creditsButton", "wait 1");

		Assert.Equal(PanelStates.Credits, ScreenHelper.Instance.CurrentPanelState);
		string screen = HostConsole.Show();
		Assert.Contains("Panel-Credits/Button-Skip \"Skip\"", screen);
		foreach (string line in new[] { "Story", "The Dungeon Master", "The Paper Knight", "Special thanks", "Everyone at the table", "Thanks for playing!" })
			Assert.Contains("label \"" + line + "\"", screen);
		// Opened from the System screen, the credits only roll: skipChat is set and the dungeon
		// master is unavailable until they end.
		Assert.True(Ending.skipChat);
		Assert.False(MasterManager.Instance.IsAvailable);

		// Ten seconds is enough for the roll to finish on its own and hand back to the main menu.
		GameRun.Do("wait 10");
		Assert.Equal(PanelStates.MainMenu, ScreenHelper.Instance.CurrentPanelState);
		Assert.False(Ending.gameObject.activeSelf);
		Assert.True(MasterManager.Instance.IsAvailable);
	}

	[Fact]
	public void TheKnightsFightPlaysTheOutroAndOpensTheCreditsOnTheEndQuest()
	{
		PartyAt.Place("Place_SteamFlats");
		foreach (string done in new[] { "C1MQ00_Slay", "Quest01", "Quest03" })
			GameManager.Instance.AddQuestCompleted(done);
		GameRun.Do("click Panel-Master/questBtn", "wait 1");
		// First throws when no entry's label starts with "The Paper Knight", which fails the test.
		var knight = ScreenHelper.Instance.GetScreen("Panel-QuestCreate").GetComponentsInChildren<ListBoxButton>().First(b => b.label.text.StartsWith("The Paper Knight"));
		UICamera.Click(knight.button.gameObject);
		GameRun.Do("wait 0.3", "click Panel-QuestCreate/Button-Create", "wait 1");

		// The fight, its follow-up (the outro) and the end quest, played on as a player would.
		var seen = new List<string>();
		QuestTests.PlayUntil(() => {
			string text = ChatTests.BalloonText();
			// A text is recorded only when it differs from the last one recorded, so a balloon
			// held over many frames counts once. For example, frames showing A, A, B, A give [A,
			// B, A]. Assert.Single at the check below therefore means the middle battle line came
			// up in exactly one run.
			if (text != null && (seen.Count == 0 || seen[seen.Count - 1] != text))
				seen.Add(text);
			return ScreenHelper.Instance.CurrentPanelState == PanelStates.Credits;
		}, 300);

		string sheet = GameManager.Instance.currentCampaign.name;
		Assert.Single(seen, Language.Get("C3MQ07_Battle_Middle_1", sheet));
		Assert.Contains(Language.Get("C6MQ01_Battle_FollowUp2_CutScene_1", sheet), seen);
		Assert.Equal(Language.Get("C6MQ01_Battle_FollowUp2_CutScene_13", sheet), seen[seen.Count - 1]);
		Assert.True(GameManager.Instance.IsQuestCompleted("C6MQ01_Battle_FollowUp2"));
		Assert.Equal(PanelStates.Credits, ScreenHelper.Instance.CurrentPanelState);
		Assert.Equal(GameManager.Instance.currentCampaign.endQuest.name, GameManager.Instance.CurrentQuest.name);
		// The credits reached through the quest keep skipChat false, unlike the System screen's
		// button.
		Assert.False(Ending.skipChat);
	}

	[Fact]
	public void TheEndQuestOpensTheCreditsWhichPlayTheEndingChatsAndCompleteTheCampaignForANewGamePlus()
	{
		PartyAt.Place("Place_SpawnPointVillage");
		StartEndQuest();
		Assert.Equal(PanelStates.Credits, ScreenHelper.Instance.CurrentPanelState);
		Assert.False(Ending.skipChat);

		// The chats advance by themselves; the next button stays off meanwhile.
		var seen = new List<string>();
		// This runs at most 3600 steps and stops as soon as the credits leave their panel state.
		for (int f = 0; f < 30 * 120 && ScreenHelper.Instance.CurrentPanelState == PanelStates.Credits; f++) {
			string text = ChatTests.BalloonText();
			if (text != null && (seen.Count == 0 || seen[seen.Count - 1] != text))
				seen.Add(text);
			EngineHost.Step();
		}

		// The comparison is exact and ordered, so a missing, extra or reordered ending line fails.
		Assert.Equal(new[] { "And so the tale of the heroes ends.", "They go home, richer and wiser.", "Until the next adventure!" }, seen);
		Assert.Equal(PanelStates.Background, ScreenHelper.Instance.CurrentPanelState);
		Assert.True(GameManager.Instance.IsQuestCompleted(GameManager.Instance.currentCampaign.endQuest.name));
		Assert.Null(GameManager.Instance.CurrentQuest);
		// Finishing the end quest marks New Game+ as available and keeps the party's place in the
		// save.
		Assert.True(SaveManager.Instance.CampaignSave.NewGamePlusAvailable);
		Assert.Equal("Place_SpawnPointVillage", SaveManager.Instance.CampaignSave.Place);
		Assert.True(MasterManager.Instance.IsAvailable);

		// Saved and quit, the slot offers New Game+: Yes starts the campaign again at its first place.
		GameManager.Instance.ExitGame();
		PartyAt.SettleBackground();
		GameRun.Do("wait 1", "click Panel-Menu/Button-LoadGame", "wait 1", "click Panel-LoadGame/Buttons/LoadGameButton(Clone)/Button#1", "wait 1",
			"click Panel-Question(Clone)/Button-Yes", "wait 3");
		// Answering Yes counts one New Game+, clears the completed quests and moves the party to
		// Place_ThroneRoom.
		Assert.Equal(1, SaveManager.Instance.CampaignSave.NewGamePlus);
		Assert.Empty(SaveManager.Instance.CampaignSave.CompletedQuests);
		Assert.Equal("Place_ThroneRoom", GameManager.Instance.Place);
	}

	[Fact]
	public void TheSkipButtonEndsTheCreditsAtTheTableWithoutFinishingTheCampaign()
	{
		PartyAt.Place("Place_SpawnPointVillage");
		GameRun.Do("click Panel-StatusBar/settingsBtn", "wait 1", "click Panel-System/creditsButton", "wait 1");
		Assert.True(Ending.skipChat);
		Assert.Equal(PanelStates.Credits, ScreenHelper.Instance.CurrentPanelState);

		// Skipping from a place returns to Background rather than the main menu, and it leaves New
		// Game+ unavailable.
		GameRun.Do("click Panel-Credits/Button-Skip", "wait 1");

		Assert.Equal(PanelStates.Background, ScreenHelper.Instance.CurrentPanelState);
		Assert.False(Ending.gameObject.activeSelf);
		Assert.False(SaveManager.Instance.CampaignSave.NewGamePlusAvailable);
		Assert.True(MasterManager.Instance.IsAvailable);
		Assert.Equal("Place_SpawnPointVillage", GameManager.Instance.Place);
	}

	[Fact]
	public void TheCreditsButtonIsOffWhileAChatIsUnderWay()
	{
		PartyAt.Place("Place_SpawnPointVillage");
		// Quest03 is started the same way StartEndQuest starts a quest, but its chat is left open,
		// so a chat is still under way.
		Quest travel = GameLibrary.Instance.GetQuest("Quest03");
		Quest quest = Object.Instantiate(travel.gameObject).GetComponent<Quest>();
		quest.name = travel.name;
		GameManager.Instance.CurrentQuest = quest;
		quest.Startup();
		EngineHost.RunSeconds(2);
		Assert.True(ChatManager.Instance.IsInChat);

		GameRun.Do("click Panel-StatusBar/settingsBtn", "wait 1", "click Panel-System/creditsButton", "wait 1");

		// The Credits click is refused: the state stays at Settings and the credits screen stays
		// inactive.
		Assert.Equal(PanelStates.Settings, ScreenHelper.Instance.CurrentPanelState);
		Assert.False(Ending.gameObject.activeSelf);
	}
}
