/*
 * Supplies data to an IJumpsCompetitorView. OnRegister passes itself to the view's Init, releasing
 * any Show the view was holding back, and saves the starting horse and jockey label texts as
 * defaults. Show reads the competitor from JumpsCompetitorTable, using the same record type as
 * horse racing. It then writes the names (defaults replace empty ones), the coloration icon and
 * the silks. The bet figures and flags it receives are not used.
 */
using strange.extensions.mediation.impl;

namespace BelnoRix.Gui
{
	/// <summary>
	/// Jumps competitor mediator.
	/// </summary>
	public class JumpsCompetitorMediator : Mediator, IJumpsCompetitorMediator
	{
		[Inject] public IJumpsCompetitorView CompetitorView { get; set; }
		[Inject] public IHPTablesManager Tables {get; set;} 

		private string defaultHorseName;
		private string defaultJockeyName;

		public override void OnRegister()
		{
			base.OnRegister();

			if (CompetitorView != null)
			{
				CompetitorView.Init(this);

				// Saved before any Show changes the labels, so they hold the prefab's text.
				defaultHorseName = CompetitorView.HorseName;
				defaultJockeyName = CompetitorView.JockeyName;
			}
			else
			{
				UnityEngine.Debug.LogWarningFormat ("JumpsCompetitorMediator : CompetitorView == null");
			}
		}

		public void Show(ISportEventItemKey horseCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
		{
			// This lookup comes before the guard, so Tables must already be injected.
			HorseCompetitorRecord.Info record = Tables.GetRecord<JumpsCompetitorTable, HorseCompetitorRecord.Info>(horseCompetitorId);

			// An inactive object, a missing view or an unknown key leaves the view as it was.
			if (!gameObject.activeInHierarchy || CompetitorView == null || record == null)
			{
				return;
			}

			CompetitorView.HorseName = !string.IsNullOrEmpty(record.Name) ? record.Name : defaultHorseName;
			CompetitorView.JockeyName = !string.IsNullOrEmpty(record.JockeyName) ? record.JockeyName : defaultJockeyName;
			CompetitorView.ShowIcon(record.SportEventType, record.ColorationId);
			// The silks view does its own lookup by this key.
			CompetitorView.ShowSilks(record.Key);
		}
	}
}
