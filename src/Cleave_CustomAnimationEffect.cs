/*
 * Creates a cleaving look by drawing the target's current sprite twice on the combat effects
 * panel, as the top half and the bottom half of a vertically filled sprite. After a delay both
 * halves fade to _startColor and slide apart sideways with iTween over _splitTime. They then fade
 * to _endColor and are destroyed together with this component.
 */
using System.Collections;
using UnityEngine;

public class Cleave_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
    [SerializeField]
    private float _splitDelay = 0.75f;
    [SerializeField]
    private float _splitSpeed = 1;
    [SerializeField]
    private float _splitTime = 0.75f;
    [SerializeField]
    private float _fadeTime = 0.25f;
    [SerializeField]
    private Color _startColor = Color.cyan;
    [SerializeField]
    private Color _endColor = Color.cyan;

    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
    {
        var topHalf = new GameObject();
        var bottomHalf = new GameObject();

        topHalf.transform.SetParentKeepingLocalScale(CombatEffectsPanel.Instance.transform);
        bottomHalf.transform.SetParentKeepingLocalScale(CombatEffectsPanel.Instance.transform);

        topHalf.transform.position = target.transform.position;
        bottomHalf.transform.position = target.transform.position;

        AddHalvedSprite(topHalf, false, target);
        AddHalvedSprite(bottomHalf, true, target);

        // Subtracting _fadeTime makes the fade-in finish exactly at _splitDelay. With the
        // defaults, it waits 0.5 s, fades for 0.25 s, and the split starts at 0.75 s.
        yield return new WaitForSeconds(_splitDelay - _fadeTime);

        TweenColor.Begin(topHalf, _fadeTime, _startColor);
        TweenColor.Begin(bottomHalf, _fadeTime, _startColor);

        yield return new WaitForSeconds(_fadeTime);

        iTween.MoveAdd(topHalf, iTween.Hash("x", -_splitSpeed, "time", _splitTime));
        iTween.MoveAdd(bottomHalf, iTween.Hash("x", _splitSpeed, "time", _splitTime));

        // In the same way, the fade-out finishes as the move ends. With the defaults, the fade
        // starts 0.5 s into the 0.75 s move and lasts 0.25 s.
        yield return new WaitForSeconds(_splitTime - _fadeTime);

        TweenColor.Begin(topHalf, _fadeTime, _endColor);
        TweenColor.Begin(bottomHalf, _fadeTime, _endColor);

        yield return new WaitForSeconds(_fadeTime);
        
        NGUITools.Destroy(topHalf);
        NGUITools.Destroy(bottomHalf);

        NGUITools.Destroy(this);
    }

    private UISprite AddHalvedSprite(GameObject parent, bool inverted, Character source)
    {
        var sprite = NGUITools.AddSprite(parent, source.Atlas, source.CurrentSprite);

        sprite.type = UIBasicSprite.Type.Filled;
        sprite.fillDirection = UIBasicSprite.FillDirection.Vertical;
        sprite.pivot = source.Sprite.pivot;
        sprite.fillAmount = 0.5f;
        // invert picks which half the 0.5 fill keeps: the top half passes false and the bottom
        // half passes true.
        sprite.invert = inverted;
        sprite.color = _endColor;
        sprite.depth = 100;

        sprite.MakePixelPerfect();

        sprite.transform.localPosition = source.Sprite.transform.localPosition;

        return sprite;
    }
}
