/*
 * Declares the same members as ICompetitorViewBase but as a separate type, so a class implementing
 * only one of the two cannot be passed where the other is expected; Init takes the same
 * ICompetitorMediatorCommon.
 */
using System;
using UnityEngine;

namespace BelnoRix.Gui
{
    public interface ICompetitorViewCommon
    {
        event Action<ISportEventItemKey> Clicked;
        event Action<ISportEventItemKey> InfoClicked;

        void Init(ICompetitorMediatorCommon mediator);

        bool IsSelected { get; set; }
        string Number { get; set; }
        string Odds { get; set; }
        bool HasInfo { get; set; }

        Transform GetInfoOrigin();

        void ShowStatus(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool forceShowEstWin);
        void Hide();
        void UpdateCollider();
    }
}
