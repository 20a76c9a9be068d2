// Stand-in for NGUI's UIGeometry: the vertices, uvs and colours a widget would draw.
using UnityEngine;

/// <summary>
/// A widget's mesh data. Nothing is drawn, so the lists only hold what the scripts put in them.
/// </summary>
public class UIGeometry
{
	public BetterList<Vector3> verts = new BetterList<Vector3>();
	public BetterList<Vector2> uvs = new BetterList<Vector2>();
	public BetterList<Color32> cols = new BetterList<Color32>();

	public void Clear()
	{
		verts.Clear();
		uvs.Clear();
		cols.Clear();
	}
}
