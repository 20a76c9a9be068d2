/*
 * Drops each child boulder in turn from a random x to the floor level while spinning it. When a
 * spin finishes, iTween calls Bounce on this object, which shakes the background panel and sends
 * the boulder off in a short arc. The object waits until every boulder has finished bouncing, then
 * one more second, and destroys itself.
 */
using System.Collections;
using UnityEngine;

public class HardSurfaces_CustomAnimationEffect :
	MonoBehaviour,
	ICustomAnimationEffect
{
	/// <summary>
	/// Incremented at the end of each BounceAway and compared with the child count to tell when all
	/// boulders are done.
	/// </summary>
	int _bounces;

	[SerializeField]
	int _dropAreaWidth = 200;
	[SerializeField]
	int _floorLevel = -100;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
	                                                 Effect effect,
	                                                 Character caster)
	{
		foreach (Transform child in transform) {
			child.SetLocalX(Random.Range(-0.5f * _dropAreaWidth, 0.5f * _dropAreaWidth));
			float fallTime = Random.Range(0.4f, 0.6f);
			TweenPosition.Begin(child.gameObject,
				fallTime,
				new Vector3(child.transform.localPosition.x, _floorLevel));
			int direction = Random.value > 0.5 ? -1 : 1;
			iTween.RotateAdd(child.gameObject, iTween.Hash(
				"z", 360 * Random.Range(1f, 0.5f) * direction,
				"time", fallTime,
				"easetype", iTween.EaseType.linear,
				"oncomplete", "Bounce",
				"oncompleteparams", child,
				"oncompletetarget", gameObject));
			// Boulders start 0.25 s apart, and each fall lasts 0.4 to 0.6 s.
			yield return new WaitForSeconds(0.25f);
		}

		while (_bounces < transform.childCount)
			yield return null;

		yield return new WaitForSeconds(1);
		Destroy(gameObject);
	}

	void Bounce(Transform boulder)
	{
		iTween.ShakePosition(ScreenHelper.Instance.GetScreen("Panel-Background"), Vector3.one * 0.1f, 0.1f);
		StartCoroutine(BounceAway(boulder));
	}

	/// <summary>
	/// The parameter shadows the component's transform, so every use here refers to the boulder.
	/// </summary>
	IEnumerator BounceAway(Transform transform)
	{
		int direction = Random.value > 0.5 ? -1 : 1;
		Vector3 startPos = transform.localPosition;
		// The end point lies 50 to 99 units to one side and 100 units below the landing point; the
		// peak is halfway across and 25 units up.
		Vector3 endPos = new Vector3(startPos.x + Random.Range(50, 100) * direction, transform.localPosition.y - 100);
		Vector3 peakPos = new Vector3(Mathf.Lerp(startPos.x, endPos.x, 0.5f), startPos.y + 25);
		iTween.RotateAdd(transform.gameObject, Vector3.forward * 360 * Random.Range(0.5f, 1f) * direction, 3);

		float time = 0;
		float duration = 0.1f;
		Interpolate.Function ease = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
		while (time < duration)
		{
			time += Time.deltaTime;
			Vector3 pos = Vector3.zero;
			float t = time / duration;

			pos.x = Mathf.Lerp(startPos.x, peakPos.x, t);
			pos.y = (float)ease(startPos.y, peakPos.y - startPos.y, time, duration);

			transform.localPosition = pos;
			yield return null;
		}

		TweenAlpha.Begin(transform.gameObject, 0.5f, 0);

		time = 0;
		duration = 0.3f;
		ease = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);

		while (time < duration)
		{
			time += Time.deltaTime;
			Vector3 pos = Vector3.zero;
			float t = time / duration;

			pos.x = Mathf.Lerp(peakPos.x, endPos.x, t);
			pos.y = (float)ease(peakPos.y, endPos.y - peakPos.y, time, duration);

			transform.localPosition = pos;
			yield return null;
		}
		_bounces++;
	}
}
