/*
 * Plays the fear visual: shows a floater over the caster, waits for the target's saving throw
 * result, and only when that result is false spawns a chicken sprite that drifts off, clucks and
 * is removed. The object destroys itself at the end in every case.
 */
using UnityEngine;
using System.Collections;

public class Fear_CustomAnimationEffect : MonoBehaviour,
	ICustomAnimationEffect
{
	bool? _rollResult;
	[SerializeField]
	GameObject chickenFx;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
		Effect effect,
		Character caster)
	{
		caster.ShowFloater(Language.Get("Battle_Floater_Fear"), 0, false);
		target.SavingThrowResult += HandleSavingThrowResult;

		// Waits until the handler has stored a result or the target dies; a dead target leaves the
		// result null, which counts as a miss.
		while (_rollResult == null && !target.isDead)
			yield return null;

		target.SavingThrowResult -= HandleSavingThrowResult;
		yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);

		bool miss = _rollResult ?? true;

		if (!miss) {
			GameObject chicken =
				Instantiate(chickenFx) as GameObject;
			chicken.transform.parent = transform.parent;
			chicken.transform.localScale = Vector3.one;
			chicken.GetComponent<UISprite>().MakePixelPerfect();
			chicken.transform.position = transform.position;
			yield return new WaitForSeconds(0.75f);
			iTween.MoveBy(chicken, iTween.Hash("amount",
				new Vector3(-5, 2.5F, 0),
				"time", 1.8f,
				"easetype", iTween.EaseType.linear));
			yield return new WaitForSeconds(1.1f);
			MediaLibrary.Instance.PlayChickenSound();
			yield return new WaitForSeconds(0.7f);
			Destroy(chicken);
		}

		Destroy(gameObject);
	}

	void HandleSavingThrowResult(bool obj)
	{
		_rollResult = obj;
	}
}
