/*
 * Scrolls a sprite horizontally in an endless loop. It pairs the sprite with a clone placed one
 * local-scale width behind it, on the trailing side for the sign of speed. A self-restarting
 * coroutine moves both together.
 */
using UnityEngine;
using System.Collections;

public class OffsetTiledSprite : MonoBehaviour {
	
	private GameObject other;
	private float timer;
	private Vector3 initialPos;
	private Vector3 offset = Vector3.zero;
	public float speed  = 0.03f;
	
	void Start(){
		
		initialPos = transform.localPosition;
		offset.x = transform.localScale.x * 1f;
		
		other = (GameObject)Instantiate(gameObject);
		other.transform.parent = transform.parent;
		other.transform.localScale = transform.localScale;
		other.transform.localPosition = speed>0 ? initialPos-offset : initialPos+offset;
		// Removing the clone's copy before its Start runs stops the clone from cloning itself.
		DestroyImmediate(other.GetComponent<OffsetTiledSprite>());
		StartCoroutine(UpdateAnimation());
	}
	
	IEnumerator UpdateAnimation(){
		// Each step waits |speed| seconds and adds the same to timer, so t = timer/100 reaches 1
		// after about 100 seconds whatever the speed (0.03 gives about 3334 steps).
		yield return new WaitForSeconds(1f*Mathf.Abs(speed));
		timer+=1f*Mathf.Abs(speed);
		Vector3 newPosition = Vector3.Lerp(initialPos, speed>0 ? initialPos+offset : initialPos-offset, timer/100);
		other.transform.localPosition = speed>0 ? newPosition-offset : newPosition+offset;
		transform.localPosition = newPosition;
		// Lerp clamps t at 1, so the end position is hit exactly and the cycle restarts.
		if(newPosition == (speed>0 ? initialPos+offset : initialPos-offset)){
			timer = 0;
		}
		StartCoroutine(UpdateAnimation());
	}
}
