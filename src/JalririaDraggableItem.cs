/*
 * Base class for NGUI drag-and-drop items; subclasses decide what a drop does in DroppedOn.
 * Starting a drag records the local position, disables the collider and adds a temporary UIPanel
 * at depth 92. While moving, the item follows the mouse and ends the drag once the left button is
 * up. On release the panel is destroyed, the item snaps back, the collider is re-enabled, and
 * DroppedOn runs only when a surface was hit.
 */
using UnityEngine;

public abstract class JalririaDraggableItem: UIDragDropItem
{
	protected Vector3 initialPos = new Vector3(0f, 0f, -1f);
	protected UIPanel _dragPanel;
	protected bool _isDragging;
	
	protected override void OnDragDropRelease (GameObject surface)
	{
		Debug.Log("OnDragDropRelease");
		
		// The null check is recorded before the base release runs, and only that recorded result
		// decides whether DroppedOn is called.
		bool calledReleaseOn = surface != null;
		if (_dragPanel != null) 
		{
			GameObject.Destroy (_dragPanel);
		}
		base.OnDragDropRelease (surface);
		// The item always returns to its start position, even after a successful drop. Any lasting
		// move has to come from DroppedOn.
		transform.localPosition = initialPos;
		collider.enabled = true;
		_isDragging = false;
		
		if (calledReleaseOn) 
		{ 
			Debug.Log("Surface != null! Surface name " + surface.name);
			DroppedOn(surface);
						
			MediaLibrary.Instance.PlayTapSound();
		}
	}

	protected override void OnDragDropMove( Vector2 delta )
	{
		if (!this.enabled)
		{
			return;
		}
		transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		
		// z is forced to -5 so the dragged item sits in front of the scene.
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -5);

		// Releasing the mouse outside NGUI's own events still ends the drag, with no target
		// surface.
		if( !Input.GetMouseButton(0))
		{
			StopDragging(null);
		}
	}
	
	protected override void OnDragDropStart ()
	{
		if (!this.enabled)
		{
			return;
		}
		
		initialPos = transform.localPosition;
		
		base.OnDragDropStart ();
		
		MediaLibrary.Instance.PlayTapSound();
		collider.enabled = false;
		
		// The added panel draws the dragged widgets above others. ParentHasChanged makes each
		// child sprite re-find its panel so it is drawn by the new one.
		_dragPanel = gameObject.AddComponent<UIPanel> ();
		_dragPanel.depth = 92;
		foreach( UISprite i in gameObject.GetComponentsInChildren<UISprite>() )
		{
			i.ParentHasChanged();        
		}
	}
	protected abstract void DroppedOn(GameObject surface);
	
	private GameObject forcedSurface;
    /// <summary>
    /// When forcedSurface is set, the drag ends on that object instead of through the base
    /// handling.
    /// </summary>
    protected void OnDragEnd()
    {
        if(forcedSurface != null)
            StopDragging(forcedSurface);
        else base.OnDragEnd();
    }

}
