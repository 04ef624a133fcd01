/*
 * Declares two Strange signals, one carrying a chosen race and one carrying a winning card.
 */
namespace BelnoRix
{
    public class BingoRaceSelectedSignal : strange.extensions.signal.impl.Signal<IRaceInfo>
    {
    }

    public class WinningBingoCardShownSignal : strange.extensions.signal.impl.Signal<IBingoCard>
    {
    }
}
