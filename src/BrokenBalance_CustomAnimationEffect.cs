/*
 * Gathers every enabled panel except the status bar and rocks them together around z, through 20,
 * 0, -30, 5, -2 and back to 0 degrees. Each step takes 0.5 seconds, so the sway lasts 3 seconds,
 * and the object destroys itself half a second later.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BrokenBalance_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
    private List<GameObject> _layers = new List<GameObject>();

    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
    {
        foreach(var screen in ScreenHelper.Instance.GetEnabledPanelsWithoutStatusBar())
        {
            _layers.Add(ScreenHelper.Instance.GetScreen(screen));
        }

        yield return StartCoroutine(RotateWildly());

        yield return new WaitForSeconds(0.5f);
        Destroy(gameObject);
    }

    private IEnumerator RotateWildly()
    {
        yield return StartCoroutine(Rotate(0.5f, 20, iTween.EaseType.easeInCirc));
        yield return StartCoroutine(Rotate(0.5f, 0, iTween.EaseType.easeOutCirc));
        yield return StartCoroutine(Rotate(0.5f, -30, iTween.EaseType.easeInCirc));
        yield return StartCoroutine(Rotate(0.5f, 5, iTween.EaseType.linear));
        yield return StartCoroutine(Rotate(0.5f, -2, iTween.EaseType.easeInOutBounce));
        yield return StartCoroutine(Rotate(0.5f, 0, iTween.EaseType.linear));
    }

    /// <summary>
    /// Starts the same iTween rotation on every layer, then waits out its duration. Because of this
    /// wait, the steps in RotateWildly run one after another and do not overlap.
    /// </summary>
    private IEnumerator Rotate(float time, float angle, iTween.EaseType easing = iTween.EaseType.linear)
    {
        foreach(var go in _layers)
        {
            iTween.RotateTo(go, iTween.Hash("z", angle, "time", time, "easetype", easing));
        }

        yield return new WaitForSeconds(time);
    }
}
