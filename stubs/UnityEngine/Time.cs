// Stand-in for the engine's Time (UnityEngine): a simulated clock advanced by a fixed step per frame
// (EngineHost.FrameTime), scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal static double timeNow;
		internal static double unscaledTimeNow;
		internal static double levelLoadTime;
		internal static float delta;
		internal static float unscaledDelta;
		internal static int frames;

		public static float time { get { return (float)timeNow; } }
		public static float deltaTime { get { return delta; } }
		public static float unscaledDeltaTime { get { return unscaledDelta; } }
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// The simulated sum of unscaled steps, unlike Unity, where this reads the real time
		/// elapsed since the game started.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)unscaledTimeNow; } }
		public static float timeSinceLevelLoad { get { return (float)(timeNow - levelLoadTime); } }
		public static int frameCount { get { return frames; } }

		internal static void Reset()
		{
			timeNow = unscaledTimeNow = levelLoadTime = 0;
			delta = unscaledDelta = 0f;
			frames = 0;
			timeScale = 1f;
		}

		internal static void Advance(float step)
		{
			frames++;
			unscaledDelta = step;
			delta = step * timeScale;
			unscaledTimeNow += step;
			timeNow += delta;
		}
	}
}
