/*
 * Starts a coroutine and returns at once. The coroutine pins the effect to its target every frame,
 * hides the sprite while the target is feared, and loops the animation between loopStart and
 * loopEnd. Once the effect is marked destroyable, the coroutine stops moving and looping it.
 */
using System.Collections;
using UnityEngine;

public class RenewingCarapace_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	private UISprite sprite;
	private UISpriteAnimation anim;
	private Character targetc;
	private Effect effect;
	public int loopStart = 4;
	public int loopEnd = 8;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		sprite = ((Component)this).GetComponent<UISprite>();
		anim = ((Component)this).GetComponent<UISpriteAnimation>();
		targetc = target;
		this.effect = effect;
		((MonoBehaviour)this).StartCoroutine(UpdatePosition(((Component)effect).gameObject, ((Component)target).transform, effect.offset));
		yield return (object)0;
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
			go.transform.position = target.position;
			go.transform.localPosition += offset;
			yield return null;
			// This check comes after the frame's yield, so the object gets one last position
			// update before following stops.
			if (effect.MarkedAsCanDestroy)
			{
				break;
			}
			if (anim.CurrentFrame == loopEnd)
			{
				// Jumps back to one frame before loopStart. With the defaults, frame 8 becomes 3.
				anim.CurrentFrame = loopStart - 1;
			}
		}
	}
}
