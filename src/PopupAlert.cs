/*
 * Shows a one-button alert popup. Show loads the normal or larger prefab, parents it under
 * ScreenHelper and fills labels, the OK button and either an item sprite or the alert icon. It
 * picks the controller or button background from MasterManager.
 */
using UnityEngine;

public class PopupAlert : Popup
{
    public UILabel _textLabel;
    public UILabel _titleLabel;
    public UISprite _alertSprite;
    public UISprite _itemSprite;
    public GameObject _buttonOk;
    public UILabel _buttonOkText;
    public UILabel _buttonOkTextController;

    public GameObject controllerBG;
    public GameObject buttonsBG;

    public static PopupAlert Show (PopupAlert.Options options)
    {
        // Callers must pass an AlertOptions: the as cast gives null for any other type, and
        // Initialize reads its fields.
        var b = options as PopupAlert.AlertOptions;
        GameObject obj = null;
        if(options.resizeWindows) {
        	obj = (GameObject)Instantiate(Resources.Load("Panel-AlertLarger"), Vector3.zero, Quaternion.identity);
        }
        else {
        	obj = (GameObject)Instantiate(Resources.Load("Panel-Alert"), Vector3.zero, Quaternion.identity);
        }
        obj.transform.SetParentKeepingLocalScale(ScreenHelper.Instance.transform);
        var comp = obj.GetComponent<PopupAlert>();
        comp.Initialize(b);
        return comp;
    }

    protected void Initialize (AlertOptions options)
    {
        base.Initialize(options);

        _titleLabel.text = options.title;
        _textLabel.text = options.message;
        // An empty or null text falls back to the localized "Alert_Ok" entry.
        var okText = string.IsNullOrEmpty(options.okButtonText) ? Language.Get("Alert_Ok") : options.okButtonText;
        _buttonOkText.text = okText;
        _buttonOkTextController.text = "[icon_gamepad_a] " + okText;

        NGUITools.SetActive(_buttonOkTextController.gameObject, options.okButton);

        NGUITools.SetActive(_buttonOk.gameObject, options.okButton);
        OnControllerChange();

        // An item sprite name shows that item and hides the generic alert sprite; without one it
        // is the reverse.
        var hasSpriteName = !string.IsNullOrEmpty(options.itemSpriteName);

        _itemSprite.spriteName = options.itemSpriteName;
        _itemSprite.enabled = hasSpriteName;
        _alertSprite.enabled = !hasSpriteName;
    }

    public override void OnControllerChange() {
        controllerBG.SetActive(MasterManager.Instance.controllerPanels);
        buttonsBG.SetActive(!MasterManager.Instance.controllerPanels);
    }
}
