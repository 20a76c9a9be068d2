/*
 * Shows an "overcharged" floater on the target. For a monster target it also doubles the idle and
 * attack frame rates, sets the animation to 4 frames per second, and starts a colour flicker. The
 * effect object is destroyed once it is marked destroyable.
 */
using System.Collections;
using UnityEngine;

public class Overcharge_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	[SerializeField]
	private Color flickerColor = Color.yellow;
	[SerializeField]
	private float flickerDelay = 0.1f;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		target.ShowFloater(Language.Get("Battle_Floater_Overcharged"), 0f, false);
		MonsterCharacter monster = target as MonsterCharacter;
		if ((UnityEngine.Object)monster != (UnityEngine.Object)null)
		{
			((MonoBehaviour)this).StartCoroutine(Flicker(((Component)effect).gameObject, monster));
			monster.idleFramerate *= 2;
			monster.attackFramerate *= 2;
			monster.uisa.framesPerSecond = 4;
		}
		while (!effect.MarkedAsCanDestroy)
		{
			yield return null;
		}
		UnityEngine.Object.Destroy((UnityEngine.Object)((Component)effect).gameObject);
	}

	private IEnumerator Flicker(GameObject go, MonsterCharacter target)
	{
		// Flickers for as long as the effect object, the monster and the monster's GameObject all
		// exist.
		while ((UnityEngine.Object)go != (UnityEngine.Object)null && (UnityEngine.Object)target != (UnityEngine.Object)null && (UnityEngine.Object)((Component)target).gameObject != (UnityEngine.Object)null)
		{
			// Waits out any active TweenColor on the sprite, so the flicker does not fight a
			// running colour tween.
			while ((UnityEngine.Object)((Component)target.uis).GetComponent<TweenColor>() != (UnityEngine.Object)null && ((Behaviour)((Component)target.uis).GetComponent<TweenColor>()).enabled)
			{
				yield return (object)new WaitForSeconds(0.1f);
			}
			Color origColor = target.uis.color;
			// Colour multiplication works per channel, so white times yellow gives yellow.
			Color newColor = origColor * flickerColor;
			target.uis.color = newColor;
			yield return (object)new WaitForSeconds(flickerDelay);
			// Restores the old colour only if nothing else changed it during the delay, so a newer
			// colour is not overwritten.
			if (target.uis.color == newColor)
			{
				target.uis.color = origColor;
			}
			yield return (object)new WaitForSeconds(flickerDelay);
		}
	}
}
