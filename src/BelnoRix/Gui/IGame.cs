/*
 * Game mode contract: Initialized fires and IsInitialized reports readiness, RaceSelected reports
 * a chosen race, and Show, ShowAndResetView with its completion callback, Hide and Free drive
 * visibility and teardown.
 */
using System;

namespace BelnoRix.Gui
{
    public interface IGame
    {
        event Action<IRaceInfo> RaceSelected;
        event Action Initialized;
        bool IsInitialized { get; }

        BetType BetType { get; }
        bool IsRaceEnabled(ISportEventKey eventKey);
        string GetWins(IPlayer player, IHPTablesManager tables);
        string WinsDescription { get; }

        void ShowAndResetView(Action onFinish);
        void Show(float updateDelay);
        void Hide();
        void Free(bool otherGameActivated);
    }
}
