/*
 * Puts a copy of the caster under the effect at an offset that depends on its side: the chair
 * object for players and the caster's own object for monsters. It tints the effect sprite and all
 * of the copy's sprites red and fades them in. After _fadeOutAt seconds it fades them out again.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Charge_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
    [SerializeField]
    private float _fadetime = 0.25f;
    [SerializeField]
    private float _fadeOutAt = 0.75f;
    [SerializeField]
    private Vector3 _playerOffset = new Vector3(-10, -90);
    [SerializeField]
    private Vector3 _monsterOffset = new Vector3(10, 45);

    private List<UISprite> _sprites = new List<UISprite>();
    private Color _startColor = new Color(1, 0, 0, 0);
    private Color _endColor = new Color(1, 0, 0, 1);

    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
    {
        GameObject characterCopy = null;

        if (caster.isPlayer)
        {
            Transform chair = GameManager.Instance.GetCharacterChair(caster);

            if (chair != null)
            {
                characterCopy = (GameObject)Instantiate(chair.gameObject);
            }
        }
        else
        {
            characterCopy = (GameObject)Instantiate(caster.gameObject);
        }

        characterCopy.name = "EffectAddon_User";
        
        characterCopy.transform.SetParentKeepingLocalScale(effect.transform);
        characterCopy.transform.localPosition = !caster.isPlayer ? _monsterOffset : _playerOffset;

        effect.sprite.color = _startColor;
        _sprites.Add(effect.sprite);

        foreach(var sprite in characterCopy.GetComponentsInChildren<UISprite>())
        {
            sprite.color = _startColor;
            sprite.depth = effect.sprite.depth + 1;
            _sprites.Add(sprite);
        }

        _sprites.ForEach(UpdateSpriteAlpha);

        yield return new WaitForSeconds(_fadeOutAt);

        _sprites.ForEach(UpdateSpriteAlpha);
    }

    private void UpdateSpriteAlpha(UISprite obj)
    {
        // Chooses the direction from the current alpha: a sprite at alpha 0 tweens to opaque red,
        // and any other tweens to transparent red. The first ForEach therefore fades in from
        // _startColor. The second, with the defaults, runs 0.75 s later, which is 0.5 s after the
        // 0.25 s fade-in has ended, and fades out.
        TweenColor.Begin(obj.gameObject, _fadetime, obj.color.a != 0 ? _startColor : _endColor);
    }
}
