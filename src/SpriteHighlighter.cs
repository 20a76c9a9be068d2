/*
 * Offers two kinds of highlight. RealHighlight and Restore swap a sprite's atlas to a cached copy
 * whose material uses hlShader with _isBending set to 1, in the same way as the grayscale swap.
 * Highlight, TweenOut and ClearTweens instead darken widget colors or bring them back through
 * GetHighlightColor. All members are static, so no component instance holds state.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteHighlighter : MonoBehaviour
{
	
	const string hlShader = "Unlit/Premultiplied Colored";
	const float hlAmount = 0.1f;
	static Dictionary<UIAtlas, UIAtlas> hlToOrig = new Dictionary<UIAtlas, UIAtlas>();
	static Dictionary<UIAtlas, UIAtlas> origToHl = new Dictionary<UIAtlas, UIAtlas>();
	
	
	public static void RealHighlight(UISprite sprite)
	{
		if (sprite.atlas == null) return;
		UIAtlas atlas = sprite.atlas;
		if (origToHl.ContainsKey(atlas))
		{
			sprite.atlas = origToHl[atlas];
			sprite.CreatePanel();
		}
		else
		{
			if (!hlToOrig.ContainsKey (atlas))
			{
				var newAtlas = Object.Instantiate(atlas) as UIAtlas;
				
				newAtlas.spriteMaterial = new Material(newAtlas.spriteMaterial);
				newAtlas.spriteMaterial.shader = Shader.Find(hlShader);
				sprite.atlas = newAtlas;
				// Set on the copied material only, so the original atlas is not affected.
				sprite.atlas.spriteMaterial.SetFloat("_isBending", 1);
				sprite.CreatePanel();
				origToHl.Add(atlas, newAtlas);
				hlToOrig.Add (newAtlas, atlas);
			}
		}
	}
	
	public static void Restore(UISprite sprite)
	{
		
		if (sprite.atlas == null) return;
		if (hlToOrig.ContainsKey(sprite.atlas))
		{
			sprite.atlas = hlToOrig[sprite.atlas];
			sprite.CreatePanel();
		}
	}
	
	public static void SetHighlightState( GameObject go, bool highlight, bool includeChildren = false )
	{
	}

	public static void TweenOut(List<Transform> transforms, EventDelegate endDelegate)
	{
		foreach (Transform transform in transforms)
		{
			var widget	=transform.GetComponent<UIWidget>();
			if (widget != null)
			{
				// Each widget gets its own 0.5 s tween to its un-highlighted color, and
				// endDelegate is added to each one, so it can fire once per widget.
				TweenColor tween =TweenColor.Begin(widget.gameObject, 0.5f, GetHighlightColor(false, widget));
				tween.AddOnFinished(endDelegate);
			}
		}
	}
	public static void Highlight(List<Transform> transforms, bool highlight)
	{
		
		foreach (Transform transform in transforms)
		{
			if (transform != null)
			{
				var widget	=transform.GetComponent<UIWidget>();
				if (widget != null)
				{
					widget.color =GetHighlightColor(highlight, widget);
				}
			}
		}
				
	}

	static Color GetHighlightColor(bool toHl, UIWidget widget)
	{
		Color color =widget.color;
		// With alpha 1 the factor is 0.9 (0.8 for a label); with alpha 0.5 it is 0.8 (0.6 for a
		// label). Highlighting multiplies RGB by it and un-highlighting divides, so r 0.5 goes to
		// 0.45 and back to 0.5 while alpha is unchanged.
		float factor = 1-(1f/color.a) * hlAmount;
		if (widget is UILabel)
			factor -= (1-factor);
		
		return toHl ? new Color(color.r * factor, color.g * factor, color.b * factor, color.a):
					 new Color(color.r / factor, color.g / factor, color.b / factor, color.a);
	}

	public static void ClearTweens(List<Transform> transforms)
	{
		foreach (Transform transform in transforms)
		{
			var tween =transform.GetComponent<TweenColor>();
			if (tween !=null)
			{
				// Jumps to the tween's end value before disabling it, so the widget keeps the
				// tween's target color.
				tween.Sample(1, true);
				tween.enabled	=false;
			}
		}
	}
}
