// Stand-in for NGUI's UICamera: sends UI events (press, click, hover, drag, select) to objects; a click
// is refused while the camera takes neither mouse nor touch, or on an object whose collider is off.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI's event source. There is no raycasting here: the host and tests say which object is
/// clicked, pressed, hovered or dragged through the static helpers (Click, Press, Hover, Drag), and
/// the camera sends the same messages NGUI would (OnPress, OnClick, OnHover, OnSelect, OnDragStart,
/// OnDrag, OnDragEnd, OnDrop) to the object's components, which includes its UIEventListener.
/// </summary>
public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	/// <summary>The state of one pointer (the mouse or a finger).</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime = 0f;
		public float clickTime = 0f;
		public bool pressStarted = false;
		public bool dragStarted = false;
	}

	/// <summary>Every enabled UI camera.</summary>
	public static BetterList<UICamera> list = new BetterList<UICamera>();

	/// <summary>Whether more than one finger may touch at once (kept only).</summary>
	public bool allowMultiTouch = true;

	/// <summary>The camera sending the current event.</summary>
	public static UICamera current = null;

	/// <summary>The engine camera of the camera sending the current event.</summary>
	public static Camera currentCamera = null;

	/// <summary>The pointer of the current event.</summary>
	public static MouseOrTouch currentTouch = null;

	/// <summary>-1 for the left mouse button, as NGUI numbers pointers.</summary>
	public static int currentTouchID = -100;

	/// <summary>Where the last event happened, in world space.</summary>
	public static Vector3 lastWorldPosition = Vector3.zero;

	static ControlScheme mScheme = ControlScheme.Mouse;
	static GameObject mHover;
	static GameObject mSelected;
	static readonly MouseOrTouch mMouse = new MouseOrTouch();
	static readonly List<GameObject> mSelectionStack = new List<GameObject>();

	public bool useMouse = true;
	public bool useTouch = true;
	public bool useKeyboard = true;
	public bool useController = true;

	Camera mCam;

	/// <summary>How the player is steering the UI now.</summary>
	public static ControlScheme currentScheme
	{
		get { return mScheme; }
		set { mScheme = value; }
	}

	/// <summary>The engine camera of the first UI camera.</summary>
	public static Camera mainCamera
	{
		get { return list.size > 0 ? list[0].cachedCamera : null; }
	}

	public static UICamera first
	{
		get { return list.size > 0 ? list[0] : null; }
	}

	public Camera cachedCamera
	{
		get {
			if (mCam == null) mCam = GetComponent<Camera>();
			return mCam;
		}
	}

	/// <summary>The object under the pointer. Setting it sends OnHover(false) and OnHover(true).</summary>
	public static GameObject hoveredObject
	{
		get { return mHover; }
		set {
			if (mHover == value) return;
			GameObject previous = mHover;
			mHover = value;
			Notify(previous, "OnHover", false);
			Notify(mHover, "OnHover", true);
		}
	}

	/// <summary>The object that has the focus. Setting it sends OnSelect(false) and OnSelect(true).</summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set {
			if (mSelected == value) return;
			GameObject previous = mSelected;
			mSelected = value;
			BeginEvent(mSelected);
			Notify(previous, "OnSelect", false);
			Notify(mSelected, "OnSelect", true);
			EndEvent();
		}
	}

	/// <summary>Remembers the selected object, to go back to it with PopSelectedObject.</summary>
	public static void PushSelectedObject()
	{
		mSelectionStack.Add(mSelected);
	}

	/// <summary>Selects again the object remembered last by PushSelectedObject.</summary>
	public static void PopSelectedObject()
	{
		if (mSelectionStack.Count == 0) return;
		GameObject go = mSelectionStack[mSelectionStack.Count - 1];
		mSelectionStack.RemoveAt(mSelectionStack.Count - 1);
		selectedObject = go;
	}

	/// <summary>True while the object is held pressed.</summary>
	public static bool IsPressed(GameObject go)
	{
		return go != null && mMouse.pressed == go;
	}

	/// <summary>Sends the message to the object's components if the object is active.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	#region Helpers for the host and tests

	/// <summary>
	/// Presses (true) or releases (false) the pointer on the object: it becomes the hovered object,
	/// pressing also selects it, and it receives OnPress.
	/// </summary>
	public static void Press(GameObject go, bool pressed)
	{
		if (go == null) return;
		hoveredObject = go;
		BeginEvent(go);
		if (pressed) {
			mMouse.pressed = go;
			mMouse.pressStarted = true;
			mMouse.pressTime = Time.realtimeSinceStartup;
			mMouse.totalDelta = Vector2.zero;
			EndEvent();
			selectedObject = go;
			BeginEvent(go);
			Notify(go, "OnPress", true);
		} else {
			Notify(go, "OnPress", false);
			if (mMouse.pressed == go) mMouse.pressed = null;
			mMouse.pressStarted = false;
		}
		EndEvent();
	}

	/// <summary>
	/// A click on the object: OnPress(true), OnPress(false), then OnClick. False, and nothing sent,
	/// while the first camera takes neither mouse nor touch (the game's input off) or on an object
	/// whose collider is off, as the device does.
	/// </summary>
	public static bool Click(GameObject go)
	{
		if (go == null || first != null && !first.useMouse && !first.useTouch) return false;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return false;
		Press(go, true);
		Press(go, false);
		BeginEvent(go);
		mMouse.clickTime = Time.realtimeSinceStartup;
		Notify(go, "OnClick", null);
		EndEvent();
		return true;
	}

	/// <summary>Moves the pointer onto (true) or off (false) the object.</summary>
	public static void Hover(GameObject go, bool isOver)
	{
		if (isOver) hoveredObject = go;
		else if (mHover == go) hoveredObject = null;
	}

	/// <summary>
	/// Drags the object by delta and lets go over surface (or over nothing): OnPress(true),
	/// OnDragStart, OnDrag(delta), OnDrop(object) to the surface, OnDragEnd, OnPress(false).
	/// </summary>
	public static void Drag(GameObject go, Vector2 delta, GameObject surface)
	{
		if (go == null) return;
		Press(go, true);
		BeginEvent(go);
		mMouse.dragged = go;
		mMouse.dragStarted = true;
		mMouse.delta = delta;
		mMouse.totalDelta = delta;
		Notify(go, "OnDragStart", null);
		Notify(go, "OnDrag", delta);
		EndEvent();
		hoveredObject = surface;
		BeginEvent(surface);
		if (surface != null) Notify(surface, "OnDrop", go);
		EndEvent();
		BeginEvent(go);
		Notify(go, "OnDragEnd", null);
		mMouse.dragged = null;
		mMouse.dragStarted = false;
		mMouse.delta = Vector2.zero;
		EndEvent();
		Notify(go, "OnPress", false);
		if (mMouse.pressed == go) mMouse.pressed = null;
	}

	/// <summary>Sets current, currentCamera, currentTouch and the event position for an event on go.</summary>
	static void BeginEvent(GameObject go)
	{
		current = first;
		currentCamera = current != null ? current.cachedCamera : null;
		currentTouch = mMouse;
		currentTouchID = -1;
		mMouse.current = go;
		if (go != null) {
			UIWidget w = go.GetComponent<UIWidget>();
			lastWorldPosition = w != null ? w.worldCenter : go.transform.position;
		}
	}

	static void EndEvent()
	{
		mMouse.last = mMouse.current;
		currentTouch = null;
		currentTouchID = -100;
	}

	#endregion

	protected virtual void Awake()
	{
		mCam = GetComponent<Camera>();
	}

	protected virtual void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}
}
