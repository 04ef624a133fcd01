/*
 * Status bar states numbered 0 to 6 implicitly; Undefined is 0 and is therefore the default value.
 */
namespace BelnoRix.AroundTheWorld
{
	public enum AwStatusBarState
	{
		Undefined,
		PlaceYourBet,
		AwaitingResults,
		RaceLost,
		RaceCancelled,
        StageComplete,
        GameComplete
	}
}
