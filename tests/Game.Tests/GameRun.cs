using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game the way the host does, on a fresh data folder, and drives it with the host's
/// commands.
/// </summary>
public static class GameRun
{
	public static HostConsole Console = new HostConsole(TextWriter.Null);

	public static string Start(string dataDir = null)
	{
		dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		EngineHost.Reset();
		// A new process starts with no background change under way, whatever the last test left.
		typeof(DrawBackground).GetProperty("ChangingBackground").SetValue(null, false);
		PlayerPrefs.__Reload();
		// The same dice for every run of a test.
		UnityEngine.Random.seed = 1;
		Scenes.Register();
		EngineHost.LoadScene("Splash");
		EngineHost.RunSeconds(10);
		return dataDir;
	}

	public static void Do(params string[] lines)
	{
		foreach (string line in lines)
			Console.Execute(line);
	}
}
