// Stand-in for the engine's AnimationCurve and Keyframe (UnityEngine): a curve through keys, each
// segment a cubic Hermite spline through the keys' values and tangents; outside the keys the
// curve keeps the first or last value.
using System;

namespace UnityEngine
{
	/// <summary>One key of a curve: a value at a time, with the slopes going in and out.</summary>
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			this.inTangent = 0f;
			this.outTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public AnimationCurve()
		{
			_keys = new Keyframe[0];
		}

		/// <summary>A copy of the keys, by time; setting stores a sorted copy.</summary>
		public Keyframe[] keys {
			get { return (Keyframe[])_keys.Clone(); }
			set {
				_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return _keys.Length; } }

		public Keyframe this[int index] { get { return _keys[index]; } }

		/// <summary>The curve's value at the time (0 with no keys).</summary>
		public float Evaluate(float time)
		{
			if (_keys.Length == 0)
				return 0f;
			if (time <= _keys[0].time)
				return _keys[0].value;
			Keyframe last = _keys[_keys.Length - 1];
			if (time >= last.time)
				return last.value;

			int i = 0;
			while (i < _keys.Length - 2 && time >= _keys[i + 1].time)
				i++;
			Keyframe k0 = _keys[i];
			Keyframe k1 = _keys[i + 1];

			float dt = k1.time - k0.time;
			if (dt <= 0f)
				return k1.value;
			// An infinite tangent makes a step: the value holds until the next key.
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;

			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
