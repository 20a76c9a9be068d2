using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class DebugToolsTests : ServerGameTests
{
	[Fact]
	public void TheLogPanelListsTheGameLogByTypeAndUploadsIt()
	{
		KyyDebugCanvas.Init();
		GameRun.Do("wait 0.5");
		Debug.LogWarning("a warning for the panel");
		Debug.LogError("an error for the panel");
		GameRun.Do("wait 0.5");

		var warnings = KyyDebugLogHandler.GetLogs(new System.Collections.Generic.List<LogType> { LogType.Warning });
		Assert.Contains(warnings, l => l.logString == "a warning for the panel");
		Assert.DoesNotContain(warnings, l => l.logString == "an error for the panel");

		KyyDebugLogPanel panel = UnityEngine.Object.FindObjectsOfType<KyyDebugLogPanel>().First();
		panel.SendLogs();
		MagazineTests.StepUntil(() => server.DebugUploads > 0);
		Assert.Equal(1, server.DebugUploads);
	}
}
