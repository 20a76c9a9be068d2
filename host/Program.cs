// The start: plays the engine's part, and no more. It registers the scenes, loads "Splash", runs
// frames and takes typed commands on standard input (see HostConsole).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		EngineHost.LoadScene("Splash");

		// Lines are read on their own thread so that frames keep running while nothing is typed.
		var lines = new BlockingCollection<string>();
		var reader = new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null)
				lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		var console = new HostConsole(Console.Out);
		while (!EngineHost.QuitRequested) {
			string line;
			if (lines.TryTake(out line, (int)(EngineHost.FrameTime * 1000))) {
				if (!console.Execute(line))
					break;
			} else if (lines.IsCompleted) {
				break;
			} else {
				EngineHost.Step();
			}
		}
		EngineHost.Quit();
		return 0;
	}
}
