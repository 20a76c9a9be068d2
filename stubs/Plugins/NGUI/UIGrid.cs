// Stand-in for NGUI's UIGrid: lays its children out in equal cells.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Places the active children in cells of cellWidth x cellHeight, left to right then down,
/// maxPerLine to a line (0: one line). The first cell is at the origin.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>Order of the children with Sorting.Custom.</summary>
	public Comparison<Transform> onCustomSort;

	/// <summary>The active children of parent, in their order (what grids and tables lay out).</summary>
	internal static List<Transform> ActiveChildren(Transform parent)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; ++i) {
			Transform t = parent.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		return list;
	}

	List<Transform> GetChildList()
	{
		List<Transform> list = ActiveChildren(transform);
		Comparison<Transform> compare = null;
		if (sorting == Sorting.Alphabetic) compare = (a, b) => string.CompareOrdinal(a.name, b.name);
		else if (sorting == Sorting.Horizontal) compare = (a, b) => a.localPosition.x.CompareTo(b.localPosition.x);
		else if (sorting == Sorting.Vertical) compare = (a, b) => b.localPosition.y.CompareTo(a.localPosition.y);
		else if (sorting == Sorting.Custom) compare = onCustomSort;
		// OrderBy keeps equal children in their order.
		return compare == null ? list : list.OrderBy(t => t, Comparer<Transform>.Create(compare)).ToList();
	}

	/// <summary>Lays the children out now.</summary>
	void Reposition()
	{
		int x = 0, y = 0;
		foreach (Transform t in GetChildList()) {
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0) {
				x = 0;
				++y;
			}
		}
	}

	void Start()
	{
		Reposition();
	}
}
