/*
 * Shows a two-button yes/no popup whose answer reaches callers through Popup's delegate and async
 * result. Show picks a prefab by resizeWindows, parents it under ScreenHelper and fills titles,
 * message and both button labels, with localized defaults. It hides unwanted buttons and centres
 * the one left.
 */
using JalririaGames;
using UnityEngine;

public class PopupQuestion : Popup {
    public UILabel _titleLabel;
    public UILabel _subtitleLabel;
    public UILabel _textLabel;
    public GameObject _buttonOk;
    public UILabel _buttonOkText;
    public UILabel _buttonOkTextController;
    public GameObject _buttonCancel;
    public UILabel _buttonCancelText;
    public UILabel _buttonCancelTextController;

    public GameObject controllerBG;
    public GameObject buttonsBG;

    public bool _reziseWindows;

    public static PopupQuestion Show (Popup.Options options) {

        // option must be a QuestionOptions, or the cast gives null before resizeWindows is read.
        var option = options as PopupQuestion.QuestionOptions;
        GameObject obj = null;
        if(option.resizeWindows) {
            obj = (GameObject)Instantiate(Resources.Load("Panel-AndroidConflict"), Vector3.zero, Quaternion.identity);
        }
        else {
            obj = (GameObject)Instantiate(Resources.Load("Panel-Question"), Vector3.zero, Quaternion.identity);
        }
        obj.transform.SetParentKeepingLocalScale(ScreenHelper.Instance.transform);
        var comp = obj.GetComponent<PopupQuestion>();
        comp.Initialize(option);
        return comp;
    }

    public override void OnControllerChange() {
        controllerBG.SetActive(MasterManager.Instance.controllerPanels);
        buttonsBG.SetActive(!MasterManager.Instance.controllerPanels);
    }

    protected void Initialize (QuestionOptions option) {
        base.Initialize(option);

        _titleLabel.text = option.title;
        _textLabel.text = option.message;
        _subtitleLabel.text = option.subtitle;
        // Empty or null texts fall back to the localized "Question_Yes" and "Question_No" entries.
        var okText = string.IsNullOrEmpty(option.okButtonText) ? Language.Get("Question_Yes") : option.okButtonText;
        var cancelText = string.IsNullOrEmpty(option.cancelButtonText) ? Language.Get("Question_No") : option.cancelButtonText;
        _buttonOkText.text = okText;
        _buttonCancelText.text = cancelText;
        _buttonOkTextController.text = "[icon_gamepad_a] " + okText;
        _buttonCancelTextController.text = "[icon_gamepad_b] " + cancelText;
        NGUITools.SetActive(_buttonOkTextController.gameObject, option.okButton);
        NGUITools.SetActive(_buttonCancelTextController.gameObject, option.cancelButton);

        NGUITools.SetActive(_buttonOk.gameObject, option.okButton);
        NGUITools.SetActive(_buttonCancel.gameObject, option.cancelButton);
        OnControllerChange();

        // With one button hidden, the other is moved to local x 0 to sit centred.
        if(!option.cancelButton)
            _buttonOk.transform.SetLocalX(0);
        if(!option.okButton)
            _buttonCancel.transform.SetLocalX(0);

        // Runs after OnControllerChange, so large panels end with both backgrounds hidden.
        if(option.resizeWindows) {
            controllerBG.SetActive(false);
            buttonsBG.SetActive(false);
        }
        _reziseWindows = option.resizeWindows;
    }

}
