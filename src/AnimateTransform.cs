/*
 * Precalculates its curve set at the given sample rate on Start, and can play or stop that set on
 * this object.
 */
using UnityEngine;

public class AnimateTransform : MonoBehaviour
{
	public AnimateTransformCurves _animation;
	public bool _runOnStart = true;
	public int _animationPrecalcFPS = 60;
	
	public void Start()
	{
		_animation.PrecalcAll(_animationPrecalcFPS);
		
		if (_runOnStart)
			Play ();
	}
	
	public void Play()
	{
		_animation.Animate(this.gameObject);
	}
	
	public void Stop()
	{
		_animation.Stop(this.gameObject);
	}
}
