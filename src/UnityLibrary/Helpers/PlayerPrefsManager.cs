/*
 * Thin pass-throughs to PlayerPrefs; Save makes PlayerPrefs write pending changes to disk.
 */
using UnityEngine;

namespace UnityLibrary.Helpers
{
	/// <summary>
	/// The game's access to PlayerPrefs; a bool is stored as the int 1 or 0.
	/// </summary>
	public static class PlayerPrefsManager
	{
		public static void Save()
		{
			PlayerPrefs.Save();
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return PlayerPrefs.GetString(key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return PlayerPrefs.GetInt(key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
		}

		public static bool GetBool(string key, bool defaultValue = false)
		{
			// Any nonzero stored int reads as true, so 2 set through SetInt also gives true. The
			// default becomes 1 or 0 first, so a missing key returns defaultValue.
			return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
		}

		public static void SetBool(string key, bool value)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);
		}
	}
}
