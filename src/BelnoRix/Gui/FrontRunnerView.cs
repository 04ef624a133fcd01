// The game's own front-runner badge (missing from the sources): one leading runner's number and
// race position in the race overlay; clicking it reports the badge to FrontRunnersView.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	public class FrontRunnerView : MonoBehaviour
	{
		/// <summary>
		/// Default outside runner selection; CheckedOn is the selected runner, Enable the others
		/// while one is selected, Disable every badge while a selection is awaited.
		/// </summary>
		public enum State
		{
			Default,
			CheckedOn,
			Enable,
			Disable
		}

		[Serializable]
		private class StateMapping : UnityKeyValuePair<State, GameObject>
		{
		}

		public event Action<FrontRunnerView> Clicked;

		[SerializeField] private UIWidget mainWidget;
		[SerializeField] private UILabel numberLabel;
		[SerializeField] private UILabel positionLabel;
		[SerializeField] private List<StateMapping> stateMappings = new List<StateMapping>();

		public UIWidget MainWidjet
		{
			get { return mainWidget; }
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		/// <summary>
		/// A null runner, or showNumber false, leaves the number blank; the object mapped to the
		/// state is turned on and the others off.
		/// </summary>
		public void UpdateView(Runner runner, bool showNumber, State state)
		{
			NGUIHelper.SetLabel(numberLabel, runner != null && showNumber ? runner.Number.ToString() : string.Empty);
			foreach (var mapping in stateMappings)
			{
				GameObjectHelper.SetActive(mapping.Value, mapping.Key == state);
			}
		}

		public void SetPosition(int position)
		{
			NGUIHelper.SetLabel(positionLabel, position.ToString());
		}

		private void OnClick()
		{
			EventSender.SendEvent(Clicked, this);
		}
	}
}
