/*
 * Shows the current input bindings as rows of buttons and lets the player rebind a row by pressing
 * a new key or gamepad control. Rows are rebuilt from JalririaInputManager's input lists whenever
 * the view changes: on enable, on switching between the keyboard tab (General and Battle
 * categories) and the gamepad tab (Controller category), after a rebind and after restoring
 * defaults. Clicking a row calls SelectKey with an "event|category" string, which starts the
 * BindNewKey coroutine. The bindNewKey and _restoredefaults fields keep each coroutine from being
 * started again while it is running. Gamepad navigation goes through ControllerSelector, which is
 * set up from the current rows on the first left-stick move.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalririaUnity;

public class KeyboardSettingsScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
    public GameObject keyconfigurationPrefab;
    public GameObject nest;

    private UIScrollView scrollView;
    private GameObject categoryTitle;

    [SerializeField]
    private UICenterOnChild centerOn;
    [SerializeField]
    private UILabel titleLabel;
    [SerializeField]
    private UnityEngine.GameObject controllerBG;

    [SerializeField]
    private UILabel controllerRestoreDefaults;

    [SerializeField]
    private JalririaSimpleButton restoreDefaults;
    [SerializeField]
    private JalririaSimpleButton close;

    /// <summary>
    /// Row components currently shown, in display order; lastSelected and the button array given to
    /// ControllerSelector both index into this order.
    /// </summary>
    private List<KeyboardButton> keys = new List<KeyboardButton>();
    /// <summary>
    /// True while the keyboard tab is shown and false for the gamepad tab; it decides which
    /// categories are rebuilt and which capture path BindNewKey takes.
    /// </summary>
    private bool keyboard = true;

    /// <summary>
    /// Non-null while the restore-defaults coroutine runs, so RestoreDefaults ignores repeated
    /// requests.
    /// </summary>
    private IEnumerator _restoredefaults;
    /// <summary>
    /// Non-null while a rebind is in progress, so SelectKey ignores further clicks until BindNewKey
    /// clears it at its end.
    /// </summary>
    private IEnumerator bindNewKey;
    /// <summary>
    /// Event name of the row being rebound. SelectKey sets it, and it is cleared once the rebind is
    /// applied or dropped; the key handlers do nothing while it is null or empty.
    /// </summary>
    private string selected;
    /// <summary>
    /// Index into keys of the row last confirmed with Accept. It is passed as the starting
    /// selection when ControllerSelector is initialised, and -1 means there is none.
    /// </summary>
    private int lastSelected = -1;

    void Start()
    {
        // Cached for resetting the scroll bar on a tab change, for right-stick scrolling and for
        // the centering check in TweenVertical.
        scrollView = GetComponentInChildren<UIScrollView>();
    }

    void OnEnable()
    {
        keyboard = true;
		// The title row stays in the hierarchy as a hidden template that CreateCategory clones for
		// each category heading.
		categoryTitle = transform.FindChild("KeyboardSettingTitle").gameObject;
		categoryTitle.SetActive(false);
        if (keyboard)
        {
            titleLabel.text = Language.Get("System_Keyboard");
        }
        else
        {
            titleLabel.text = Language.Get("System_Gamepad");
        }
        // Rows are built only when the list is empty. OnDisable clears the list, so each enable
        // starts from fresh rows.
        if (keys.Count == 0)
        {
            int i = 0;
            CreateCategory(JalririaInputManager.InputCategory.General, ref i);
            CreateCategory(JalririaInputManager.InputCategory.Battle, ref i);
        }
        OnControllerChange();
        // Registration makes this screen receive key and axis events until OnDisable unregisters
        // it.
        JalririaInputManager.RegisterListener(this);
    }

    /// <summary>
    /// Adds a heading row and then one button row per input of the category under nest, placing
    /// rows 20 units apart. The ref counter is the running row index shared across calls, so a
    /// second category continues below the first. For example, if General has 5 inputs it fills
    /// rows 0 to 5, and Battle's heading then sits at y = -120.
    /// </summary>
    private void CreateCategory(JalririaInputManager.InputCategory category, ref int i)
    {
        GameObject g = NGUITools.AddChild(nest, categoryTitle);
        g.transform.localPosition = new Vector3(0f, (float)(-20 * i));
        g.SetActive(true);
        g.GetComponentInChildren<UILabel>().text = Language.Get("System_" + category.ToString());

		i++;

        foreach(JalririaInputManager.InputKey k in JalririaInputManager.Instance.GetInputs(category))
        {
            KeyboardButton ky = NGUITools.AddChild(nest, keyconfigurationPrefab).GetComponent<KeyboardButton>();
			ky._sprite.gameObject.SetActive(false);
			ky._action.text = ActionToTranslation(k.Event);
            // A binding with no keyboard key shows its controller input name instead.
            if (k.Key != KeyCode.None)
            {
                ky._primary.text = ShortKeyCodes(k.Key.ToString());
            }
            else
            {
                ky._primary.text = k.ControllerInput.ToString();
            }

            // Controller rows show gamepad icon markup in place of the translated action name.
            if (category == JalririaInputManager.InputCategory.Controller)
            {
                ky._action.text = ActionToIcon(k.Event);
            }
            // The click payload packs the event and category as "event|category", and SelectKey
            // splits it on '|'. The event name therefore must not contain '|'.
            ky._button.SetClickDelegate("SelectKey", this, k.Event + "|" + category.ToString());

            ky.transform.localPosition = new Vector3(0f, (float)(-20 * i));
            keys.Add(ky);
			i ++;
        }
    }

    /// <summary>
    /// Maps a known gamepad event name to its icon markup tag. Any other name is returned
    /// unchanged, so it is displayed as raw text.
    /// </summary>
    public static string ActionToIcon(string eventname)
    {
        if("Accept / Confirm" == eventname)
        {
            return "[icon_gamepad_a]";
        }
        if("Cancel / Close" == eventname)
        {
            return "[icon_gamepad_b]";
        }
        if("Action2" == eventname)
        {
            return "[icon_gamepad_x]";
        }
        if("Action3" == eventname)
        {
            return "[icon_gamepad_y]";
        }
        if("Menu" == eventname)
        {
            return "[icon_gamepad_back]";
        }
        if("Up" == eventname)
        {
            return "[icon_gamepad_dpad_u]";
        }
        if("Down" == eventname)
        {
            return "[icon_gamepad_dpad_d]";
        }
        if("Left" == eventname)
        {
            return "[icon_gamepad_dpad_l]";
        }
        if("Right" == eventname)
        {
            return "[icon_gamepad_dpad_r]";
        }
        if("Previous" == eventname)
        {
            return "[icon_gamepad_lb]";
        }
        if("Next" == eventname)
        {
            return "[icon_gamepad_rb]";
        }
        if("Character Sheet" == eventname)
        {
            return "[icon_gamepad_rt]";
        }
        if("Settings" == eventname)
        {
            return "[icon_gamepad_start]";
        }
        return eventname;
    }

    /// <summary>
    /// Maps an event name to its localised label through Language.Get keys. Names with no case here
    /// come back as given.
    /// </summary>
    public static string ActionToTranslation(string eventname)
    {
        if("Accept / Confirm" == eventname)
        {
            return Language.Get("Alert_Ok");
        }
        if("Cancel / Close" == eventname)
        {
            return Language.Get("Defeat_Close_Button");
        }
        if("Action2" == eventname)
        {
            return Language.Get("System_Use");
        }
        if("Action3" == eventname)
        {
            return Language.Get("System_Remove");
        }
        if("Menu" == eventname)
        {
            return Language.Get("Hotkey_Menu");
        }
        if("Up" == eventname)
        {
            return Language.Get("Hotkey_Up");
        }
        if("Down" == eventname)
        {
            return Language.Get("Hotkey_Down");
        }
        if("Left" == eventname)
        {
            return Language.Get("Hotkey_Left");
        }
        if("Right" == eventname)
        {
            return Language.Get("Hotkey_Right");
        }
        if("Previous" == eventname)
        {
            return Language.Get("Hotkey_Previous");
        }
        if("Next" == eventname)
        {
            return Language.Get("Hotkey_Next");
        }
        if("Settings" == eventname)
        {
            return Language.Get("Menu_Settings_Button");
        }
        if("Scroll Up" == eventname)
        {
            return Language.Get("System_ScrollUp");
        }
        if("Scroll Down" == eventname)
        {
            return Language.Get("System_ScrollDown");
        }
        if("Scroll Left" == eventname)
        {
            return Language.Get("System_ScrollLeft");
        }
        if("Scroll Right" == eventname)
        {
            return Language.Get("System_ScrollRight");
        }
        if("Attack" == eventname)
        {
            return Language.Get("Battle_ToolTip_Attack");
        }
        if("Consumables" == eventname)
        {
            return Language.Get("Battle_ToolTip_Consumables");
        }
        if("Shield / Cover" == eventname)
        {
            return Language.Get("Battle_ToolTip_Shield");
        }
        if("Chicken" == eventname)
        {
            return Language.Get("Battle_ToolTip_Flee");
        }
        if("Skill #1" == eventname)
        {
            return Language.Get("Hotkey_Skill1");
        }
        if("Skill #2" == eventname)
        {
            return Language.Get("Hotkey_Skill2");
        }
        if("Skill #3" == eventname)
        {
            return Language.Get("Hotkey_Skill3");
        }
        if("Character Sheet" == eventname)
        {
            return Language.Get("System_CharacterSheet");
        }
        return eventname;
    }

    /// <summary>
    /// Removes every occurrence of "Alpha" from a key name, so KeyCode.Alpha1 is displayed as "1".
    /// </summary>
    public static string ShortKeyCodes(string eventname)
    {
        return eventname.Replace("Alpha", string.Empty);
    }

    /// <summary>
    /// Destroys every row and clears keys, which makes the next OnEnable rebuild them. It also
    /// closes controller selection and stops input delivery to this screen.
    /// </summary>
    void OnDisable()
    {
        nest.transform.DestroyAllChildren();
        keys.Clear();
        ControllerSelector.Instance.Close(false);
        JalririaInputManager.UnregisterListener(this);
    }

    /// <summary>
    /// When controller panels are active, shows the controller background and the restore-defaults
    /// hint. Otherwise it shows the clickable close and restore-defaults buttons.
    /// </summary>
    public void OnControllerChange()
    {
		centerOn.enabled = false;
        NGUITools.SetActive(controllerBG, MasterManager.Instance.controllerPanels);
        NGUITools.SetActive(controllerRestoreDefaults.gameObject, MasterManager.Instance.controllerPanels);
        NGUITools.SetActive(close.gameObject, !MasterManager.Instance.controllerPanels);
        NGUITools.SetActive(restoreDefaults.gameObject, !MasterManager.Instance.controllerPanels);
    }

    /// <summary>
    /// Handles menu events from the input manager. Handled events end by playing the tap sound,
    /// while any other event returns through default without it. Previous and Next both toggle
    /// between the two tabs.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
        case "Cancel / Close":
			Close();
            break;
        case "Accept / Confirm":
            // The confirmed row's index is recorded before Select acts on the current selection,
            // so a later ControllerSelector.Init can start from that row.
            SetSelected();
            ControllerSelector.Instance.Select(false);
            break;
        case "Action3":
			RestoreDefaults();
			break;
        case "Previous":
            ChangeTab();
            break;
        case "Next":
            ChangeTab();
            break;
        default:
            return;
        }
		MediaLibrary.Instance.PlayTapSound ();
    }

    /// <summary>
    /// Starts the confirm-and-restore coroutine only when none is already running.
    /// </summary>
    public void RestoreDefaults()
    {
        if(_restoredefaults == null)
        {
            _restoredefaults = RestoreDefaultKeybinds();
            StartCoroutine(_restoredefaults);
        }
    }

    /// <summary>
    /// Toggles between the keyboard and gamepad views. The selector is closed and lastSelected
    /// reset because the old rows are destroyed and their indices no longer apply. The rows are
    /// then rebuilt and the scroll bar value is set back to 0.
    /// </summary>
    public void ChangeTab()
    {
        lastSelected = -1;
        ControllerSelector.Instance.Close(false);
        keyboard = !keyboard;
        nest.transform.DestroyAllChildren();

        keys.Clear();
        int i = 0;
        if (keyboard)
        {
            titleLabel.text = Language.Get("System_Keyboard");
            CreateCategory(JalririaInputManager.InputCategory.General, ref i);
            CreateCategory(JalririaInputManager.InputCategory.Battle, ref i);
        }
        else
        {
            titleLabel.text = Language.Get("System_Gamepad");
            CreateCategory(JalririaInputManager.InputCategory.Controller, ref i);
        }
        scrollView.verticalScrollBar.value = 0f;
    }

    /// <summary>
    /// Finds the row whose button is the selector's current selection. If several match, the last
    /// one wins; if none match, the index stays -1.
    /// </summary>
    private void SetSelected()
    {
        lastSelected = -1;
        for(int i = 0; i < keys.Count; i++)
        {
            if(keys[i]._button == ControllerSelector.Instance.CurrentSelection)
            {
                lastSelected = i;
            }
        }
    }

    /// <summary>
    /// Rebuilds the rows for the current tab without switching tabs or touching the selector or
    /// scroll position. The rebind handlers use it so the new binding shows up.
    /// </summary>
    private void ResetView()
    {
        nest.transform.DestroyAllChildren();

        keys.Clear();
        int i = 0;
        if (keyboard)
        {
            titleLabel.text = Language.Get("System_Keyboard");
            CreateCategory(JalririaInputManager.InputCategory.General, ref i);
            CreateCategory(JalririaInputManager.InputCategory.Battle, ref i);
        }
        else
        {
            titleLabel.text = Language.Get("System_Gamepad");
            CreateCategory(JalririaInputManager.InputCategory.Controller, ref i);
        }
    }

    /// <summary>
    /// Asks for confirmation before resetting bindings. Whatever the answer, the screen is then
    /// rebuilt through OnDisable and OnEnable, and OnEnable also switches back to the keyboard tab.
    /// </summary>
    private IEnumerator RestoreDefaultKeybinds()
    {
        Popup.QuestionOptions option = new Popup.QuestionOptions();
        PopupQuestion popup = PopupQuestion.Show(option.Title(Language.Get("System_RestoreDefaults"))
                                        .Message(Language.Get("System_RestoreDefaultKeybindings")));

        yield return StartCoroutine(popup.Result.Wait);
        if (popup.Result.Value.data.yes)
        {
            JalririaInputManager.Instance.ResetKeybindings();
        }
        OnDisable();
        OnEnable();
        _restoredefaults = null;
    }

    public void SelectKey(string action)
    {
        if(bindNewKey == null)
        {
            // Index 0 is the event and index 1 the category, which is passed on as the key
            // argument. For "Up|General", selected becomes "Up" and key becomes "General".
            string key = action.Split('|')[1];
            selected = action.Split('|')[0];
            bindNewKey = BindNewKey(key);
            StartCoroutine(bindNewKey);
        }
    }

    /// <summary>
    /// Captures the new binding for selected. On the keyboard tab, the popup's key-pressed delegate
    /// sends the press to OnAnyKeyPress while the coroutine waits for the popup result. On the
    /// gamepad tab, the input manager is disabled and every InputControlType of the active device
    /// is polled each frame. The first pressed control other than Command goes to
    /// OnControllerKeyPress and the popup is cancelled. Both paths end by clearing bindNewKey and
    /// re-enabling the input manager.
    /// </summary>
    private IEnumerator BindNewKey(string key)
    {
        if(keyboard)
        {
            Popup.OptionsWithCallback option = new Popup.OptionsWithCallback();
            PopupWithQuestion popup = PopupWithQuestion.Show(option.Title(ActionToTranslation(selected))
                                            .Message(Language.Get("System_Rebind_Message") + " " + ActionToTranslation(selected))
                                            .OkButtonText(key)
				                            .DontShowOkButton.SetKeyPressedDelegate(OnAnyKeyPress));
            yield return StartCoroutine(popup.Result.Wait);
        }
        else
        {
            JalririaInputManager.Instance.Disabled = true;
            bool moveon = false;
            List<InControl.InputControlType> inputs = System.Enum.GetValues(typeof(InControl.InputControlType)).Cast<InControl.InputControlType>().ToList<InControl.InputControlType>();
            Popup.OptionsWithCallback option = new Popup.OptionsWithCallback();
            PopupWithQuestion popup = PopupWithQuestion.Show(option.Title(ActionToIcon(selected))
                                            .Message(Language.Get("System_Rebind_Message") + " " + ActionToIcon(selected))
                                            .OkButtonText(key)
                                            .DontShowOkButton);
            yield return null;
            while (!moveon)
            {
                // A non-null result means the popup was closed some other way, which ends the wait
                // without a rebind.
                if (popup.Result.Value.data != null) break;

                foreach(InControl.InputControlType i in inputs)
                {
                    if (InControl.InputManager.ActiveDevice.GetControl(i).WasPressed && i != InControl.InputControlType.Command)
                    {
                        OnControllerKeyPress(i, key);
                        moveon = true;
                        popup.Cancel();
                        break;
                    }
                }

                yield return null;
            }
        }

        bindNewKey = null;
        JalririaInputManager.Instance.Disabled = false;
        yield break;
    }

    /// <summary>
    /// Applies a captured gamepad control to the selected event, passing previous through to
    /// RebindKey, then clears the selection and rebuilds the rows. It does nothing when no event is
    /// selected.
    /// </summary>
    public void OnControllerKeyPress(InControl.InputControlType key, string previous)
    {
        if(string.IsNullOrEmpty(selected))
        {
            return;
        }
        JalririaInputManager.Instance.RebindKey(selected, key, previous);
        selected = null;
        ResetView();
    }

    /// <summary>
    /// Rebinds the selected event to a keyboard key. Key codes whose names contain "joystick" or
    /// "Joystick" and the left mouse button are refused; in that case the selection is dropped and
    /// the rows are rebuilt with no rebind.
    /// </summary>
    public void OnAnyKeyPress(KeyCode key, string previous)
    {
        if(!key.ToString().Contains("joystick") && !key.ToString().Contains("Joystick") && key != KeyCode.Mouse0)
        {
            if(string.IsNullOrEmpty(selected))
            {
                return;
            }
            JalririaInputManager.Instance.RebindKey(selected, key, previous);
            selected = null;
            ResetView();
        }
        else
        {
            selected = null;
            ResetView();
        }
    }

    /// <summary>
    /// The left stick moves the controller selection, first initialising the selector from the
    /// current rows with lastSelected as the start index, and then centres the list on the new
    /// selection. The right stick scrolls the list vertically.
    /// </summary>
    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch(evt)
        {
        case "leftstick":
            if(!ControllerSelector.Instance.Initialized)
            {
                ControllerSelector.Instance.Init(false, true, lastSelected, GetButtons().ToArray());
            }
            ControllerSelector.Instance.Move(movement);
            TweenVertical();
            break;
        case "rightstick":
            Helper.ControllerScroll(scrollView, 0f, movement.y);
            break;
        }
    }

    /// <summary>
    /// Centres only when the selection is a row inside the scroll view and the scroll bar thumb's
    /// collider is enabled. Any other selection leaves the scroll position alone.
    /// </summary>
    private void TweenVertical()
    {
        if (ControllerSelector.Instance.CurrentSelection != null &&
            ControllerSelector.Instance.CurrentSelection.transform.IsChildOf(scrollView.transform) &&
            scrollView.verticalScrollBar.thumb.collider.enabled)
        {
            centerOn.CenterOn(ControllerSelector.Instance.CurrentSelection.transform);
        }
    }

    /// <summary>
    /// Collects each row's button in keys order, so selector indices line up with keys and
    /// lastSelected.
    /// </summary>
    private List<JalririaSimpleButton> GetButtons()
    {
        List<JalririaSimpleButton> newList = new List<JalririaSimpleButton>();

        keys.ForEach(X => newList.Add(X._button));

        return newList;
    }

    /// <summary>
    /// A way to close the current window, but also clean it up
    /// </summary>
    public void Close()
    {
        // Bindings are saved before the screen triggers Back and then Settings on ScreenHelper.
        SaveManager.Instance.SaveKeybinds();
        selected = null;
        ScreenHelper.Instance.Trigger(PanelStates.Back);
        ScreenHelper.Instance.Trigger(PanelStates.Settings);
    }
}
