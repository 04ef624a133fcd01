/*
 * Shows a popup with the message configured for a bet placement result and hides it again when OK
 * is pressed. Show finds the first inspector entry whose result matches and falls back to
 * defaultMesssage when there is none. It also hides the shared InfoPopupView when the popup first
 * appears. The matched entry decides whether OK also closes the race betting view.
 */
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using BelnoRix.Networking;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	public class PlaceBetResultView : View
	{
		[SerializeField]
		private string defaultMesssage = "FAILED TO PLACE BET";
		[SerializeField]
		private UILabel messageLabel;
		[SerializeField]
		private RaceBettingView raceBettingView;
		[SerializeField]
		private List<ResultMessage> resultMessages = new List<ResultMessage>();

		/// <summary>
		/// Set while the popup is visible, so InfoPopupView is hidden only when the popup first
		/// appears and not on repeated Show calls.
		/// </summary>
		private bool isShown;
		private ResultMessage resultMessage;

		protected override void Awake()
		{
			base.Awake();

			this.Check("defaultMesssage", !string.IsNullOrEmpty(this.defaultMesssage));
			this.Check("messageLabel", this.messageLabel != null);
			this.Check("raceBettingView", this.raceBettingView != null);
			// Logs a failed check if any entry is null or has an empty message.
			this.Check("resultMessages", !this.resultMessages.Any(m => m == null || string.IsNullOrEmpty(m.Message)));
		}

		public void Show(PlaceBetResult result)
		{
			// Only the first entry for a result is used; later duplicates are ignored.
			this.resultMessage = this.resultMessages.FirstOrDefault(m => m.Result == result);

			if (this.resultMessage == null || string.IsNullOrEmpty(this.resultMessage.Message))
			{
				Debug.LogWarning(string.Format("PlaceBetResultView failed to get message for '{0}' result", result));
				this.messageLabel.SetLabel(this.defaultMesssage);
			}
			else
			{
				this.messageLabel.SetLabel(this.resultMessage.Message);
			}

			if (!this.isShown && InfoPopupView.Initialized)
			{
				InfoPopupView.Instance.Hide();
			}

			gameObject.SetActive(true);
			this.isShown = true;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			this.isShown = false;
			// Cleared so that OK pressed after Hide falls back to a plain Hide.
			this.resultMessage = null;
		}

		public void HideAndUpdateUpcomingRaces()
		{
			this.Hide();
			if (this.raceBettingView != null)
			{
				this.raceBettingView.Close();
			}
		}

		/// <summary>
		/// Closes the betting view as well only when the matched entry has ShowUpcomingRaces set;
		/// with no match or the default message, it only hides.
		/// </summary>
		public void OnOkPressed()
		{
			if (this.resultMessage != null && this.resultMessage.ShowUpcomingRaces)
			{
				this.HideAndUpdateUpcomingRaces();
			}
			else
			{
				this.Hide();
			}
		}

		/// <summary>
		/// Inspector-set, read-only mapping from a result to its text and to whether OK also closes
		/// the betting view.
		/// </summary>
		[System.Serializable]
		public class ResultMessage
		{
			[SerializeField]
			private PlaceBetResult result;
			[SerializeField]
			private string message = "---";
			[SerializeField]
			private bool showUpcomingRaces;

			public PlaceBetResult Result
			{
				get
				{
					return this.result;
				}
			}

			public string Message
			{
				get
				{
					return this.message;
				}
			}

			public bool ShowUpcomingRaces
			{
				get
				{
					return this.showUpcomingRaces;
				}
			}
		}
	}
}
