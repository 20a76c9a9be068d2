// Stand-in for the engine's Random (UnityEngine): one seedable source of random numbers for the
// whole game. Range with ints excludes max, Range with floats and value include both ends.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int _seed = Environment.TickCount;
		static System.Random _random = new System.Random(_seed);

		/// <summary>Setting the seed restarts the sequence: the same seed gives the same numbers.</summary>
		public static int seed {
			get { return _seed; }
			set {
				_seed = value;
				_random = new System.Random(value);
			}
		}

		/// <summary>A number in [0, 1], both ends included.</summary>
		public static float value {
			get { return (float)(_random.Next(0, 0x1000000 + 1) / (double)0x1000000); }
		}

		/// <summary>A number in [min, max], both ends included.</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>A whole number in [min, max): max is excluded; min when max is not above min.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return min + (int)(_random.NextDouble() * ((long)max - min));
		}
	}
}
