/*
 * Signal carrying the bingo card whose winnings should be collected.
 */
namespace BelnoRix
{
	using strange.extensions.signal.impl;
	
	public class CollectBingoCardSignal : Signal<IBingoCard>
	{
	}
}
