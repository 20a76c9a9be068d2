using UnityEngine;

public class Rotate : MonoBehaviour {
	public Vector3 axis;
	// Update is called once per frame
	void Update () {
		// axis is in degrees per second, so the speed is frame-rate independent.
		transform.Rotate(axis * Time.deltaTime);
	}
}
