using UnityEngine;

namespace UnityLibrary.Helpers
{
	/// <summary>
	/// Loads a prefab's T component from Resources and instantiates it.
	/// </summary>
	public static class ResourceLoader<T> where T : Component
	{
		/// <summary>
		/// The new instance (null when the resource is missing); original is the loaded prefab.
		/// </summary>
		public static T LoadResource(string path, out T original)
		{
			original = Resources.Load(path, typeof(T)) as T;
			if (original == null)
			{
				Debug.LogWarningFormat("ResourceLoader failed to load {0} from '{1}'", typeof(T).Name, path);
				return null;
			}
			return UnityEngine.Object.Instantiate(original);
		}
	}
}
