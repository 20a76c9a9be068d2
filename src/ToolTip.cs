/*
 * Sizes a tooltip box around a title and text, then shows it once MasterManager's toolTipDelay has
 * passed in real time. The static methods reach the tooltip owned by MouseCursor's instance.
 */
using UnityEngine;
using KoPP;

public class ToolTip : MonoBehaviour
{
	public UISprite _bg;
	public UILabel _title;
	public UILabel _text;
	
	private float _initTime;
	private bool _initialized;

	private void Initialize(string title, string text) {
		_text.width = 180;
		_text.text = string.Empty;
		if(!string.IsNullOrEmpty(title)) {
			_text.text = "\n";		// NGUI has a charbuffer cleanup issue (setting the text to an empty string but the protected charbuffer needs to be cleared). Just use line breaks
		}
		_title.text = title;		
		_text.text += text;
		
		_text.UpdateNGUIText();

		Vector2 textDimensions = _text.printedSize;
		// Text narrower than the 180 limit shrinks to its printed width plus 1. For example, 120
		// gives 121, and the background gets 16 more: 137.
		if(textDimensions.x < 181)
			_text.width = (int)_text.printedSize.x + 1;
		_bg.width = _text.width + 16;
		_bg.height = _text.height + 16;
		
		_initTime = Time.realtimeSinceStartup;
		_initialized = true;
	}
	
	public void MakeVisible(bool state) {
		 _bg.gameObject.SetActive(state);
		_initialized = false;
	}
	
	// UNITY MESSAGES
	void Update () {
		if(!_initialized)
			return;
		// Showing clears _initialized, so the delay check fires once per Initialize.
		if(_initTime + MasterManager.Instance.toolTipDelay < Time.realtimeSinceStartup) {
			MakeVisible(true);
		}
	}

	public static void ShowToolTip(string title, string text) {
        // Nothing is shown while ControllerSelector is initialized or tooltips are off.
        if (ControllerSelector.Instance.Initialized || !MasterManager.Instance.showToolTips)
			return;
		MouseCursor.Instance.toolTip.Initialize(title, text);
	}
	
	public static void HideToolTip() {
		if(MouseCursor.Instance != null && MouseCursor.Instance.toolTip != null) {
			MouseCursor.Instance.toolTip.MakeVisible(false);
		}
	}
}
