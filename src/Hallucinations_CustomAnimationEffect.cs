/*
 * Shows doubled vision of the party. Two movers under the effect's parent each receive tinted
 * copies of every party member and their chair. The copies fade in, slide apart in opposite
 * directions, fade out and are destroyed. The effect object itself is left in place.
 */
using System.Collections;
using UnityEngine;

public class Hallucinations_CustomAnimationEffect :
	MonoBehaviour,
	ICustomAnimationEffect
{
	bool _doNotAnimate = false;

	[SerializeField]
	float _speed = 1;
	[SerializeField]
	float _moveTime = 1;
	[SerializeField]
	float _maxAlpha = 0.75f;
	[SerializeField]
	float _fadeTime = 0.1f;
	[SerializeField]
	Color _rightColor = Color.green;
	[SerializeField]
	Color _leftColor = Color.magenta;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
		Effect effect,
		Character caster)
	{
		// Only the first call on a given instance animates; later calls return at once.
		if (_doNotAnimate) yield break;
		_doNotAnimate = true;

		var mover_right = NGUITools.AddChild(effect.transform.parent.gameObject);
		var mover_left = NGUITools.AddChild(effect.transform.parent.gameObject);
		AddPartyDuplicates(mover_right, _rightColor, 102);
		AddPartyDuplicates(mover_left, _leftColor, 101);
		TweenAllAlpha(mover_right, _maxAlpha, _fadeTime);
		TweenAllAlpha(mover_left, _maxAlpha, _fadeTime);
		iTween.MoveAdd(mover_right, iTween.Hash(
			"x", _speed,
			"time", _moveTime,
			"easetype", iTween.EaseType.linear));
		iTween.MoveAdd(mover_left, iTween.Hash(
			"x", -_speed,
			"time", _moveTime,
			"easetype", iTween.EaseType.linear));
		// With the defaults the copies fade in over 0.1 s, move for 1 s, and start fading out at
		// 0.9 s, so the fade ends as the move does.
		yield return new WaitForSeconds(_moveTime - _fadeTime);
		TweenAllAlpha(mover_right, 0, _fadeTime);
		TweenAllAlpha(mover_left, 0, _fadeTime);
		yield return new WaitForSeconds(_fadeTime);

		Destroy(mover_right);
		Destroy(mover_left);
	}

	void TweenAllAlpha(GameObject parent, float alpha, float time)
	{
		var sprites = parent.GetComponentsInChildren<UISprite>();
		foreach (var sprite in sprites) {
			TweenAlpha.Begin(sprite.gameObject, time, alpha);
		}
	}

	void AddPartyDuplicates(GameObject parent, Color color, int depth)
	{
		var transparent = color;
		// Copies start fully transparent in the chosen tint, and TweenAllAlpha raises them to
		// _maxAlpha.
		transparent.a = 0;
		var party = GetParty();
		foreach (var partyMember in party) {
			var dupe = NGUITools.AddChild(parent, partyMember.gameObject);
			dupe.transform.position = partyMember.transform.position;
			var chair = GameManager.Instance.GetCharacterChair(partyMember);

			if (chair != null) {
				GameObject chairClone = Instantiate(chair.gameObject) as GameObject;
				chairClone.transform.SetParentKeepingLocalScale(dupe.transform);
				chairClone.transform.localPosition = new Vector3(0, 37);
			}

			var sprites = dupe.GetComponentsInChildren<UISprite>();
			foreach (var sprite in sprites) {
				// The right set uses depth 102 and the left set 101, so right copies draw over
				// left ones.
				sprite.depth = depth;
				sprite.color = transparent;
			}
		}
	}

	System.Collections.Generic.List<Character> GetParty()
	{
		var party = new System.Collections.Generic.List<Character>();
		// Entries whose Value is null are skipped, so empty slots get no copies.
		foreach (var player in GameManager.Instance.players) {
			if (player.Value != null) party.Add(player.Value);
		}
		return party;
	}
}
