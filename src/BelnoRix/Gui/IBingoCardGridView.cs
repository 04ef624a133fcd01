/*
 * Pairs a bingo card grid view with its mediator: the view receives the mediator in Init and gets
 * thumbnail data plus the active card through UpdateGrid, while the mediator exposes Show by card
 * id and OnThumbnailClicked for a chosen card.
 */
using System.Collections.Generic;


namespace BelnoRix.Gui
{
    public interface IBingoCardGridMediator
    {
        void Show(long currentBingoCardId);
        void OnThumbnailClicked(IBingoCard currentBingoCard);
    }

    public interface IBingoCardGridView
    {
        void Init(IBingoCardGridMediator mediator);
        void UpdateGrid(List<BingoCardThumbnailView.Data> thumbnailsDataList, IBingoCard activeCard);
        void SelectBingoCard(IBingoCard activeCard);
    }
}
