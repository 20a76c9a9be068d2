// Stand-in for NGUI's TweenColor: tweens the colour of the object's widget.
using UnityEngine;

/// <summary>
/// Tweens the colour of the UIWidget on the same object.
/// </summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;
	Color mValue = Color.white;

	/// <summary>The colour now.</summary>
	public Color value
	{
		get {
			if (mWidget == null) mWidget = GetComponent<UIWidget>();
			return mWidget != null ? mWidget.color : mValue;
		}
		set {
			if (mWidget == null) mWidget = GetComponent<UIWidget>();
			mValue = value;
			if (mWidget != null) mWidget.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	/// <summary>Tweens the object's colour from what it is now to color over duration seconds.</summary>
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f) {
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
