/*
 * Each time the object is enabled, this restarts every assigned dot tweener from its beginning and
 * plays it forward, skipping null entries.
 */
using UnityEngine;

using System.Collections.Generic;

using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
	public class CircleLoader : MonoBehaviour 
	{
		#region Inspector
		[SerializeField]
		List<UITweener> dots = new List<UITweener>();
		#endregion

		#region Unity events
		private void OnEnable()
		{
			Hide();
		}
		#endregion

		private void Hide()
		{
			foreach(var dot in dots)
			{
				if(dot != null)
				{
					dot.ResetToBeginning();
					dot.PlayForward();
				}
			}
		}
	}
}
