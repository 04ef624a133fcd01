/*
 * Racing service whose finish signal is filled by the Inject attribute from the strange
 * extensions, with StartRace as its one method.
 */
using strange.extensions.signal.impl;

namespace BelnoRix
{
    public interface _IRacingService
    {
        [Inject]
        _FinishRaceSignal FinishRaceSignal
        {
            get;
            set;
        }

        void StartRace();
    }
}
