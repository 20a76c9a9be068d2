/*
 * Stores a path's origin and destination places, with no logic.
 */
using UnityEngine;

public class DotPath : MonoBehaviour
{
	#region Public Variables
	public Place origin;
	public Place destination;
	#endregion
}
