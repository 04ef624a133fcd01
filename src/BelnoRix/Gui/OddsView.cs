/*
 * StrangeIoC mediated view that can only hide itself by deactivating its GameObject.
 */
using strange.extensions.mediation.impl;
using UnityEngine;

namespace BelnoRix.Gui
{
	public class OddsView : View
	{

		public OddsView()
		{
		}

		public void Hide()
		{
			// Deactivating also disables child objects and stops this component's updates.
			this.gameObject.SetActive(false);
		}
	}
}
