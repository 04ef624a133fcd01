// Stand-in for UnityEngine's Input, Touch, TouchPhase, KeyCode and Gyroscope (engine API, headless): no device, so no touches or keys.
namespace UnityEngine
{
	/// <summary>
	/// Ended and Canceled are 1 and 2 here, not Unity's 3 and 4, and KeyCode.Escape is 0, not
	/// Unity's 27.
	/// </summary>
	public enum TouchPhase
	{
		Began,
		Ended,
		Canceled
	}

	public enum KeyCode
	{
		Escape
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Vector3 rotationRate { get { return Vector3.zero; } }
	}

	public static class Input
	{
		static readonly Gyroscope gyroscope = new Gyroscope();

		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static bool anyKey { get { return false; } }
		public static Gyroscope gyro { get { return gyroscope; } }
		public static float GetAxis(string axisName) { return 0f; }
		public static float GetAxisRaw(string axisName) { return 0f; }
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static bool GetKey(KeyCode key) { return false; }
	}
}
