// Stand-in for UnityEngine's ScriptableObject (engine API, headless).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.Loaded();
			return so;
		}

		public static ScriptableObject CreateInstance(string className)
		{
			return CreateInstance(Lifecycle.FindType(className));
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		internal void Loaded()
		{
			Lifecycle.Call(this, "Awake");
			Lifecycle.Call(this, "OnEnable");
		}
	}
}
