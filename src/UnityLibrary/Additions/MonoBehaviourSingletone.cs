using UnityEngine;

namespace UnityLibrary.Additions
{
	/// <summary>
	/// One component of type T reachable through Instance. Subclasses register themselves with
	/// InitSingletone in Awake; when none registered yet, Instance takes the one in the scene or
	/// creates it on a new GameObject.
	/// </summary>
	public abstract class MonoBehaviourSingletone<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static bool Initialized
		{
			get { return instance != null; }
		}

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						instance = new GameObject(typeof(T).Name).AddComponent<T>();
					}
				}
				return instance;
			}
		}

		protected static void InitSingletone(T singletone)
		{
			if (instance != null && instance != singletone)
			{
				Debug.LogWarningFormat("MonoBehaviourSingletone<{0}> replaced '{1}' by '{2}'", typeof(T).Name, instance.name, singletone != null ? singletone.name : "null");
			}
			instance = singletone;
		}
	}
}
