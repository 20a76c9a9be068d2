// Host-only part of the engine stand-in (UnityEngine): what the engine's player does around the
// scripts. The host program and the tests register the scenes, load one, step frames and set input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineHost
	{
		static readonly List<KeyCode> releaseNextFrame = new List<KeyCode>();

		/// <summary>Seconds of game time a frame (default 1/30).</summary>
		public static float FrameTime { get; set; } = 1f / 30f;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; set; }

		/// <summary>Registers a scene: build makes its GameObjects with new GameObject / AddComponent and
		/// may set fields; Awake and OnEnable run when build returns, after the serializer's defaults.</summary>
		public static void RegisterScene(string name, Action build)
		{
			Engine.RegisterScene(name, build);
		}

		/// <summary>Marks object fields that a scene leaves empty on purpose: the serializer's defaults
		/// give them no placeholder, as a scene's "None" reference.</summary>
		public static void KeepNull(Component c, params string[] fields)
		{
			foreach (string field in fields)
				Serializer.MarkExplicitNull(c, field);
		}

		/// <summary>Ends the player as the engine does: every active script gets OnApplicationQuit.</summary>
		public static void Quit()
		{
			foreach (GameObject go in Engine.SceneObjects().ToArray())
				if (go != null && go.activeInHierarchy)
					go.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>Loads a scene now, as Application.LoadLevel does.</summary>
		public static void LoadScene(string name)
		{
			Engine.LoadScene(name);
		}

		/// <summary>Runs one frame. Input (a click, typed text) runs inside it before Update, as the
		/// engine sends it: a coroutine that the input starts goes on in the next frame, after this
		/// frame's destroys.</summary>
		public static void Step(Action input = null)
		{
			Input.__BeginFrame();
			foreach (KeyCode k in releaseNextFrame)
				Input.__SetKey(k, false);
			releaseNextFrame.Clear();
			Engine.Step(FrameTime, input);
		}

		/// <summary>Runs frames until the seconds of game time have passed (or the game quits).</summary>
		public static void RunSeconds(float seconds)
		{
			double end = Time.unscaledTimeNow + seconds - 1e-6;
			while (Time.unscaledTimeNow < end && !QuitRequested)
				Step();
		}

		#region Input for the next frame

		/// <summary>The key is down for the next frame only.</summary>
		public static void PressKey(KeyCode k)
		{
			Input.__SetKey(k, true);
			if (!releaseNextFrame.Contains(k))
				releaseNextFrame.Add(k);
		}

		#endregion

		/// <summary>Destroys every object, forgets scenes, loaded assets, input, the screen and the clock (tests).
		/// Application's log callbacks stay.</summary>
		public static void Reset()
		{
			Engine.Reset();
			releaseNextFrame.Clear();
			Input.__Reset();
			Screen.__Reset();
			QuitRequested = false;
		}
	}
}
