// Stand-in for the engine's coroutine types (UnityEngine): Coroutine, YieldInstruction, WaitForSeconds,
// WaitForEndOfFrame, WaitForFixedUpdate and AsyncOperation, all run by the frame loop (Engine).
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	/// <summary>A running coroutine; yielding it waits until it ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal object waitingFor;
		internal Coroutine parent;
		internal double resumeTime;
		internal int lastStepFrame;
		internal bool finished;

		internal Coroutine()
		{
		}
	}

	/// <summary>Waits the given seconds of game time (scaled by Time.timeScale).</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>Waits until the end of the frame, after LateUpdate.</summary>
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Waits for the next frame (there is no separate physics step here).</summary>
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>An operation in progress (a level loading); yielding it waits until isDone.</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;

		internal string sceneName;
	}
}
