/*
 * Holds position, rotation and scale curve sets with a duration and a loop flag, and plays them by
 * attaching an animator component to a target object. PrecalcAll samples each set at a target
 * rate, Cleanup drops those samples, and Stop ends the animator the object carries, if it has one.
 */
using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class AnimateTransformCurves
{
	public bool _loop;
	public AxisAnimations _position;
	public AxisAnimations _rotation;
	public AxisAnimations _scale;
	public float _time = 1f;
	
	public float Time { get { return _time; } }
	
	public AnimateTransformCurves GetCopy()
	{
		AnimateTransformCurves copy = new AnimateTransformCurves();
		copy._time = _time;
		copy._loop = _loop;
		copy._position = _position == null ? null : _position.GetCopy ();
		copy._rotation = _rotation == null ? null : _rotation.GetCopy ();
		copy._scale = _scale == null ? null : _scale.GetCopy ();
		return copy;
	}
	
	public void PrecalcAll(int targetFPS)
	{
		// The sample count is rate times duration, rounded: 60 fps over 1.5 seconds gives 90
		// points.
		int precalcpoints = Mathf.RoundToInt (targetFPS * _time);
		_position.PreCalcAll (precalcpoints);
		_rotation.PreCalcAll (precalcpoints);
		_scale.PreCalcAll (precalcpoints);
	}
	
	public void Animate(GameObject go)
	{
		// Each call adds a fresh animator component, which then receives this curve set.
		AnimateTransformCurves_Animator anim = go.AddComponent<AnimateTransformCurves_Animator>();
		anim.StartAnimation(this);
	}
	
	public IEnumerator AnimateWait(GameObject go)
	{
		Animate(go);
		yield return new WaitForSeconds(_time);
	}
	
	public void Cleanup()
	{
		_position.ClearAllPrecalcs();
		_rotation.ClearAllPrecalcs();
		_scale.ClearAllPrecalcs();
	}
	
	public void Stop(GameObject go)
	{
		AnimateTransformCurves_Animator anim = go.GetComponent<AnimateTransformCurves_Animator>();
		
		if(anim != null)
			anim.End();
	}
}
