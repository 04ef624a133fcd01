/*
 * Race view for the around-the-world mode that extends IRaceView with an Init taking its mediator,
 * a date-time provider and an integer about-to-start duration.
 */
using UnityEngine;
using UnityLibrary.Network;

namespace BelnoRix.Gui
{
    public interface IAWRaceView : IRaceView
    {
        void Init(IAWRaceMediator mediator, IDateTimeProvider dateTimeProvider, int aboutToStartDuration);
    }
}
