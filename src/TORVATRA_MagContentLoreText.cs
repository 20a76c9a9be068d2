/*
 * Shows one lore paragraph whose height follows its label. A leading [title] marker switches it to
 * the title font in black.
 */
using UnityEngine;

public class TORVATRA_MagContentLoreText : MonoBehaviour {
	public UIWidget contentArea;
	public UILabel label;
	public UIFont titleFont;
	public UIFont normalFont;
	
	public void Update()
	{
		int cHeight = label.height + 10;
		
		if (contentArea.isAnchoredVertically)
			contentArea.bottomAnchor.absolute = contentArea.topAnchor.absolute - cHeight;
		else
			contentArea.height = cHeight;
	}
	
	public void SetText(string text)
	{
		if (text.StartsWith("[title]")) {
			// Drops the seven characters of the [title] marker.
			text = text.Substring(7);
			IsTitle = true;
		} else {
			IsTitle = false;
		}
		
		label.text = text;
	}
	
	private bool IsTitle {
		get { return label.bitmapFont == titleFont; }
		set
		{
			// Title mode also forces black text; switching back to normal restores the font but
			// keeps the current color.
			label.bitmapFont = value ? titleFont : normalFont;
			if (value)
				label.color = Color.black;
		}
	}
}
