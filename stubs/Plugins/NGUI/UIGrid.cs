// Stand-in for NGUI's UIGrid: lays its children out in equal cells.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places the active children in cells of cellWidth x cellHeight, left to right then down
/// (Horizontal) or top to bottom then right (Vertical), maxPerLine to a line (0: one line).
/// The first cell is at the origin; the pivot shifts the whole block.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
		CellSnap,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly = false;
	public bool hideInactive = true;
	public bool keepWithinPanel = false;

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
		if (sorting != Sorting.None && arrangement != Arrangement.CellSnap) {
			Comparison<Transform> compare = null;
			if (sorting == Sorting.Alphabetic) compare = (a, b) => string.CompareOrdinal(a.name, b.name);
			else if (sorting == Sorting.Horizontal) compare = (a, b) => a.localPosition.x.CompareTo(b.localPosition.x);
			else if (sorting == Sorting.Vertical) compare = (a, b) => b.localPosition.y.CompareTo(a.localPosition.y);
			else if (sorting == Sorting.Custom) compare = onCustomSort;
			if (compare != null) StableSort(list, compare);
		}
		return list;
	}

	static void StableSort(List<Transform> list, Comparison<Transform> compare)
	{
		List<Transform> sorted = new List<Transform>(list.Count);
		foreach (Transform t in list) {
			int at = sorted.Count;
			while (at > 0 && compare(sorted[at - 1], t) > 0) --at;
			sorted.Insert(at, t);
		}
		list.Clear();
		list.AddRange(sorted);
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	/// <summary>Lays the children out now.</summary>
	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> list = GetChildList();
		if (arrangement == Arrangement.CellSnap) {
			foreach (Transform t in list) {
				Vector3 pos = t.localPosition;
				if (cellWidth > 0f) pos.x = Mathf.Round(pos.x / cellWidth) * cellWidth;
				if (cellHeight > 0f) pos.y = Mathf.Round(pos.y / cellHeight) * cellHeight;
				t.localPosition = pos;
			}
		} else {
			int x = 0, y = 0, maxX = 0, maxY = 0;
			foreach (Transform t in list) {
				float z = t.localPosition.z;
				t.localPosition = arrangement == Arrangement.Horizontal
					? new Vector3(cellWidth * x, -cellHeight * y, z)
					: new Vector3(cellWidth * y, -cellHeight * x, z);
				maxX = Mathf.Max(maxX, x);
				maxY = Mathf.Max(maxY, y);
				if (++x >= maxPerLine && maxPerLine > 0) {
					x = 0;
					++y;
				}
			}

			if (pivot != UIWidget.Pivot.TopLeft && list.Count > 0) {
				Vector2 po = NGUIMath.GetPivotOffset(pivot);
				float width = (arrangement == Arrangement.Horizontal ? maxX : maxY) * cellWidth;
				float height = (arrangement == Arrangement.Horizontal ? maxY : maxX) * cellHeight;
				float fx = Mathf.Lerp(0f, width, po.x);
				float fy = Mathf.Lerp(-height, 0f, po.y);
				foreach (Transform t in list) {
					Vector3 pos = t.localPosition;
					pos.x -= fx;
					pos.y -= fy;
					t.localPosition = pos;
				}
			}
		}
		if (onReposition != null) onReposition();
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (mReposition) Reposition();
	}
}
