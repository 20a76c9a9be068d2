using UnityEngine;

/// <summary>
/// Sprite that has been sliced into 9 separate parts.
/// </summary>

[ExecuteInEditMode]
public class UISlicedSprite : UISprite
{
	/// <summary>
	/// Sliced sprite's type is fixed.
	/// </summary>

	public override Type type { get { return Type.Sliced; } }
}
