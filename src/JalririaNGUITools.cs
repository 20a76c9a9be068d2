using UnityEngine;
using System.Collections.Generic;

using JalririaGames;

/// <summary>
/// This class is a NGUITools rip-off with some useful extended functions
/// </summary>
public static class JalririaNGUITools {
	
	/// <summary>
	/// Normalize the depth of the game object and all of its children to make them start at the specified value.
	/// </summary>
	
	static public void NormalizeDepths (GameObject go, int startingDepth)
	{
		// Retrieve all widgets and sort them
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		// Inactive widgets are included, so they are renumbered too.
		List<UIWidget> list = new List<UIWidget>(widgets);

		// If there are widgets to adjust, sort them by depth and renumber starting from the specified value
		if (list.Count > 0)
		{
			// Sorting keeps the relative order; depths 5, 2, 9 with startingDepth 10 become 11,
			// 10, 12. List.Sort is not stable, so widgets of equal depth may swap.
			list.Sort( delegate(UIWidget w1, UIWidget w2) 
			                         {
				return w1.depth.CompareTo(w2.depth);
			});
			for (int i = 0, imax = list.Count; i < imax; ++i)
			{
				UIWidget w = list[i];
				w.depth = startingDepth + i;
			}
			
			// Colliders are refreshed after the renumbering so their depth follows the new widget
			// depths.
			UpdateWidgetColliderDepth( go );
		}
	}

	static private void UpdateWidgetColliderDepth (GameObject go)
	{
		BoxCollider[] cols = go.GetComponentsInChildren<BoxCollider>(true);
		foreach (BoxCollider c in cols)
			NGUITools.UpdateWidgetCollider(c, true);
	}

	/// <summary>
	/// Recursively set the game object's layer.
	/// </summary>
	
	static public void SetLayer (GameObject go, int layer)
	{
		go.layer = layer;
		// The result includes go itself and inactive children, so every level gets the layer.
		var t = go.GetComponentsInChildren<Transform>(true);

		for (int i = 0, imax = t.Length; i < imax; ++i)
			t[i].gameObject.layer = layer;
	}

	public static void CenterScrollViewOnChildObject(UIScrollView scrollView, GameObject child)
	{
		CenterScrollViewOnLocalPos(scrollView, child.transform.localPosition);
	}

	/// <summary>
	/// Utilize this function to just move the scrollview to the desired point.
	/// </summary>
	/// <param name="scrollView">Scroll view.</param>
	/// <param name="localPosition">Local position to move the scrollview.</param>
	public static void CenterScrollViewOnLocalPos(this UIScrollView scrollView, Vector3 localPosition)
	{
		// Content that fits, with dragging disabled, stays where it is.
		if (scrollView.disableDragIfFits && !scrollView.shouldMoveHorizontally && !scrollView.shouldMoveVertically)
			return;
		
		// Calculate the center of the surrounding scrollview panel
		Vector3[] corners = scrollView.panel.worldCorners;
		// Corners 0 and 2 are opposite, so their midpoint is the center: (0,0) and (200,100) give
		// (100,50). The panel must have at least one child, because the target is taken relative
		// to its first child.
		Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
		
		// Get the UIPanel.cachedTransform that is moving around all the child objects
		Transform myTransform = scrollView.panel.cachedTransform;
		
		// Get the position of the child and add to it the child panel's center
		Vector3 PositionInPanel = localPosition + myTransform.GetChild(0).localPosition;
		
		// Convert the center of the panel from world space to local space
		Vector3 offset = myTransform.InverseTransformPoint(panelCenter);
		
		// Calculate the relative offset
		Vector3 restrictedOffset = PositionInPanel - offset;
		// z is zeroed so the panel never moves in depth.
		restrictedOffset.z = 0f;
		
		// Restrict the offset's movement
		if (scrollView.movement == UIScrollView.Movement.Vertical)
		{
			restrictedOffset.x = 0f;
		}
		else if (scrollView.movement == UIScrollView.Movement.Horizontal)
		{
			restrictedOffset.y = 0f;
		}
		
		// Move the panel to the calculated coordinates
		myTransform.localPosition = (myTransform.localPosition - restrictedOffset);
		
		// Move the clip offset to compensate for the movement
		Vector4 currClipOffset = scrollView.panel.clipOffset;
		// The panel moves by minus the offset and the clip offset by plus the offset, so the clip
		// area stays fixed on screen while the content shifts: an offset x of 30 moves the panel
		// by -30 and the clip by +30.
		currClipOffset.x = currClipOffset.x + restrictedOffset.x;
		currClipOffset.y = currClipOffset.y + restrictedOffset.y;
		scrollView.panel.clipOffset = currClipOffset;
		
		// Make sure scrolled to correct place
		scrollView.RestrictWithinBounds(true);
		
		// Adjust the scroll bars
		scrollView.UpdateScrollbars();
	}
	
	/// <summary>
	/// Springs toward the target instead of jumping there; strength is handed to SpringPanel.
	/// </summary>
	public static void CenterScrollViewOnLocalPosAnimated(this UIScrollView scrollView, Vector3 localPos, float strength)
	{
		UIPanel panel = scrollView.panel;
		Vector4 clipRect = panel.baseClipRegion;
		Vector3 panelPos = new Vector3(clipRect.x, clipRect.y);
		Vector3 offsetPos = (localPos - panelPos);
		Bounds panelBounds = NGUIMath.CalculateRelativeWidgetBounds(panel.transform);
		// Puts the content bounds in the same frame as the child rectangle, which is measured from
		// the clip region's position.
		panelBounds.center -= panelPos;
		Bounds childBounds = new Bounds(offsetPos, new Vector3(clipRect.z, clipRect.w));
		
		// ConstrainRect gives the shift that keeps the clip rectangle inside the content, so the
		// goal never scrolls past the edges.
		Vector3 constraint = NGUIMath.ConstrainRect(childBounds.min, childBounds.max, panelBounds.min, panelBounds.max);
		Vector3 goalPos = (offsetPos + constraint);
		
		// Negated because the panel moves opposite to the point being brought into view.
		SpringPanel.Begin(scrollView.gameObject, -goalPos, strength);
	}
}
