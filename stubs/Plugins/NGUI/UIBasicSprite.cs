// Stand-in for NGUI's UIBasicSprite: what sprites and textures share (type, fill, flip).
using UnityEngine;

/// <summary>
/// Base of UISprite and UITexture: how the image fills the rectangle. Kept as state only.
/// </summary>
public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	public enum FillDirection
	{
		Horizontal,
		Vertical,
		Radial90,
		Radial180,
		Radial360,
	}

	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	Type mType = Type.Simple;
	FillDirection mFillDirection = FillDirection.Radial360;
	float mFillAmount = 1f;
	bool mInvert = false;
	Flip mFlip = Flip.Nothing;

	/// <summary>How the image is drawn; the game's fixed-type sprites override the getter.</summary>
	public virtual Type type
	{
		get { return mType; }
		set { mType = value; MarkAsChanged(); }
	}

	public FillDirection fillDirection
	{
		get { return mFillDirection; }
		set { mFillDirection = value; MarkAsChanged(); }
	}

	/// <summary>How much of a Filled image shows, 0 to 1.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); MarkAsChanged(); }
	}

	/// <summary>Fills from the other side.</summary>
	public bool invert
	{
		get { return mInvert; }
		set { mInvert = value; MarkAsChanged(); }
	}

	public Flip flip
	{
		get { return mFlip; }
		set { mFlip = value; MarkAsChanged(); }
	}
}
