/*
 * Clones each enabled panel, except the status bar and those listed in _excludeLayers, under this
 * object, with no background and a panel depth raised by 50. It scales the whole group up to
 * _scale over twice _fadeDuration, fades it out during the second half, and then destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Density_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
    [SerializeField]
    private List<string> _excludeLayers;
    [SerializeField]
    private float _fadeDuration = 1f;
    [SerializeField]
    private float _scale = 1.5f;

    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
    {
        var panels = ScreenHelper.Instance.GetEnabledPanelsWithoutStatusBar();
        // Keeps only those excluded names that are currently enabled panels, then removes those
        // names from the list of panels to clone.
        _excludeLayers.RemoveAll(X => !panels.Contains(X));
        panels.RemoveAll(X => _excludeLayers.Contains(X));

        foreach (var panel in panels)
        {
            var screen = ScreenHelper.Instance.GetScreen(panel);
            GameObject uiscreen = Instantiate(screen) as GameObject;
            uiscreen.transform.SetParentKeepingLocalScale(transform);
            uiscreen.transform.localPosition = Vector3.zero;
            Destroy(uiscreen.GetComponent<DrawBackground>());
            uiscreen.GetComponent<UIPanel>().depth += 50;
        }
        
        TweenScale.Begin(gameObject, _fadeDuration * 2, Vector3.one * _scale);

        yield return new WaitForSeconds(_fadeDuration);

        TweenAlpha.Begin(gameObject, _fadeDuration, 0);
        yield return new WaitForSeconds(_fadeDuration);

        Destroy(gameObject);
    }
}
