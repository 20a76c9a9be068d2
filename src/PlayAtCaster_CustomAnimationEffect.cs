/*
 * Places the effect on the battle's active character instead of the target, then adds the effect's
 * offset in local space.
 */
using System.Collections;
using UnityEngine;

public class PlayAtCaster_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		((Component)this).transform.position = ((Component)BattleManager.Instance.ActiveCharacter).transform.position;
		((Component)this).transform.localPosition += effect.offset;
		yield return null;
	}
}
