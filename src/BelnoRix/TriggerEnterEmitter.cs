using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary;

namespace BelnoRix
{
	/// <summary>
	/// Tags its object "Finish" and forwards trigger entries to the Runner on the parent of the
	/// entering collider.
	/// </summary>
	[RequireComponent(typeof(Collider), typeof(Rigidbody))]
	public class TriggerEnterEmitter : MonoBehaviour
    {
		private Collider myCollider;

		private void Awake()
		{
			tag = "Finish";
			myCollider = GetComponent<Collider>();
			var rigidbody = GetComponent<Rigidbody>();
			if (this.Check("collider", myCollider != null))
			{
				// Sets the collider as trigger; the message goes to the Runner on the parent
				// of the collider that entered, not to its own object.
				myCollider.isTrigger = true;
			}
			this.Check("rigidbody", rigidbody != null);
		}
	
		void OnTriggerEnter(Collider collider)
		{
			var root = collider.transform.parent;
			if (root != null)
			{
				var runner = root.GetComponent<Runner>();
				if (runner != null)
				{
					runner.OnTriggerEnter(myCollider);
				}
			}
		}
	}
}
