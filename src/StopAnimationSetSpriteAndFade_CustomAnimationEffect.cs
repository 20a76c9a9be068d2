/*
 * When started, waits stopAnimationTime, then removes the sprite animation and shows a fixed
 * sprite, tinted mid-gray if fadeSpriteToBlack is set. After delayBeforeFade it fades the sprite
 * out: to transparent black when fadeSpriteToBlack is set, otherwise by alpha only.
 */
using System.Collections;
using UnityEngine;

public class StopAnimationSetSpriteAndFade_CustomAnimationEffect : MonoBehaviour
{
	public float stopAnimationTime;

	public string spriteToSet;

	public float delayBeforeFade;

	public float fadeTime;

	public bool fadeSpriteToBlack;

	private void Start()
	{
		((MonoBehaviour)this).StartCoroutine(CustomEffect());
	}

	private IEnumerator CustomEffect()
	{
		yield return (object)new WaitForSeconds(stopAnimationTime);
		// The animation component is removed first so it cannot replace the fixed sprite set next.
		UnityEngine.Object.Destroy((UnityEngine.Object)((Component)this).GetComponent<UISpriteAnimation>());
		((Component)this).GetComponent<UISprite>().spriteName = spriteToSet;
		if (fadeSpriteToBlack)
		{
			((Component)this).GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
		}
		yield return (object)new WaitForSeconds(delayBeforeFade);
		if (fadeSpriteToBlack)
		{
			TweenColor.Begin(((Component)this).gameObject, fadeTime, new Color(0f, 0f, 0f, 0f));
		}
		else
		{
			TweenAlpha.Begin(((Component)this).gameObject, fadeTime, 0f);
		}
	}
}
