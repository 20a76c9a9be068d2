// Stand-in for NGUI's UITable: lays its children out in a table sized by their widgets.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places the active children in rows of columns cells (0: one row), each column as wide and each
/// row as tall as its largest child's widgets, plus padding on every side. Rows go down (or up).
/// </summary>
public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Direction
	{
		Down,
		Up,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public bool keepWithinPanel = false;
	public Vector2 padding = Vector2.zero;

	public OnReposition onReposition;

	/// <summary>Order of the children with Sorting.Custom.</summary>
	public Comparison<Transform> onCustomSort;

	protected bool mReposition = false;

	/// <summary>Setting it lays the children out on the next frame.</summary>
	public bool repositionNow
	{
		set {
			if (value) {
				mReposition = true;
				enabled = true;
			}
		}
	}

	/// <summary>The children to lay out, in their order.</summary>
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i) {
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		Comparison<Transform> compare = null;
		if (sorting == Sorting.Alphabetic) compare = (a, b) => string.CompareOrdinal(a.name, b.name);
		else if (sorting == Sorting.Horizontal) compare = (a, b) => a.localPosition.x.CompareTo(b.localPosition.x);
		else if (sorting == Sorting.Vertical) compare = (a, b) => b.localPosition.y.CompareTo(a.localPosition.y);
		else if (sorting == Sorting.Custom) compare = onCustomSort;
		if (compare != null) {
			List<Transform> sorted = new List<Transform>(list.Count);
			foreach (Transform t in list) {
				int at = sorted.Count;
				while (at > 0 && compare(sorted[at - 1], t) > 0) --at;
				sorted.Insert(at, t);
			}
			list = sorted;
		}
		return list;
	}

	/// <summary>Lays the children out now.</summary>
	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		int count = children.Count;
		if (count > 0) {
			int cols = columns > 0 ? columns : count;
			int rows = (count + cols - 1) / cols;
			Bounds[] bounds = new Bounds[count];
			float[] colWidth = new float[cols];
			float[] rowHeight = new float[rows];
			for (int i = 0; i < count; ++i) {
				Bounds b = NGUIMath.CalculateRelativeWidgetBounds(children[i], !hideInactive);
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
					Bounds b = bounds[i];
					Transform t = children[i];
					Vector3 pos = t.localPosition;
					pos.x = x + padding.x - b.min.x;
					if (direction == Direction.Down) pos.y = -y - padding.y - b.max.y;
					else pos.y = y + padding.y - b.min.y;
					t.localPosition = pos;
					x += colWidth[col] + padding.x * 2f;
				}
				y += rowHeight[row] + padding.y * 2f;
			}
		}
		if (onReposition != null) onReposition();
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void LateUpdate()
	{
		if (mReposition) Reposition();
	}
}
