/*
 * Fills a race view from an IRaceInfo. It pushes the race details to the view, collects the stored
 * bet records for that race, resolves a display state from them and hands that state back to the
 * view. Subclasses supply bet replacement.
 */
using System.Linq;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary;

namespace BelnoRix.Gui
{
	public abstract class ReplacableRaceMediator<TRaceView> : RaceMediatorBase<TRaceView>, IReplacableRaceMediator
		where TRaceView : IRaceView
	{
		[Inject]
		public IHPTablesManager Tables
		{
			get;
			private set;
		}

		[Inject]
		public IRaceViewStateResolver RaceViewStateResolver
		{
			get;
			private set;
		}

		#region Variables
		protected System.Collections.Generic.IEnumerable<BetRecord.Info> raceBets;
		protected RaceViewState viewState;
		#endregion

		public override void Show (IRaceInfo raceInfo)
		{
			if (raceInfo == null) {
				Debug.LogWarningFormat ("BingoRaceMediator.Show() : raceInfo == null");
				return;
			}

			RaceView.HasInfo = raceInfo.HasInfo;
			RaceView.CountryId = raceInfo.CountryId;
			RaceView.RacecourseName = raceInfo.Name;
			RaceView.ShowRunnerIcon (raceInfo.SportEventType, raceInfo.FavoriteCompColorId);
			RaceView.ShowRaceTime (raceInfo.StartTime, raceInfo.RaceStatus);
			// Where is deferred, so raceBets re-runs the filter over the table each time it is
			// enumerated, including every Any call inside the resolver.
			raceBets = Tables.GetRecords<BetRecord.Info> ().Where (b => b.IsPlacedOnRace (raceInfo.EventKey));
			viewState = RaceViewStateResolver.GetState (raceInfo, raceBets);
			RaceView.UpdateViewState (raceInfo, viewState);
		}

		#region Methods
		public abstract void ReplaceBet (IRaceInfo raceInfo);
		#endregion
	}
}
