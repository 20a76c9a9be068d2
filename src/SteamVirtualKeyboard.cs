/*
 * Opens Steam's gamepad text overlay when clicked, prefilled with textField's current value, and
 * copies the submitted text back into textField. OnClick registers the dismissal callback only
 * after the overlay is actually shown. The callback reads the entered text when the overlay was
 * submitted, then unregisters itself and clears the field, so each click starts with a fresh
 * registration.
 */
using UnityEngine;
using Steamworks;

public class SteamVirtualKeyboard : MonoBehaviour {
	public UIInput textField;
	protected Callback<GamepadTextInputDismissed_t> m_OnGamepadTextSubmitted;

	private void OnEnable() {
	}
	
	public void OnClick () {
		if(SteamManager.Initialized) {
			Debug.Log("About to open virtual keyboard");
			EGamepadTextInputMode inputMode = EGamepadTextInputMode.k_EGamepadTextInputModeNormal;
			EGamepadTextInputLineMode inputLineMode = EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine;

			// The overlay accepts at most 100 characters; a false return means it was not shown,
			// and then no callback is registered.
			bool shown = SteamUtils.ShowGamepadTextInput(inputMode, inputLineMode, "Enter code", 100, textField.value);

			if(shown) {
				Debug.Log("Virtual keyboard is opening");
				m_OnGamepadTextSubmitted = Callback<GamepadTextInputDismissed_t>.Create (OnGamepadTextSubmitted);
			}
		}
	}

	private void OnGamepadTextSubmitted(GamepadTextInputDismissed_t pCallback) {
		Debug.Log("OnGamepadTextSubmitted()");
		if(pCallback.m_bSubmitted) {
			Debug.Log("pCallback.m_bSubmitted");
			uint strLen = SteamUtils.GetEnteredGamepadTextLength();

			string text;
			// The buffer size is the reported length plus one, leaving room for the terminating
			// null character.
			if(SteamUtils.GetEnteredGamepadTextInput(out text, strLen + 1)) {
				Debug.Log("SteamUtils.GetEnteredGamepadTextInput returns true");
				Debug.Log(string.Format("Received \"{0}\" of length {1}",text,strLen));
			
				textField.value = text;
			}
		}

		// This runs whether the text was submitted or cancelled, so a dismissed keyboard also
		// drops the callback.
		m_OnGamepadTextSubmitted.Unregister ();
		m_OnGamepadTextSubmitted = null;
	}
}
