using System;
using UnityEngine;
using Xunit;

public class DebugToolsTests : ServerGameTests
{
	static CheatsScreen Cheats
	{
		get { return ScreenHelper.Instance.GetScreen<CheatsScreen>("Panel-Cheats"); }
	}

	[Fact]
	public void TheCheatsScreenRedeemsAGoldCode()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Cheats);
		GameRun.Do("wait 0.5");
		Assert.True(Cheats.gameObject.activeInHierarchy);

		Cheats.codeField.value = "gold=500";
		Cheats.RedeemCode();
		GameRun.Do("wait 0.5");

		// The code sets the gold rather than adding to it.
		Assert.Equal(500, SaveManager.Instance.SharedSave.Gold);
		Assert.Contains("Panel-Alert(Clone)", HostConsole.Show());
	}

	[Fact]
	public void AnUnknownOrMalformedCodeChangesNothing()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Cheats);
		GameRun.Do("wait 0.5");
		int gold = SaveManager.Instance.SharedSave.Gold;

		Cheats.RedeemCode("gold=lots");
		Cheats.RedeemCode("nonsense");
		Cheats.RedeemCode("whatever=1");
		GameRun.Do("wait 0.5");

		Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);
	}

	[Fact]
	public void TheLogPanelListsTheGameLogByTypeAndUploadsIt()
	{
		// The Main scene made the debug canvas; its button opens the log panel.
		GameRun.Do("click KyyDebugCanvas(Clone)/DebugButton", "wait 0.5");
		Debug.LogWarning("a warning for the panel");
		Debug.LogError("an error for the panel");
		GameRun.Do("wait 0.5");

		var warnings = KyyDebugLogHandler.GetLogs(new System.Collections.Generic.List<LogType> { LogType.Warning });
		Assert.Contains(warnings, l => l.logString == "a warning for the panel");
		Assert.DoesNotContain(warnings, l => l.logString == "an error for the panel");

		GameRun.Do("click LogPanel(Clone)/Button-Send");
		MagazineTests.StepUntil(() => server.DebugUploads > 0);
		Assert.Equal(1, server.DebugUploads);
	}
}
