// Stand-in for NGUI's UIKeyNavigation: which object the keys or a controller move to from this one.
using UnityEngine;

/// <summary>
/// Names the objects to select when moving up, down, left or right from this one (null: none set).
/// </summary>
public class UIKeyNavigation : MonoBehaviour
{
	/// <summary>Every enabled navigation rule.</summary>
	public static BetterList<UIKeyNavigation> list = new BetterList<UIKeyNavigation>();

	public GameObject onUp;
	public GameObject onDown;
	public GameObject onLeft;
	public GameObject onRight;
	public GameObject onClick;

	/// <summary>Selected when enabled.</summary>
	public bool startsSelected = false;

	protected virtual void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
		if (startsSelected) UICamera.selectedObject = gameObject;
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}
}
