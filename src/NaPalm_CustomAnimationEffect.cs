/*
 * Moves the effect down by the target sprite's height divided by 2.1, plus the target's vertical
 * sprite offset. A height of 84 and an offset of 10 move it down 50 units.
 */
using System.Collections;
using UnityEngine;

public class NaPalm_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		int height = ((Component)target).GetComponentInChildren<UISprite>().GetAtlasSprite().height;
		((Component)effect).transform.localPosition -= new Vector3(0f, (float)height / 2.1f + target.spriteOffset.y);
		yield break;
	}
}
