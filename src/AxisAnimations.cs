/*
 * Per-axis curve settings for one transform channel: an enable flag, a curve and a range for each
 * axis, plus an absolute flag. GetCopy makes a copy with new curves, and the precalc methods
 * forward all three axes to the curve sampling extension.
 */
using UnityEngine;
using System;

[Serializable]
public class AxisAnimations
{
	public bool x;
	public bool y;
	public bool z;
	
	public AnimationCurve animationX;
	public AnimationCurve animationY;
	public AnimationCurve animationZ;
	
	public float rangeX;
	public float rangeY;
	public float rangeZ;
	
	public bool absolute;
	
	public AxisAnimations GetCopy()
	{
		AxisAnimations result = new AxisAnimations ();
		result.x = x;
		result.y = y;
		result.z = z;

		result.rangeX = rangeX;
		result.rangeY = rangeY;
		result.rangeZ = rangeZ;

		result.absolute = absolute;

		// New curves are built from the keys, so changes to the copy's curves leave the source
		// curves untouched.
		result.animationX = new AnimationCurve(animationX.keys);
		result.animationY = new AnimationCurve(animationY.keys);
		result.animationZ = new AnimationCurve(animationZ.keys);

		return result;
	}
	
	public bool IsAnySet()
	{
		return x || y || z;
	}
	
	public void PreCalcAll(int valuationPointsCount)
	{
		animationX.Precalc ((uint)valuationPointsCount);
		animationY.Precalc ((uint)valuationPointsCount);
		animationZ.Precalc ((uint)valuationPointsCount);
	}
	
	public void ClearAllPrecalcs()
	{
		animationX.ClearPrecalc ();
		animationY.ClearPrecalc ();
		animationZ.ClearPrecalc ();
	}
}
