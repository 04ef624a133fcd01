// The game's own race jackpot interface (missing from the sources); RaceRecord.JackpotInfo
// implements it.
namespace BelnoRix
{
	public interface IJackpotInfo
	{
		long JackpotAmount { get; set; }
		long Payoff { get; }
		int MinLevelToBet { get; }
	}
}
