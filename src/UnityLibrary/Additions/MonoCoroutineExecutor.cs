using UnityEngine;

namespace UnityLibrary.Additions
{
	/// <summary>
	/// Runs coroutines for code that is no MonoBehaviour; lives across scene loads.
	/// </summary>
	public class MonoCoroutineExecutor : MonoBehaviourSingletone<MonoCoroutineExecutor>
	{
		private void Awake()
		{
			InitSingletone(this);
			DontDestroyOnLoad(gameObject);
		}
	}
}
