/*
 * Bingo card view contract: the view gets its mediator through Init, is fed write-only Races and a
 * Summary made of read-only flags, and raises RaceSelected with a race; IBingoCardSummary has only
 * getters, so a view can read the flags but never change them.
 */
using System;
using System.Collections.Generic;

namespace BelnoRix.Gui
{
    public interface IBingoCardSummary
    {
        bool HasLostRace { get; }
        bool HasCancelledRace { get; }
        bool HasWaitingBet { get; }
        bool HasWonRace { get; }
        bool HasRacesToBetOn { get; }
        bool HasAnyBet { get; }
        bool CanBeCollected { get; }
        bool IsWinning { get; }
    }

    public interface IBingoCardView
    {
        event Action<IRaceInfo> RaceSelected;
        void Init(IBingoCardMediator mediator);
        /// <summary>
        /// Setter only, so the view cannot hand the races back; any change means assigning the
        /// whole sequence again.
        /// </summary>
        IEnumerable<IRaceInfo> Races { set; }
        IBingoCardSummary Summary { set; }
        void SayGoodLuck();
    }
}
