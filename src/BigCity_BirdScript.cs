/*
 * Repeatedly moves the object from local x -500 to the mirror of its world x over 15–25 s, after a
 * random 0–5 s pause, then snaps it back.
 */
using UnityEngine;
using System.Collections;

public class BigCity_BirdScript : MonoBehaviour {
	void OnEnable() {
		transform.SetLocalX(-500f);
		StartCoroutine(UpdateLoop());
	}

	IEnumerator UpdateLoop() {
		while(true) {
			yield return new WaitForSeconds(Random.Range(0f, 5f));
			float time = Random.Range(15f, 25f);
			iTween.MoveBy(gameObject, iTween.Hash("x", -transform.position.x * 2, "time", time, "easetype", iTween.EaseType.linear));
			yield return new WaitForSeconds(time);
			transform.SetLocalX(-500f);
		}
	}
}
