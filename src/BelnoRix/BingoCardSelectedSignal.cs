/*
 * Strange signal that hands one IBingoCard to listeners when a card is chosen.
 */
namespace BelnoRix
{
	using strange.extensions.signal.impl;
	
	public class BingoCardSelectedSignal : Signal<IBingoCard>
	{
	}
}
