/*
 * Fills a trotting competitor row from table data. The view hands itself to the mediator through
 * Init, and its ShowMediator forwards each show request to the mediator. In OnRegister the
 * mediator calls Init, then stores the names the view holds at that moment as defaults. Show looks
 * up the competitor record by key and sets horse and jockey names, falling back to those defaults
 * when a record's name is empty, then shows the icon and silks.
 */
using UnityEngine;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
    public class TrottingCompetitorMediator : strange.extensions.mediation.impl.Mediator, ITrottingCompetitorMediator
    {
        /// <summary>
        /// Names the view held at registration, used in place of empty record names.
        /// </summary>
        private string defaultHorseName;
        private string defaultJockeyName;

        // ##########################################################################################
        // ## Properties.
        // ##########################################################################################

        [Inject]
        public ITrottingCompetitorView CompetitorView { get; set; }

        // ##########################################################################################
        // ## Injectables.
        // ##########################################################################################

        [Inject]
        public IHPTablesManager Tables { get; set; }

        // ##########################################################################################
        // ## Functions.
        // ##########################################################################################

        public override void OnRegister()
        {
            base.OnRegister();

            if (CompetitorView != null)
            {
                // Init runs before the names are read. OnRegister must run before Show for the
                // defaults to exist.
                CompetitorView.Init(this);

                defaultHorseName = CompetitorView.HorseName;
                defaultJockeyName = CompetitorView.JockeyName;
            }
            else
            {
                Debug.LogWarningFormat("TrottingCompetitorMediator : CompetitorView == null");
            }
        }

        public void Show(ISportEventItemKey horseCompetitorId, int runnerCount, float stake, int winMultiplier,
            bool selected, bool forceShowEstWin)
        {
            // The record is looked up before the guard below. A missing record, an inactive object
            // or no view leaves the view unchanged.
            var horseInfo = Tables.GetRecord<TrottingCompetitorTable, HorseCompetitorRecord.Info>(horseCompetitorId);

            if (!gameObject.activeInHierarchy || CompetitorView == null || horseInfo == null)
            {
                return;
            }

            // A null or empty name falls back to the default captured in OnRegister.
            CompetitorView.HorseName = string.IsNullOrEmpty(horseInfo.Name) ? defaultHorseName : horseInfo.Name;
            CompetitorView.JockeyName = string.IsNullOrEmpty(horseInfo.JockeyName) ? defaultJockeyName : horseInfo.JockeyName;
            CompetitorView.ShowIcon(horseInfo.SportEventType, horseInfo.ColorationId);
            CompetitorView.ShowSilks(horseInfo.Key);
        }
    }

    public sealed class TrottingCompetitorView : HorseCompetitorViewBase, ITrottingCompetitorView
    {
        ITrottingCompetitorMediator mediator;

        void ITrottingCompetitorView.Init(ITrottingCompetitorMediator horseMediator)
        {
            mediator = horseMediator;
            // initialized, from the base class, becomes true only with a non-null mediator.
            initialized = mediator != null;

            if (mediator == null)
            {
                Debug.LogWarning("TrottingCompetitorView has invalid ITrottingCompetitorMediator");
            }
        }

        protected override void ShowMediator(ISportEventItemKey horseCompetitorId, int runnerCount, float stake,
            int winMultiplier, bool selected, bool forceShowEstWin)
        {
            // Passes every argument on to the mediator set in Init.
            mediator.Show(horseCompetitorId, runnerCount, stake, winMultiplier, selected, forceShowEstWin);
        }
    }
}
