/*
 * Defeat screen that listens for input while enabled and returns to the background panel when
 * accept or cancel is pressed, showing whichever continue hint fits the controller setting.
 */
using UnityEngine;

public class DefeatScreen : MonoBehaviour, IInputListener, IInputKeyListener {

    public UILabel continueLabel;
    public UILabel controllerLabel;

    void OnEnable()
    {
        // Runs once on enable so the labels match the current controller setting before any change
        // event arrives.
        OnControllerChange();
        JalririaInputManager.RegisterListener(this);
    }

    void OnDisable()
    {
        // Leaving the screen by any route, not only Close, restores the place music.
        MediaLibrary.Instance.PlayMusicFromPlace(true);
        JalririaInputManager.UnregisterListener(this);
    }

    public void OnControllerChange()
    {
        continueLabel.gameObject.SetActive(!MasterManager.Instance.controllerPanels);
        controllerLabel.gameObject.SetActive(MasterManager.Instance.controllerPanels);
    }

    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Accept / Confirm":
            case "Cancel / Close":
                Close();
                MediaLibrary.Instance.PlayTapSound();
                break;
            default:
                break;
        }
    }
    
    public void Close()
    {
		ScreenHelper.Instance.Trigger(PanelStates.Background);
	}
}
