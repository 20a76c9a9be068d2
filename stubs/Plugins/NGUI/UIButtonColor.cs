// Stand-in for NGUI's UIButtonColor: tints a widget by the button state (normal, hover, pressed, disabled).
using UnityEngine;

/// <summary>
/// Gives the widget on tweenTarget a colour for each state. The colour is set at once (no fade).
/// </summary>
public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	/// <summary>The object whose widget is tinted; the button's own object if none is set.</summary>
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	protected Color mDefaultColor;
	protected bool mInitDone = false;
	protected State mState = State.Normal;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected UIWidget targetWidget
	{
		get {
			GameObject target = tweenTarget != null ? tweenTarget : gameObject;
			return target.GetComponent<UIWidget>();
		}
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		UIWidget w = targetWidget;
		mDefaultColor = w != null ? w.color : Color.white;
	}

	/// <summary>Moves to the state and shows its colour.</summary>
	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		UIWidget w = targetWidget;
		if (w == null) return;
		switch (state) {
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = mDefaultColor; break;
		}
	}

	protected virtual void Start()
	{
		if (!mInitDone) OnInit();
		if (!isEnabled) SetState(State.Disabled, true);
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!isEnabled) return;
		if (isPressed) SetState(State.Pressed, false);
		else SetState(UICamera.hoveredObject == gameObject ? State.Hover : State.Normal, false);
	}
}
