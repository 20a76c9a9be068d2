// Stand-in for NGUI's UITexture: a widget showing a whole texture.
using UnityEngine;

/// <summary>
/// Shows mainTexture (the part given by uvRect). Keeps the texture; MakePixelPerfect takes its size.
/// </summary>
public class UITexture : UIBasicSprite
{
	Texture mTexture;
	Material mMaterial;
	Shader mShader;
	Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; MarkAsChanged(); }
	}

	public Material material
	{
		get { return mMaterial; }
		set { mMaterial = value; MarkAsChanged(); }
	}

	public Shader shader
	{
		get { return mShader; }
		set { mShader = value; MarkAsChanged(); }
	}

	/// <summary>The part of the texture shown, in 0-1 texture coordinates.</summary>
	public Rect uvRect
	{
		get { return mRect; }
		set { mRect = value; MarkAsChanged(); }
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mTexture == null) return;
		int w = Mathf.RoundToInt(mTexture.width * mRect.width);
		int h = Mathf.RoundToInt(mTexture.height * mRect.height);
		if (w > 0 && h > 0) SetDimensions(w, h);
	}
}
