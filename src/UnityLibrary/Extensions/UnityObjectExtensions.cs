using Boomlagoon.JSON;
using strange.extensions.context.impl;
using UnityEngine;

namespace UnityLibrary.Extensions
{
	/// <summary>
	/// Small helpers on engine objects and on the game's values.
	/// </summary>
	public static class UnityObjectExtensions
	{
		/// <summary>
		/// Local position zero, rotation identity, scale one (e.g. after parenting an instance).
		/// </summary>
		public static void ResetLocal(this Transform transform)
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}

		public static void InverseActiveSelf(this GameObject gameObject)
		{
			gameObject.SetActive(!gameObject.activeSelf);
		}

		/// <summary>
		/// Activates or deactivates the component's GameObject; a missing component is skipped.
		/// </summary>
		public static void SetActive(this Component component, bool active)
		{
			if (component != null)
			{
				component.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// The T component on the context's view object, or null.
		/// </summary>
		public static T GetContextViewComponent<T>(this Context context) where T : Component
		{
			var view = context.GetContextView();
			var component = view as Component;
			var gameObject = component != null ? component.gameObject : view as GameObject;
			return gameObject != null ? gameObject.GetComponent<T>() : null;
		}

		public static string CoinsToString(this long coins)
		{
			return BelnoRix.OddsHelper.CoinsToString(coins);
		}

		/// <summary>
		/// Resizes the texture to width x height, sampling the old pixels bilinearly.
		/// </summary>
		public static void Bilinear(this Texture2D texture, int width, int height)
		{
			var pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					pixels[y * width + x] = texture.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);
				}
			}
			texture.Resize(width, height);
			texture.SetPixels(pixels);
			texture.Apply();
		}

		/// <summary>
		/// The whole number under key, or defaultValue when the key is missing or holds no number.
		/// </summary>
		public static long GetIntNumber(this JSONObject obj, string key, long defaultValue)
		{
			var value = obj.GetValue(key);
			return value != null && value.Type == JSONValueType.Number ? (long)value.Number : defaultValue;
		}
	}
}
