// Stand-in for UnityEngine's PlayerPrefs (engine API, headless): kept in prefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Each SetInt, SetString or DeleteKey rewrites the whole file at once, unlike Unity, which
	/// keeps changes in memory until Save or quit.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static readonly object gate = new object();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null)
				{
					var file = FilePath;
					prefs = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : null;
					prefs = prefs ?? new Dictionary<string, object>();
				}
				return prefs;
			}
		}

		internal static void Reload()
		{
			lock (gate)
				prefs = null;
		}

		static void Set(string key, object value)
		{
			lock (gate)
			{
				Prefs[key] = value;
				Save();
			}
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (gate)
				return Prefs.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, (long)value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0) { return (int)Get(key, (long)defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }

		public static bool HasKey(string key)
		{
			lock (gate)
				return Prefs.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (gate)
			{
				Prefs.Remove(key);
				Save();
			}
		}

		public static void Save()
		{
			lock (gate)
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
		}
	}
}
