// Stand-in for UnityEngine's Time (engine API, headless): advances by EngineLoop.FrameTime a frame.
namespace UnityEngine
{
	public static class Time
	{
		static float levelLoadTime;
		static double clock, unscaledClock;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// smoothDeltaTime is the raw deltaTime here, not Unity's smoothed value, and
		/// realtimeSinceStartup below counts fixed frame time, not wall-clock time as in Unity.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get { return frameCount; } }
		public static float timeScale { get; set; } = 1f;

		internal static void Reset()
		{
			time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = levelLoadTime = 0f;
			clock = unscaledClock = 0;
			frameCount = 0;
			timeScale = 1f;
		}

		internal static void Advance(int frame)
		{
			frameCount = frame;
			unscaledDeltaTime = EngineLoop.FrameTime;
			deltaTime = EngineLoop.FrameTime * timeScale;
			clock += (double)EngineLoop.FrameTime * timeScale;
			unscaledClock += EngineLoop.FrameTime;
			time = (float)clock;
			realtimeSinceStartup = (float)unscaledClock;
		}

		internal static void LevelLoaded()
		{
			levelLoadTime = time;
		}
	}
}
