/*
 * Builds the thumbnail grid of every bingo card and keeps the grid's highlighted card in step with
 * a shared selection signal. Show reads all card records from the tables and turns each into
 * thumbnail data holding one resolved view state per race. It then hands that list, plus the card
 * matching the given id, to the view. A thumbnail click dispatches BingoCardSelectedSignal only
 * for a card other than the current one. This mediator's own listener on that signal records the
 * card and tells the view to select it, so a selection made anywhere else also lands here. The
 * listener is added in OnRegister and removed in OnRemove.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelnoRix.Gui
{
    public class BingoCardGridMediator : strange.extensions.mediation.impl.Mediator, IBingoCardGridMediator
    {
        /// <summary>
        /// Stays null until the first Show; it is refilled from the tables on every Show.
        /// </summary>
        private List<IBingoCard> allBingoCards = null;
        private IBingoCard        currentBingoCard;

        [Inject]
        public IBingoCardGridView BingoCardGridView { get; private set; }
        [Inject]
        public IHPTablesManager Tables { get; private set; }
        [Inject]
        public IRaceViewStateResolver RaceViewStateResolver { get; private set; }
        [Inject]
        public BingoCardSelectedSignal BingoCardSelectedSignal { get; private set; }

        public override void OnRegister()
        {
            base.OnRegister();

            if (BingoCardGridView != null) {
                BingoCardGridView.Init(this);
            } else {
                UnityEngine.Debug.LogWarningFormat("BingoCardGridMediator : BingoCardGridView == null");
            }

            BingoCardSelectedSignal.AddListener(OnBingoCardSelected);
        }

        public override void OnRemove()
        {
            base.OnRemove();

            BingoCardSelectedSignal.RemoveListener(OnBingoCardSelected);
        }

        void IBingoCardGridMediator.Show(long currentBingoCardId)
        {
            var cardRecords = Tables.GetRecords<IBingoCard>();
            // Every record gets a thumbnail; an empty table yields none.
            allBingoCards = cardRecords.ToList();
            var items = new List<BingoCardThumbnailView.Data>(allBingoCards.Count);

            foreach (var bingoCard in allBingoCards) {
                var item = GetThumbnailData(bingoCard);
                items.Add(item);
            }

            // FirstOrDefault yields null when no card has the id, so the grid is drawn with no
            // current card.
            currentBingoCard = allBingoCards.FirstOrDefault(c => c.Id == currentBingoCardId);

            BingoCardGridView.UpdateGrid(items, currentBingoCard);
        }

        void IBingoCardGridMediator.OnThumbnailClicked(IBingoCard currentBingoCard)
        {
            // This is a reference comparison, so clicking the card that is already current
            // dispatches nothing.
            if (this.currentBingoCard != currentBingoCard) {
                SelectBingoCard(currentBingoCard);
            }
        }

        private void SelectBingoCard(IBingoCard selectedBingoCard)
        {
            if (selectedBingoCard != null) {
                BingoCardSelectedSignal.Dispatch(selectedBingoCard);
            }
        }

        private void OnBingoCardSelected(IBingoCard bingoCard)
        {
            // The current card changes only here, through the signal, and not directly in the
            // click handler.
            currentBingoCard = bingoCard;
            BingoCardGridView.SelectBingoCard(bingoCard);
        }

        private BingoCardThumbnailView.Data GetThumbnailData(IBingoCard bingoCard)
        {
            var item = new BingoCardThumbnailView.Data();
            item.BingoCard = bingoCard;
            var cardRaces = bingoCard.Races.ToList();

            foreach (var race in cardRaces) {
                // The bet table is read again and filtered for every race, keeping only Bingo bets
                // placed on that race's event key; the resolver turns the race and those bets into
                // one state per race slot.
                var bets = Tables.GetRecords<BetRecord.Info>().Where(b => b.IsPlacedOnRace(race.EventKey, BetType.Bingo));
                var state = RaceViewStateResolver.GetState(race, bets);
                item.RaceViewStates.Add(state);
            }

            return item;
        }
    }
}
