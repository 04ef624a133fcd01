/*
 * Bingo status bar states with implicit values 0 to 5; Undefined is 0 and is therefore the default
 * value.
 */
namespace BelnoRix.Gui
{
    public enum BingoStatusBarState
    {
        Undefined,
        PlaceYourBet,
        AwaitingResults,
        RaceLost,
        RaceCancelled,
        WonBingo
    }
}
