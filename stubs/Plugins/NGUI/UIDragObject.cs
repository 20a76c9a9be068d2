// Stand-in for NGUI's UIDragObject: lets the player drag an object around.
using UnityEngine;

/// <summary>
/// Dragging moves target (the subclasses in the game handle the drag messages themselves).
/// </summary>
public class UIDragObject : MonoBehaviour
{
	public Transform target;

	/// <summary>How much of the drag moves the target on each axis.</summary>
	public Vector3 dragMovement = Vector3.one;
}
