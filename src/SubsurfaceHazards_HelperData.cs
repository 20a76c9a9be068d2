/*
 * A serializable pair of a Transform and a recorded start position, exposing the Transform's local
 * position and GameObject.
 */
using System;
using UnityEngine;

[Serializable]
public class SubsurfaceHazards_HelperData
{
	public Transform Transform;

	public Vector3 StartPosition = Vector3.zero;

	public Vector3 LocalPosition => Transform.localPosition;

	public GameObject GameObject => ((Component)Transform).gameObject;
}
