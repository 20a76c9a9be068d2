using UnityEngine;

/// <summary>
/// Derives from the sliced sprite but always reports the Tiled type.
/// </summary>
[ExecuteInEditMode]
public class UITiledSprite : UISlicedSprite
{
	/// <summary>
	/// Tiled sprite's type is fixed.
	/// </summary>

	#region -- Assigments --
	public override Type type { get { return Type.Tiled; } }
	#endregion
}
