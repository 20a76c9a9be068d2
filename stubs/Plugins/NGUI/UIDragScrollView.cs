// Stand-in for NGUI's UIDragScrollView: lets dragging a child scroll its scroll view.
using UnityEngine;

/// <summary>
/// On a widget inside a scroll view: dragging it (OnDrag) moves the scroll view's content.
/// </summary>
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	protected virtual void Start()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (scrollView == null || !enabled) return;
		Vector3 move = new Vector3(scrollView.canMoveHorizontally ? delta.x : 0f, scrollView.canMoveVertically ? delta.y : 0f, 0f);
		scrollView.MoveRelative(move);
	}
}
