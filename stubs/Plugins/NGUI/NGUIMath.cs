// Stand-in for NGUI's NGUIMath: rectangle maths for the UI.
using UnityEngine;

/// <summary>
/// Maths helpers: the bounds of a hierarchy's widgets, keeping a rectangle inside an area, pivots.
/// </summary>
public static class NGUIMath
{
	/// <summary>Where the pivot lies in a rectangle: (0,0) bottom-left, (1,1) top-right.</summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	/// <summary>The bounds of the enabled widgets in trans and below, in trans's space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans, false);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
	{
		return CalculateRelativeWidgetBounds(trans, trans, considerInactive);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		return CalculateRelativeWidgetBounds(relativeTo, content, false);
	}

	/// <summary>
	/// The bounds of the widgets in content and below, in relativeTo's space. Zero-sized at the
	/// origin if there are none.
	/// </summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		if (relativeTo == null || content == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(considerInactive)) {
			if (!considerInactive && !w.enabled) continue;
			foreach (Vector3 corner in w.worldCorners) {
				Vector3 p = relativeTo.InverseTransformPoint(corner);
				if (!any) {
					min = max = p;
					any = true;
				} else {
					min = Vector3.Min(min, p);
					max = Vector3.Max(max, p);
				}
			}
		}
		if (!any) return new Bounds(Vector3.zero, Vector3.zero);
		return new Bounds((min + max) * 0.5f, max - min);
	}

	/// <summary>
	/// How far to move the rectangle (minRect..maxRect) so it lies inside the area (minArea..maxArea).
	/// A rectangle larger than the area on an axis may move as far as the difference.
	/// </summary>
	public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;

		float contentX = maxArea.x - minArea.x;
		float contentY = maxArea.y - minArea.y;
		float rectX = maxRect.x - minRect.x;
		float rectY = maxRect.y - minRect.y;

		if (rectX > contentX) {
			float diff = rectX - contentX;
			minArea.x -= diff;
			maxArea.x += diff;
		}
		if (rectY > contentY) {
			float diff = rectY - contentY;
			minArea.y -= diff;
			maxArea.y += diff;
		}

		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;

		return offset;
	}
}
