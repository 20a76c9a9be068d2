using InControl;
using UnityEngine;
using Xunit;

/// <summary>
/// Keyboard and controller input: JalririaInputManager hands keys and stick movement to the
/// topmost listening screen.
/// </summary>
public class InputTests
{
	[Fact]
	public void EscapeClosesTheSettingsAndThenAsksToQuit()
	{
		GameRun.Start();
		// The status bar's settings button opens the same settings.
		GameRun.Do("click Panel-StatusBar/settingsBtn", "wait 0.5");
		Assert.Equal(PanelStates.Settings, ScreenHelper.Instance.CurrentPanelState);

		GameRun.Do("key Escape", "wait 0.5");
		Assert.Equal(PanelStates.MainMenu, ScreenHelper.Instance.CurrentPanelState);
		Assert.False(ScreenHelper.Instance.GetScreen("Panel-System").activeSelf);

		GameRun.Do("key Escape", "wait 0.5");
		Assert.Contains("Panel-Question", HostConsole.Show());
	}

	[Fact]
	public void MovementKeysMoveTheSelectionOnTheListeningScreen()
	{
		GameRun.Start();
		GameRun.Do("click Panel-Menu/Button-Settings", "wait 0.5");
		Assert.False(ControllerSelector.Instance.Initialized);

		// The first push builds the selector on the settings screen's buttons.
		GameRun.Do("key D", "wait 0.5");
		Assert.True(ControllerSelector.Instance.Initialized);
		Assert.True(ControllerSelector.Instance.CurrentSelection.transform.IsChildOf(ScreenHelper.Instance.GetScreen("Panel-System").transform));
		int first = ControllerSelector.Instance.CurrentIndex;

		GameRun.Do("key D", "wait 0.5");
		Assert.NotEqual(first, ControllerSelector.Instance.CurrentIndex);
	}

	[Fact]
	public void AControllerStickAndButtonReachTheListeningScreen()
	{
		GameRun.Start();
		var pad = new InputDevice("Pad");
		InputManager.AttachDevice(pad);
		try {
			GameRun.Do("click Panel-Menu/Button-Settings", "wait 0.5");

			pad.LeftStick.SetValue(1f, 0f);
			GameRun.Do("wait 0.2");
			pad.LeftStick.SetValue(0f, 0f);
			GameRun.Do("wait 0.5");
			Assert.True(ControllerSelector.Instance.Initialized);

			// B closes the settings, as Escape does.
			pad.GetControl(InputControlType.Action2).SetPressed(true);
			GameRun.Do("wait 0.2");
			pad.GetControl(InputControlType.Action2).SetPressed(false);
			GameRun.Do("wait 0.5");
			Assert.Equal(PanelStates.MainMenu, ScreenHelper.Instance.CurrentPanelState);
		} finally {
			InputManager.DetachDevice(pad);
		}
	}

	[Fact]
	public void OnlyTheTopmostListenerGetsTheKey()
	{
		GameRun.Start();
		GameRun.Do("click Panel-Menu/Button-Settings", "wait 0.5", "click Panel-System/deButton", "wait 0.5");

		// The language question is on top of the settings: Escape answers it, the settings stay.
		GameRun.Do("key Escape", "wait 0.5");
		Assert.Equal(PanelStates.Settings, ScreenHelper.Instance.CurrentPanelState);
		Assert.True(ScreenHelper.Instance.GetScreen("Panel-System").activeInHierarchy);
		Assert.Equal(LanguageCode.EN, Language.CurrentLanguage());
	}
}
