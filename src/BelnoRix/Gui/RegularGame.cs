/*
 * A lobby-type game built on the upcoming races view. Race availability is worked out by
 * UpcomingRacesView.IsRaceEnabled from the race record, all bet records and the injected managers.
 * The view's Updated event is relayed through this class's own Updated event while the view is
 * registered.
 */
using System;

namespace BelnoRix.Gui
{
	public class RegularGame : GameBase<UpcomingRacesView>
	{

		#region interface

		public event System.Action Updated;

		#endregion

		public override BetType BetType
		{
			get
			{
				return BetType.Lobby;
			}
		}

		public override bool IsRaceEnabled(
			ISportEventKey eventKey)
		{
			return UpcomingRacesView.IsRaceEnabled(
				Tables.GetRecord<IRaceInfo>(eventKey),
				Tables.GetRecords<BetRecord.Info>(),
				RacecourseContextsManager,
				DateTimeProvider,
				Constants);
		}

		public override void ShowAndResetView(System.Action onFinish)
		{
			// With no registered view, onFinish is never called.
			if (gameView != null)
			{
				gameView.ShowAndResetView(onFinish);
			}
		}

		public UpcomingRacesView UpcomingRacesView
		{
			get
			{
				return gameView;
			}
		}

		protected override void OnGameViewRegistered()
		{
			base.OnGameViewRegistered();

			// Forwards the view's updates to whoever is on Updated when they happen.
			gameView.Updated += OnGameViewUpdated;
		}

		protected override void OnGameViewUnregistered()
		{
			base.OnGameViewUnregistered();

			// Pairs with the subscription in OnGameViewRegistered, so an unregistered view no
			// longer raises this class's Updated.
			gameView.Updated -= OnGameViewUpdated;
		}

		private void OnGameViewUpdated()
		{
			// Copying the delegate first means an unsubscribe between the null check and the call
			// cannot leave a null handler to invoke.
			var handler = Updated;
			if (handler != null)
			{
				handler();
			}
		}
	}
}
