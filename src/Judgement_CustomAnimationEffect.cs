/*
 * Plays lightning flashes on a target while a skill whose name contains "judgement" resolves its
 * bolts. Static Skill events feed it. SkillUsed records each skill whose effect contains
 * "lightning" and listens to its DamageThroughSavingThrow. EffectCreated takes the bolt count from
 * the judgement skill's callback skills. DoCustomStuff moves the target sprite onto a copied atlas
 * that uses the effect shader, waits until the count is known, and holds the book animation in a
 * loop until every bolt is counted or the target dies. It then restores the original atlas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Judgement_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	[SerializeField]
	private GameObject _rasterBlack;
	[SerializeField]
	private GameObject _rasterWhite;
	[SerializeField]
	private Shader _effectShader;
	private GameObject _target;
	private UISprite _sprite;
	private UIAtlas _atlasCopy;
	private List<Skill> _skills = new List<Skill>();
	/// <summary>
	/// -1 means the bolt count is not known yet. DoCustomStuff waits while it is -1, and
	/// HandleEffectCreated writes it only while it is -1, so the first matching skill sets it.
	/// </summary>
	private int _lightningBoltCount = -1;
	/// <summary>
	/// Counts resolved bolts. A failed save adds to it at once; a successful save adds to it only
	/// after the flash sequence ends.
	/// </summary>
	private int _lightningBoltStrikes;
	[SerializeField]
	private int _bookLoopStartFrame = 11;
	[SerializeField]
	private int _bookLoopEndFrame = 14;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		target.BlinkWithDamage = false;
		_target = ((Component)target).gameObject;
		_sprite = _target.GetComponentInChildren<UISprite>();
		UISpriteAnimation animation = ((Component)this).GetComponent<UISpriteAnimation>();
		UIAtlas defaultAtlas = _sprite.atlas;
		// The atlas and its material are copied, so the shader and colour changes below apply to
		// this sprite alone and not to every sprite sharing the original atlas.
		_atlasCopy = UnityEngine.Object.Instantiate((UnityEngine.Object)_sprite.atlas) as UIAtlas;
		_atlasCopy.spriteMaterial = new Material(_sprite.atlas.spriteMaterial);
		_atlasCopy.spriteMaterial.shader = _effectShader;
		_atlasCopy.spriteMaterial.SetFloat("_Luminosity", 0f);
		_atlasCopy.spriteMaterial.color = Color.white;
		_rasterBlack.SetActive(false);
		_rasterWhite.SetActive(false);
		_sprite.atlas = _atlasCopy;
		while (_lightningBoltCount == -1)
		{
			yield return null;
		}
		// Holds the book animation in a frame range while bolts resolve. With the defaults 11 and
		// 14, any frame past 14 jumps back to 11.
		while (_lightningBoltStrikes < _lightningBoltCount && !target.isDead)
		{
			if (animation.CurrentFrame > _bookLoopEndFrame)
			{
				animation.CurrentFrame = _bookLoopStartFrame;
			}
			yield return null;
		}
		_sprite.atlas = defaultAtlas;
		target.BlinkWithDamage = true;
	}

	private void OnEnable()
	{
		Skill.SkillUsed += HandleSkillUsed;
		Skill.EffectCreated += HandleEffectCreated;
	}

	private void OnDisable()
	{
		Skill.SkillUsed -= HandleSkillUsed;
		Skill.EffectCreated -= HandleEffectCreated;
		// Detaches LightningEffect from every skill recorded while this component was enabled.
		UnregisterSkillEventListeners();
	}

	private void RegisterSkillEventListeners(Skill skill)
	{
		skill.DamageThroughSavingThrow += LightningEffect;
	}

	private void UnregisterSkillEventListeners()
	{
		foreach (Skill skill in _skills)
		{
			skill.DamageThroughSavingThrow -= LightningEffect;
		}
	}

	private void HandleEffectCreated(Skill skill)
	{
		if (skill.skillName.ToLower().Contains("judgement") && _lightningBoltCount == -1)
		{
			_lightningBoltCount = skill.callbackSkills.Count;
		}
	}

	private void HandleSkillUsed(Skill skill)
	{
		if (skill.effect.Contains("lightning"))
		{
			_skills.Add(skill);
			RegisterSkillEventListeners(skill);
		}
	}

	/// <summary>
	/// A successful save starts a flash, and the strike is counted when the flash ends. A failed
	/// save is counted at once with no flash.
	/// </summary>
	private void LightningEffect(bool success)
	{
		if (success)
		{
			((MonoBehaviour)this).StartCoroutine(PlayLightningEffects());
		}
		else
		{
			_lightningBoltStrikes++;
		}
	}

	private IEnumerator PlayLightningEffects()
	{
		// The flash raises luminosity with the black raster shown and pulses cyan and white for
		// 0.05 s each. It then swaps to the white raster and pulses again. Last, it fades the
		// colour from gray to white over 0.25 s while the black raster fades out.
		_atlasCopy.spriteMaterial.SetFloat("_Luminosity", 1f);
		_rasterBlack.SetActive(true);
		yield return ((MonoBehaviour)this).StartCoroutine(TweenColor(Color.cyan, Color.cyan, 0.05f));
		yield return ((MonoBehaviour)this).StartCoroutine(TweenColor(Color.white, Color.white, 0.05f));
		_rasterBlack.SetActive(false);
		_rasterWhite.SetActive(true);
		yield return ((MonoBehaviour)this).StartCoroutine(TweenColor(Color.cyan, Color.cyan, 0.05f));
		yield return ((MonoBehaviour)this).StartCoroutine(TweenColor(Color.white, Color.white, 0.05f));
		_rasterBlack.SetActive(true);
		_rasterWhite.SetActive(false);
		_atlasCopy.spriteMaterial.SetFloat("_Luminosity", 0f);
		TweenAlpha.Begin(_rasterBlack, 0.25f, 0f);
		yield return ((MonoBehaviour)this).StartCoroutine(TweenColor(Color.gray, Color.white, 0.25f));
		// Resets the black raster to full alpha before hiding it, so the next flash starts opaque.
		TweenAlpha.Begin(_rasterBlack, 0f, 1f);
		_rasterBlack.SetActive(false);
		_lightningBoltStrikes++;
	}

	/// <summary>
	/// Blends the copied material's colour from one value to another over the given number of
	/// seconds. When from equals to, it holds that colour for the whole time.
	/// </summary>
	private IEnumerator TweenColor(Color from, Color to, float duration)
	{
		float time = 0f;
		while (time < duration)
		{
			yield return (object)new WaitForEndOfFrame();
			_atlasCopy.spriteMaterial.color = Color.Lerp(from, to, time / duration);
			// MarkAsChanged makes NGUI refresh the sprites that use the atlas, so the new material
			// colour shows.
			_atlasCopy.MarkAsChanged();
			time += Time.deltaTime;
		}
	}
}
