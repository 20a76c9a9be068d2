/*
 * Checks that a start with no clicks reaches the main menu in the throne room, with the main theme
 * playing and the load game button on screen.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void SplashLeadsToTheMainMenuInTheThroneRoom()
	{
		GameRun.Start();

		Assert.Equal(PanelStates.MainMenu, ScreenHelper.Instance.CurrentPanelState);
		Assert.True(ScreenHelper.Instance.GetScreen("Panel-Menu").activeInHierarchy);
		Assert.Equal("Place_ThroneRoom", GameManager.Instance.Place);
		Assert.Equal("main-theme", MediaLibrary.Instance.CurrentMusic.clip.name);
		Assert.True(MediaLibrary.Instance.CurrentMusic.isPlaying);
		Assert.Contains("Button-LoadGame", HostConsole.Show());
	}
}
