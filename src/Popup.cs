/*
 * Base for modal popups, built from a chained Options object. Initialize shows the darkener and
 * background button and switches the screen to the Popup panel state. It then creates an
 * AsyncOperation that a coroutine can wait on through WaitAsync or Result. Answers come from
 * buttons, background clicks or the accept and cancel key events, and all of them go through
 * ButtonPressed. ButtonPressed destroys the popup if asked, restores the panel state, completes
 * the async result and calls the caller's delegate.
 */
using System;
using System.Collections.Generic;
using JalririaGames;
using System.Collections;
using UnityEngine;

public abstract class Popup : JalririaBehaviour, IInputListener, IInputKeyListener {

    private Options _options;

    public GameObject _buttonBg;    //Setting a large invisble collider on the background to allow "click to close" behaviour
    public GameObject _darkener;

    /// <summary>
    /// Bridges a yes/no answer into asyncOp; set together with it in ShowAsync.
    /// </summary>
    private System.Action<bool> responseDelegate = null;
    private AsyncOperation<PopupResult> asyncOp = null;

    /// <summary>
    /// Options are stored first, because ButtonPressed and OnKeyPress read them later.
    /// </summary>
    protected void Initialize (Options options)
    {
        _options = options;

        NGUITools.SetActive(_buttonBg, options.bgButton);
        ScreenHelper.Instance.Trigger(PanelStates.Popup);
        NGUITools.SetActive(_darkener, options.bgDarken);
        ShowAsync();
    }

    protected void ShowAsync()
    {
        MakeVisible();
        
        // Each call replaces the pending result. The delegate wraps the bool in a PopupResult,
        // which marks the operation done.
        asyncOp = new AsyncOperation<PopupResult>();
        responseDelegate = delegate(bool result) {
            var r = new PopupResult();
            r.yes = result;
            asyncOp.ResultCallback(r);
        };
    }
    // Use this to yield on the popup exclusively.  You can even disable master input, and it will still respond.
    public IEnumerator WaitAsync()
    {
        // The earlier input state is restored after the answer arrives.
        var inputBefore = GameManager.InputEnabled;
        GameManager.EnableInput(true);
        // Wait, not Execute, is used because no Operation is set here.
        yield return StartCoroutine(this.Result.Wait);
        GameManager.EnableInput(inputBefore);
    }

    /// <summary>
    /// Null until Initialize or ShowAsync has run.
    /// </summary>
    public AsyncOperation<PopupResult> Result 
    {
        get
        {
            return asyncOp;
        }
    }


    // back button calls this
	public void Cancel () {
		ButtonPressed(false);
	}

    private void MakeVisible () {
        NGUITools.SetActive(this.gameObject, true);
    }

    // back button / "no" / "ok"
    public virtual void ButtonPressed (bool ok) {
        // Unity defers Destroy to the end of the frame, so the steps below still run. The panel
        // state is popped only if it is still Popup.
        if (_options.destroySelf)
		    Destroy(this.gameObject);
        if(ScreenHelper.Instance.CurrentPanelState == PanelStates.Popup)
		    ScreenHelper.Instance.Trigger(PanelStates.Back);

		if (responseDelegate != null)
			responseDelegate(ok);

        if (_options.responseDelegate != null)
            _options.responseDelegate(ok);
	}

    void OnEnable() {
        JalririaInputManager.RegisterListener(this);
    }

    void OnDisable() {
        JalririaInputManager.UnregisterListener(this);
    }

    public virtual void OnControllerChange() {
    }

    /// <summary>
    /// With resizeWindows set, keys do not answer the popup, but every key event plays the tap
    /// sound. Otherwise only the two handled events play it.
    /// </summary>
    public virtual void OnKeyPress(string evt, bool isPressed) {
        if (!_options.resizeWindows) {
            switch (evt) {
                case "Accept / Confirm":
                    ButtonPressed(true);
                    break;
                case "Cancel / Close":
                    ButtonPressed(false);
                    break;
                default:
                    return;
            }
        }
        MediaLibrary.Instance.PlayTapSound();
    }

    /// <summary>
    /// Only popups that accept background clicks treat one as a "no".
    /// </summary>
    public virtual void BackgroundPressed()
    {
        if (_options.bgButton)
            this.ButtonPressed(false);
    }

