/*
 * Plays an AnimateTransformCurves on this object's local transform. StartAnimation stores the
 * animation and a SaveLocal snapshot of the transform. Each Update turns elapsed time into a
 * fraction of _time and evaluates the per-axis curves for position, rotation and scale, writing
 * the results over that snapshot. Past the end, End restarts the animation if it loops, otherwise
 * it removes this component.
 */
using UnityEngine;

/// <summary>
/// Runs AnimateTransformCurves
/// 
/// Meant to be added at runtime.
/// </summary>
public class AnimateTransformCurves_Animator : MonoBehaviour {
	private enum Axis {
		x, y, z
	}
	
	private AnimateTransformCurves _animation;
	private StoreTransform _original;
	
	private float _startTime;
	private bool _updating;
	
	public void StartAnimation(AnimateTransformCurves animation) {
		_animation = animation;
		_original = transform.SaveLocal();
		// -1 marks the start as unset, so the next Update takes its Time.time as the start.
		_startTime = -1;
		
		_updating = true;
	}
	
	void Update() {
		// sanity check on start time
		if (_startTime < 0) {
			_startTime = Time.time;
		}
		
		if (_updating) {
			float difTime = Time.time - _startTime;
			// Example: with _time 2 and 1 s elapsed, percent is 0.5. At 2.1 s it is 1.05, which is
			// clamped to 1 so the last frame lands on the curves' end values before End runs.
			float percent = difTime / _animation._time;
			
			bool ended = false;
			if (percent > 1.0001f) {
				percent = 1f;
				ended = true;
			}
			
			if (_animation._position.IsAnySet()) UpdatePosition(_animation._position, percent);
			if (_animation._rotation.IsAnySet()) UpdateRotation(_animation._rotation, percent);
			if (_animation._scale.IsAnySet()) UpdateScale(_animation._scale, percent);
			
			if (percent < -0.0001f || ended) End();
		}
	}
	
	private void UpdateRotation(AxisAnimations animations, float curveTime) {
		Vector3 result = UpdateAllAxis(_original.rotation.eulerAngles, animations, curveTime);
		transform.localEulerAngles = result;
	}

	private void UpdatePosition(AxisAnimations animations, float curveTime) {
		Vector3 result = UpdateAllAxis(_original.position, animations, curveTime);
		transform.localPosition = result;
	}
	
	private void UpdateScale(AxisAnimations animations, float curveTime) {
		Vector3 result = UpdateAllAxis(_original.localScale, animations, curveTime);
		transform.localScale = result;
	}
	
	private Vector3 UpdateAllAxis(Vector3 original, AxisAnimations animations, float curveTime) {
		Vector3 result = original;
		if (animations.x) {
			// Each enabled axis changes only its own component, and axes that are off keep the
			// snapshot's value.
			result = UpdateVector(result, Axis.x, animations.rangeX, animations.animationX.PrecalcEval(curveTime), animations.absolute);
		}
		if (animations.y) {
			result = UpdateVector(result, Axis.y, animations.rangeY, animations.animationY.PrecalcEval(curveTime), animations.absolute);
		}
		
		if (animations.z) {
			result = UpdateVector(result, Axis.z, animations.rangeZ, animations.animationZ.PrecalcEval(curveTime), animations.absolute);
		}
		
		return result;
	}
	
	private Vector3 UpdateVector(Vector3 original, Axis axis, float range, float curveValue, bool absolute = false) {
		Vector3 result = original;
		
		// For a snapshot x of 3 and a curve value of 0.5, absolute gives 0.5 and relative gives
		// 3.5.
		if (absolute) {
			switch (axis) {
				case Axis.x: result.x = curveValue; break;
				case Axis.y: result.y = curveValue; break;
				case Axis.z: result.z = curveValue; break;
			}
		} else {
			switch (axis) {
				case Axis.x: result.x += curveValue; break;
				case Axis.y: result.y += curveValue; break;
				case Axis.z: result.z += curveValue; break; 
			}
		}

		return result;
	}
	
	public void End() {
		// A restart re-captures the transform, so the pose reached at the end becomes the base of
		// the next cycle.
		if (_animation._loop) {
			StartAnimation(_animation);
		} else {
			_updating = false;
			Destroy(this);
		}
	}
}
