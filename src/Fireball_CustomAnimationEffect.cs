/*
 * Places the fireball effect at the target and tweens it for 0.2 seconds in local space to a point
 * derived from the target's sprite height, measuring player and monster targets in different
 * spaces. The coroutine ends at once, and the tween runs on its own.
 */
using System.Collections;
using UnityEngine;

public class Fireball_CustomAnimationEffect :
	MonoBehaviour,
	ICustomAnimationEffect
{
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
	                                    Effect effect,
	                                    Character caster)
	{
		int height = target.GetComponentInChildren<UISprite>()
			.GetAtlasSprite().height;

		var start = Vector3.zero;

		if (target.isPlayer) {
			start = target.transform.parent.localPosition;
		} else {
			start = target.transform.localPosition;
		}

		// Example: an atlas sprite 84 high with spriteOffset.y of 0 gives 40 + 32 = 72, so end is
		// (0, -72).
		var end = -new Vector3(0, (height / 2.1f) + 32f + target.spriteOffset.y);

		if (target.isPlayer) {
			end.x += start.x;
			end.y -= target.Sprite.height;
		} else {
			// A pivot y offset of 1 flips end so it points upward instead.
			if (target.Sprite.pivotOffset.y == 1f) {
				end *= -1f;
			}

			end += target.transform.localPosition;
		}

		var from = target.LocalFXPos + start;
		var to = target.LocalFXPos + end;
		var duration = 0.2f;
		var easing = iTween.EaseType.linear;

		effect.transform.localPosition = from;

		Debug.Log("end: " + end + ", to: " + to);

		iTween.MoveTo(effect.gameObject, iTween.Hash("position",
		                                             to,
		                                             "time",
		                                             duration,
		                                             "easetype",
		                                             easing,
		                                             "islocal",
		                                             true));
		yield break;
	}
}
