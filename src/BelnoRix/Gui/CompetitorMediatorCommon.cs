/*
 * Mediator that fills a competitor view with its number, odds, selection and status, and opens an
 * info popup on request. Show stores the display values, activates the object and calls
 * RefreshView; RefreshView also runs whenever GameSettings.Changed fires, a subscription added in
 * Start and removed in OnDestroy. OnRegister caches the view's initial Number and Odds as
 * fallbacks, used when there is no competitor, the competitor is not a runner, or no odds text
 * results. Info clicks show an empty popup, dispatch LoadCompetitorInfoSignal, and the callbacks
 * fill or hide the popup tracked by showInfoId, which Hide also uses.
 */
using System.Linq;
using UnityEngine;
using strange.extensions.mediation.impl;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
	public class CompetitorMediatorCommon : Mediator, ICompetitorMediatorCommon
	{
		[Inject]
		public ICompetitorViewCommon CompetitorViewCommon { get; set; }

		[Inject]
		public IHPTablesManager Tables { get; set; }

		[Inject]
		public GameSettings GameSettings { get; set; }

		[Inject]
		public LoadCompetitorInfoSignal LoadCompetitorInfoSignal { get; set; }

		protected ICompetitorInfo competitorInfo;
		protected int runnerCount;
		protected float stake;
		protected int winMultiplier;
		protected bool selected;
		protected bool forceShowEstWin;
		private string defaultNumber;
		private string defaultOdds;
		/// <summary>
		/// A value of -1 means no popup is currently open for this mediator.
		/// </summary>
		private int showInfoId = -1;

		#region MonoBehaviour

		private void Start()
		{
			if (this.GameSettings != null)
			{
				this.GameSettings.Changed += RefreshView;
			}
		}

		#endregion

		#region Mediator

		/// <summary>
		/// Called on object registration.
		/// </summary>
		public override void OnRegister()
		{
			base.OnRegister();
			if (this.CompetitorViewCommon != null)
			{
				this.CompetitorViewCommon.Init(this);
				this.CompetitorViewCommon.InfoClicked += OnInfoClicked;
				// Captured before any Show call, so these are whatever the view held at
				// registration.
				this.defaultNumber = this.CompetitorViewCommon.Number;
				this.defaultOdds = this.CompetitorViewCommon.Odds;
			}
			else
			{
				Debug.LogWarningFormat("CompetitorMediatorBase : CompetitorViewBase == null");
			}
		}

		/// <summary>
		/// Called on object removing.
		/// </summary>
		public override void OnRemove()
		{
			if (this.CompetitorViewCommon != null)
			{
				this.CompetitorViewCommon.InfoClicked -= OnInfoClicked;
			}
			base.OnRemove();
		}

		#endregion Mediator

		void OnDestroy()
		{
			if (this.GameSettings != null)
			{
				this.GameSettings.Changed -= RefreshView;
			}
		}

		#region ICompetitorMediatorCommon

		public virtual void Show(
			ICompetitorInfo competitorInfo,
			int runnerCount,
			float stake,
			int winMultiplier,
			bool selected,
			bool forceShowEstWin)
		{
			this.competitorInfo = competitorInfo;
			this.runnerCount = runnerCount;
			this.stake = stake;
			this.winMultiplier = winMultiplier;
			this.selected = selected;
			this.forceShowEstWin = forceShowEstWin;
			// Activation has to come before RefreshView, which returns early while the object is
			// inactive.
			this.gameObject.SetActive(true);
			RefreshView();
		}

		void ICompetitorMediatorCommon.Hide()
		{
			if (this.showInfoId != -1 && MonoBehaviourSingletone<InfoPopupView>.Initialized)
			{
				MonoBehaviourSingletone<InfoPopupView>.Instance.HideFor(this.showInfoId);
			}
			this.showInfoId = -1;
		}

		#endregion ICompetitorMediatorCommon

		protected virtual void RefreshView()
		{
			// Nothing is drawn while inactive; Show and the settings event simply retry later.
			if (!this.gameObject.activeInHierarchy || this.CompetitorViewCommon == null)
			{
				return;
			}
			this.CompetitorViewCommon.UpdateCollider();

			string number = this.defaultNumber;
			string odds = this.defaultOdds;
			bool hasInfo = false;

			if (this.Tables != null && this.Tables != null && this.competitorInfo != null)
			{
				number = this.competitorInfo.Status == CompetitorStatus.Runner ? this.competitorInfo.Number.ToString() : this.defaultNumber;

				// If any bet in the table targets this competitor, the first one found supplies
				// the odds fractions instead of the competitor's own.
				var bet = this.Tables.GetRecords<BetRecord.Info>().FirstOrDefault(b => b.CompetitorKey.Equals(this.competitorInfo.Key));
				odds = this.GetOddsValue(this.competitorInfo, bet, bet != null ? bet.WinMultiplier : this.winMultiplier, this.runnerCount);
				if (string.IsNullOrEmpty(odds))
				{
					odds = this.defaultOdds;
				}
				hasInfo = this.competitorInfo.HasInfo;
			}
			this.CompetitorViewCommon.IsSelected = this.selected;
			this.CompetitorViewCommon.HasInfo = hasInfo;
			this.CompetitorViewCommon.Number = number;
			this.CompetitorViewCommon.Odds = odds;
			this.CompetitorViewCommon.ShowStatus(this.competitorInfo, this.runnerCount, this.stake, this.winMultiplier, this.forceShowEstWin);
			this.gameObject.SetActive(true);
		}

		private void OnInfoClicked(ISportEventItemKey competitorKey)
		{
			if (competitorKey != null && this.LoadCompetitorInfoSignal != null && this.competitorInfo != null)
			{
				if (MonoBehaviourSingletone<InfoPopupView>.Initialized == true)
				{
					// The popup opens empty straight away and is filled once the signal's callback
					// delivers text.
					this.showInfoId = MonoBehaviourSingletone<InfoPopupView>.Instance.Show(string.Empty, this.CompetitorViewCommon.GetInfoOrigin());

					this.LoadCompetitorInfoSignal.Dispatch(competitorKey, text =>
															{
																// Checking showInfoId lets a Hide that ran before
																// the text arrived keep the popup closed.
																if (this.showInfoId != -1 && MonoBehaviourSingletone<InfoPopupView>.Initialized == true)
																{
																	if (string.IsNullOrEmpty(text) == false)
																	{
																		MonoBehaviourSingletone<InfoPopupView>.Instance.UpdateFor(this.showInfoId, text, this.CompetitorViewCommon.GetInfoOrigin());
																	}
																	else
																	{
																		MonoBehaviourSingletone<InfoPopupView>.Instance.HideFor(this.showInfoId);
																	}
																}
															}
															, e =>
															{
																// On error the popup is hidden without first
																// checking that the singleton is still initialized.
																MonoBehaviourSingletone<InfoPopupView>.Instance.HideFor(this.showInfoId);
															});
				}
				else
				{
					Debug.LogWarning("CompetitorView failed to show InfoPopupView because it is not initialized");
				}
			}
		}

		private string GetOddsValue(ICompetitorInfo competitor, BetRecord.Info bet, int winMultiplier, int runnerCount)
		{
			if (competitor == null)
			{
				return string.Empty;
			}
			// Odds are formatted as Fractional when no GameSettings is injected.
			var oddsValue = bet == null
				? OddsHelper.GetPlaceOdds(competitor.WinNumerator, competitor.WinDenominator, competitor.PlaceNumerator, competitor.PlaceDenominator, this.GameSettings != null ? this.GameSettings.GameOddsType : GameSettings.OddsType.Fractional, runnerCount)
				: OddsHelper.GetPlaceOdds(bet.WinNumerator, bet.WinDenominator, bet.PlaceNumerator, bet.PlaceDenominator, this.GameSettings != null ? this.GameSettings.GameOddsType : GameSettings.OddsType.Fractional, runnerCount)
				;
			return oddsValue;
		}
	}
}
