// Stand-in for NGUI's UIDragDropItem: an item the player can drag and drop on other objects.
using UnityEngine;

/// <summary>
/// Dragging the object (OnDragStart, OnDrag, OnDragEnd from UICamera) calls OnDragDropStart,
/// OnDragDropMove for each move and OnDragDropRelease with the object it was dropped on (the hovered
/// object, or null). With cloneOnDrag a copy is dragged and destroyed on release.
/// </summary>
public class UIDragDropItem : MonoBehaviour
{
	/// <summary>Drag a copy, leaving the original in place.</summary>
	public bool cloneOnDrag = false;

	protected bool mPressed = false;
	protected bool mDragging = false;

	/// <summary>The item being dragged: this one, or its copy with cloneOnDrag.</summary>
	protected UIDragDropItem mDragged;

	protected virtual void OnEnable() { }

	protected virtual void OnDisable()
	{
		if (mDragging) StopDragging(null);
	}

	protected void OnPress(bool isPressed)
	{
		mPressed = isPressed;
	}

	protected virtual void OnDragStart()
	{
		if (!enabled) return;
		StartDragging();
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (mDragged != null && mDragged.mDragging) mDragged.OnDragDropMove(delta);
	}

	protected void OnDragEnd()
	{
		StopDragging(UICamera.hoveredObject);
	}

	/// <summary>Starts dragging this item, or a copy of it with cloneOnDrag.</summary>
	public virtual void StartDragging()
	{
		if (mDragging || (mDragged != null && mDragged.mDragging)) return;
		if (cloneOnDrag) {
			GameObject clone = NGUITools.AddChild(transform.parent != null ? transform.parent.gameObject : null, gameObject);
			clone.transform.localPosition = transform.localPosition;
			clone.transform.localRotation = transform.localRotation;
			clone.transform.localScale = transform.localScale;
			mDragged = clone.GetComponent<UIDragDropItem>();
		} else {
			mDragged = this;
		}
		if (mDragged == null) return;
		mDragged.mDragged = mDragged;
		mDragged.mPressed = true;
		mDragged.mDragging = true;
		mDragged.OnDragDropStart();
	}

	/// <summary>Ends the drag, dropping the item on surface (null: on nothing).</summary>
	public virtual void StopDragging(GameObject surface)
	{
		UIDragDropItem item = mDragged != null ? mDragged : this;
		if (!item.mDragging) return;
		item.mDragging = false;
		item.OnDragDropRelease(surface);
		if (item != this) mDragged = null;
	}

	/// <summary>The drag started.</summary>
	protected virtual void OnDragDropStart() { }

	/// <summary>The drag moved by delta: the item follows.</summary>
	protected virtual void OnDragDropMove(Vector2 delta)
	{
		transform.localPosition = transform.localPosition + new Vector3(delta.x, delta.y, 0f);
	}

	/// <summary>The item was let go over surface (or null). A dragged copy is destroyed.</summary>
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mPressed = false;
		if (cloneOnDrag && mDragged == this) {
			mDragged = null;
			NGUITools.Destroy(gameObject);
		}
		OnDragDropEnd();
	}

	/// <summary>The drag is over.</summary>
	protected virtual void OnDragDropEnd() { }
}
