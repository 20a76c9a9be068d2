/*
 * Pins the effect to its target, hides the effect's sprite while the target is feared, and
 * destroys the effect once it is marked destroyable. The destroy check runs every 0.1 s. Following
 * runs every frame until the effect object is gone.
 */
using System.Collections;
using UnityEngine;

public class Misdirection_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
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
			// Position is set in world space and then the offset is added in local space, so the
			// offset is measured in the parent's units.
			go.transform.position = target.position;
			go.transform.localPosition += offset;
			yield return null;
		}
	}
}
