/*
 * Title bar button for the debug canvas. OnAwake hooks the click, Init sets the label, a target
 * object and a callback, and a click hands that object to the callback if one is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class JalririaDebugTitleButton : JalririaDebugUIElement
{
	[SerializeField]
	private Text label;

	[SerializeField]
	private Button button;

	private GameObject activate;
	private KyyDebugCanvas.TitleItemPressed del;

	protected override void OnAwake()
	{
		button.onClick.AddListener(ButtonPressed);
		base.OnAwake();
	}

	public void Init(string text, GameObject activate, KyyDebugCanvas.TitleItemPressed del)
	{
		label.text = text;
		this.activate = activate;
		this.del = del;
	}

	public void ButtonPressed()
	{
		if(del != null)
			del(activate);
	}
}
