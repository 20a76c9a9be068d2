/*
 * Switches sprites between their atlas and a cached grayscale copy of it. The first MakeGray on an
 * atlas clones it with a copied material using the grayscale shader and records the pair in both
 * directions. Later calls reuse that copy, and Restore maps a copy back to its original. The
 * static dictionaries keep one copy per original atlas for as long as the static fields live.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SpriteGrayscaler {
	
	const string grayscaleShaderName = "Unlit/Premultiplied Colored Cull Back Grayscale";
	
	static Dictionary<UIAtlas, UIAtlas> grayToOrig = new Dictionary<UIAtlas, UIAtlas>();
	static Dictionary<UIAtlas, UIAtlas> origToGray = new Dictionary<UIAtlas, UIAtlas>();	
	
	public static void MakeGray(UISprite sprite)
	{
		UIAtlas atlas = sprite.atlas;
		if (origToGray.ContainsKey(atlas))
		{
			sprite.atlas = origToGray[atlas];
			sprite.CreatePanel();
		}
		else
		{
			// Skipped when the sprite already uses a gray copy, so graying twice does not make a
			// copy of a copy.
			if (!grayToOrig.ContainsKey (atlas))
			{
				var newAtlas = Object.Instantiate(atlas) as UIAtlas;
				
				// The material is copied so the original atlas keeps its shader.
				newAtlas.spriteMaterial = new Material(newAtlas.spriteMaterial);
				newAtlas.spriteMaterial.shader = Shader.Find(grayscaleShaderName);
				
				sprite.atlas = newAtlas;
				sprite.CreatePanel();
				
				origToGray.Add(atlas, newAtlas);
				grayToOrig.Add (newAtlas, atlas);
			}
		}
	}
	
	public static void Restore (UISprite sprite)
	{
		// Sprites whose atlas is not a gray copy are left unchanged.
		if (grayToOrig.ContainsKey(sprite.atlas))
		{
			sprite.atlas = grayToOrig[sprite.atlas];
			sprite.CreatePanel();
		}
	}
	
	public static void SetGrayState( UISprite sprite, bool makeGray, bool includeChildren = false )
	{
		List<UISprite> sprites = new List<UISprite>() {
			sprite
		};
		
		if (includeChildren)
		{
			// GetComponentsInChildren also returns the sprite itself, so it is handled twice. The
			// second call finds the atlas already switched and does nothing.
			sprites.AddRange( sprite.GetComponentsInChildren<UISprite>(true) );
		}
		
		foreach (UISprite s in sprites)
		{
			if(makeGray)
				MakeGray(s);
			else
				Restore(s);
		}
	}
}
