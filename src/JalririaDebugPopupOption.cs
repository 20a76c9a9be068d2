/*
 * One button in a debug popup. Setup sets its label and its payload, and rewires its click to
 * report back to the owning popup, which reads the payload through GetData.
 */
using UnityEngine;
using UnityEngine.UI;

public class JalririaDebugPopupOption : JalririaDebugUIElement
{
	[SerializeField]
	private Text label;

	private object data;
	private JalririaDebugPopup parent;

	public void Setup(JalririaDebugPopup parent, string text, object data = null)
	{
		label.text = text;
		this.data = data;
		this.parent = parent;
		var b = GetComponent<Button>();
		b.onClick.RemoveAllListeners();
		b.onClick.AddListener(OnClicked);
	}

	public object GetData() { return data; }

	private bool pressed = false;
	public void OnClicked()
	{
		if (pressed)
			return;
		parent.PopupOptionPressed(gameObject);
	}

}
