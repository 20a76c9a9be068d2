/*
 * Lets the player choose a screen size, either from the display's own modes or from whole
 * multiples of a 608x342 base shown in a window, turn fullscreen on or off, and confirm each
 * change. Clear and UpdateResolutionList rebuild the button list, and each button passes its list
 * index to SetResolution; showOneToOneRatio decides which list that index refers to. Each
 * confirmed change runs KeepChanges, which shows a popup with a five-second countdown from
 * WaitFor. On refusal or timeout it restores the stored revert index, or toggles the setting back,
 * without asking again. Controller sticks move a ControllerSelector over the buttons or scroll the
 * list.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using Discover.Elements;

public class ResolutionSettingsScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener {
    
	/// <summary>
	/// Public copy of showOneToOneRatio, set together with it by OneToOne and cleared by
	/// FullscreenToggle.
	/// </summary>
	public static bool sOneToOne = false;
    /// <summary>
    /// The size last chosen on this screen, shared statically; a list button shows as selected when
    /// its width and height match this value.
    /// </summary>
    public static Resolution resolution;

	public GameObject nest;
	public ResolutionButton prefab;
	
	public UISprite oneto1;
	public UISprite fullscreen;
	
	public bool showOneToOneRatio = false;
	/// <summary>
	/// The scaled sizes, built once in Awake; index n holds (n+1) times 608x342.
	/// </summary>
	public List<Resolution> reso;
	
	private List<ResolutionButton> resolutions = new List<ResolutionButton>();
    public UIScrollView scrollView;
	
	private int lastResolution = 0;
	private int lastScaledResolution = 0;

    [SerializeField]
    private JalririaSimpleButton _closeButton;

    [SerializeField]
    private GameObject _controllerBg;

    [SerializeField]
    private UICenterOnChild _centerOn;

    /// <summary>
    /// Decides what a refused or timed-out popup undoes in KeepChanges.
    /// </summary>
    private enum QuestionType
    {
        ResolutionChange,
        Fullscreen,
        PixelPerfect
    }

    void Awake()
    {
        reso = new List<Resolution>();
        resolution = Screen.currentResolution;
        // The revert target starts at the mode on screen now; a window of no listed size keeps 0.
        lastResolution = Mathf.Max(0, System.Array.FindIndex(Screen.resolutions, r => r.width == Screen.width && r.height == Screen.height));
        // Multipliers 1 to 6 are kept only if they fit within the last entry of
        // Screen.resolutions. For example, with 1920x1080 last, 608x342, 1216x684 and 1824x1026
        // fit, but 2432x1368 does not, so three scaled sizes remain.
        for (int i = 1; i < 7; ++i)
        {
            Resolution r = new Resolution();
            r.width = 608 * i;
            r.height = 342 * i;
            r.refreshRate = 0;
            if (Screen.resolutions[Screen.resolutions.Length - 1].height >= r.height &&
                Screen.resolutions[Screen.resolutions.Length - 1].width >= r.width)
            {
                reso.Add(r);
            }
        }
    }

    /// <summary>
    /// UpdateCheckboxes clears and rebuilds the list again after the scroll reset, so the list is
    /// built twice on enable.
    /// </summary>
    void OnEnable()
    {
        OnControllerChange();

        Clear();

        UpdateResolutionList();

        scrollView.ResetPosition();

        UpdateCheckboxes();

        JalririaInputManager.RegisterListener(this);
    }

    /// <summary>
    /// Adds one button per size to nest, 25 units apart going down, without clearing old ones;
    /// callers run Clear first. The counter cnt is both the row position and the index handed to
    /// SetResolution.
    /// </summary>
    void UpdateResolutionList()
    {
        int cnt = 0;

        // The flag is only ever set here, never cleared, so a windowed screen that matches a
        // scaled size turns 1:1 mode on; only OneToOne and FullscreenToggle turn it off.
        if (!Screen.fullScreen)
        {
            foreach (Resolution r in reso)
            {
                if (Screen.width == r.width && Screen.height == r.height)
                {
                    showOneToOneRatio = true;
                }
            }
        }

        if (!showOneToOneRatio)
        {
            foreach (Resolution res in Screen.resolutions)
            {
                ResolutionButton newObj = Instantiate(prefab) as ResolutionButton;

                // Display modes are labelled by size, for example "1920x1080"; scaled sizes below
                // are labelled by multiplier.
                newObj._resolution.text = res.width + "x" + res.height;
                
                newObj.transform.parent = nest.transform;
                newObj.transform.localScale = Vector3.one;
                newObj.transform.localPosition = new Vector3(0, -25 * cnt, 0);

                newObj._button.SetClickDelegate("SetResolution", this, cnt);

                if (resolution.width == res.width && resolution.height == res.height)
                {
                    newObj._button.GetComponent<UISprite>().spriteName = "settings_radiobox_on";
                }

                resolutions.Add(newObj);

                cnt++;
            }
        }
        else
        {
            foreach (Resolution res in reso)
            {
                ResolutionButton newObj = Instantiate(prefab) as ResolutionButton;

                // Row 0 reads "x1", row 1 reads "x2", matching the multiplier used in Awake.
                newObj._resolution.text = "x" + (cnt + 1).ToString();

                if (resolution.width == res.width && resolution.height == res.height)
                {
                    newObj._button.GetComponent<UISprite>().spriteName = "settings_radiobox_on";
                }

                newObj.transform.parent = nest.transform;
                newObj.transform.localScale = Vector3.one;
                newObj.transform.localPosition = new Vector3(0, -25 * cnt, 0);

                newObj._button.SetClickDelegate("SetResolution", this, cnt);

                resolutions.Add(newObj);

                cnt++;
            }
        }

        // The left-stick handler builds the selector from the current buttons only when it is not
        // initialized, so the selector is closed after the buttons change.
        ControllerSelector.Instance.Close(false);
    }

    void OnDisable()
    {
        JalririaInputManager.UnregisterListener(this);

        ControllerSelector.Instance.Close(false);
    }

    /// <summary>
    /// Besides setting the two checkbox sprites, this rebuilds the whole button list, so it
    /// refreshes the radio states after any change.
    /// </summary>
    void UpdateCheckboxes()
    {
        if (Screen.fullScreen)
        {
            fullscreen.spriteName = "settings_checkbox_on";
        }
        else
        {
            fullscreen.spriteName = "settings_checkbox_off";
        }

        if (showOneToOneRatio)
        {
            oneto1.spriteName = "settings_checkbox_on";
        }
        else
        {
            oneto1.spriteName = "settings_checkbox_off";
        }

        Clear();
        UpdateResolutionList();
    }

    public void OnControllerChange()
    {
        _centerOn.enabled = false;
        _closeButton.gameObject.SetActive(!MasterManager.Instance.controllerPanels);
        _controllerBg.SetActive(MasterManager.Instance.controllerPanels);
    }

    /// <summary>
    /// Only the two handled events reach the tap sound; any other event returns first.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Cancel / Close":
                Close();
                break;
            case "Accept / Confirm":
                ControllerSelector.Instance.Select(false);
                ControllerSelector.Instance.Close(false);
                break;
            default:
                return;
        }

        MediaLibrary.Instance.PlayTapSound();
    }

    /// <summary>
    /// Passing true also collects inactive buttons under the scroll view.
    /// </summary>
    private List<JalririaSimpleButton> GetButtons()
    {
        List<JalririaSimpleButton> l = new List<JalririaSimpleButton>();
        l.AddRange(scrollView.transform.GetComponentsInChildren<JalririaSimpleButton>(true));
        return l;
    }

    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt)
        {
            case "leftstick":
                if (!ControllerSelector.Instance.Initialized)
                {
                    ControllerSelector.Instance.Init(false, true, 0, GetButtons().ToArray());
                }

                ControllerSelector.Instance.Move(movement);

                // The view only re-centres when the selection lies inside the scroll view and the
                // scrollbar thumb's collider is enabled.
                if (ControllerSelector.Instance.CurrentSelection != null && 
                    ControllerSelector.Instance.CurrentSelection.transform.IsChildOf(scrollView.transform) && 
                    scrollView.verticalScrollBar.thumb.collider.enabled)
                    _centerOn.CenterOn(ControllerSelector.Instance.CurrentSelection.transform);
                break;
            case "rightstick":
                Helper.ControllerScroll(scrollView, 0, movement.y);
                break;
        }
    }
	
	/// <summary>
	/// Destroys every button object and empties the list, so a rebuild starts at row 0.
	/// </summary>
	private void Clear()
	{
		for (int i = 0; i < resolutions.Count; ++i) {
			if (resolutions[i] != null)
			{
				Destroy(resolutions[i].gameObject);
				resolutions[i] = null;
			}
		}
		
		resolutions.Clear();
	}
	
	/// <summary>
	/// Click target for the list buttons, with the row index as the argument; it always asks for
	/// confirmation.
	/// </summary>
	private void SetResolution(int i)
	{
        SetResolutionReal(i, true);
        UpdateCheckboxes();
	}

    /// <summary>
    /// With confirm false, the size is applied without a popup; KeepChanges uses that path to
    /// revert.
    /// </summary>
    private void SetResolutionReal(int i, bool confirm)
    {
        if (!showOneToOneRatio)
        {
            // Here i indexes Screen.resolutions; in the scaled branch it indexes reso, so each list
            // keeps its own revert target.
            UIRoot.list[0].UpdateScale(true);

            resolutions.ForEach(X => X._button.GetComponent<UISprite>().spriteName = "settings_radiobox_off");
            // Leaving 1:1, the buttons are still the shorter scaled list until the refresh below.
            if (i < resolutions.Count)
                resolutions[i]._button.GetComponent<UISprite>().spriteName = "settings_radiobox_on";

            resolution.width = Screen.resolutions[i].width;
            resolution.height = Screen.resolutions[i].height;

            // Display modes keep the current fullscreen state.
            Screen.SetResolution(Screen.resolutions[i].width, Screen.resolutions[i].height, Screen.fullScreen);
        }
        else
        {
            // Scaled sizes are always applied windowed, and the refresh rate is left at 0.
            resolution.width = reso[i].width;
            resolution.height = reso[i].height;
            resolution.refreshRate = 0;

            UIRoot.list[0].UpdateScale(true);

            resolutions.ForEach(X => X._button.GetComponent<UISprite>().spriteName = "settings_radiobox_off");
            resolutions[i]._button.GetComponent<UISprite>().spriteName = "settings_radiobox_on";

            Screen.SetResolution(resolution.width, resolution.height, false);
        }

        if (confirm)
        {
            StartCoroutine(KeepChanges(i, QuestionType.ResolutionChange));
        }

        // Screen.SetResolution takes effect at the end of the frame, so the checkbox and list
        // refresh is delayed until the new Screen values can be read.
        Invoke("UpdateCheckboxes", 0.1f);
    }

    private IEnumerator _popuptimeout;
    /// <summary>
    /// Counts down on the popup each frame and, once timeout seconds pass unanswered, answers it
    /// with no, which makes KeepChanges revert.
    /// </summary>
    private IEnumerator WaitFor(float timeout, PopupQuestion popup)
    {
        Helper.PauseGame(false);
        float timer = 0f;
        // The suffix is built on the saved text each frame, so it does not pile up; "0" formatting
        // rounds the remaining time, so 4.6 shows as 5.
        string originaltext = popup._textLabel.text;
        while (timer < timeout)
        {
            popup._textLabel.text = originaltext + "(Timeout in: " + (timeout - timer).ToString("0") +")";
            timer += Time.deltaTime;
            yield return null;
        }
        
        popup.ButtonPressed(false);
    }

    /// <summary>
    /// i is the applied index and only matters for ResolutionChange. The countdown runs next to the
    /// wait for the answer and is stopped once an answer arrives, so a manual answer is not
    /// followed by a second, timed one.
    /// </summary>
    private IEnumerator KeepChanges(int i, QuestionType type)
    {
        Popup.QuestionOptions o = new Popup.QuestionOptions();
        PopupQuestion p = PopupQuestion.Show(o.Title("Keep changes?").Message("Do you want to keep current resolution?"));

        _popuptimeout = WaitFor(5f, p);
        StartCoroutine(_popuptimeout);

        yield return StartCoroutine(p.Result.Wait);

        StopCoroutine(_popuptimeout);

        _popuptimeout = null;

        if (p.Result.Value.data.yes)
        {
            // lastResolution moves only on a kept resolution change; it is the revert target for
            // later refusals and for leaving 1:1 mode. A kept scaled size is the revert target
            // within 1:1 mode.
            if (type == QuestionType.ResolutionChange && showOneToOneRatio)
                lastScaledResolution = i;
            else if (type == QuestionType.ResolutionChange)
                lastResolution = i;
        }
        else
        {
            // Each revert passes confirm false, so undoing a change never opens another popup.
            if (type == QuestionType.ResolutionChange)
                SetResolutionReal(showOneToOneRatio ? lastScaledResolution : lastResolution, false);
            else if (type == QuestionType.Fullscreen)
                FullscreenToggle(false);
            else if (type == QuestionType.PixelPerfect)
                OneToOne(false);
        }

        Invoke("UpdateCheckboxes", 0.1f);
    }
	
	/// <summary>
	/// Triggering Back and then Settings leads from this screen to the settings panel.
	/// </summary>
	public void Close()
	{
		Clear();
		
        ScreenHelper.Instance.Trigger(PanelStates.Back);
        ScreenHelper.Instance.Trigger(PanelStates.Settings);
	}
	
	/// <summary>
	/// Any fullscreen toggle leaves 1:1 mode. The index 0 passed to KeepChanges is unused for this
	/// type.
	/// </summary>
	public void FullscreenToggle(bool confirm = true)
	{
		Screen.fullScreen = !Screen.fullScreen;
		
		sOneToOne = false;
		showOneToOneRatio = false;
        
        if (confirm)
        {
            StartCoroutine(KeepChanges(0, QuestionType.Fullscreen));
        }

        Invoke("UpdateCheckboxes", 0.1f);
    }
	
	/// <summary>
	/// Called with false from KeepChanges to undo a refused toggle, which flips the mode back.
	/// </summary>
	public void OneToOne(bool confirm = true)
	{
		showOneToOneRatio = !showOneToOneRatio;
        sOneToOne = showOneToOneRatio;

        if( !showOneToOneRatio )
        {
            // The flag is already false here, so SetResolutionReal takes its display-mode branch
            // with lastResolution as an index into Screen.resolutions.
            SetResolutionReal(lastResolution, false);

            UIRoot.list[0].UpdateScale(true);
        }
        
        // Entering 1:1 mode always starts at the x1 size, 608x342, in a window, and makes it the
        // scaled revert target. resolutions must be non-empty here.
        if (showOneToOneRatio)
        {
            resolution.width = reso[0].width;
            resolution.height = reso[0].height;
            resolution.refreshRate = 0;

            lastScaledResolution = 0;
            resolutions[0]._button.GetComponent<UISprite>().spriteName = "settings_radiobox_on";

            Screen.SetResolution(resolution.width, resolution.height, false);
        }

        if (confirm)
        {
            StartCoroutine(KeepChanges(0, QuestionType.PixelPerfect));
        }

        Invoke("UpdateCheckboxes", 0.1f);
    }
}
