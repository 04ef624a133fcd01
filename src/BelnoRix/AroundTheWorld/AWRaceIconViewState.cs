/*
 * Lists the states a race icon can take in the around-the-world view; Undefined is -1, so the
 * default value 0 is NoBet and not Undefined.
 */
namespace BelnoRix.AroundTheWorld
{
    public enum AWRaceIconViewState
    {
        Undefined = -1,
        NoBet = 0,
        AwaitingResults = 1,
        RaceWon = 2,
        RaceLost = 3,
        RaceCancelled = 4,
        BetCancelled = 5
    }
}
