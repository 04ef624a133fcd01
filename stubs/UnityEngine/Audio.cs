// Stand-in for UnityEngine's audio (AudioSource, AudioClip, AudioListener; headless: playback time runs, nothing is heard).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying { get; private set; }
		public float time { get; set; }

		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			time = 0f;
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
			time = 0f;
		}

		private void OnEnable()
		{
			if (playOnAwake)
			{
				Play();
			}
		}

		// Audio runs in real time, unaffected by Time.timeScale.
		private void Update()
		{
			if (!isPlaying)
			{
				return;
			}
			if (clip == null)
			{
				Stop();
				return;
			}
			time += Time.unscaledDeltaTime;
			if (time >= clip.length)
			{
				if (loop && clip.length > 0f)
				{
					time %= clip.length;
				}
				else
				{
					Stop();
				}
			}
		}
	}
}
