// Stand-in for UnityEngine's Camera (headless: a perspective projection from its transform over the screen or its target texture; nothing is drawn).
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>
		/// Fixed at 0.3 and private; in Unity nearClipPlane is a settable public property whose
		/// default is 0.3.
		/// </summary>
		private const float nearClipPlane = 0.3f;

		public float fieldOfView { get; set; } = 60f;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }

		public static Camera main
		{
			get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
		}

		public static Camera[] allCameras
		{
			get { return FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
		}

		private float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		private float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		private float Aspect { get { return PixelHeight > 0f ? PixelWidth / PixelHeight : 1f; } }
		private float TanHalfFov { get { return (float)Math.Tan(fieldOfView * Math.PI / 360.0); } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = TanHalfFov;
			return new Vector3(0.5f + 0.5f * c.x / (c.z * t * Aspect), 0.5f + 0.5f * c.y / (c.z * t), c.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var v = WorldToViewportPoint(position);
			return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float t = TanHalfFov, z = position.z;
			float vx = PixelWidth > 0f ? position.x / PixelWidth : 0.5f;
			float vy = PixelHeight > 0f ? position.y / PixelHeight : 0.5f;
			var c = new Vector3((vx * 2f - 1f) * z * t * Aspect, (vy * 2f - 1f) * z * t, z);
			return transform.position + transform.rotation * c;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			var origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, origin - transform.position);
		}

		public void Render()
		{
		}

		public void ResetAspect()
		{
		}
	}
}
