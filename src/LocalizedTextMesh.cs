using UnityEngine;

/// <summary>
/// LocalizedTextMesh is a simple class that will look in the language dictionary for a key, and set the 
/// text of the TextMesh to the value of the key in the language dictionary.
/// 
/// To use, attach the LocalizedTextMesh to any game object with a TextMesh component. In the Key Value box, 
/// enter in the Key that you wish to use.
/// 
/// Example Keys: 'ui.menu.play', 'ui.shop.currency'
/// </summary>
[RequireComponent (typeof (TextMesh))]
public class LocalizedTextMesh : MonoBehaviour {

	public string keyValue;

	public LocalizedTextMesh() {
	}

	/// <summary>
	/// Runs in Awake, so the key must already be set in the inspector when the object wakes; the
	/// text is replaced before the first frame.
	/// </summary>
	public void Awake() {
		LocalizeTextMesh(keyValue);
	}

	/// <summary>
	/// A null key only logs an error and leaves the current text as it is.
	/// </summary>
	public void LocalizeTextMesh(string keyValue) {
		if (keyValue == null) {
			Debug.LogError ("Please set the KeyValue that should be used for this TextMesh (" + this.name + ")");
			return;
		}
		TextMesh text = this.gameObject.GetComponent<TextMesh>();
		text.text = Language.Get (keyValue);
	}
}
