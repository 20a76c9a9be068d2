/*
 * Settings tests that start the game, open Settings from the main menu and drive its screens with
 * GameRun.Do scripts ("click" a panel path, "wait" seconds, "key" a key name), or set controls and
 * call components directly where a click is not enough. Persistence is checked by calling
 * GameRun.Start again on the data folder the first start returned, so values must come back from
 * the shared save on disk. OpenSettings needs the main menu to be showing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Settings, from the main menu's Settings button: volumes, language, hotkeys, HUD, screen.
/// </summary>
public class SettingsTests
{
	/// <summary>
	/// Fails at once if the click did not reach the Settings state, so later steps never run
	/// against the wrong panel.
	/// </summary>
	static void OpenSettings()
	{
		GameRun.Do("click Panel-Menu/Button-Settings", "wait 0.5");
		Assert.Equal(PanelStates.Settings, ScreenHelper.Instance.CurrentPanelState);
	}

	/// <summary>
	/// Because this method is named Screen, a bare Screen inside the class means this method, so
	/// Unity's screen class is written out as UnityEngine.Screen below.
	/// </summary>
	static T Screen<T>(string panel) where T : MonoBehaviour
	{
		return ScreenHelper.Instance.GetScreen<T>(panel);
	}

	[Fact]
	public void MusicAndSoundVolumesAreKeptInTheSharedSaveAcrossARestart()
	{
		string dir = GameRun.Start();
		OpenSettings();
		var system = Screen<SystemScreen>("Panel-System");

		// The sliders are set in code, not dragged; the level label shows the value as a
		// percentage, so 0.3 reads "30".
		system.musicSlider.value = 0.3f;
		system.soundSlider.value = 0.6f;
		Assert.Contains("30", system.musicLevel.text);
		GameRun.Do("click Panel-System/Close button", "wait 1");

		Assert.Equal(PanelStates.MainMenu, ScreenHelper.Instance.CurrentPanelState);
		Assert.False(system.gameObject.activeSelf);
		// The third argument compares to three decimal places, so float rounding in the save does
		// not fail the test.
		Assert.Equal(0.3f, SaveManager.Instance.SharedSave.MusicVolume, 3);

		// A start on the same folder reads the shared save from disk, so the volumes must have
		// been written when Settings was closed.
		GameRun.Start(dir);
		Assert.Equal(0.3f, SaveManager.Instance.SharedSave.MusicVolume, 3);
		Assert.Equal(0.6f, SaveManager.Instance.SharedSave.SoundVolume, 3);
		OpenSettings();
		Assert.Equal(0.3f, Screen<SystemScreen>("Panel-System").musicSlider.value, 3);
	}

	[Fact]
	public void ConfirmedLanguageSwitchTellsTheListenersAndIsKept()
	{
		string dir = GameRun.Start();
		OpenSettings();

		// The language button only asks; the German switch happens on Yes.
		GameRun.Do("click Panel-System/deButton", "wait 0.5", "click Button-Yes", "wait 1");

		Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());
		Assert.Equal("German", SaveManager.Instance.SharedSave.LanguagePreference);
		var system = ScreenHelper.Instance.GetScreen("Panel-System");
		// A LabelLocalization label and the screen's own labels were rebuilt in German.
		Assert.Equal("Einstellungen", system.transform.Find("Title").GetComponent<UILabel>().text);
		// The chosen-language label shows the language's own name.
		Assert.Contains("Deutsch", Screen<SystemScreen>("Panel-System").chosenLanguage.text);

		GameRun.Do("click Panel-System/Close button", "wait 1");
		// The language comes back from LanguagePreference in the reloaded shared save.
		GameRun.Start(dir);
		Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());
	}

	[Fact]
	public void DeclinedLanguageSwitchKeepsTheLanguageAndAsksAgain()
	{
		GameRun.Start();
		OpenSettings();

		GameRun.Do("click Panel-System/deButton", "wait 0.5", "click Button-No", "wait 1");
		Assert.Equal(LanguageCode.EN, Language.CurrentLanguage());

		// The choice went back to the saved preference, so the same button asks again.
		GameRun.Do("click Panel-System/deButton", "wait 0.5");
		// The confirmation popup's Yes button is on screen again.
		Assert.Contains("Button-Yes", HostConsole.Show());
	}

	[Fact]
	public void AReboundHotkeyIsSavedAndThenUsed()
	{
		GameRun.Start();
		OpenSettings();
		GameRun.Do("click Panel-System/Button-Hotkeys", "wait 0.5");
		Assert.Equal(PanelStates.HotkeySettings, ScreenHelper.Instance.CurrentPanelState);

		// The first row is "Cancel / Close"; its click opens the popup that waits for a key.
		GameRun.Do("click Panel-HotkeySettings/ScrollView/Nest/KeyboardButton", "wait 0.5", "key Backspace", "wait 0.5");
		Assert.Equal(KeyCode.Backspace, JalririaInputManager.Instance.GetKey(InputEvents.Close).Key);
		// The row's label now names the new key.
		Assert.Contains("Backspace", HostConsole.Show());

		GameRun.Do("click Panel-HotkeySettings/Close button", "wait 0.5");
		Assert.False(ScreenHelper.Instance.GetScreen("Panel-HotkeySettings").activeSelf);
		// The shared save stores keys as ints, so the KeyCode is cast to compare.
		Assert.Contains(SaveManager.Instance.SharedSave.Hotkeys, k => k.Event == InputEvents.Close && k.Key == (int)KeyCode.Backspace);

		OpenSettings();
		// With Close now on Backspace, that key leaves Settings for the main menu, which shows the
		// binding is used and not just stored.
		GameRun.Do("key Backspace", "wait 0.5");
		Assert.Equal(PanelStates.MainMenu, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void RebindingAKeyUsedElsewhereUnbindsItThere()
	{
		GameRun.Start();
		var input = JalririaInputManager.Instance;

		// C is CharacterSheet's default key, as the restore test shows, so giving it to Close must
		// leave CharacterSheet with none.
		input.RebindKey(InputEvents.Close, KeyCode.C);

		Assert.Equal(KeyCode.C, input.GetKey(InputEvents.Close).Key);
		Assert.Equal(KeyCode.None, input.GetKey(InputEvents.CharacterSheet).Key);
		// The controller binding of the same event is left alone.
		Assert.Contains(input.GetInputs(JalririaInputManager.InputCategory.Controller), k => k.Event == InputEvents.Close && k.ControllerInput == InControl.InputControlType.Action2);
	}

	[Fact]
	public void RestoringDefaultsBringsBackTheDefaultKeys()
	{
		GameRun.Start();
		JalririaInputManager.Instance.RebindKey(InputEvents.Close, KeyCode.C);
		OpenSettings();
		GameRun.Do("click Panel-System/Button-Hotkeys", "wait 0.5", "click Panel-HotkeySettings/Button-RestoreDefaults", "wait 0.5", "click Button-Yes", "wait 0.5");

		// Both the rebound event (Close back on Escape) and the event that lost its key
		// (CharacterSheet back on C) are restored.
		Assert.Equal(KeyCode.Escape, JalririaInputManager.Instance.GetKey(InputEvents.Close).Key);
		Assert.Equal(KeyCode.C, JalririaInputManager.Instance.GetKey(InputEvents.CharacterSheet).Key);
	}

	[Fact]
	public void HudSettingsCloseBackToSettingsAndSettingsBackToTheMainMenu()
	{
		GameRun.Start();
		OpenSettings();
		GameRun.Do("click Panel-System/Button-Hud", "wait 0.5");
		Assert.Equal(PanelStates.HudSettings, ScreenHelper.Instance.CurrentPanelState);
		var hud = Screen<HudSettingsScreen>("Panel-HudSettings");
		// Tooltips are off in this game (MasterManager keeps the delay negative).
		Assert.Equal("settings_radiobox_on", hud.ratiooff.spriteName);

		// Close goes Back (to the main menu) and then to Settings in one frame.
		GameRun.Do("click Panel-HudSettings/buttons/Close button", "wait 0.5");
		// The HUD panel is hidden once Close has run.
		Assert.False(hud.gameObject.activeSelf);
		Assert.Equal(PanelStates.Settings, ScreenHelper.Instance.CurrentPanelState);

		GameRun.Do("click Panel-System/Close button", "wait 0.5");
		Assert.Equal(PanelStates.MainMenu, ScreenHelper.Instance.CurrentPanelState);
		Assert.True(ScreenHelper.Instance.GetScreen("Panel-Menu").activeSelf);
		Assert.False(ScreenHelper.Instance.GetScreen("Panel-System").activeSelf);
	}

	[Fact]
	public void AChosenResolutionAndFullScreenAreSetOnTheScreenWhenKept()
	{
		GameRun.Start();
		OpenSettings();
		GameRun.Do("click Panel-System/Button-Screen", "wait 0.5");
		Assert.Equal(PanelStates.ScreenSettings, ScreenHelper.Instance.CurrentPanelState);

		var rows = ScreenHelper.Instance.GetScreen("Panel-ScreenSettings").GetComponentsInChildren<Discover.Elements.ResolutionButton>();
		// There is one row for each resolution Unity reports for the monitor.
		Assert.Equal(UnityEngine.Screen.resolutions.Length, rows.Length);
		var row = rows.First(r => r._resolution.text == "1366x768");
		// The row is found by its label text and its button is clicked through UICamera instead of
		// by a panel path.
		UICamera.Click(row._button.gameObject);
		GameRun.Do("wait 0.5", "click Button-Yes", "wait 0.5");
		// Only after Yes is the picked size checked as kept.
		Assert.Equal(1366, UnityEngine.Screen.width);
		Assert.Equal(768, UnityEngine.Screen.height);

		GameRun.Do("click Panel-ScreenSettings/fullscreen", "wait 0.5");
		Assert.True(UnityEngine.Screen.fullScreen);
		Assert.Equal("settings_checkbox_on", Screen<ResolutionSettingsScreen>("Panel-ScreenSettings").fullscreen.spriteName);
	}

	[Fact]
	public void AResolutionNotConfirmedInTimeIsTakenBack()
	{
		GameRun.Start();
		OpenSettings();
		GameRun.Do("click Panel-System/Button-Screen", "wait 0.5");
		var rows = ScreenHelper.Instance.GetScreen("Panel-ScreenSettings").GetComponentsInChildren<Discover.Elements.ResolutionButton>();
		UICamera.Click(rows.First(r => r._resolution.text == "1600x900")._button.gameObject);
		GameRun.Do("wait 0.5");
		// The size is applied at once, before any answer to the popup.
		Assert.Equal(1600, UnityEngine.Screen.width);

		// Nobody answers: after five seconds the popup says no and the window's size before it is set.
		GameRun.Do("wait 6");
		// 1280x720 is the window size this test expects at start.
		Assert.Equal(1280, UnityEngine.Screen.width);
		Assert.Equal(720, UnityEngine.Screen.height);
	}

	[Fact]
	public void TheScaledSizesOfOneToOneAndTheMonitorsModesEachGoBackToTheirOwnLastKeptSize()
	{
		GameRun.Start();
		OpenSettings();
		GameRun.Do("click Panel-System/Button-Screen", "wait 0.5");
		// Clicks the row with the given label, then answers the keep popup Yes or No.
		void Pick(string label, bool keep)
		{
			var rows = ScreenHelper.Instance.GetScreen("Panel-ScreenSettings").GetComponentsInChildren<Discover.Elements.ResolutionButton>();
			UICamera.Click(rows.First(r => r._resolution.text == label)._button.gameObject);
			GameRun.Do("wait 0.5", keep ? "click Button-Yes" : "click Button-No", "wait 0.5");
		}
		Pick("1920x1080", true);
		// Switching to 1:1 replaces the rows with scaled sizes x1, x2, x3; x1 is 608 wide.
		GameRun.Do("click Panel-ScreenSettings/oneto1", "wait 0.5", "click Button-Yes", "wait 0.5");
		Assert.Equal(608, UnityEngine.Screen.width);

		// A refused scaled size goes back to the scaled size before it, x1.
		Pick("x2", false);
		// Refusing x2 restores x1's 608, not the 1920 kept before 1:1.
		Assert.Equal(608, UnityEngine.Screen.width);

		// Leaving 1:1 after keeping x3 gives the monitor's mode kept before, not the third one.
		Pick("x3", true);
		// x3 is three times x1: 3 × 608 = 1824.
		Assert.Equal(1824, UnityEngine.Screen.width);
		GameRun.Do("click Panel-ScreenSettings/oneto1", "wait 0.5", "click Button-Yes", "wait 0.5");
		// Leaving 1:1 restores the monitor mode kept before it, 1920x1080, not a size derived from
		// x3.
		Assert.Equal(1920, UnityEngine.Screen.width);
		Assert.Equal(1080, UnityEngine.Screen.height);
		// The list holds the monitor's modes again, not the scaled sizes.
		Assert.Equal(UnityEngine.Screen.resolutions.Length, ScreenHelper.Instance.GetScreen("Panel-ScreenSettings").GetComponentsInChildren<Discover.Elements.ResolutionButton>().Length);
	}
}
