/*
 * Creates and drives a key-press alert popup. Show instantiates the prefab under the screen helper
 * and hands it the options. Initialize fills in the texts, chooses between the item sprite and the
 * alert sprite, and stores the any-key callback. Key input either cancels the popup or passes the
 * pressed key to that callback before confirming.
 */
using System;
using UnityEngine;

public class PopupWithQuestion : Popup, IInputListener, IAnyKeyListener
{
	Action<KeyCode,string> anykeyDelegate;

	public UILabel _textLabel;
	public UILabel _titleLabel;
	public UISprite _alertSprite;
	public UISprite _itemSprite;
	public GameObject _buttonOk;
	public UILabel _buttonOkText;
	public GameObject controllerBG, buttonsBG;

	public static PopupWithQuestion Show(Options options)
	{
		OptionsWithCallback optionsWithCallback = options as OptionsWithCallback;

		GameObject go = (GameObject) Instantiate(Resources.Load("Panel-AlertKeyPress"), Vector3.zero, Quaternion.identity);
		go.transform.SetParentKeepingLocalScale(ScreenHelper.Instance.transform);

		var popup = go.GetComponent<PopupWithQuestion>();
		popup.Initialize(optionsWithCallback);

		return popup;
	}

	protected void Initialize(OptionsWithCallback options)
	{
		base.Initialize(options);

		_titleLabel.text = options.title;
		_textLabel.text = options.message;

		// An empty or missing button text falls back to the localized default.
		string buttonText = !string.IsNullOrEmpty(options.okButtonText) ? options.okButtonText : Language.Get("Alert_Ok");

		_buttonOkText.text = buttonText;

		NGUITools.SetActive(_buttonOk.gameObject, options.okButton);
		NGUITools.SetActive(_buttonOkText.gameObject, options.okButton);

		// An item sprite name replaces the alert icon; with no name, the alert icon shows instead.
		bool hasItem = !string.IsNullOrEmpty(options.itemSpriteName);
		_itemSprite.spriteName = options.itemSpriteName;
		_itemSprite.enabled = hasItem;
		_alertSprite.enabled = !hasItem;

		anykeyDelegate = options.keypressedDelegate;

		OnControllerChange();
	}
	
	/// <summary>
	/// The controller background shows only when controller panels are on and the OK label is
	/// active. The buttons background shows only when controller panels are off.
	/// </summary>
	public override void OnControllerChange()
	{
		controllerBG.SetActive(MasterManager.Instance.controllerPanels && _buttonOkText.gameObject.activeSelf);
		buttonsBG.SetActive(!MasterManager.Instance.controllerPanels);
	}

	/// <summary>
	/// Only the cancel event is handled, and only it plays the tap sound; every other event returns
	/// before the sound.
	/// </summary>
	public override void OnKeyPress(string evt, bool isPressed)
	{
		switch (evt)
		{
			case "Cancel / Close": ButtonPressed(false); break;
			default: return;
		}
		
		MediaLibrary.Instance.PlayTapSound();
	}

	/// <summary>
	/// Without a stored callback, any-key presses are ignored. With one, the callback gets the key
	/// and the OK button text before the popup confirms.
	/// </summary>
	public void OnAnyKeyPress(KeyCode keycode)
	{
		if (anykeyDelegate != null)
		{
			anykeyDelegate(keycode, _buttonOkText.text);
			
			ButtonPressed(true);
		}
	}
}