    public class PopupResult
    {
        public bool yes = false;
    }

    /// <summary>
    /// Each setter returns this, so calls chain.
    /// </summary>
    public class OptionsWithCallback : Options {
        public string title = null;
        public string message = null;
        public string itemSpriteName = null;
        public string okButtonText = null;
        public bool okButton = true;
        public System.Action<KeyCode, string> keypressedDelegate = null;
        public OptionsWithCallback() : base()
        {
            
        }

        public OptionsWithCallback SetKeyPressedDelegate (System.Action<KeyCode, string> del)
        {
            keypressedDelegate = del;
            return this;
        }

        public OptionsWithCallback Title (string title)
        {
            this.title = title;
            return this;
        }

        public OptionsWithCallback Message (string msg)
        {
            this.message = msg;
            return this;
        }

        /// <summary>
        /// A getter with a side effect: reading it turns the OK button off.
        /// </summary>
        public OptionsWithCallback DontShowOkButton
        {
            get
            {
                okButton = false;
                return this;
            }
        }

        public OptionsWithCallback OkButtonText(string text)
        {
            this.okButtonText = text;
            return this;
        }

        public OptionsWithCallback ItemSpriteName(string sName)
        {
            itemSpriteName = sName;
            return this;
        }
    }

    public class AlertOptions: Options {
        public string title = null;
        public string message = null;
        public string itemSpriteName = null;
        public string okButtonText = null;
        public bool okButton = true;

        public AlertOptions() {

        }

        public AlertOptions Title (string title) {
            this.title = title;
            return this;
        }

        public AlertOptions Message (string msg) {
            this.message = msg;
            return this;
        }

        public AlertOptions DontShowOkButton
        {
            get
            {
                okButton = false;
                return this;
            }
        }

        public AlertOptions OkButtonText(string text) {
            this.okButtonText = text;
            return this;
        }

        public AlertOptions ItemSpriteName(string sName) {
            itemSpriteName = sName;
            return this;
		}
    }

    public class QuestionOptions: Options {
        public string title = null;
        public string subtitle = null;
        public string message = null;
        public string spriteName = null;
        public string okButtonText = null;
        public string cancelButtonText = null;
        public bool okButton = true;
        public bool cancelButton = true;

        public QuestionOptions (): base() {

        }

        public QuestionOptions Title (string title) {
            this.title = title;
            return this;
        }

        public QuestionOptions Subtitle (string subtitle) {
            this.subtitle = subtitle;
            return this;
        }

        public QuestionOptions Message (string msg) {
            this.message = msg;
            return this;
        }

        public QuestionOptions DontShowOkButton
        {
            get
            {
                okButton = false;
                return this;
            }
        }

        public QuestionOptions OkButtonText(string text) {
            this.okButtonText = text;
            return this;
        }

        public QuestionOptions DontShowCancelButton
        {
            get
            {
                cancelButton = false;
                return this;
            }
        }

        /// <summary>
        /// Also turns the cancel button back on, overriding an earlier DontShowCancelButton.
        /// </summary>
        public QuestionOptions CancelButtonText(string text)
        {
            cancelButton = true;
            this.cancelButtonText = text;
            return this;
        }

    }

    /// <summary>
    /// By default a background click answers no, the screen is darkened and the popup destroys
    /// itself. These builders return Options, so subtype setters must come before them in a chain.
    /// </summary>
    public class Options {
        public bool bgButton = true;
        public bool bgDarken = true;
        public bool destroySelf = true;
        public bool anyKeydown = false;
        public bool resizeWindows = false;
        public System.Action<bool> responseDelegate = null;

        public Options() {
        }

        public Options ManualDestruction () {
            this.destroySelf = false;
            return this;
        }

        public Options DontAcceptBackgroundClicks () {
            this.bgButton = false;
            return this;
        }

        public Options SetDelegate (System.Action<bool> del) {
            this.responseDelegate = del;
            return this;
        }

        public Options DontDarkenBackground()
        {
            this.bgDarken = false;
            return this;
        }

        /// <summary>
        /// Reading it selects the larger prefab in Show and stops keys from answering in
        /// OnKeyPress.
        /// </summary>
        public Options LargePanel
        {
            get
            {
                this.resizeWindows = true;
                return this;
            }
        }
    }

}
