using UnityEngine;

/// <summary>
/// Component that references a unity atlas.
/// </summary>
public class AtlasReference : MonoBehaviour {
	/// <summary>
	/// Holds the atlas in a serialized field so other code can reach it through this component.
	/// </summary>
	public UIAtlas atlasReference;
}
