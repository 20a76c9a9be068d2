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

	float mFillAmount = 1f;

	/// <summary>How the image is drawn; the game's fixed-type sprites override the getter.</summary>
	public virtual Type type { get; set; } = Type.Simple;

	public FillDirection fillDirection { get; set; } = FillDirection.Radial360;

	/// <summary>How much of a Filled image shows, 0 to 1.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}

	/// <summary>Fills from the other side.</summary>
	public bool invert { get; set; }

	public Flip flip { get; set; } = Flip.Nothing;
}
