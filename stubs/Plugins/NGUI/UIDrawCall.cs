// Stand-in for NGUI's UIDrawCall: what a panel draws its widgets with (only the material is kept).
using UnityEngine;

/// <summary>
/// A batch of widgets drawn together. Nothing is drawn; the material is kept for the scripts that
/// change it.
/// </summary>
public class UIDrawCall
{
	public enum Clipping
	{
		None,
		TextureMask,
		SoftClip,
		ConstrainButDontClip,
	}

	public Material baseMaterial;

	/// <summary>The material the batch draws with; a copy of baseMaterial once drawn.</summary>
	public Material dynamicMaterial;

	public Material material
	{
		get { return dynamicMaterial != null ? dynamicMaterial : baseMaterial; }
		set { baseMaterial = value; }
	}
}
