// Stand-in for NGUI's UIToggle: a checkbox or, with a group, a radio button.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An on/off value. A click flips it; toggles sharing a group number other than 0 behave as radio
/// buttons. Each change runs onChange with current set to the toggle.
/// </summary>
public class UIToggle : MonoBehaviour
{
	/// <summary>Every enabled toggle.</summary>
	public static BetterList<UIToggle> list = new BetterList<UIToggle>();

	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	public int group = 0;

	/// <summary>Shown (alpha 1) when on, hidden (alpha 0) when off.</summary>
	public UIWidget activeSprite;

	public bool startsActive = false;
	public bool optionCanBeNone = false;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set {
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone || !mIsActive) Set(value);
		}
	}

	/// <summary>Turns the toggle on or off, turning the others of its group off, and runs onChange.</summary>
	public void Set(bool state)
	{
		if (!mStarted) {
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state) return;

		if (group != 0 && state) {
			for (int i = 0; i < list.size; ) {
				UIToggle other = list[i];
				if (other != this && other != null && other.group == group) other.Set(false);
				if (list.size > i && list[i] != other) continue;
				++i;
			}
		}

		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;

		UIToggle previous = current;
		current = this;
		try {
			EventDelegate.Execute(onChange);
		} finally {
			current = previous;
		}
	}

	protected virtual void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	protected virtual void Start()
	{
		if (mStarted) return;
		mStarted = true;
		mIsActive = !startsActive;
		Set(startsActive);
	}

	protected virtual void OnClick()
	{
		if (enabled) value = !value;
	}
}
