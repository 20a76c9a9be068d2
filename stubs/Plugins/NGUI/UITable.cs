// Stand-in for NGUI's UITable: lays its children out in a table sized by their widgets.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places the active children in rows of columns cells (0: one row), each column as wide and each
/// row as tall as its largest child's widgets, plus padding on every side. Rows go down.
/// </summary>
public class UITable : MonoBehaviour
{
	public int columns = 0;
	public Vector2 padding = Vector2.zero;

	/// <summary>Lays the children out now.</summary>
	void Reposition()
	{
		List<Transform> children = UIGrid.ActiveChildren(transform);
		int count = children.Count;
		if (count == 0) return;
		int cols = columns > 0 ? columns : count;
		int rows = (count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];
		for (int i = 0; i < count; ++i) {
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(children[i], false);
			Vector3 scale = children[i].localScale;
			Vector3 min = new Vector3(b.min.x * scale.x, b.min.y * scale.y, 0f);
			Vector3 max = new Vector3(b.max.x * scale.x, b.max.y * scale.y, 0f);
			b = new Bounds((min + max) * 0.5f, max - min);
			bounds[i] = b;
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b.size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b.size.y);
		}

		float y = 0f;
		for (int row = 0; row < rows; ++row) {
			float x = 0f;
			for (int col = 0; col < cols; ++col) {
				int i = row * cols + col;
				if (i >= count) break;
				Transform t = children[i];
				Vector3 pos = t.localPosition;
				pos.x = x + padding.x - bounds[i].min.x;
				pos.y = -y - padding.y - bounds[i].max.y;
				t.localPosition = pos;
				x += colWidth[col] + padding.x * 2f;
			}
			y += rowHeight[row] + padding.y * 2f;
		}
	}

	void Start()
	{
		Reposition();
	}
}
