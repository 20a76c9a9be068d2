// Stand-in for NGUI's UIProgressBar: a bar showing a value from 0 to 1.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a value from 0 to 1 and runs onChange (with current set) when it changes. A Filled
/// foreground sprite shows the value as its fillAmount.
/// </summary>
public class UIProgressBar : MonoBehaviour
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	/// <summary>The bar whose onChange is running.</summary>
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public Transform thumb;
	public FillDirection fillDirection = FillDirection.LeftToRight;

	/// <summary>With 2 or more steps the value snaps to them (2 steps: 0 or 1).</summary>
	public int numberOfSteps = 0;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get {
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set { Set(value, true); }
	}

	public float alpha
	{
		get {
			if (foregroundWidget != null) return foregroundWidget.alpha;
			if (backgroundWidget != null) return backgroundWidget.alpha;
			return 1f;
		}
		set {
			if (foregroundWidget != null) foregroundWidget.alpha = value;
			if (backgroundWidget != null) backgroundWidget.alpha = value;
		}
	}

	protected void Set(float val, bool notify)
	{
		val = Mathf.Clamp01(val);
		if (mValue == val) return;
		float before = value;
		mValue = val;
		ForceUpdate();
		if (notify && before != value) {
			UIProgressBar previous = current;
			current = this;
			try {
				EventDelegate.Execute(onChange);
			} finally {
				current = previous;
			}
		}
	}

	/// <summary>Shows the value on the foreground (the fill of a Filled sprite).</summary>
	public virtual void ForceUpdate()
	{
		UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
		if (sprite != null && sprite.type == UIBasicSprite.Type.Filled) {
			bool inverted = fillDirection == FillDirection.RightToLeft || fillDirection == FillDirection.TopToBottom;
			sprite.invert = inverted;
			sprite.fillAmount = value;
		}
	}

	protected virtual void Start()
	{
		ForceUpdate();
	}
}
