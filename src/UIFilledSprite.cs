using UnityEngine;

/// <summary>
/// Reads of type always return Filled, whatever type was stored.
/// </summary>
[ExecuteInEditMode]
public class UIFilledSprite : UISprite
{
	/// <summary>
	/// Filled sprite's type is fixed.
	/// </summary>

	public override Type type { get { return Type.Filled; } }
}
