/*
 * Keeps a mauling sprite pinned to its target until the effect is flagged as destroyable, then
 * destroys the effect object. A follower coroutine moves it each frame and hides it while the
 * target is feared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FeralMauling_CustomAnimationEffect :
	MonoBehaviour,
	ICustomAnimationEffect
{
	UISprite sprite;
	Character targetc;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
		Effect effect,
		Character	caster)
	{
		sprite = GetComponent<UISprite>();
		targetc = target;

		StartCoroutine(
			UpdatePosition(effect.gameObject, target.transform, effect.offset));

		while (!effect.MarkedAsCanDestroy) {
			yield return new WaitForSeconds(0.1f);
		}

		Destroy(effect.gameObject);
	}

	IEnumerator UpdatePosition(GameObject go, Transform target, Vector3 offset)
	{
		// Destroying the effect object in DoCustomStuff makes go null, which ends this loop.
		while (go != null) {
			if (sprite.enabled && targetc.isFeared) {
				sprite.enabled = false;
			} else if(!sprite.enabled && !targetc.isFeared) {
				sprite.enabled = true;
			}

			go.transform.position = target.position;
			go.transform.localPosition += offset;
			yield return null;
		}
	}
}
