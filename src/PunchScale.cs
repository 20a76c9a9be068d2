/*
 * On start, punch-scales the object by scale times its size over 0.6 seconds.
 */
using UnityEngine;

public class PunchScale : MonoBehaviour {
	
	public float scale = 0.6f;
	
	void Start () {
		iTween.PunchScale(this.gameObject, this.transform.localScale * scale, 0.6f);
	}
}
