/*
 * Opens the debug log panel, logs a warning and an error, checks that the handler filters logs by
 * type, then sends the log and waits until the test server counts one upload.
 */
using System;
using UnityEngine;
using Xunit;

public class DebugToolsTests : ServerGameTests
{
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
		// Frames are stepped until the first upload arrives; the next line checks that exactly one
		// was sent.
		MagazineTests.StepUntil(() => server.DebugUploads > 0);
		Assert.Equal(1, server.DebugUploads);
	}
}
