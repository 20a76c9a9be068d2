/*
 * Throws the effect in an arc from the caster to the target, then spawns an explosion at this
 * object's position, plays the explosion sound and destroys itself. The explosion waits until
 * JumpToPosition has finished.
 */
using UnityEngine;
using System.Collections;

public class FlamingSkullBomb_CustomAnimationEffect : MonoBehaviour,
	ICustomAnimationEffect
{
	[SerializeField]
	GameObject bombFx;
	[SerializeField]
	Vector3 _playerOffset = new Vector3(0, -25);
	[SerializeField]
	Vector3 _monsterOffset = new Vector3(0, 0);

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
	                                                 Effect effect,
	                                                 Character caster)
	{
		// Converts the caster's world position into the effect parent's local space so it can be
		// combined with the local target position, then adds the caster sprite's local offset.
		var startPos = effect.transform.parent.InverseTransformPoint(caster.transform.position) + caster.Sprite.transform.localPosition;
		var targetPos = effect.transform.localPosition;

		targetPos += new Vector3(-target.attackEffectOffset.x, target.attackEffectOffset.y);

		targetPos += !target.isPlayer ? _monsterOffset : _playerOffset;

		// The peak sits halfway across and 35 units above the higher end point.
		var peakPos = new Vector3(Mathf.Lerp(startPos.x, targetPos.x, 0.5f), Mathf.Max(startPos.y, targetPos.y) + 35);
		yield return StartCoroutine(JalririaExtensions.JumpToPosition(effect.gameObject, startPos, peakPos, targetPos, 0.5f, 0.3f));

		GameObject bomb = Instantiate(bombFx) as GameObject;
		MediaLibrary.Instance.PlayAudio("explosion", 0f);
		bomb.transform.parent = transform.parent;
		bomb.transform.localScale = Vector3.one;
		bomb.transform.localPosition = transform.localPosition;

		Destroy(gameObject);
	}
}
