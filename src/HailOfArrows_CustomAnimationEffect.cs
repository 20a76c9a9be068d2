/*
 * Adds extra arrow volleys by cloning the effect object a set number of times, one clone per
 * delay, each placed at a random spot under this object's parent.
 */
using System.Collections;
using UnityEngine;

public class HailOfArrows_CustomAnimationEffect :
	MonoBehaviour,
	ICustomAnimationEffect
{
	[SerializeField]
	int _duplicateCount = 2;
	[SerializeField]
	float _duplicateDelay = 0.2f;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
	                                                 Effect effect,
	                                                 Character caster)
	{
		for (int i = 0; i < _duplicateCount; i++) {
			yield return new WaitForSeconds(_duplicateDelay);
			GameObject effectDuplicate =
				Instantiate(effect.gameObject) as GameObject;
			effectDuplicate.transform.parent = transform.parent;
			effectDuplicate.transform.localScale = Vector3.one;

			// Integer ranges exclude the top value, so x falls in -100 to 99 and y in 80 to 119.
			float x = Random.Range(-100, 100);
			float y = Random.Range(80, 120);

			effectDuplicate.transform.localPosition = new Vector3(x, y);
		}
	}
}
