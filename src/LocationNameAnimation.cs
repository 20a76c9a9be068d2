/*
 * Plays a one-shot place-name banner. The sprite animation runs while the label fades in, holds
 * for a configured delay, then plays out while the label fades out, and the object destroys
 * itself.
 */
using UnityEngine;
using System.Collections;

public class LocationNameAnimation : MonoBehaviour
{
    private UISpriteAnimation _animation = null;
    private IEnumerator _coroutine = null;
    private UILabel _placeNameLabel = null;

    public bool IsShowing
    {
        get { return _coroutine != null; }
    }

    private void Awake()
    {
        _animation = GetComponentInChildren<UISpriteAnimation>();
        _placeNameLabel = GetComponentInChildren<UILabel>();
        NGUITools.SetActive(gameObject, false);
    }

    private void OnEnable()
    {
        // Unity stops coroutines when the object is deactivated, so the stored enumerator is
        // restarted here to resume the banner.
        if (IsShowing)
        {
            StartCoroutine(_coroutine);
        }
    }

    public void ShowPlaceName(string name)
    {
        // A second request while a banner is showing is ignored.
        if (IsShowing)
        {
            return;
        }
        NGUITools.SetActive(gameObject, true);
        _coroutine = ShowPlaceNameCoroutine(name);
        StartCoroutine(_coroutine);
    }

    private IEnumerator ShowPlaceNameCoroutine(string name)
    {
        _animation.ResetToBeginning();
        _animation.enabled = true;
        _placeNameLabel.text = name;
        _placeNameLabel.alpha = 0f;
        TweenAlpha.Begin(_placeNameLabel.gameObject, 0.25f, 1f);
        
        while (_animation.CurrentFrame < 6)
        {
            yield return null;
        }

        // The animation is paused for the delay, then resumes from frame 7 until it finishes.
        _animation.enabled = false;
        yield return new WaitForSeconds(DelayManager.Instance.LocationNameDisplayDelay);
        _animation.enabled = true;
        _animation.CurrentFrame = 7;
        TweenAlpha.Begin(_placeNameLabel.gameObject, 0.25f, 0f);
        
        while (_animation.isPlaying)
        {
            yield return null;
        }

        NGUITools.SetActive(gameObject, false);
        _coroutine = null;
        Destroy(gameObject);
    }
}
