/*
 * Opens the bingo win window when a winning card is announced. The signal handler stores the card
 * and calls Show, and the base loader then passes the window to ShowGuiWindow, which hands it the
 * stored card. The listener is added in Start and removed in OnDestroy.
 */
using BelnoRix.Gui;


namespace BelnoRix.Gui
{
    public class BingoWinLoader : GuiWindowLoader<BingoWinView>
    {
        [Inject]
        public WinningBingoCardShownSignal WinningBingoCardShownSignal { get; private set; }


        private IBingoCard bingoCardToShow;


        protected override void Start()
        {
            base.Start();

            WinningBingoCardShownSignal.AddListener(OnWinningBingoCardShown);
        }

        protected override void OnDestroy()
        {
            if (WinningBingoCardShownSignal != null)
            {
                WinningBingoCardShownSignal.RemoveListener(OnWinningBingoCardShown);
            }

            base.OnDestroy();
        }

        private void OnWinningBingoCardShown(IBingoCard bingoCard)
        {
            // Stored first, because ShowGuiWindow reads this field rather than the signal
            // argument.
            bingoCardToShow = bingoCard;
            Show();
        }

        protected override void ShowGuiWindow(BingoWinView guiWindow)
        {
            if (guiWindow != null)
            {
                guiWindow.Show(bingoCardToShow);
            }
        }
    }
}
