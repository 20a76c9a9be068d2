// Stand-in for NGUI's UITexture: a widget showing a whole texture.
using UnityEngine;

/// <summary>
/// Shows mainTexture (the part given by uvRect). Keeps the texture; MakePixelPerfect takes its size.
/// </summary>
public class UITexture : UIBasicSprite
{
	public Texture mainTexture { get; set; }

	/// <summary>The part of the texture shown, in 0-1 texture coordinates.</summary>
	public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mainTexture == null) return;
		int w = Mathf.RoundToInt(mainTexture.width * uvRect.width);
		int h = Mathf.RoundToInt(mainTexture.height * uvRect.height);
		if (w > 0 && h > 0) SetDimensions(w, h);
	}
}
