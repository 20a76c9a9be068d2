// Stand-in for NGUI's UIButton: a clickable button that runs its onClick list and shows its state.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// When clicked (the OnClick message UICamera sends) and enabled, runs onClick with current set to
/// the button. Each state may show its own sprite on the target's UISprite.
/// </summary>
public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick is running.</summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	bool mEnabled = true;

	/// <summary>Enabled when the component and its collider (if any) are enabled.</summary>
	public override bool isEnabled
	{
		get {
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			if (col != null) return col.enabled;
			return mEnabled;
		}
		set {
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else mEnabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
		UISprite sprite = targetSprite;
		if (sprite != null && string.IsNullOrEmpty(normalSprite)) normalSprite = sprite.spriteName;
	}

	UISprite targetSprite
	{
		get {
			GameObject target = tweenTarget != null ? tweenTarget : gameObject;
			return target.GetComponent<UISprite>();
		}
	}

	public override void SetState(State state, bool instant)
	{
		base.SetState(state, instant);
		UISprite sprite = targetSprite;
		if (sprite == null) return;
		string name = normalSprite;
		if (state == State.Hover && !string.IsNullOrEmpty(hoverSprite)) name = hoverSprite;
		else if (state == State.Pressed && !string.IsNullOrEmpty(pressedSprite)) name = pressedSprite;
		else if (state == State.Disabled && !string.IsNullOrEmpty(disabledSprite)) name = disabledSprite;
		if (!string.IsNullOrEmpty(name)) sprite.spriteName = name;
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try {
			EventDelegate.Execute(onClick);
		} finally {
			current = null;
		}
	}
}
