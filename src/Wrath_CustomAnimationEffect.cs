/*
 * After half a second, runs rounds of three flashes until the effect is marked destroyable, then
 * destroys the effect. Each flash tints all the caster's sprites red and back and toggles the
 * effect's sprite. Rounds are one second apart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Wrath_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		int flashes = 0;
		List<UISprite> sprites = new List<UISprite>(((Component)caster).GetComponentsInChildren<UISprite>());
		yield return (object)new WaitForSeconds(0.5f);
		while (!effect.MarkedAsCanDestroy)
		{
			while (flashes < 3)
			{
				// One flash takes 0.2 s: tint red, show the effect sprite, tint white, hide it.
				sprites.ForEach(delegate(UISprite obj)
				{
					TweenColor.Begin(((Component)obj).gameObject, 0.05f, Color.red);
				});
				yield return (object)new WaitForSeconds(0.05f);
				// If the effect object was destroyed during the wait, the coroutine stops before
				// touching its sprite.
				if ((UnityEngine.Object)effect == (UnityEngine.Object)null)
				{
					yield break;
				}
				((Behaviour)effect.sprite).enabled = true;
				yield return (object)new WaitForSeconds(0.05f);
				sprites.ForEach(delegate(UISprite obj)
				{
					TweenColor.Begin(((Component)obj).gameObject, 0.1f, Color.white);
				});
				yield return (object)new WaitForSeconds(0.05f);
				if ((UnityEngine.Object)effect == (UnityEngine.Object)null)
				{
					yield break;
				}
				((Behaviour)effect.sprite).enabled = false;
				yield return (object)new WaitForSeconds(0.05f);
				flashes++;
			}
			yield return (object)new WaitForSeconds(1f);
			flashes = 0;
		}
		UnityEngine.Object.Destroy((UnityEngine.Object)((Component)effect).gameObject);
	}
}
