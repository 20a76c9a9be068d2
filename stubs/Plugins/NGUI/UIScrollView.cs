// Stand-in for NGUI's UIScrollView: content inside a clipped panel that can be scrolled.
using UnityEngine;

/// <summary>
/// Scrolls the widgets below a clipped UIPanel: moving the content moves the panel's object and
/// shifts its clip offset back, so the visible window stays in place. Drag amounts run from 0 (the
/// content's top-left edge shows) to 1 (its bottom-right edge shows).
/// </summary>
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public Movement movement = Movement.Horizontal;

	/// <summary>Content that fits in the window cannot be dragged.</summary>
	public bool disableDragIfFits = false;

	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	UIPanel mPanel;

	public UIPanel panel
	{
		get {
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	/// <summary>The bounds of the content, in the panel's space.</summary>
	public Bounds bounds
	{
		get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted; }
	}

	/// <summary>True if the content is wider than the window (and may move sideways).</summary>
	public bool shouldMoveHorizontally
	{
		get {
			if (!canMoveHorizontally || panel == null) return false;
			return bounds.size.x > panel.finalClipRegion.z + 0.001f;
		}
	}

	/// <summary>True if the content is taller than the window (and may move up and down).</summary>
	public bool shouldMoveVertically
	{
		get {
			if (!canMoveVertically || panel == null) return false;
			return bounds.size.y > panel.finalClipRegion.w + 0.001f;
		}
	}

	/// <summary>Moves the content by relative (local units); the window stays.</summary>
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition = transform.localPosition + relative;
		if (panel != null) {
			Vector2 co = panel.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			panel.clipOffset = co;
		}
		UpdateScrollbars();
	}

	/// <summary>
	/// Moves the content back inside the window if it was dragged past its edges. Returns true if
	/// it moved. There is no spring here: it moves at once.
	/// </summary>
	public bool RestrictWithinBounds(bool instant)
	{
		return RestrictWithinBounds(instant, true, true);
	}

	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
	{
		if (panel == null) return false;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		Vector2 min = new Vector2(clip.x - clip.z * 0.5f, clip.y - clip.w * 0.5f);
		Vector2 max = new Vector2(clip.x + clip.z * 0.5f, clip.y + clip.w * 0.5f);
		Vector2 constraint = NGUIMath.ConstrainRect(min, max, new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.max.y));
		if (!horizontal || !canMoveHorizontally) constraint.x = 0f;
		if (!vertical || !canMoveVertically) constraint.y = 0f;
		if (constraint.sqrMagnitude < 0.0001f) return false;
		// The window has to move by constraint, so the content moves the other way.
		MoveRelative(new Vector3(-constraint.x, -constraint.y, 0f));
		return true;
	}

	/// <summary>Moves the content so the window shows the given drag amounts (0 to 1 on each axis).</summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (panel == null) return;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		float clipLeft = clip.x - clip.z * 0.5f;
		float clipTop = clip.y + clip.w * 0.5f;
		Vector3 move = Vector3.zero;
		if (canMoveHorizontally) {
			float targetLeft = b.min.x + Mathf.Max(0f, b.size.x - clip.z) * Mathf.Clamp01(x);
			move.x = clipLeft - targetLeft;
		}
		if (canMoveVertically) {
			float targetTop = b.max.y - Mathf.Max(0f, b.size.y - clip.w) * Mathf.Clamp01(y);
			move.y = clipTop - targetTop;
		}
		transform.localPosition = transform.localPosition + move;
		Vector2 co = panel.clipOffset;
		co.x -= move.x;
		co.y -= move.y;
		panel.clipOffset = co;
		if (updateScrollbars) UpdateScrollbars();
	}

	/// <summary>Shows the content from its top-left edge.</summary>
	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, true);
	}

	/// <summary>Moves the content to where the scroll bars point.</summary>
	public void UpdatePosition()
	{
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
	}

	/// <summary>Sets the scroll bars to how far the content is scrolled.</summary>
	public void UpdateScrollbars()
	{
		UpdateScrollbars(true);
	}

	public void UpdateScrollbars(bool recalculateBounds)
	{
		if (panel == null) return;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		if (horizontalScrollBar != null) {
			float range = b.size.x - clip.z;
			float clipLeft = clip.x - clip.z * 0.5f;
			horizontalScrollBar.value = range > 0f ? Mathf.Clamp01((clipLeft - b.min.x) / range) : 0f;
		}
		if (verticalScrollBar != null) {
			float range = b.size.y - clip.w;
			float clipTop = clip.y + clip.w * 0.5f;
			verticalScrollBar.value = range > 0f ? Mathf.Clamp01((b.max.y - clipTop) / range) : 0f;
		}
	}
}
