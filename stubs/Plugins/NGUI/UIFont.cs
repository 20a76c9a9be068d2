// Stand-in for NGUI's UIFont: a bitmap font labels can use.
using UnityEngine;

/// <summary>
/// A bitmap font. Nothing is drawn; a label only keeps which font it uses.
/// </summary>
public class UIFont : MonoBehaviour
{
	public UIAtlas atlas;
}
