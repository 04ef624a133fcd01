/*
 * Mediates one bingo race view. On registration it initializes the view with itself, the time
 * provider and the about-to-start duration. Show stores the race's bingo bets and the resolved
 * view state and pushes that state to the view. ReplaceBet acts on the stored state: a lost race
 * starts the new-bet flow for those bets, a cancelled race or bet closes them, and other states do
 * nothing. Clicking the view dispatches the race as the selected bingo race.
 */
namespace BelnoRix.Gui
{
    using System.Linq;


    using UnityLibrary.Additions;
    using UnityLibrary.Network;

    using BelnoRix.Networking;

    public class BingoRaceMediator : ReplacableRaceMediator<IBingoRaceView>, IBingoRaceMediator
    {
        [Inject]
        public Constants Constants
        {
            get; private set;
        }

        [Inject]
        public IDateTimeProvider DateTimeProvider
        {
            get; private set;
        }

        [Inject]
        public BingoRaceSelectedSignal BingoRaceSelectedSignal
        {
            get; private set;
        }

        [Inject]
        public LoadRaceInfoSignal LoadRaceInfoSignal
        {
            get; private set;
        }

        [Inject]
        public CloseBetsSignal CloseBetsSignal
        {
            get; private set;
        }

        [Inject]
        public ShowNewBingoBetSignal ShowNewBingoBetSignal
        {
            get; private set;
        }
        
        public override void OnRegister()
        {
            base.OnRegister();

            if (this.RaceView != null)
            {
                // Without a view, registration only logs a warning and no view is initialized.
                this.RaceView.Init(this, DateTimeProvider, this.Constants.AboutToStartDuration);
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("BingoRaceMediator : RaceView == null");
            }
        }
        
        public override void Show(IRaceInfo raceInfo)
        {
            base.Show(raceInfo);

            // Bets and state are kept in fields so ReplaceBet acts on what was last shown.
            raceBets = Tables.GetRecords<BetRecord.Info>().Where(b => b.IsPlacedOnRace(raceInfo.EventKey, BetType.Bingo));
            viewState = this.RaceViewStateResolver.GetState(raceInfo, raceBets);

            this.RaceView.UpdateViewState(raceInfo, viewState);
        }

        public override void ReplaceBet(IRaceInfo raceInfo)
        {
            // If raceBets has not been set by Show, the call only logs a warning.
            if (raceInfo == null || raceBets == null)
            {
                UnityEngine.Debug.LogWarningFormat("BingoRaceMediator : Cannot replace bet (raceInfo == {0}, raceBets = {1})",
                    raceInfo != null ? raceInfo.ToString() : "null",
                    raceBets != null ? raceBets.ToString() : "null");
                    
                return;
            }

            if (this.viewState == RaceViewState.RaceLost)
            {
                // Both dispatches here pass empty callbacks, so their outcome is not handled by
                // this mediator.
                this.ShowNewBingoBetSignal.Dispatch(raceInfo.EventKey,
                                                    raceBets,
                                                    () =>
                                                    {
                                                    },
                                                    (e) =>
                                                    {
                                                    });
            }
            else if (this.viewState == RaceViewState.RaceCancelled ||
                     this.viewState == RaceViewState.BetCancelled)
            {
                this.CloseBetsSignal.Dispatch(global::BelnoRix.BetType.Bingo,
                                              raceBets,
                                              () =>
                                              {
                                              },
                                              (e) =>
                                              {
                                              });
            }
        }

        protected override void OnViewClicked(IRaceInfo raceInfo)
        {
            // Selection handling is left to listeners of BingoRaceSelectedSignal.
            this.BingoRaceSelectedSignal.Dispatch(raceInfo);
        }
    }
}
