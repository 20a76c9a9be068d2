/*
 * Lets a named caster say a chat line, then throws the effect in an arc from caster to target.
 * Afterwards it spawns an explosion at this object's position, plays its sound and destroys
 * itself.
 */
using System.Collections;
using UnityEngine;

public class JesterBomb_CustomAnimationEffect :
	MonoBehaviour,
	ICustomAnimationEffect
{
	[SerializeField]
	GameObject bombFx;
	[SerializeField]
	Vector3 _playerOffset = new Vector3(0, -25);
	[SerializeField]
	Vector3 _monsterOffset = new Vector3(0, 0);

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		// inBattleChat is set only around the chat request, and the cast to MonsterCharacter is
		// reached only for the two caster names checked.
		MasterManager.Instance.inBattleChat = true;
		if (caster.name == "Pestering Jester") {
			ChatManager.Instance.RandomChat(ChatCategory.PesteringJester, 1f, ((MonsterCharacter)caster).ChatIndex);
		} else if (caster.name == "Jake Grim") {
			ChatManager.Instance.RandomChat(ChatCategory.JakeGrim, 1f, ((MonsterCharacter)caster).ChatIndex);
		}
		MasterManager.Instance.inBattleChat = false;

		var startPos = effect.transform.parent.InverseTransformPoint(caster.transform.position);
		var targetPos = effect.transform.localPosition;

		// Both attack effect offsets have their x negated before being added.
		startPos += new Vector3(-caster.attackEffectOffset.x, caster.attackEffectOffset.y);
		targetPos += new Vector3(-target.attackEffectOffset.x, target.attackEffectOffset.y);

		targetPos += !target.isPlayer ? _monsterOffset : _playerOffset;

		// The peak sits halfway across and 75 units above the higher of the two points.
		var peakPos = new Vector3(Mathf.Lerp(startPos.x, targetPos.x, 0.5f), Mathf.Max(startPos.y, targetPos.y) + 75);
		yield return StartCoroutine(JalririaExtensions.JumpToPosition(effect.gameObject, startPos, peakPos, targetPos, 0.6f, 0.4f));

		GameObject bomb = Instantiate(bombFx) as GameObject;
		MediaLibrary.Instance.PlayAudio("explosion", 0f);
		bomb.transform.parent = transform.parent;
		bomb.transform.localScale = Vector3.one;
		bomb.transform.localPosition = transform.localPosition;

		Destroy(gameObject);
	}
}
