/*
 * Shows one status sub-view for a race, chosen by the view state. Show activates the object and
 * stores the race info, bet type and state. If Start has not run yet, Show only sets showOnStart,
 * and Start then does the deferred refresh. UpdateView turns each sub-view on or off from the
 * stored state. Hide deactivates the object and resets the stored values to their undefined
 * defaults.
 */
namespace BelnoRix.Gui
{
    using strange.extensions.context.api;
    using UnityEngine;
    using UnityLibrary.Extensions;
    using UnityLibrary.Helpers;

    public class RaceBetsStatusView : strange.extensions.mediation.impl.View
    {
        [SerializeField]
        private GameObject noOddsView;

        [SerializeField]
        private CanBetView canBetView;

        [SerializeField]
        private EstimatedWinView estimatedWinView;

        [SerializeField]
        private GameObject resultsView;

        [SerializeField]
        private GameObject refundView;

        [SerializeField]
        private GameObject undefinedView;

        private IRaceInfo raceInfo;

        private bool initialized;

        private bool showOnStart;

        private BetType betType = BetType.Undefined;

        private RaceView2.ViewState viewState = RaceView2.ViewState.Undefined;

        [Inject]
        public Constants Constants { get; set; }

        /// <summary>
        /// Returns the can-bet sub-view's label, or null when no can-bet view is assigned.
        /// </summary>
        public UILabel CanBetLabel
        {
            get
            {
                return this.canBetView != null
                    ? this.canBetView.Label
                    : null;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            this.Check("canBetView", this.canBetView != null, LogType.Warning);
            this.Check("noOddsView", this.noOddsView != null, LogType.Warning);
            this.Check("estimatedWinView", this.estimatedWinView != null, LogType.Warning);
            this.Check("resultsView", this.resultsView != null, LogType.Warning);
            this.Check("refundView", this.refundView != null, LogType.Warning);
            this.Check("undefinedView", this.undefinedView != null, LogType.Warning);
        }

        protected override void Start()
        {
            base.Start();

            this.Check("Constants", this.Constants != null, LogType.Warning);

            this.initialized = true;

            // UpdateView reads Constants for highlighted races, and Constants is first checked
            // here, so refreshes requested earlier wait until this point.
            if (this.showOnStart)
            {
                this.UpdateView();
                // Cleared so the deferred refresh runs only once.
                this.showOnStart = false;
            }
        }

        public void Show(IRaceInfo raceInfo, BetType betType, RaceView2.ViewState viewState)
        {
            // Activating first lets Unity run Awake on a view that was never active. Start still
            // runs later, so on that first call initialized is false and the refresh is deferred.
            this.gameObject.SetActive(true);

            this.raceInfo = raceInfo;
            this.betType = betType;
            this.viewState = viewState;

            if (!this.initialized)
            {
                this.showOnStart = true;
                return;
            }

            this.UpdateView();
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);

            // Resetting these means the next Show starts from undefined values and nothing from
            // the previous race is reused.
            this.raceInfo = null;
            this.betType = BetType.Undefined;
            this.viewState = RaceView2.ViewState.Undefined;
        }

        private void UpdateView()
        {
            if (this.canBetView != null)
            {
                // CanBet and InPlayRndBet both show the can-bet view. The multiplier is
                // Constants.RaceOfDayWinMultiplier for a highlighted race and 1 otherwise. With a
                // null raceInfo the view is hidden, even in those states.
                if (this.raceInfo != null
                    && (this.viewState == RaceView2.ViewState.CanBet || this.viewState == RaceView2.ViewState.InPlayRndBet))
                {
                    this.canBetView.Show(
                        this.raceInfo.IsHighlighted ? this.Constants.RaceOfDayWinMultiplier : 1);
                }
                else
                {
                    this.canBetView.Hide();
                }
            }

            if (this.estimatedWinView != null)
            {
                if (this.viewState == RaceView2.ViewState.EstWin)
                {
                    // The estimated win view appears only in the EstWin state, using the stored
                    // race and bet type.
                    this.estimatedWinView.Show(this.raceInfo, this.betType, displayMultiplier: true);
                }
                else
                {
                    this.estimatedWinView.Hide();
                }
            }

            // The remaining sub-views are plain objects switched by state, and each state
            // activates at most one of them. Won and Lost share the results view, and both
            // cancellation states share the refund view. States such as CanBet or EstWin leave all
            // four inactive.
            GameObjectHelper.SetActive(this.noOddsView, this.viewState == RaceView2.ViewState.NoOdds);
            GameObjectHelper.SetActive(this.resultsView, this.viewState == RaceView2.ViewState.Won || this.viewState == RaceView2.ViewState.Lost);
            GameObjectHelper.SetActive(this.refundView, this.viewState == RaceView2.ViewState.RaceCancelled || this.viewState == RaceView2.ViewState.HorseCancelled);
            GameObjectHelper.SetActive(this.undefinedView, this.viewState == RaceView2.ViewState.Undefined);
        }
    }
}
