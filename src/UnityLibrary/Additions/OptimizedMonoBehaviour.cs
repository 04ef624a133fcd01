using UnityEngine;

namespace UnityLibrary.Additions
{
	/// <summary>
	/// MonoBehaviour that caches the component lookups its subclasses repeat.
	/// </summary>
	public class OptimizedMonoBehaviour : MonoBehaviour
	{
		private Collider cachedCollider;

		public Collider collider
		{
			get
			{
				if (cachedCollider == null)
				{
					cachedCollider = GetComponent<Collider>();
				}
				return cachedCollider;
			}
		}
	}
}
