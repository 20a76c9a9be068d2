/*
 * Destroys its own GameObject the given number of seconds after Start.
 */
using UnityEngine;

public class DestroyOnTime : MonoBehaviour {
	
	public float time;
	
	void Start()
	{
		GameObject.Destroy(gameObject, time);
	}
}
