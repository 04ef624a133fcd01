/*
 * Feeds one bingo card's races and summary to its view, and decides when to fire the good-luck
 * message and the winning-card signal. Show looks the card up by id, refreshes the view and marks
 * the mediator as initialized after the first call. A static id, shared by all instances, records
 * a card that still had races to bet on when it was last shown. If the next Show of that same card
 * finds no races left, a waiting bet, and no lost or cancelled race, the view says good luck.
 * winShownBingoCardId makes the winning signal fire once per card until another card is shown or
 * Free resets it.
 */
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
    public class BingoCardMediator : strange.extensions.mediation.impl.Mediator, IBingoCardMediator
    {
        private IBingoCard  bingoCard;
        private bool        isInitialized;
        private long        winShownBingoCardId = -1;
        /// <summary>
        /// Static, so it is shared by every instance; each OnRegister resets it to -1.
        /// </summary>
        private static long lastTimeHadRacesToBetOn = -1;

        [Inject]
        public IBingoCardView                 BingoCardView { get; private set; }
        [Inject]
        public IHPTablesManager                         Tables { get; private set; }
        [Inject]
        public BingoRaceSelectedSignal    BingoRaceSelectedSignal { get; private set; }
        [Inject]
        public WinningBingoCardShownSignal WinningBingoCardShownSignal { get; private set; }
        [Inject]
        public CollectBingoCardSignal CollectBingoCardSignal { get; private set; }

        public override void OnRegister()
        {
            base.OnRegister();

            if (this.Check("BingoCardView", BingoCardView != null, UnityEngine.LogType.Warning)) {
                BingoCardView.Init(this);
                BingoCardView.RaceSelected += OnRaceClicked;
            }

            lastTimeHadRacesToBetOn = -1;
        }

        public override void OnRemove()
        {
            // The shared id is cleared only when it belongs to this mediator's card, so an id
            // recorded by another instance survives.
            if (bingoCard != null && bingoCard.Id == lastTimeHadRacesToBetOn) {
                lastTimeHadRacesToBetOn = -1;
            }
        }

        void IBingoCardMediator.Show(long bingoCardId)
        {
            // Showing a different card re-arms the winning signal, while showing the same id again
            // keeps it suppressed.
            if (winShownBingoCardId != bingoCardId) {
                winShownBingoCardId = -1;
            }

            bingoCard = Tables.GetRecord<IBingoCard>(bingoCardId);

            if (bingoCard == null) {
                UnityEngine.Debug.LogWarningFormat("BingoCardMediator failed to get BingoCardRecord with {0} ID", bingoCardId);
                return;
            }

            // Example: an earlier Show recorded id 5 while races were still open; the player bets
            // on the last one, so on this Show races-to-bet-on is false and a bet is waiting,
            // which triggers good luck.
            if (lastTimeHadRacesToBetOn == bingoCardId
                && !bingoCard.Summary.HasRacesToBetOn
                && bingoCard.Summary.HasWaitingBet
                && !bingoCard.Summary.HasLostRace
                && !bingoCard.Summary.HasCancelledRace) {
                BingoCardView.SayGoodLuck();
            }

            // On the very first Show isInitialized is still false, so nothing is recorded then,
            // and good luck can first fire on the third Show at the earliest.
            lastTimeHadRacesToBetOn = bingoCard.Summary.HasRacesToBetOn && isInitialized ? bingoCardId : -1;

            UpdateView();
            isInitialized = true;
        }

        void IBingoCardMediator.Hide()
        {
        }

        void IBingoCardMediator.Free()
        {
            winShownBingoCardId = -1;
        }

        bool IBingoCardMediator.Collect()
        {
            if (bingoCard == null || bingoCard.Summary.CanBeCollected == false) {
                UnityEngine.Debug.LogWarningFormat("BingoCardMediator : Cannot collect winnings for current bingo-card (id = {0})", bingoCard != null ? bingoCard.Id.ToString() : "null");
                return false;
            }

            CollectBingoCardSignal.Dispatch(bingoCard);
            
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            // When the object is inactive, neither the signal nor the view is updated, and
            // winShownBingoCardId stays -1, so the signal can still fire on a later visible
            // update.
            if (gameObject.activeSelf == false) {
                return;
            }

            if (bingoCard.Summary.IsWinning && winShownBingoCardId == -1) {
                winShownBingoCardId = bingoCard.Id;
                WinningBingoCardShownSignal.Dispatch(bingoCard);
            }
            
            BingoCardView.Races   = bingoCard.Races;
            BingoCardView.Summary = bingoCard.Summary;
        }

        private void OnRaceClicked(IRaceInfo raceInfo)
        {
            BingoRaceSelectedSignal.Dispatch(raceInfo);
        }
    }
}
