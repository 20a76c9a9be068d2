/*
 * Samples an AnimationCurve into evenly spaced values, stored in one static dictionary keyed by
 * the curve object. PrecalcEval returns the nearest stored sample instead of evaluating the curve,
 * so Precalc must have run for that curve first. FlipValues negates the keys and then resamples at
 * the previous count.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PrecalcCurveExtend
{	
	static Dictionary<AnimationCurve, List<float>> _precalculatedPointsForCurves = new Dictionary <AnimationCurve, List<float>>();
	
	
	public static void Precalc(this AnimationCurve curve, uint valuationPointCount)
	{
		List<float> precalcPoints = new List<float>((int)valuationPointCount);
		for(uint index = 0; index < valuationPointCount; index++)
		{
			float time = (float)index / (float)valuationPointCount;
			precalcPoints.Add(curve.Evaluate(time));
		}
		// The last sample is forced to the curve's end. With 4 points the times are 0, 0.25, 0.5
		// and 0.75, and the 0.75 sample is replaced by the value at 1.
		precalcPoints[(int)valuationPointCount-1] = curve.Evaluate(1);
		_precalculatedPointsForCurves.Add (curve, precalcPoints);
	}
	
	public static void ClearPrecalc(this AnimationCurve curve)
	{
		if (_precalculatedPointsForCurves.ContainsKey (curve))
		{
			_precalculatedPointsForCurves.Remove(curve);
		}
	}
	
	// There may be a numerical error that occurrs, as index is calculated as int.
	public static float PrecalcEval(this AnimationCurve curve, float time)
	{
		return GetList(curve)[GetPointIndex (curve, time)];
	}
	
	static int GetPointIndex(this AnimationCurve curve, float time)
	{
		var precalcCount = GetList(curve).Count;
		// Multiplies time by the sample count, rounds and clamps. With 4 samples, time 0.6 gives
		// 2.4, so index 2; time 1 gives 4, which is clamped to 3.
		return Mathf.Clamp(Mathf.RoundToInt(time * precalcCount), 0, precalcCount - 1);
	}
	
	public static void FlipValues(this AnimationCurve curve)
	{
		bool needsPrecalc = _precalculatedPointsForCurves.ContainsKey (curve);
		int prevPrecalcCount = 0;
		if (needsPrecalc)
			prevPrecalcCount = _precalculatedPointsForCurves[curve].Count;
		
		curve.ClearPrecalc ();
		var keyframes = new Keyframe[curve.keys.Length];
		keyframes = curve.keys;
		for (int i = 0; i < keyframes.Length; i++) 
		{
			keyframes[i].value *= -1;
		}
		curve.keys = keyframes;
		
		if (needsPrecalc) 
		{
			curve.Precalc ((uint)prevPrecalcCount);
		}
	}
	
	static List<float> GetList(this AnimationCurve curve)
	{
		return _precalculatedPointsForCurves [curve];
	}
}
