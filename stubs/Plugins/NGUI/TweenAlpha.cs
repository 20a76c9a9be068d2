// Stand-in for NGUI's TweenAlpha: fades the alpha of the object's widget or panel.
using UnityEngine;

/// <summary>
/// Tweens the alpha of the UIWidget or UIPanel on the same object.
/// </summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;
	float mValue = 1f;

	/// <summary>The alpha now.</summary>
	public float value
	{
		get {
			if (mRect == null) mRect = GetComponent<UIRect>();
			return mRect != null ? mRect.alpha : mValue;
		}
		set {
			if (mRect == null) mRect = GetComponent<UIRect>();
			mValue = value;
			if (mRect != null) mRect.alpha = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	/// <summary>Fades the object's alpha from what it is now to alpha over duration seconds.</summary>
	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f) {
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
