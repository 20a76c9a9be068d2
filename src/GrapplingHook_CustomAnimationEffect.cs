/*
 * Plays the hook animation up to a set frame and holds it there until the target's saving throw
 * arrives. It then fades out on a dodge or plays the rest of the animation as the pull. A cancel
 * event from Skill or the target's death also ends the wait.
 */
using UnityEngine;
using System.Collections;

public class GrapplingHook_CustomAnimationEffect : MonoBehaviour,
	ICustomAnimationEffect
{
	UISprite _sprite;
	UISpriteAnimation _animation;
	[SerializeField]
	int _waitForSaveRollFrame = 5;
	bool? _rollResult;
	bool _cancel;

	void Awake()
	{
		_sprite = GetComponent<UISprite>();
		_animation = GetComponent<UISpriteAnimation>();
	}

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
	                                                 Effect effect,
	                                                 Character caster)
	{
		target.SavingThrowResult += HandleSavingThrowResult;
		Skill.CancelCustomAnimationEffects += HandleCancelCustomAnimationEffects;

		// Frame matching is a substring test on the sprite name, so frame 5 matches any name
		// containing "5", such as one ending in 15.
		while (!_sprite.spriteName.Contains(_waitForSaveRollFrame.ToString())) {
			yield return null;
		}

		_animation.enabled = false;

		while (_rollResult == null && !target.isDead && !_cancel)
			yield return null;

		target.SavingThrowResult -= HandleSavingThrowResult;
		Skill.CancelCustomAnimationEffects -= HandleCancelCustomAnimationEffects;

		yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);

		// A null result, left by death or cancel, is treated as a dodge.
		bool dodgePull = _rollResult ?? true;

		if (dodgePull)
		{
			TweenAlpha.Begin(gameObject,
				0.1f,
				0);
			yield return new WaitForSeconds(0.1f);
		} else {
			_animation.enabled = true;
			while (_animation.isPlaying)
				yield return null;
		}

		Destroy(gameObject);
	}

	void HandleSavingThrowResult(bool obj)
	{
		_rollResult = obj;
	}

	void HandleCancelCustomAnimationEffects()
	{
		_cancel = true;
	}
}
