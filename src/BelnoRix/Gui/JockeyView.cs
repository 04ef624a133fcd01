/*
 * Shows or hides its game object; Show only logs the jockey ID together with the object's name.
 */
using UnityEngine;
using BelnoRix;

namespace BelnoRix.Gui
{
	public class JockeyView : strange.extensions.mediation.impl.View
	{
		#region Results methods

		public void Show(string jockeyId)
		{
			gameObject.SetActive(true);

			Debug.Log(string.Format("{0}.Show({1});", gameObject.name, jockeyId));
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		#endregion
	}
}
