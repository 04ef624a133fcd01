// The game's own race view state enum (missing from the sources), written from its callers.
namespace BelnoRix.Gui
{
	/// <summary>
	/// What a race tile shows for the player's bets on it (see RaceViewStateResolver).
	/// </summary>
	public enum RaceViewState
	{
		Undefined,
		CanBet,
		EstWin,
		Flag,
		NoOdds,
		RaceWon,
		RaceLost,
		RaceCancelled,
		BetCancelled
	}
}
