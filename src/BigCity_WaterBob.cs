/*
 * Bobs the object 0.05 units up and back forever, in 2-second ping-pong legs.
 */
using UnityEngine;

public class BigCity_WaterBob : MonoBehaviour {
	void OnEnable() {
		iTween.MoveBy(gameObject, iTween.Hash("y", 0.05f, "time", 2f, "looptype", iTween.LoopType.pingPong, "easetype", iTween.EaseType.easeInOutSine));
	}
}
