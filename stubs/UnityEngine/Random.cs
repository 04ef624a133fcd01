// Stand-in for UnityEngine's Random (engine random numbers; fixed seed so runs repeat).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random rng = new System.Random(12345);

		// A float in [0, 1], both ends included.
		public static float value { get { return rng.Next(0, 16777217) / 16777216f; } }

		// A float in [min, max], both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// An int in [min, max); min when they are equal; in (max, min] when max < min.
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			return min < max ? (int)rng.NextInt64(min, max) : (int)rng.NextInt64((long)max + 1, (long)min + 1);
		}

		// A point on the surface of the unit sphere, uniformly spread.
		public static Vector3 onUnitSphere
		{
			get
			{
				double z = rng.NextDouble() * 2.0 - 1.0;
				double phi = rng.NextDouble() * 2.0 * Math.PI;
				double r = Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
			}
		}
	}
}
