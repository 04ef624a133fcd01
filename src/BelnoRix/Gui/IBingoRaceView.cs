/*
 * Race view for bingo that extends IRaceView with an Init taking its mediator, a date-time
 * provider and an integer about-to-start duration.
 */
using UnityEngine;
using UnityLibrary.Network;

namespace BelnoRix.Gui
{
    public interface IBingoRaceView : IRaceView
    {
        void Init(IBingoRaceMediator mediator, IDateTimeProvider dateTimeProvider, int aboutToStartDuration);
    }
}
