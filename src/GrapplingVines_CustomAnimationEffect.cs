/*
 * Shows vines bound to a target in two runs of this component. An appear run registers its effect
 * in the shared preEffects map. A later non-appear run destroys that registered effect and plays
 * the release from pauseFrame. Both runs reparent the effect to the target and hand it to a
 * follower coroutine that keeps it placed and layered until the effect is marked destroyable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GrapplingVines_CustomAnimationEffect : MonoBehaviour,
	ICustomAnimationEffect
{
	UISprite sprite;
	UISpriteAnimation anim;

	Character targetc;
	Effect effect;

	public bool appear = false;
	public int pauseFrame = 4;

	/// <summary>
	/// Static and shared by every instance, keyed by target; a new appear run replaces an entry,
	/// and only a non-appear run removes one.
	/// </summary>
	public static Dictionary<Character, Effect> preEffects = new Dictionary<Character, Effect>();

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
													 Effect effect,
													 Character	caster)
	{
		sprite = GetComponent<UISprite> ();
		anim = GetComponent<UISpriteAnimation> ();
		targetc = target;
		this.effect = effect;
		effect.transform.SetParentKeepingLocalScale (target.transform);
	
		if (appear) {
			if (preEffects.ContainsKey (target))
				preEffects.Remove (target);
			preEffects.Add (target, effect);
		} else {
			if (preEffects.ContainsKey (target)) {
				StartCoroutine (DestroyEndOfFrame (preEffects [target].gameObject));
				preEffects.Remove (target);
			}


			anim.CurrentFrame = pauseFrame;
			anim.Pause ();
		}

		StartCoroutine (UpdatePosition (effect.gameObject, target.transform, effect.offset));
		yield return 0;
	}

	IEnumerator UpdatePosition(GameObject go, Transform target, Vector3 offset)
	{
		while (go != null) {
			if (sprite.enabled && targetc.isFeared) {
				sprite.enabled = false;
			} else if(!sprite.enabled && !targetc.isFeared) {
				sprite.enabled = true;
			}

			go.transform.position = target.position;
			go.transform.localPosition += offset - targetc.spriteOffset;
			go.GetComponent<UISprite>().depth = targetc.Sprite.depth + 1;

			if (effect.MarkedAsCanDestroy) {
				if (!appear)
					anim.Play ();

				break;
			}

			if (anim.CurrentFrame == pauseFrame)
				anim.Pause ();

			yield return null;
		}
	}

	IEnumerator DestroyEndOfFrame(GameObject go)
	{
		yield return new WaitForEndOfFrame ();
		Destroy (go);
	}
}
