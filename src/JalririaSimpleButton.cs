using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using JalririaGames;

/// <summary>
/// SimpleButton is a simple replacement for the default NGUI button class that fixes some problems.
/// The default button doesn't handle NULL outside condition, thus calling it when nothing is
/// assigned will throw an ArgumentNullException. Similarly, sending more than 1 arguments to
/// OnClick doesn't work as well - it posts the following line in the Javascript console:
/// "Another event is under way: onClick". To eliminate all such errors once and for all,
/// SimpleButton was built.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class JalririaSimpleButton : JalririaGames.JalririaBehaviour
{
	// Properties

	// Time within which a second click counts as a double click
	protected float _doubleTapTime = 0.25f;
	
	// Event handlers for the buttons

	// What action the button will perform if somebody pressed onto it twice before _doubleTapTime elapsed
	public List<EventDelegate> onDoubleClick = new List<EventDelegate>();
	// What action the button will perform if somebody clicks it
	public List<EventDelegate> onClick = new List<EventDelegate>();
	// What action the button will perform when mouse-overing the button
	public List<EventDelegate> onMouseOverEnter = new List<EventDelegate>();
	// What action the button will perform when mouse leaves the button
	public List<EventDelegate> onMouseOverLeft = new List<EventDelegate>();

	/// <summary>
	/// Setting IsEnabled also switches the collider, so NGUI stops sending events to a disabled
	/// button.
	/// </summary>
	protected bool _enabled = true;
	public bool IsEnabled {
		get {
			return _enabled;
		}
		set {
			_enabled = value;
			Collider.enabled = value;
			// Without a sprite, neither grayscale nor label color is applied; the label is
			// recolored only when grayscale is off.
			if(ButtonSprite != null) {
				if(GrayscaleWhenDisabled) {
					// this is set to grayscale if disabled
					SpriteGrayscaler.SetGrayState(ButtonSprite, !_enabled, false);				
				} else if (Label != null) {
					// this is faded back to normal color if enabled
					Label.color = GetColor(value);
				}
			}
		}
	}
	public bool GrayscaleWhenDisabled;
	public bool dontResizeCollider = false;
	
	public bool highlightOnPress = true;
	public bool highlightOnMouseOver = true;
	public bool hoverAsClick = false;
	public bool hoverAsToolTip = false;
	
	protected UISpriteAnimation _animation;
	public UISpriteAnimation SpriteAnimation {
		get {
			// The search runs once and is cached; a search that finds nothing is repeated on every
			// access.
			if (_animation == null) {
				_animation = GetComponentInChildren<UISpriteAnimation>();
			}
			return _animation;
		}
	}
	
	protected BoxCollider _collider;
	public BoxCollider Collider {
		get {
			if (_collider == null) {
				_collider = GetComponent<BoxCollider>();
			} return _collider;
		}
	}
	
	protected UISprite _buttonSprite;
	public UISprite ButtonSprite {
		get {
			if (_buttonSprite == null) {
				_buttonSprite = GetComponent<UISprite>();
			} return _buttonSprite;
		}
	}
	
	protected UILabel _buttonLabel;
	public UILabel Label {
		get {
			if (_buttonLabel == null) {
				_buttonLabel = JalririaExtensions.GetComponentInChildren<UILabel>(this.gameObject);
			} return _buttonLabel;
		}
	}
	
	public string Text {
		get {
			return Label.text;
		}
		set {
			Label.text = value;
		}
	}
	
	/// <summary>
	/// Fills the caches early so the first access does not have to search.
	/// </summary>
	protected void Awake() {
		_buttonSprite = GetComponent<UISprite> ();
		_buttonLabel = GetComponentInChildren<UILabel>();
	}
	
	/// <summary>
	/// Enabled labels are black; disabled ones get a tint picked by the sprite name, ignoring case,
	/// and gray otherwise. Needs ButtonSprite, which the caller checks.
	/// </summary>
	private Color GetColor(bool enabled) { 
		if (enabled)
			return Color.black;

		switch (ButtonSprite.spriteName.ToLower())
		{
			case "window_button_green":
				return	RgbToColor(77f, 133f, 70f);

			case "window_button_blue":
				return RgbToColor(102f, 152f, 218f);
			
			case "window_button_brown":
				return RgbToColor(199f, 161f, 118f);
			
			case "window_button_red":
				return RgbToColor(145f, 81f, 78f);

			default:
				return Color.gray;
		}
	}
	
	/// <summary>
	/// Converts 0–255 channels to Unity's 0–1 range: 102 becomes 0.4.
	/// </summary>
	private Color RgbToColor(float r, float g, float b) {
		return new Color(r/255f, g/255f, b/255f);
	}

	// Convenience methods
	public void ClearClickDelegates() {
		ClearDelegates(this.onClick);
		ClearDelegates(this.onDoubleClick);
		ClearDelegates(this.onMouseOverEnter);
		ClearDelegates(this.onMouseOverLeft);
	}
	
	/// <summary>
	/// Replaces rather than appends: the previous delegates and their dataholders are removed
	/// first.
	/// </summary>
	public void SetClickDelegate(string function, MonoBehaviour target, params object[] args) {
		this.ClearDelegates(this.onClick);
		SetDelegate(this.onClick, function, target, args);
	}
	
	public void SetDoubleClickDelegate(string function, MonoBehaviour target, params object[] args) {
		this.ClearDelegates(this.onDoubleClick);
		SetDelegate(this.onDoubleClick, function, target, args);
	}
	
	public void SetMouseOverEnterDelegate(string function, MonoBehaviour target, params object[] args) {
		this.ClearDelegates(this.onMouseOverEnter);
		SetDelegate(this.onMouseOverEnter, function, target, args);
	}
	
	public void SetMouseOverLeftDelegate(string function, MonoBehaviour target, params object[] args) {
		this.ClearDelegates(this.onMouseOverLeft);
		SetDelegate(this.onMouseOverLeft, function, target, args);
	}
	
	/// <summary>
	/// Dataholders used as parameters are destroyed with their delegates; Unity performs the
	/// destruction at the end of the frame.
	/// </summary>
	protected void ClearDelegates(List<EventDelegate> list) {
		foreach(var del in list) {
			if (del == null || del.parameters == null)
				continue;
			foreach(var param in del.parameters) {
				if (param.obj is JalririaDelegateDataholder) {
					GameObject.Destroy (param.obj);
				}
			}
		}
		list.Clear();
	}
	
	public JalririaDelegateDataholder GetDataholder() {
		return gameObject.GetComponent<JalririaDelegateDataholder>();
	}
	
	public List<JalririaDelegateDataholder> GetDataholders() {
		List<JalririaDelegateDataholder> l = new List<JalririaDelegateDataholder> ();
		foreach (JalririaDelegateDataholder d in this.gameObject.GetComponents<JalririaDelegateDataholder>()) {
			l.Add (d);
		}
		return l;
	}
	
	/// <summary>
	/// Adds a holder when none is bound to del, so this never returns null.
	/// </summary>
	public JalririaDelegateDataholder GetDataholder(EventDelegate del) {
		foreach (JalririaDelegateDataholder dataholder in this.gameObject.GetComponents<JalririaDelegateDataholder>()) {
			if (dataholder.Callback == del)
				return dataholder;
		}
		JalririaDelegateDataholder newDataholder = AddDataholder(del);
		return newDataholder;
	}
	
	public JalririaDelegateDataholder AddDataholder(EventDelegate del) {
		JalririaDelegateDataholder dataholder = gameObject.AddComponent<JalririaDelegateDataholder>();
		dataholder.Init(del);
		return dataholder;
	}
	
	protected void SetDelegate(List<EventDelegate> delList, string function, MonoBehaviour target, params object[] args) {
		EventDelegate newDelegate = new EventDelegate(target, function);
		// The holder keeps one value per type, so the last one of a type wins: args (1, 2, "a")
		// keep int 2. Values of other types are ignored, and a null argument throws on GetType.
		if (args.Length > 0) {
			// Add a data container script that will send the data in
			JalririaDelegateDataholder dataholder = AddDataholder(newDelegate);
			
			// Fill the dataholder with the data
			foreach(var arg in args) {
				if (arg.GetType() == typeof(int)) {
					dataholder.intParamValue = (int)arg;
				}
				if (arg.GetType() == typeof(float)) {
					dataholder.floatParamValue = (float)arg;
				}
				if (arg.GetType() == typeof(string)) {
					dataholder.stringParamValue = (string)arg;
				}
				if (arg.GetType() == typeof(bool)) {
					dataholder.boolParamValue = (bool)arg;
				}
			}
			newDelegate.SetParams(dataholder);
		}
		delList.Add(newDelegate);
	}
	
	// ***
	// What happens when the NGUI button is clicked
	// ***
	public void OnClick() {
		// Disabled buttons ignore clicks; the coroutine decides between a single and a double
		// click.
		if(_enabled) {
			StartCoroutine(DoubleClickCoroutine());
		}
	}
	
	
	// button highlight testing
	protected bool pressing = false;
	/// <summary>
	/// Only the press-down edge is handled here; the release is detected by polling in
	/// PressCoroutine.
	/// </summary>
	public void OnPress(bool isPressed) {
		// not doing highlights
		if (!highlightOnPress || !isPressed)
			return;
		
		// check for quick jerk out of button after press became true, overriding tween and causing problems
		if (tweening == true) {
			// A fade-out left over from a drag is cancelled so it does not fight the new
			// highlight.
			SpriteHighlighter.ClearTweens(transforms);
			tweening = false;
		}
		
		// starting press true
		if (!pressing) {
			// The flag keeps a second press coroutine from starting while one runs.
			pressing = true;
			StartCoroutine(PressCoroutine());
		}
	}
	
	protected bool tweening = false;
	protected List<Transform> transforms;
	private IEnumerator PressCoroutine() {
		// Built once from the button and its direct children only; deeper or later-added
		// transforms are not highlighted.
		if (transforms == null) {
			transforms = new List<Transform>();
			transforms.Add (this.transform);
			foreach (Transform tr in this.transform) {
				transforms.Add (tr);
			}
		}
		
		SpriteHighlighter.Highlight (transforms, true);

		// until this button is no longer checked as pressed (mouse drags off)
		while (UICamera.IsPressed(this.gameObject)) {
			yield return null;
			// When OnDrag or OnDisable clears the flag, the loop ends without unhighlighting,
			// because they already handled the highlight.
			if (pressing == false)
				yield break;
		}
		SpriteHighlighter.Highlight (transforms, false);
		pressing = false;
	}
	
	/// <summary>
	/// Dragging fades the highlight out instead of snapping it off; the tweening flag lets the next
	/// press or a disable cancel the fade.
	/// </summary>
	public void OnDrag() {
		if (highlightOnPress && pressing) {
			pressing = false;
			SpriteHighlighter.TweenOut (transforms, new EventDelegate(delegate() { TweenFinished(); }));
			tweening = true;
		}
	}
	
	private void TweenFinished() {
		tweening = false;
	}
	
	// fixes pressing problem where it stays pressed in
	private void OnDisable()
	{
		// The hover highlight is cleared even when press highlighting is off; the rest applies
		// only with highlightOnPress.
		if (highlightOnMouseOver)
			ClearHover();
		
		if (!highlightOnPress)
			return;
		
		if (hoverAsToolTip)
			EventDelegate.Execute(onMouseOverLeft);
		
		if (tweening) {
			SpriteHighlighter.ClearTweens(transforms);
			tweening = false;
		}
		if (pressing) {
			SpriteHighlighter.Highlight(transforms, false);
			pressing = false;
		}
	}
	
	protected bool _tapped;
	/// <summary>
	/// The first click fires onClick at once and opens a window of _doubleTapTime seconds. A second
	/// click inside it fires onDoubleClick, or onClick again if there are none. A double click
	/// therefore runs onClick, then onDoubleClick. At 0.25 s and 60 fps the window lasts about 15
	/// frames.
	/// </summary>
	protected IEnumerator DoubleClickCoroutine() {
		if (_tapped) {
			_tapped = false;
			if (this.onDoubleClick.Count > 0) {
				HandleDoubleClick();
			} else {
				HandleOnClick();
			}
		} else {
			_tapped = true;
			HandleOnClick();
			// Ends early when the second click clears _tapped.
			for (float dtTime = _doubleTapTime; dtTime > 0 && _tapped; dtTime -= Time.deltaTime)
			{
				yield return null;
			}
			_tapped = false;
		}
	}
	
	protected virtual void HandleDoubleClick() {
		if (this.onDoubleClick.Count > 0) {
			// The tap sound plays only when there are handlers to run.
			MediaLibrary.Instance.PlayTapSound();
			EventDelegate.Execute(this.onDoubleClick);
		}
	}
	
	protected virtual void HandleOnClick() {
		MediaLibrary.Instance.PlayTapSound();
		EventDelegate.Execute(this.onClick);
	}

	protected virtual void ClearHover() {
		if (gameObject != null) {
			SpriteHighlighter.SetHighlightState (gameObject, false, true);
			LabelHighlighter.SetHighlightState (gameObject, false, true);
		}
	}
	
	protected virtual void OnHover(bool isOver) {
	}
	
	/// <summary>
	/// Controller focus mirrors mouse hover: it highlights and runs the enter handlers (onClick
	/// with hoverAsClick) or the leave handlers. Does nothing when highlightOnMouseOver is off.
	/// </summary>
	public void ControllerHighlight(bool state) {
		if (highlightOnMouseOver) {
			if (gameObject != null) {
				SpriteHighlighter.SetHighlightState (gameObject, state, true);
				LabelHighlighter.SetHighlightState (gameObject, state, true);
			}
			if (state)
			{
				if (hoverAsClick)
					EventDelegate.Execute(this.onClick);
				else
					EventDelegate.Execute(this.onMouseOverEnter);
			}
			else
				EventDelegate.Execute(this.onMouseOverLeft);
		}
	}
	
	/// <summary>
	/// Runs onClick directly, without the enabled check, the double-click window or the tap sound;
	/// otherwise the first other handler found is used. Clearing _tapped keeps an open window from
	/// turning the next mouse click into a double click.
	/// </summary>
	public void ControllerClick() {
		_tapped = false;
		if (this.onClick.Count > 0) {
			EventDelegate.Execute(this.onClick);
		} else if (GetComponent<UIEventListener>() != null && GetComponent<UIEventListener>().onClick != null) {
			GetComponent<UIEventListener>().onClick(gameObject);
		} else if (GetComponent<StashItemDrag>() != null) {
			GetComponent<StashItemDrag>().ControllerClick();
		} else if (GetComponent<ItemEnchanterList>() != null) {
			GetComponent<ItemEnchanterList>().ControllerClick();
		}
	}

	public void SelectUIInputField(UIInput uii) {
		UICamera.selectedObject = uii.gameObject;
		if (uii.gameObject.GetComponent<SteamVirtualKeyboard>())
		{
			uii.gameObject.GetComponent<SteamVirtualKeyboard>().OnClick();
		}
	}
	
	public void UiToggle(UIToggle ut) {
		// Flips the toggle only when it is not the selected object.
		if (UICamera.selectedObject != ut.gameObject)
			ut.Set(!ut.value);
	}
}
