// Stand-in for NGUI's UISprite: a widget showing one named sprite of an atlas.
using UnityEngine;

/// <summary>
/// Shows the sprite called spriteName from atlas. Keeps the atlas and name; MakePixelPerfect sizes
/// the widget from the atlas's sprite data.
/// </summary>
public class UISprite : UIBasicSprite
{
	public UIAtlas atlas { get; set; }

	public string spriteName { get; set; }

	/// <summary>The atlas's data for the current sprite, or null.</summary>
	public UISpriteData GetAtlasSprite()
	{
		return atlas != null ? atlas.GetSprite(spriteName) : null;
	}

	/// <summary>Simple and Filled sprites take the size of their sprite (plus padding).</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UISpriteData sp = GetAtlasSprite();
		if (sp == null) return;
		Type t = type;
		if (t == Type.Simple || t == Type.Filled || !HasBorder(sp)) {
			int w = sp.width + sp.paddingLeft + sp.paddingRight;
			int h = sp.height + sp.paddingTop + sp.paddingBottom;
			if (w > 0 && h > 0) SetDimensions(w, h);
		}
	}

	static bool HasBorder(UISpriteData sp)
	{
		return sp.borderLeft != 0 || sp.borderRight != 0 || sp.borderTop != 0 || sp.borderBottom != 0;
	}
}
