// Stand-in for the Interpolate easing helper (a community script): Ease(type) gives a function
// f(start, distance, elapsedTime, duration) that returns the eased value.
using System;

public static class Interpolate
{
	public enum EaseType
	{
		Linear,
		EaseOutCubic,
		EaseInCirc
	}

	public delegate float Function(float start, float distance, float elapsedTime, float duration);

	public static Function Ease(EaseType type)
	{
		switch (type) {
		case EaseType.EaseOutCubic: return EaseOutCubic;
		case EaseType.EaseInCirc: return EaseInCirc;
		default: return Linear;
		}
	}

	/// <summary>
	/// The fraction of the duration passed, kept within [0, 1].
	/// </summary>
	private static float Progress(float elapsedTime, float duration)
	{
		if (duration <= 0f) {
			return 1f;
		}
		return Math.Max(0f, Math.Min(1f, elapsedTime / duration));
	}

	private static float Linear(float start, float distance, float elapsedTime, float duration)
	{
		return start + distance * Progress(elapsedTime, duration);
	}

	private static float EaseOutCubic(float start, float distance, float elapsedTime, float duration)
	{
		float u = 1f - Progress(elapsedTime, duration);
		return start + distance * (1f - u * u * u);
	}

	private static float EaseInCirc(float start, float distance, float elapsedTime, float duration)
	{
		float t = Progress(elapsedTime, duration);
		return start + distance * (1f - (float)Math.Sqrt(1f - t * t));
	}
}
