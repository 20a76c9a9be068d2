// Stand-in for NGUI's UILabel: a widget showing text.
using UnityEngine;

/// <summary>
/// Shows text (with NGUI's inline markup). Keeps the text, font and size; the printed size is an
/// estimate from the character count and font size, since nothing is drawn.
/// </summary>
public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	string mText = "";
	int mFontSize = 16;
	UIDrawCall mDrawCall = new UIDrawCall();

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public UIFont bitmapFont { get; set; }

	public Overflow overflowMethod = Overflow.ShrinkContent;
	public bool supportEncoding = true;

	/// <summary>What the label draws with (kept for scripts that change its material).</summary>
	public UIDrawCall drawCall { get { return mDrawCall; } }

	/// <summary>Prepares the text settings for measuring; the measuring here needs none.</summary>
	public void UpdateNGUIText() { }

	/// <summary>
	/// The size the text takes: half the font size per character of the longest line, the font size
	/// per line (markup not counted).
	/// </summary>
	public Vector2 printedSize
	{
		get {
			string shown = supportEncoding ? NGUIText.StripSymbols(mText) : mText;
			string[] lines = shown.Split('\n');
			int longest = 0;
			foreach (string line in lines)
				if (line.Length > longest) longest = line.Length;
			return new Vector2(longest * mFontSize * 0.5f, lines.Length * mFontSize);
		}
	}

	/// <summary>
	/// The link under the world position: the label's first [url=...] if the position lies on the
	/// label, else null.
	/// </summary>
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		Vector3 local = transform.InverseTransformPoint(worldPos);
		Vector3[] c = localCorners;
		if (local.x < c[0].x || local.x > c[2].x || local.y < c[0].y || local.y > c[2].y) return null;
		return NGUIText.FirstUrl(mText);
	}

	/// <summary>Takes the printed size of the text.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Vector2 size = printedSize;
		if (overflowMethod == Overflow.ResizeFreely) {
			SetDimensions(Mathf.CeilToInt(size.x), Mathf.CeilToInt(size.y));
		} else if (overflowMethod == Overflow.ResizeHeight) {
			height = Mathf.CeilToInt(size.y);
		}
	}
}
