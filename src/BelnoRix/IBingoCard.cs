// The game's own bingo card interface (missing from the sources); BingoCard implements it.
using System.Collections.Generic;

namespace BelnoRix
{
	public interface IBingoCard
	{
		long Id { get; }
		void SetBingoCard(long bingoCardInfoId);
		IEnumerable<IRaceInfo> Races { get; }
		IEnumerable<BetRecord.Info> Bets { get; }
		Gui.IBingoCardSummary Summary { get; }
		long Winning { get; }
		int RaceCount { get; }
		int WinningRaceCount { get; }
		int LostRaceCount { get; }
		int CancelledRaceCount { get; }
	}
}
