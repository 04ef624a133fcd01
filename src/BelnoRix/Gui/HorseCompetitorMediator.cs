/*
 * Supplies data to an IHorseCompetitorView. OnRegister passes itself to the view's Init, which
 * releases any Show the view was holding back. It also saves the view's starting horse and jockey
 * label texts as defaults. Show reads the competitor record from HorseCompetitorTable, then writes
 * the names (defaults replace empty ones), the coloration icon and the silks. The runner count,
 * stake, multiplier and flags are not used here.
 */
using strange.extensions.mediation.impl;

namespace BelnoRix.Gui
{
	public class HorseCompetitorMediator : Mediator, IHorseCompetitorMediator
	{
		[Inject] public IHorseCompetitorView CompetitorView { get; set; }
		[Inject] public IHPTablesManager Tables {get; set;} 

		private string defaultHorseName;
		private string defaultJockeyName;

		public override void OnRegister()
		{
			base.OnRegister();

			if (CompetitorView != null)
			{
				CompetitorView.Init(this);

				// These are read before any Show writes the labels, so they keep the prefab's
				// text.
				defaultHorseName = CompetitorView.HorseName;
				defaultJockeyName = CompetitorView.JockeyName;
			}
			else
			{
				UnityEngine.Debug.LogWarningFormat ("HorseCompetitorMediator : CompetitorView == null");
			}
		}

		public void Show(ISportEventItemKey horseCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
		{
		    // The lookup runs before the guard below, so Tables has to be injected before the
		    // first Show.
		    HorseCompetitorRecord.Info record = Tables.GetRecord<HorseCompetitorTable, HorseCompetitorRecord.Info>(horseCompetitorId);

			// An inactive object, a missing view or an unknown key makes Show return without
			// changing anything.
			if (!gameObject.activeInHierarchy || CompetitorView == null || record == null)
			{
				return;
			}

			CompetitorView.HorseName = !string.IsNullOrEmpty(record.Name) ? record.Name : defaultHorseName;
			CompetitorView.JockeyName = !string.IsNullOrEmpty(record.JockeyName) ? record.JockeyName : defaultJockeyName;
			CompetitorView.ShowIcon(record.SportEventType, record.ColorationId);
			CompetitorView.ShowSilks(record.Key);
		}
	}
}
