// Stand-in for UnityEngine's animation components (Animation, Animator; headless: an Animation plays its clip's time over the
// frames and sends the clip's events; nothing is animated, an Animator's values are kept).
using System.Collections.Generic;

namespace UnityEngine
{
	// A clip's event: the method sent to the animated object's components when the clip's time passes it.
	public class AnimationEvent
	{
		public string functionName { get; set; }
		public float time { get; set; }
	}

	public class AnimationClip : Object
	{
		private readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();

		public float length { get; set; }

		public void AddEvent(AnimationEvent evt)
		{
			clipEvents.Add(evt);
		}

		internal IEnumerable<AnimationEvent> Events
		{
			get { return clipEvents; }
		}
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
		// The playing clip's time; below 0 when nothing plays.
		private float playTime = -1f;

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		// Plays the clip once from its start, while the component is enabled.
		public bool Play()
		{
			playTime = clip != null ? 0f : -1f;
			return clip != null;
		}

		public void Stop()
		{
			playTime = -1f;
		}

		// The frame's time passes: each event from the last frame's time to this one's (or to the clip's end) is sent; the clip
		// stops at its end unless an event plays it again.
		private void Update()
		{
			if (playTime < 0f || clip == null)
			{
				return;
			}
			var from = playTime;
			var to = playTime + Time.deltaTime;
			var ended = to >= clip.length;
			playTime = ended ? -1f : to;
			foreach (var evt in new List<AnimationEvent>(clip.Events))
			{
				if (evt.time >= from && (evt.time < to || ended))
				{
					gameObject.SendMessage(evt.functionName, SendMessageOptions.DontRequireReceiver);
				}
			}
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
