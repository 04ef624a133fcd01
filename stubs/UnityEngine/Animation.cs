// Stand-in for UnityEngine's animation components (Animation, Animator; headless: nothing is animated, values are kept).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		public bool Play()
		{
			return clip != null;
		}

		public void Stop()
		{
		}
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		private float recordStart = -1f;

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float playbackTime { get; set; }
		public float recorderStartTime { get; private set; } = -1f;
		public float recorderStopTime { get; private set; } = -1f;

		// The root is the object itself: no clip moves it headless.
		public Vector3 rootPosition
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public static int StringToHash(string name)
		{
			return (int)Crc32.Compute(System.Text.Encoding.UTF8.GetBytes(name ?? ""));
		}

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public void SetTrigger(string name) { parameters[name] = true; }
		public bool GetBool(string name) { return parameters.TryGetValue(name, out var v) && v is bool b && b; }
		public float GetFloat(string name) { return parameters.TryGetValue(name, out var v) && v is float f ? f : 0f; }
		public int GetInteger(string name) { return parameters.TryGetValue(name, out var v) && v is int i ? i : 0; }

		// No controller layers are known headless.
		public int GetLayerIndex(string layerName)
		{
			return -1;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return default(AnimatorStateInfo);
		}

		// Recorder times are relative to the StartRecording call.
		public void StartRecording(int frameCount)
		{
			recordStart = Time.time;
			recorderStartTime = 0f;
			recorderStopTime = -1f;
		}

		public void StopRecording()
		{
			if (recordStart >= 0f)
			{
				recorderStopTime = Time.time - recordStart;
			}
		}

		public void StartPlayback()
		{
			playbackTime = recorderStartTime;
		}

		public void StopPlayback()
		{
		}
	}
}
