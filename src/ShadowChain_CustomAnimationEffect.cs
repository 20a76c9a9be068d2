/*
 * Plays one slice of a strike animation for each damage event of the caster's selected skill.
 * DoCustomStuff sets the skill's callback damage delay, subscribes PlayAttack to DamageDealt, and
 * hides the animation. It waits until the expected number of strikes has played or the target's
 * hpTarget reaches zero. It then unsubscribes and destroys the effect.
 */
using System.Collections;
using UnityEngine;

public class ShadowChain_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	private int _dealtStrikes;
	private UISpriteAnimation _animation;
	private Skill _skill;
	[SerializeField]
	private float _fadeTime = 0.1f;
	[SerializeField]
	private int _framesPerStrike = 4;
	[SerializeField]
	private float _damageDelay = 0.2f;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		_skill = caster.SelectedSkill;
		_skill.CallbackDamageDelay = _damageDelay;
		_skill.DamageDealt += PlayAttack;
		_animation = ((Component)this).GetComponent<UISpriteAnimation>();
		TweenAlpha.Begin(((Component)_animation).gameObject, 0f, 0f);
		// Strikes are one plus the ExtraAttack child skill's value at the current level, read from
		// a zero-based array. A value of 2 at level 1 gives 3 strikes.
		int strikes = 1 + (int)_skill.childskills.Find((Skill.ChildSkill x) => x.skill == SkillsEnum.ExtraAttack).skillLevelValues[_skill.Level - 1];
		while (_dealtStrikes < strikes && target.hpTarget > 0)
		{
			yield return (object)new WaitForSeconds(_damageDelay);
		}
		_skill.DamageDealt -= PlayAttack;
		UnityEngine.Object.Destroy((UnityEngine.Object)((Component)effect).gameObject);
	}

	private IEnumerator AttackAnimation()
	{
		TweenAlpha.Begin(((Component)_animation).gameObject, 0f, 1f);
		_animation.ResetToBeginning();
		// Each strike starts its own block of _framesPerStrike frames. With 4 frames, strike 1
		// starts at frame 3 and strike 2 at frame 7.
		_animation.CurrentFrame = _framesPerStrike * _dealtStrikes - 1;
		// Shows the slice for its frame count divided by the frame rate. Four frames at 8 fps stay
		// visible 0.5 s before fading.
		yield return (object)new WaitForSeconds((float)_framesPerStrike * (1f / _animation.framesPerSecond));
		TweenAlpha.Begin(((Component)_animation).gameObject, _fadeTime, 0f);
		_dealtStrikes++;
	}

	private void PlayAttack()
	{
		((MonoBehaviour)this).StartCoroutine(AttackAnimation());
	}
}
