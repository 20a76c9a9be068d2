/*
 * Shows a screen overlay for 0.1 seconds, then makes each character that takes damage flash by
 * swapping its sprite atlas for a copy that uses a luminosity shader. From DoCustomStuff onward it
 * listens to Character.DamageReceived and Skill.SkillEnded. When a skill whose name contains
 * "chain" or "conditionstorm" ends, it unsubscribes, restores the saved atlases, destroys the
 * copies and destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ChainLightning_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
    [SerializeField]
    private Shader _luminousShader;
    [SerializeField]
    private GameObject _screenOverlay;

    /// <summary>
    /// Each character's original atlas, saved on its first flash and restored when its last
    /// overlapping flash ends or when the skill ends.
    /// </summary>
    private readonly Dictionary<Character, UIAtlas> _defaultAtlases = new Dictionary<Character, UIAtlas>();
    /// <summary>
    /// The number of flashes running per character, so that overlapping hits restore the atlas only
    /// once, after the last one finishes.
    /// </summary>
    private readonly Dictionary<Character, int> _activeFlashes = new Dictionary<Character, int>();
    private readonly List<UIAtlas> _luminousAtlases = new List<UIAtlas>();
    
    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
    {
        Character.DamageReceived += HandleDamageReceived;
        Skill.SkillEnded += SkillEnded;
        NGUITools.SetActive(_screenOverlay, true);

        yield return new WaitForSeconds(0.1f);

        NGUITools.SetActive(_screenOverlay, false);

        // The null check covers the case where SkillEnded has already destroyed this object before
        // the delayed action runs.
        this.DelayedAction(() =>
        {            
            if (this != null)
            {
                GetComponent<UISprite>().enabled = false;
            }
        }, 1);
    }

    private void SkillEnded(Skill skill)
    {
        if (skill.name.ToLower().Contains("chain") || skill.name.ToLower().Contains("conditionstorm"))
        {
            Skill.SkillEnded -= SkillEnded;
            Character.DamageReceived -= HandleDamageReceived;

            StopAllCoroutines();
            foreach (var pair in _defaultAtlases)
            {
                pair.Key.Sprite.atlas = pair.Value;
                pair.Key.BlinkWithDamage = true;
            }
            foreach (var luminousAtlas in _luminousAtlases)
            {
                Destroy(luminousAtlas.gameObject);
            }

            GetComponent<UISprite>().enabled = false;
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Alternates luminosity 1, 0, 1, 0 in 0.05 s steps, 0.2 s in total. With two overlapping hits
    /// the count goes 1 then 2. The first to finish drops it to 1 and leaves the atlas alone, and
    /// the second drops it to 0 and restores the default atlas.
    /// </summary>
    private IEnumerator PlayEffect(Character target)
    {
        target.BlinkWithDamage = false;

        if (!_defaultAtlases.ContainsKey(target))
        {
            _defaultAtlases[target] = target.Sprite.atlas;
            _activeFlashes[target] = 0;
        }
        _activeFlashes[target]++;
        var atlas = GetLuminousAtlas(target.Sprite);
        _luminousAtlases.Add(atlas);

        var flashTime = 0.05f;
        target.Sprite.atlas = atlas;
        UpdateSpriteLuminosity(target.Sprite, 1);

        yield return new WaitForSeconds(flashTime);
        UpdateSpriteLuminosity(target.Sprite, 0);

        yield return new WaitForSeconds(flashTime);
        UpdateSpriteLuminosity(target.Sprite, 1);

        yield return new WaitForSeconds(flashTime);
        UpdateSpriteLuminosity(target.Sprite, 0);

        yield return new WaitForSeconds(flashTime);

        _luminousAtlases.Remove(atlas);
        Destroy(atlas.gameObject);
        if (--_activeFlashes[target] == 0)
        {
            target.Sprite.atlas = _defaultAtlases[target];
            _defaultAtlases.Remove(target);
            _activeFlashes.Remove(target);

            target.BlinkWithDamage = true;
        }
    }

    private UIAtlas GetLuminousAtlas(UISprite sprite)
    {
        var atlas = Instantiate(sprite.atlas) as UIAtlas;

        // The material is copied so that the shader swap and the _Luminosity changes affect only
        // this atlas copy, not the material the original atlas uses.
        atlas.spriteMaterial = new Material(atlas.spriteMaterial);
        atlas.spriteMaterial.shader = _luminousShader;
        atlas.spriteMaterial.color = Color.white;

        return atlas;
    }

    private void UpdateSpriteLuminosity(UISprite sprite, float luminosity)
    {
        sprite.atlas.spriteMaterial.SetFloat("_Luminosity", luminosity);

        sprite.enabled = false;
        sprite.enabled = true;
    }

    private void HandleDamageReceived(Character target)
    {
        StartCoroutine(PlayEffect(target));
    }
}
