// Stand-in for UnityEngine's Resources and TextAsset (engine API, headless): files under Resources/ beside the program
// (UNITY_RESOURCES_PATH overrides); ScriptableObjects from "path.json"; missing prefabs and art are blank stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			data = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(byte[] bytes)
		{
			data = bytes;
		}

		public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return data; } }

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static string Root
		{
			get
			{
				var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
				return !string.IsNullOrEmpty(env) ? env : Path.Combine(AppContext.BaseDirectory, "Resources");
			}
		}

		// A new run loads its assets anew: what the last one loaded is gone (a singleton holding one reloads it).
		internal static void Reset()
		{
			foreach (var asset in cache.Values)
				asset.destroyed = true;
			cache.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			var type = systemTypeInstance ?? typeof(Object);
			string key = path + "|" + type.FullName;
			if (cache.TryGetValue(key, out var hit) && hit)
				return hit;
			var result = Create(path, type);
			if (result != null)
				cache[key] = result;
			return result;
		}

		static string FindFile(string path)
		{
			var full = Path.Combine(Root, path);
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
				return null;
			var name = Path.GetFileName(full);
			// A file matches by its full name or by its name without extension, so a path given
			// with its extension is found here; Unity's Resources.Load needs the extension left
			// off and finds nothing otherwise.
			return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta"))
				.FirstOrDefault(f => Path.GetFileName(f) == name || Path.GetFileNameWithoutExtension(f) == name);
		}

		static Object Create(string path, Type type)
		{
			string fileName = Path.GetFileName(path);
			var named = Lifecycle.FindType(fileName);
			if (named != null && !typeof(Object).IsAssignableFrom(named))
				named = null;
			if (type == typeof(Object))
			{
				if (named != null && typeof(ScriptableObject).IsAssignableFrom(named))
					type = named;
				else if (FindFile(path) != null)
					type = typeof(TextAsset);
				else if (named != null && typeof(Component).IsAssignableFrom(named))
					type = typeof(GameObject);
				else
					return null;
			}
			if (type == typeof(TextAsset))
			{
				var file = FindFile(path);
				return new TextAsset(file != null ? File.ReadAllBytes(file) : new byte[0]) { name = fileName };
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				if (type.IsAbstract && named != null && type.IsAssignableFrom(named))
					type = named;
				if (type.IsAbstract)
					return null;
				var json = Path.Combine(Root, path + ".json");
				var so = (ScriptableObject)Activator.CreateInstance(type, true);
				so.name = fileName;
				if (File.Exists(json))
					JsonAssets.Populate(File.ReadAllText(json), so);
				Serialization.FillPlaceholders(so, 1);
				so.Loaded();
				return so;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				var key = path + "|prefab";
				if (!(cache.TryGetValue(key, out var p) && p is GameObject prefab))
				{
					prefab = new GameObject(fileName, true);
					if (named != null && typeof(Component).IsAssignableFrom(named) && !named.IsAbstract && named != typeof(Transform))
						prefab.AddComponent(named);
					cache[key] = prefab;
				}
				if (type == typeof(GameObject))
					return prefab;
				if (type.IsAbstract && prefab.GetComponent(type) == null)
					return null;
				return prefab.GetComponent(type) ?? prefab.AddComponent(type);
			}
			if (type.IsAbstract)
				return null;
			var asset = type.GetConstructor(Type.EmptyTypes) != null ? (Object)Activator.CreateInstance(type)
				: (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			asset.name = fileName;
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			// Finished at once and nothing is freed; in Unity the returned operation completes
			// later, once unreferenced assets have been unloaded.
			op.Finish();
			return op;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload is GameObject || assetToUnload is Component || assetToUnload is AssetBundle)
			{
				Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components or AssetBundles");
				return;
			}
			foreach (var k in cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToArray())
				cache.Remove(k);
		}
	}
}
