/*
 * Re-runs a required UIAnchor's enable logic by toggling it off and on, on enable and on demand.
 */
using UnityEngine;

namespace UnityLibrary.Helpers.NGUI
{
	using Extensions;

	[RequireComponent(typeof(UIAnchor))]
	public class ResetAnchor : MonoBehaviour
	{
		#region private vars

		private UIAnchor anchor;

		[SerializeField]
		private bool resetOnEnable = true;

		#endregion //private vars

		#region public methods

		public void Reset()
		{
			if (anchor != null)
			{
				anchor.enabled = false;
				anchor.enabled = true;
			}
		}

		#endregion //public methods

		#region common methods
		
		void Awake()
		{
			anchor = GetComponent<UIAnchor>();

			this.Check("UIAnchor Component", anchor != null, LogType.Warning);
		}

		/// <summary>
		/// Start calls OnEnable again, so with resetOnEnable the anchor is toggled twice on first
		/// activation.
		/// </summary>
		void Start()
		{
			OnEnable();
		}

		void OnEnable()
		{
			if (resetOnEnable)
			{
				Reset();
			}
		}

		#endregion //common methods
	}
}
