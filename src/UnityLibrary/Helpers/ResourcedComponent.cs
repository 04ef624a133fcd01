using UnityEngine;

namespace UnityLibrary.Helpers
{
	/// <summary>
	/// A component whose asset (CurrentAsset) is not kept in the scene: Awake loads it from
	/// Resources by path and assigns it.
	/// </summary>
	public abstract class ResourcedComponent<T> : MonoBehaviour where T : UnityEngine.Object
	{
		[SerializeField]
		private string resourcePath = string.Empty;

		protected abstract T CurrentAsset { get; set; }

		protected virtual void Awake()
		{
			if (!string.IsNullOrEmpty(resourcePath))
			{
				CurrentAsset = Resources.Load(resourcePath, typeof(T)) as T;
			}
		}
	}
}
