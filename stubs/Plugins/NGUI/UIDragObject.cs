// Stand-in for NGUI's UIDragObject: lets the player drag an object around.
using UnityEngine;

/// <summary>
/// Dragging moves target (the subclasses in the game handle the drag messages themselves).
/// </summary>
public class UIDragObject : MonoBehaviour
{
	public Transform target;
}
