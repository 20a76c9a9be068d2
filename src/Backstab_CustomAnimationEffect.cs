/*
 * Attaches a sword-stab sprite to the target. Once the sword animation's sprite name contains the
 * number _tipEnableFrame, it shows a blade-tip sprite drawn over the target.
 */
using System.Collections;
using UnityEngine;

public class Backstab_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
    [SerializeField]
    private int _tipEnableFrame;

    private UISprite _sword;
    private UISprite _tip;

    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
    {
        _tip.enabled = false;

        transform.parent = target.transform;
        transform.localPosition = effect.offset + new Vector3(target.attackEffectOffset.x, -target.spriteOffset.y);

        // For dragons the sword is raised 85 units and drawn in front, and the tip is never shown.
        // For other targets the sword is drawn behind the target and the tip in front, so the
        // blade appears to pass through.
        if (target.isDragon)
        {
            transform.localPosition += new Vector3(0, 85);
            _sword.depth = target.Sprite.depth + 1;
        }
        else
        {
            _sword.depth = target.Sprite.depth - 1;
        }

        _tip.depth = target.Sprite.depth + 1;
        _sword.enabled = true;
        _sword.GetComponent<UISpriteAnimation>().ResetToBeginning();

        while(!_sword.spriteName.Contains(_tipEnableFrame.ToString()))
        {
            yield return null;
        }

        if (!target.isDragon)
        {
            _tip.enabled = true;
            _tip.GetComponent<UISpriteAnimation>().ResetToBeginning();
        }
    }

    private void Awake()
    {
        _sword = GetComponent<UISprite>();
        _tip = transform.GetChild(0).GetComponent<UISprite>();
    }
}
