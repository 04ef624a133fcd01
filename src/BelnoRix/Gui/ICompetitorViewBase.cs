/*
 * Shared competitor view contract: Init hands the view an ICompetitorMediatorCommon, selection,
 * number, odds and info flags are settable state, and Clicked and InfoClicked report the
 * competitor's item key. The mediator's Show takes a selected flag that the view's ShowStatus
 * lacks, and the mediator also offers Hide.
 */
using System;
using UnityEngine;

namespace BelnoRix.Gui
{
    public interface ICompetitorMediatorCommon
    {
        void Show(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin);
        void Hide();
    }

    public interface ICompetitorViewBase
    {
        event Action<ISportEventItemKey> Clicked;
        event Action<ISportEventItemKey> InfoClicked;

        void Init(ICompetitorMediatorCommon presenter);

        bool IsSelected { get; set; }
        string Number { get; set; }
        string Odds { get; set; }

        void ShowStatus(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool forceShowEstWin);

        bool HasInfo { get; set; }

        Transform GetInfoOrigin();
        void Hide();
        void UpdateCollider();
    }
}
