/*
 * Mediates a single race view in the around-the-world mode. Show looks up the player's bets placed
 * on that race, works out the view state from the race and those bets, and pushes the name and
 * state to the view. Clicking the view broadcasts the race through AWRaceSelectedSignal.
 * ReplaceBet opens the new-bet window only when the stored state says the race was lost or
 * cancelled, or the bet was cancelled.
 */
using System.Linq;
using UnityEngine;
using UnityLibrary.Network;

namespace BelnoRix.Gui
{
    public class AWRaceSelectedSignal : strange.extensions.signal.impl.Signal<IRaceInfo>
    {
    }

    public class AWRaceMediator : ReplacableRaceMediator<IAWRaceView>, IAWRaceMediator
    {
        [Inject]
        public CloseBetsSignal CloseBetsSignal { get; private set; }

        [Inject]
        public Constants Constants { get; private set; }

        [Inject]
        public IDateTimeProvider DateTimeProvider { get; private set; }

        [Inject]
        public AWRaceSelectedSignal AwRaceSelectedSignal
        {
            get;
            set;
        }

        [Inject]
        public ShowNewAWBetSignal ShowNewAWBetSignal { get; private set; }

        public override void ReplaceBet(IRaceInfo raceInfo)
        {
            if (raceInfo == null || this.raceBets == null)
            {
                Debug.LogWarningFormat("AwRaceMediator : Cannot replace bet (raceInfo == {0}, raceBets = {1})", raceInfo != null ? raceInfo.ToString() : "null", this.raceBets != null ? this.raceBets.ToString() : "null");
                return;
            }

            if (this.viewState == RaceViewState.RaceLost ||
                this.viewState == RaceViewState.RaceCancelled ||
                this.viewState == RaceViewState.BetCancelled)
            {
                // Hands the race key and current bets to whoever listens for ShowNewAWBetSignal;
                // the success and error callbacks passed here do nothing.
                this.ShowNewAWBetSignal.Dispatch(raceInfo.EventKey, this.raceBets, () =>
                {

                }, e =>
                {
                    
                });
            }
        }

        public override void OnRegister()
        {
            base.OnRegister();

            if (this.RaceView != null)
            {
                // Gives the view this mediator, the time source and the about-to-start duration it
                // needs.
                RaceView.Init(this, this.DateTimeProvider, Constants.AboutToStartDuration);
            }
            else
            {
                Debug.LogWarningFormat("AwRaceMediator : RaceView == null");
            }
        }

        protected override void OnViewClicked(IRaceInfo raceInfo)
        {
            AwRaceSelectedSignal.Dispatch(raceInfo);
        }
        public override void Show(IRaceInfo raceInfo)
        {
            base.Show(raceInfo);

            // Where is lazy, so the filter runs again each time raceBets is enumerated, including
            // later in ReplaceBet.
            this.raceBets = Tables.GetRecords<BetRecord.Info>().Where(b => b.IsPlacedOnRace(raceInfo.EventKey, BetType.AroundTheWorld));

            // Stored so that ReplaceBet can later decide whether a replacement is offered.
            this.viewState = this.RaceViewStateResolver.GetState(raceInfo, raceBets);
            this.RaceView.RacecourseName = raceInfo.Name;
            this.RaceView.UpdateViewState(raceInfo, this.viewState);
        }
    }
}
