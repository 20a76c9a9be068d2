// Stand-in for NGUI's UISprite: a widget showing one named sprite of an atlas.
using UnityEngine;

/// <summary>
/// Shows the sprite called spriteName from atlas. Keeps the atlas and name; MakePixelPerfect sizes
/// the widget from the atlas's sprite data.
/// </summary>
public class UISprite : UIBasicSprite
{
	UIAtlas mAtlas;
	string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; MarkAsChanged(); }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; MarkAsChanged(); }
	}

	/// <summary>True when the atlas holds a sprite of that name.</summary>
	public bool isValid { get { return GetAtlasSprite() != null; } }

	/// <summary>The atlas's data for the current sprite, or null.</summary>
	public UISpriteData GetAtlasSprite()
	{
		return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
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
