/*
 * Exposes the assigned runner's velocity for a following camera, and reports zero when no runner
 * is set.
 */
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	public class CameraTarget : MonoBehaviour 
	{
        [SerializeField]
        private Runner runner;

		public Vector3 Velocity
		{
			get
			{
				return runner != null ? runner.Velocity : Vector3.zero;
			}
		}

        
        private void Awake()
        {
			this.Check("runner", runner != null);
        }
	}
}
