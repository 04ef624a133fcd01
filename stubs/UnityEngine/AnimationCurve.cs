// Stand-in for UnityEngine's AnimationCurve and Keyframe (cubic Hermite evaluation between keys, clamped outside).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }

		public Keyframe(float time, float value)
			: this(time, value, 0f, 0f)
		{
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
		private List<Keyframe> list = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return list.ToArray(); }
			set
			{
				list = new List<Keyframe>(value ?? new Keyframe[0]);
				list.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return list.Count; } }

		public Keyframe this[int index] { get { return list[index]; } }

		/// <summary>
		/// Before the first key and after the last this stub always returns the end key's value and
		/// has no tangent weights, where Unity follows the curve's preWrapMode and postWrapMode and
		/// can weight tangents.
		/// </summary>
		public float Evaluate(float time)
		{
			if (list.Count == 0)
			{
				return 0f;
			}
			if (time <= list[0].time)
			{
				return list[0].value;
			}
			if (time >= list[list.Count - 1].time)
			{
				return list[list.Count - 1].value;
			}
			int i = 1;
			while (list[i].time < time)
			{
				i++;
			}
			Keyframe a = list[i - 1], b = list[i];
			float dt = b.time - a.time;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
			{
				return a.value;
			}
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}
}
