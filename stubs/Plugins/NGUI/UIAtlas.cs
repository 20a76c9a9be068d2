// Stand-in for NGUI's UIAtlas: a named set of sprites sharing one material.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of sprites (by name) in one texture, drawn with spriteMaterial. Nothing is drawn; the list
/// gives sprite sizes for MakePixelPerfect.
/// </summary>
public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;

	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public Texture texture { get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; } }

	/// <summary>The sprite called name, or null.</summary>
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name) || spriteList == null) return null;
		foreach (UISpriteData sprite in spriteList)
			if (sprite != null && sprite.name == name) return sprite;
		return null;
	}

	/// <summary>Tells the sprites using this atlas to draw again; nothing is drawn, so nothing to do.</summary>
	public void MarkAsChanged() { }
}
