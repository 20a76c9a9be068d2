/*
 * Parents the decoy to the target and draws it behind a player or in front of a monster. Every
 * frame it keeps the decoy at the target's position plus the effect offset, until the effect is
 * marked for destruction.
 */
using System.Collections;

using UnityEngine;

public class Decoy_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
    {
        effect.transform.parent = target.transform;

        if (target.isPlayer)
        {
            GetComponent<UISprite>().depth = target.Sprite.depth - 5;
        }
        else
        {
            GetComponent<UISprite>().depth = target.Sprite.depth + 1;
        }

        StartCoroutine(UpdatePosition(effect.gameObject, target.transform, effect.offset));

        while (!effect.MarkedAsCanDestroy)
        {
            // Polls every 0.1 s. The follow loop ends on its own once the effect object is
            // destroyed and go becomes null.
            yield return new WaitForSeconds(.1f);
        }

        Destroy(effect.gameObject);
    }

    private IEnumerator UpdatePosition(GameObject go, Transform target, Vector3 offset)
    {
        while (go != null)
        {
            go.transform.position = target.position;
            go.transform.localPosition += offset;

            yield return null;
        }
    }
}
