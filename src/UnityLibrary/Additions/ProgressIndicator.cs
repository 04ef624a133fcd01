using System.Collections.Generic;
using BelnoRix;
using UnityEngine;

namespace UnityLibrary.Additions
{
	/// <summary>
	/// Loading indicator: Show activates it and, of the per-sport indicators, only the one mapped
	/// to the given sport; Hide deactivates it.
	/// </summary>
	public class ProgressIndicator : MonoBehaviour
	{
		[SerializeField]
		private List<UnityKeyValuePair<SportEventType, GameObject>> sportIndicators = new List<UnityKeyValuePair<SportEventType, GameObject>>();

		public void Show(SportEventType sportEventType = SportEventType.Undefined)
		{
			foreach (var indicator in sportIndicators)
			{
				if (indicator != null && indicator.Value != null)
				{
					indicator.Value.SetActive(indicator.Key == sportEventType);
				}
			}
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
