/*
 * Maps keyboard keys and InControl controls to event strings and each frame sends pressed events,
 * pressed keys and axis movement to the last listener of each kind. LoadDefaults builds the
 * bindings from the shared save, or the built-in set when it has none, then builds five movement
 * axes over those binding objects and the active device's sticks; it runs at Start and again when
 * the active device changes. RegisterListener and UnregisterListener apply list changes at the end
 * of the frame, keeping key and axis listeners sorted by panel depth. SendEmptyAxisMovement and
 * ControllerSelector.WaitingReset pass a zero axis reset along.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InControl;
using SaveData;
using UnityEngine;

using General = SaveData.General;
using System;

/// <summary>
/// Holds key and controller bindings plus depth-sorted input listeners. The last element of each
/// listener list is the topmost one and the only one that gets key events, axis movement and
/// empty-axis resets.
/// </summary>
public class JalririaInputManager : MonoBehaviour
{
    #region Singleton
    /// <summary>
    /// Set by Awake to the instance that woke last; the static listener methods use it, and
    /// UnregisterListener does nothing while it is still null.
    /// </summary>
    private static JalririaInputManager _instance;

    public static JalririaInputManager Instance
    {
        get
        {
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// Stored as ints in the shared save and compared that way in LoadKeybinds, so Keyboard must
    /// stay 1 and InControl 2 for saved bindings to load.
    /// </summary>
    public enum InputType
    {
        Undefined = 0,
        Keyboard = 1,
        InControl
    };

    /// <summary>
    /// The control RebindKey compares Category.ToString() with its previous argument, so the member
    /// names take part in matching.
    /// </summary>
    public enum InputCategory
    {
        Undefined = 0,
        General,
        Battle,
        Controller
    };

    public bool waitForFrame = false;

    #region Key
    /// <summary>
    /// One binding of an event string to a keyboard key or a controller control; each constructor
    /// sets Type and leaves the other input at None, which Update and RebindKey test.
    /// </summary>
    [Serializable]
    public class InputKey
    {
        public InputType Type;
        public KeyCode Key;
        public InControl.InputControlType ControllerInput;
        /// <summary>
        /// When true, Update sends the event on every frame the input is down; when false, only on
        /// the frame it goes down.
        /// </summary>
        public bool Hold;
        public string Event = string.Empty;
        public InputCategory Category = InputCategory.General;
        public InputKey(KeyCode key, bool hold, InputCategory category, string inputEvent)
        {
            this.Type = InputType.Keyboard;
            this.Key = key;
            this.Hold = hold;
            this.Category = category;
            this.Event = inputEvent;
            this.ControllerInput = InControl.InputControlType.None;
        }
        public InputKey(InControl.InputControlType key, bool hold, string inputEvent)
        {
            this.Type = InputType.InControl;
            this.ControllerInput = key;
            this.Hold = hold;
            this.Category = InputCategory.Controller;
            this.Event = inputEvent;
            this.Key = KeyCode.None;
        }
    }
    #endregion

    #region Axis
    /// <summary>
    /// Gives a movement vector from either a two-axis stick or four bindings in left, up, right,
    /// down order; the constructor used decides which, and the other field stays null.
    /// </summary>
    [Serializable]
    public class MovementAxis
    {
        TwoAxisInputControl _axis;
        InputKey[] _keys;
        /// <summary>
        /// Update writes the value after sending it, and skips the axis while both this and the new
        /// value are zero.
        /// </summary>
        public Vector2 lastMovement = Vector2.zero;
        public string Event = string.Empty;
        public MovementAxis(TwoAxisInputControl axis, string InputEvent)
        {
            this._axis = axis;
            this.Event = InputEvent;
        }
        public MovementAxis(InputKey left, InputKey up, InputKey right, InputKey down, string InputEvent)
        {
            this._keys = new InputKey[] { left, up, right, down };
            this.Event = InputEvent;
        }
        public Vector2 Movement
        {
            get
            {
                // Keys add up, so opposite keys cancel: holding A and D gives x = 1 - 1 = 0, while
                // A and W give (1, -1).
                Vector2 Result = new Vector2(0, 0);
                
                // A stick wins over keys; both its components are negated, matching the key
                // convention where left is +x and up is -y.
                if (_axis != null)
                {
                    Result.x = -_axis.X;
                    Result.y = -_axis.Y;
                }
                else if (_keys.Length == 4)
                {
                    // Only the first key's Type is checked; LoadDefaults looks up all four keys of
                    // an axis with the same Type.
                    if (_keys[0].Type == InputType.Keyboard)
                    {
                        Result.x += Input.GetKey(_keys[0].Key) ? 1 : 0;
                        Result.y += Input.GetKey(_keys[1].Key) ? -1 : 0;
                        Result.x += Input.GetKey(_keys[2].Key) ? -1 : 0;
                        Result.y += Input.GetKey(_keys[3].Key) ? 1 : 0;
                    }
                    if (_keys[0].Type == InputType.InControl)
                    {
                        
                        Result.x += InputManager.ActiveDevice.GetControl(_keys[0].ControllerInput).IsPressed ? 1 : 0;
                        Result.y += InputManager.ActiveDevice.GetControl(_keys[1].ControllerInput).IsPressed ? -1 : 0;
                        Result.x += InputManager.ActiveDevice.GetControl(_keys[2].ControllerInput).IsPressed ? -1 : 0;
                        Result.y += InputManager.ActiveDevice.GetControl(_keys[3].ControllerInput).IsPressed ? 1 : 0;
                    }
                }
                else
                {
                    Debug.LogWarning("MovementAxis has missing parameters");
                }

                return Result;
            }
        }
    }
    #endregion

    [SerializeField]
    List<InputKey> _inputKeys = new List<InputKey>();
    /// <summary>
    /// Five axes in build order: left stick, right stick, d-pad, move keys and scroll keys; three
    /// send the LeftStick event and two RightStick.
    /// </summary>
    List<MovementAxis> _movementAxises = new List<MovementAxis>();
    /// <summary>
    /// Built once in Awake; LoadKeybinds adds these same objects to _inputKeys for events the save
    /// lacks, so rebinding such an entry also changes it here.
    /// </summary>
    List<InputKey> _defaultKeys = new List<InputKey>();
    MovementAxis currentMovementAxis;

    public bool Disabled = false;

    /// <summary>
    /// Zero until an axis has moved; read outside Update it is the value last sent for that axis.
    /// </summary>
    public Vector2 lastAxisMovement
    {
        get
        {
            return currentMovementAxis == null ? Vector2.zero : currentMovementAxis.lastMovement;
        }
    }

    /// <summary>
    /// Axes are built after the bindings because they look up binding objects in _inputKeys; stick
    /// axes hold the active device's controls, so a device change reloads everything.
    /// </summary>
    [ContextMenu("Load Defaults")]
    public void LoadDefaults()
    {
        _inputKeys.Clear();
        _movementAxises.Clear();

        // A missing or empty saved list falls back to the built-in set, which ResetKeybindings
        // also saves.
        if (SaveManager.Instance.SharedSave.Hotkeys == null || SaveManager.Instance.SharedSave.Hotkeys.Count == 0)
            ResetKeybindings();
        else
            LoadKeybinds();

        //Left axis (Controller)
        _movementAxises.Add(new MovementAxis(InputManager.ActiveDevice.LeftStick, InputEvents.LeftStick));
        //Right axis (Controller)
        _movementAxises.Add(new MovementAxis(InputManager.ActiveDevice.RightStick, InputEvents.RightStick));
        //Left axis (Controller DPad)
        _movementAxises.Add(new MovementAxis(_inputKeys.Find(x => { return x.Event == InputEvents.MoveLeft && x.Type == InputType.InControl; }),
            _inputKeys.Find(x => { return x.Event == InputEvents.MoveUp && x.Type == InputType.InControl; }),
            _inputKeys.Find(x => { return x.Event == InputEvents.MoveRight && x.Type == InputType.InControl; }),
            _inputKeys.Find(x => { return x.Event == InputEvents.MoveDown && x.Type == InputType.InControl; }),
            InputEvents.LeftStick));
        //Left axis (Keyboard)
        _movementAxises.Add(new MovementAxis(_inputKeys.Find(x => { return x.Event == InputEvents.MoveLeft && x.Type == InputType.Keyboard; }),
            _inputKeys.Find(x => { return x.Event == InputEvents.MoveUp && x.Type == InputType.Keyboard; }),
            _inputKeys.Find(x => { return x.Event == InputEvents.MoveRight && x.Type == InputType.Keyboard; }),
            _inputKeys.Find(x => { return x.Event == InputEvents.MoveDown && x.Type == InputType.Keyboard; }),
            InputEvents.LeftStick));
        //Right axis (Keyboard)
        _movementAxises.Add(new MovementAxis(_inputKeys.Find(x => { return x.Event == InputEvents.ScrollLeft && x.Type == InputType.Keyboard; }),
            _inputKeys.Find(x => { return x.Event == InputEvents.ScrollUp && x.Type == InputType.Keyboard; }),
            _inputKeys.Find(x => { return x.Event == InputEvents.ScrollRight && x.Type == InputType.Keyboard; }),
            _inputKeys.Find(x => { return x.Event == InputEvents.ScrollDown && x.Type == InputType.Keyboard; }),
            InputEvents.RightStick));
    }

    /// <summary>
    /// Replaces _inputKeys with a new built-in list and saves; axes built earlier keep the earlier
    /// InputKey objects until LoadDefaults runs again.
    /// </summary>
    public void ResetKeybindings()
    {
        CreateKeybindsList(ref _inputKeys);
        SaveManager.Instance.SaveKeybinds();
    }

    /// <summary>
    /// Runs before this object's Start, so _defaultKeys is ready when LoadKeybinds fills gaps from
    /// it.
    /// </summary>
    void Awake()
    {
        JalririaInputManager._instance = this;
        CreateKeybindsList(ref _defaultKeys);
    }

    /// <summary>
    /// The bindings and axes are built once every Awake has run, so the shared save is loaded.
    /// </summary>
    void Start()
    {
        LoadDefaults();
    }

    void OnEnable()
    {
        InputManager.OnActiveDeviceChanged += InputDeviceChanged;
    }

    void OnDisable()
    {
        InputManager.OnActiveDeviceChanged -= InputDeviceChanged;
    }

    private void InputDeviceChanged(InputDevice obj)
    {
        LoadDefaults();
    }

    /// <summary>
    /// Assigns a new list through the ref parameter, so the caller's field points at it; keyboard
    /// entries come first, then controller ones, all with Hold false.
    /// </summary>
    public void CreateKeybindsList(ref List<InputKey> inputKeys)
    {
        inputKeys = new List<InputKey>();
        // Escape maps to Close, but Update skips Escape in its binding loop and sends Close for it
        // separately.
        inputKeys.Add(new InputKey(KeyCode.Escape, false, InputCategory.General, InputEvents.Close));
        inputKeys.Add(new InputKey(KeyCode.Space, false, InputCategory.General, InputEvents.Confirm));
        inputKeys.Add(new InputKey(KeyCode.LeftShift, false, InputCategory.General, InputEvents.Action2));
        inputKeys.Add(new InputKey(KeyCode.F, false, InputCategory.General, InputEvents.Action3));
        inputKeys.Add(new InputKey(KeyCode.F1, false, InputCategory.General, InputEvents.Menu));
        inputKeys.Add(new InputKey(KeyCode.W, false, InputCategory.General, InputEvents.MoveUp));
        inputKeys.Add(new InputKey(KeyCode.A, false, InputCategory.General, InputEvents.MoveLeft));
        inputKeys.Add(new InputKey(KeyCode.S, false, InputCategory.General, InputEvents.MoveDown));
        inputKeys.Add(new InputKey(KeyCode.D, false, InputCategory.General, InputEvents.MoveRight));
        inputKeys.Add(new InputKey(KeyCode.Q, false, InputCategory.General, InputEvents.TabLeft));
        inputKeys.Add(new InputKey(KeyCode.E, false, InputCategory.General, InputEvents.TabRight));
        inputKeys.Add(new InputKey(KeyCode.UpArrow, false, InputCategory.General, InputEvents.ScrollUp));
        inputKeys.Add(new InputKey(KeyCode.LeftArrow, false, InputCategory.General, InputEvents.ScrollLeft));
        inputKeys.Add(new InputKey(KeyCode.DownArrow, false, InputCategory.General, InputEvents.ScrollDown));
        inputKeys.Add(new InputKey(KeyCode.RightArrow, false, InputCategory.General, InputEvents.ScrollRight));
        inputKeys.Add(new InputKey(KeyCode.C, false, InputCategory.General, InputEvents.CharacterSheet));
        inputKeys.Add(new InputKey(KeyCode.Alpha1, false, InputCategory.Battle, InputEvents.BattleAttack));
        inputKeys.Add(new InputKey(KeyCode.Alpha2, false, InputCategory.Battle, InputEvents.BattleSkill1));
        inputKeys.Add(new InputKey(KeyCode.Alpha3, false, InputCategory.Battle, InputEvents.BattleSkill2));
        inputKeys.Add(new InputKey(KeyCode.Alpha4, false, InputCategory.Battle, InputEvents.BattleSkill3));
        inputKeys.Add(new InputKey(KeyCode.Alpha5, false, InputCategory.Battle, InputEvents.BattleConsumables));
        inputKeys.Add(new InputKey(KeyCode.Alpha6, false, InputCategory.Battle, InputEvents.BattleShield));
        inputKeys.Add(new InputKey(KeyCode.Alpha7, false, InputCategory.Battle, InputEvents.BattleChicken));

       

        //Controller Mappings
        inputKeys.Add(new InputKey(InputControlType.DPadUp, false, InputEvents.MoveUp));
        // Each event here has at most one keyboard and one controller entry; Settings has only a
        // controller entry.
        inputKeys.Add(new InputKey(InputControlType.DPadLeft, false, InputEvents.MoveLeft));
        inputKeys.Add(new InputKey(InputControlType.DPadDown, false, InputEvents.MoveDown));
        inputKeys.Add(new InputKey(InputControlType.DPadRight, false, InputEvents.MoveRight));
        inputKeys.Add(new InputKey(InputControlType.Action1, false, InputEvents.Confirm));
        inputKeys.Add(new InputKey(InputControlType.Action2, false, InputEvents.Close));
        inputKeys.Add(new InputKey(InputControlType.Action3, false, InputEvents.Action2));
        inputKeys.Add(new InputKey(InputControlType.Action4, false, InputEvents.Action3));
        inputKeys.Add(new InputKey(InputControlType.Back, false, InputEvents.Menu));
        inputKeys.Add(new InputKey(InputControlType.Start, false, InputEvents.Setting));
        inputKeys.Add(new InputKey(InputControlType.LeftBumper, false, InputEvents.TabLeft));
        inputKeys.Add(new InputKey(InputControlType.RightBumper, false, InputEvents.TabRight));
        inputKeys.Add(new InputKey(InputControlType.RightTrigger, false, InputEvents.CharacterSheet));
    }

 

    /// <summary>
    /// Expects _inputKeys to be empty, as LoadDefaults leaves it; saved entries whose Type is
    /// neither Keyboard nor InControl are dropped.
    /// </summary>
    public void LoadKeybinds()
    {
        foreach(General.InputKey key in SaveManager.Instance.SharedSave.Hotkeys) {
			if (key.Type == (int)InputType.Keyboard) {
				_inputKeys.Add(new InputKey((KeyCode)key.Key, key.Hold, (InputCategory)key.Category, key.Event));
			} else if (key.Type == (int)InputType.InControl) {
				_inputKeys.Add(new InputKey((InputControlType)key.ControllerInput, key.Hold, key.Event));
			}
		}
		
        
        // A default is added only when no loaded key shares its category, type and event; a saved
        // keyboard General Confirm on Return keeps Space from being added.
        foreach (InputKey ik in _defaultKeys)
        {
            if (_inputKeys.Find(X => { return X.Category == ik.Category && X.Type == ik.Type && X.Event == ik.Event; }) == null)
                _inputKeys.Add(ik);
        }
    }

    /// <summary>
    /// Undefined returns the live list, so changes to it change the bindings; a category returns a
    /// new list of the same InputKey objects.
    /// </summary>
    public List<InputKey> GetInputs(InputCategory category = InputCategory.Undefined)
    {
        if (category == InputCategory.Undefined)
            return _inputKeys;
        else
            return _inputKeys.FindAll(x => { return x.Category == category; });
    }

    /// <summary>
    /// First match or null; in the built-in order keyboard entries precede controller ones, so
    /// GetKey(InputEvents.Confirm) gives the Space binding.
    /// </summary>
    public InputKey GetKey(string evt)
    {
        return _inputKeys.Find(x => { return x.Event == evt; });
    }

    /// <summary>
    /// The key is first taken off every keyboard binding that has it, so it ends up on one event
    /// only; binding E to MoveUp leaves TabRight with Key None, then sets MoveUp's first keyboard
    /// entry to E.
    /// </summary>
    public void RebindKey(string selected, KeyCode key, string previous = null)
    {
        _inputKeys.ForEach(obj => {
            if (obj.Key == key && obj.ControllerInput == InputControlType.None)
                obj.Key = KeyCode.None;
        });

        foreach (InputKey ik in _inputKeys)
        {
            if (ik.Event == selected && ik.ControllerInput == InputControlType.None)
            {
                ik.Key = key;
                break;
            }
        }
    }

    /// <summary>
    /// Both steps match Category.ToString() against previous; controller entries always have
    /// Category Controller, so previous must be "Controller" for anything to change, and with null
    /// nothing does.
    /// </summary>
    public void RebindKey(string selected, InputControlType key, string previous = null)
    {
        _inputKeys.ForEach(obj => {
            if (obj.ControllerInput == key && obj.Category.ToString() == previous)
                obj.ControllerInput = InputControlType.None;
        });

        foreach (InputKey ik in _inputKeys)
        {
            if (ik.Event == selected && ik.Key == KeyCode.None && ik.Category.ToString() == previous)
            {
                ik.ControllerInput = key;
                break;
            }
        }
    }

    List<IInputKeyListener> _keyListeners = new List<IInputKeyListener>();
    List<IMovementAxisListener> _axisListeners = new List<IMovementAxisListener>();
    /// <summary>
    /// Any-key listeners are never sorted, so their last is the most recently registered one.
    /// </summary>
    List<IAnyKeyListener> _anyKeyListeners = new List<IAnyKeyListener>();

    /// <summary>
    /// Closes ControllerSelector now, then at the end of the frame moves the listener to the end of
    /// each matching list and re-sorts; List.Sort is not stable, so equal depths may not keep
    /// registration order.
    /// </summary>
    public static void RegisterListener(IInputListener listener)
    {
		ControllerSelector.Instance.Close(false);
		
        // Deferring keeps the listener on top receiving events for the rest of this frame, even
        // when registration happens inside its OnKeyPress.
        JalririaInputManager._instance.InvokeEndOfFrame(() =>
        {
            if (listener is IInputKeyListener)
            {
                if (_instance._keyListeners.Contains((IInputKeyListener)listener))
                {
                    _instance._keyListeners.Remove((IInputKeyListener)listener);
                }
                _instance._keyListeners.Add((IInputKeyListener)listener);
            }

            if (listener is IMovementAxisListener)
            {
                if (_instance._axisListeners.Contains((IMovementAxisListener)listener))
                {
                    _instance._axisListeners.Remove((IMovementAxisListener)listener);
                }
                _instance._axisListeners.Add((IMovementAxisListener)listener);

                // A reset asked for while no axis listener existed was kept in WaitingReset; the
                // first axis listener to register triggers it.
                if (ControllerSelector.Instance.WaitingReset)
                {
                    ControllerSelector.Instance.WaitingReset = false;
                    _instance.SendEmptyAxisMovement();
                }
            }

            if (listener is IAnyKeyListener)
            {
                if (_instance._anyKeyListeners.Contains((IAnyKeyListener)listener))
                {
                    _instance._anyKeyListeners.Remove((IAnyKeyListener)listener);
                }
                _instance._anyKeyListeners.Add((IAnyKeyListener)listener);
            }

            _instance._keyListeners.Sort(DepthSort);
            _instance._axisListeners.Sort(DepthSort);
        });
    }
	
	/// <summary>
	/// Depth comes from a UIPanel on the listener, else its UIWidget's panel, else 0; ascending
	/// order puts the deepest last, so with depths 5 and 10 the result is -1 and 10 gets input.
	/// </summary>
	public static int DepthSort(IInputListener a, IInputListener b)
	{
		UIPanel panelA = ((MonoBehaviour)a).GetComponent<UIPanel>(),
				panelB = ((MonoBehaviour)b).GetComponent<UIPanel>();
		int		depthA = 0,
				depthB = 0;
		
		if (panelA != null) {
			depthA = panelA.depth;
		}
		else
		{
			var uwidget = ((MonoBehaviour)a).GetComponent<UIWidget>();
			depthA = uwidget == null ? 0 : uwidget.panel.depth;
		}
		
		if (panelB != null) {
			depthB = panelB.depth;
		}
		else
		{
			var uwidget = ((MonoBehaviour)b).GetComponent<UIWidget>();
			depthB = uwidget == null ? 0 : uwidget.panel.depth;
		}
		
		return depthA.CompareTo(depthB);
	}

    /// <summary>
    /// Removal keeps the order, so no re-sort follows; a null listener removes one null entry from
    /// each list.
    /// </summary>
    public static void UnregisterListener(IInputListener listener)
    {
        if (_instance == null)
        {
            return;
        }
		ControllerSelector.Instance.Close(false);
        JalririaInputManager._instance.InvokeEndOfFrame(() =>
        {
            if(listener == null)
            {
                _instance._keyListeners.Remove(null);
                _instance._axisListeners.Remove(null);
                _instance._anyKeyListeners.Remove(null);
            }
                else
            {
                if (listener is IInputKeyListener)
                {
                    _instance._keyListeners.Remove((IInputKeyListener)listener);
                }

                if (listener is IMovementAxisListener)
                {
                    _instance._axisListeners.Remove((IMovementAxisListener)listener);
                }

                if (listener is IAnyKeyListener)
                {
                    _instance._anyKeyListeners.Remove((IAnyKeyListener)listener);
                }
            }

            // The lists hold different interface types, so this compares references: a waiting
            // reset is sent only when one object is topmost in both.
            if (_instance._axisListeners.Count > 0 && _instance._keyListeners.LastOrDefault() == _instance._axisListeners.LastOrDefault())
            {
                if (ControllerSelector.Instance.WaitingReset)
                {
                    ControllerSelector.Instance.WaitingReset = false;
                    _instance.SendEmptyAxisMovement();
                }
            }
        });
    }

    void InvokeEndOfFrame(Action action)
    {
        StartCoroutine(InvokeEndOfFrameCoroutine(action));
    }

    IEnumerator InvokeEndOfFrameCoroutine(Action action)
    {
        yield return new WaitForEndOfFrame();
        action.Invoke();
    }


    /// <summary>
    /// Notifies every key listener, bottom to top, not only the topmost.
    /// </summary>
    public void SendOnControllerChange()
    {
        foreach (IInputKeyListener keyListener in _keyListeners)
        {
            keyListener.OnControllerChange();
        }
    }

    protected void Update()
    {
        // Escape is sent with false and bound events with true, so a listener can tell this fixed
        // Close apart; it runs even while Disabled.
        if (Input.GetKeyDown(KeyCode.Escape) && _keyListeners.Count > 0 && ((MonoBehaviour)_keyListeners.Last()).gameObject.activeInHierarchy)
        {
            _keyListeners.Last().OnKeyPress(InputEvents.Close, false);
        }

        // While a controller button is being rebound, bindings, keys and axes are not sent.
        if (Disabled)
            return;

        // Bound events go to the topmost key listener; Escape is already sent above.
        if (_keyListeners.Count > 0 && ((MonoBehaviour)_keyListeners.Last()).gameObject.activeInHierarchy)
        {
            // A copy is iterated because a listener's handler can clear or replace _inputKeys, for
            // example through LoadDefaults, which would break a loop over the list itself.
            foreach (InputKey ik in _inputKeys.ToArray())
            {
                bool pressed = false;
                if (ik.Type == InputType.Keyboard && ik.Key != KeyCode.None && ik.Key != KeyCode.Escape)
                    pressed = ik.Hold ? Input.GetKey(ik.Key) : Input.GetKeyDown(ik.Key);
                else if (ik.Type == InputType.InControl && ik.ControllerInput != InputControlType.None)
                    pressed = ik.Hold ? InputManager.ActiveDevice.GetControl(ik.ControllerInput).IsPressed : InputManager.ActiveDevice.GetControl(ik.ControllerInput).WasPressed;
                // Several bindings can send one event in a frame: Space and the controller's
                // Action1 pressed together send Confirm twice.
                if (pressed)
                    _keyListeners.Last().OnKeyPress(ik.Event, true);
            }
        }

        // Any key that went down goes to the latest any-key listener (the rebinding popup), after
        // the bindings, so a key being bound is not also sent as the event it now has.
        if (_anyKeyListeners.Count > 0 && Input.anyKeyDown)
        {
            // Enum.GetValues lists one entry per name, so Distinct keeps a value with several
            // names from being sent twice.
            foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().Distinct())
            {
                if (Input.GetKeyDown(code))
                    _anyKeyListeners.Last().OnAnyKeyPress(code);
            }
        }

        // Each axis that moves, or comes back to rest, goes to the topmost axis listener; the
        // movement of the frame before stays in lastMovement, which ControllerSelector reads to
        // pace a held stick.
        foreach (MovementAxis ma in _movementAxises)
        {
            // An axis is sent while it moves and once more on its first frame back at zero: frames
            // of (0.5, 0), zero, zero give two calls, the second zero, and skip the third.
            Vector2 movement = ma.Movement;
            if (movement == Vector2.zero && ma.lastMovement == Vector2.zero)
                continue;
            currentMovementAxis = ma;
            if (_axisListeners.Count > 0 && ((MonoBehaviour)_axisListeners.Last()).gameObject.activeInHierarchy)
                _axisListeners.Last().OnAxisMovement(ma.Event, movement);
            // Set even when no listener is active, so a zero missed then is not sent later.
            ma.lastMovement = movement;
        }
    }

    /// <summary>
    /// At the end of the frame, sends zero for every axis to the top axis listener only if it is
    /// also the top key listener, otherwise keeps nothing pending; with no axis listener it sets
    /// WaitingReset.
    /// </summary>
    public void SendEmptyAxisMovement()
    {
        InvokeEndOfFrame(() =>
        {
            if (_axisListeners.Count > 0)
            {
                if (_keyListeners.Last() != _axisListeners.Last())
                {
                    return;
                }

                foreach (MovementAxis ma in _movementAxises)
                {
                    // Five calls in axis order, LeftStick three times and RightStick twice;
                    // lastMovement is left unchanged.
                    _axisListeners.Last().OnAxisMovement(ma.Event, Vector2.zero);
                }
            }
            else
            {
                ControllerSelector.Instance.WaitingReset = true;
            }
        });
    }
}
