/*
 * Pins the effect to its target every frame and hides its sprite while the target is feared. Every
 * 0.1 s it checks whether the effect is marked destroyable, and destroys the effect object once it
 * is.
 */
using System.Collections;
using UnityEngine;

public class Vanish_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	private UISprite sprite;
	private Character targetc;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		sprite = ((Component)this).GetComponent<UISprite>();
		targetc = target;
		((MonoBehaviour)this).StartCoroutine(UpdatePosition(((Component)effect).gameObject, ((Component)target).transform, effect.offset));
		while (!effect.MarkedAsCanDestroy)
		{
			yield return (object)new WaitForSeconds(0.1f);
		}
		UnityEngine.Object.Destroy((UnityEngine.Object)((Component)effect).gameObject);
	}

	private IEnumerator UpdatePosition(GameObject go, Transform target, Vector3 offset)
	{
		while ((UnityEngine.Object)go != (UnityEngine.Object)null)
		{
			if (((Behaviour)sprite).enabled && targetc.isFeared)
			{
				((Behaviour)sprite).enabled = false;
			}
			else if (!((Behaviour)sprite).enabled && !targetc.isFeared)
			{
				((Behaviour)sprite).enabled = true;
			}
			// Sets world position first, then adds the offset in local space.
			go.transform.position = target.position;
			go.transform.localPosition += offset;
			yield return null;
		}
	}
}
