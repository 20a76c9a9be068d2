/*
 * Fades this object in over the first third of the Effect's Lifetime and fades it out over the
 * last third.
 */
using UnityEngine;

public class AlphaFadeInOut_CustomAnimationEffect : MonoBehaviour
{
    private float _time;
    private bool _done;

    private Effect _effect;
	
	/// <summary>
	/// Intialize effect
	/// </summary>
	void Start ()
	{
	    _effect = GetComponent<Effect>();

	    // A zero-length tween snaps alpha to 0 first, so the fade-in starts from fully
	    // transparent.
	    TweenAlpha.Begin(gameObject, 0, 0);
        TweenAlpha.Begin(gameObject, _effect.Lifetime / 3, 1);

        _time = 0;
	}
	
	/// <summary>
	/// Update effect
	/// </summary>
	void Update () 
    {
        _time += Time.deltaTime;

        if (_time >= _effect.Lifetime * 0.66f && !_done)
        {
            TweenAlpha.Begin(gameObject, _effect.Lifetime / 3, 0);
            _done = true;
        }
	}
}
