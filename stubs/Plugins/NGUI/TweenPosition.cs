// Stand-in for NGUI's TweenPosition: moves the object.
using UnityEngine;

/// <summary>
/// Tweens the object's local position (or its world position with worldSpace).
/// </summary>
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace = false;

	/// <summary>The position now.</summary>
	public Vector3 value
	{
		get { return worldSpace ? transform.position : transform.localPosition; }
		set {
			if (worldSpace) transform.position = value;
			else transform.localPosition = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Vector3.Lerp(from, to, factor);
	}

	/// <summary>Moves the object from where it is to the local position over duration seconds.</summary>
	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		return Begin(go, duration, pos, false);
	}

	/// <summary>Moves the object from where it is to pos (world or local) over duration seconds.</summary>
	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
	{
		TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
		comp.worldSpace = worldSpace;
		comp.from = comp.value;
		comp.to = pos;
		if (duration <= 0f) {
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
