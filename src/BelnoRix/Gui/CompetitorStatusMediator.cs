/*
 * Decides what a competitor's status area displays: the status of a placed bet, an estimated place
 * win, or a cancelled marker. On registration it hands itself to the view through Init. Show
 * stores the arguments and RefreshView finds the first bet record whose competitor key matches.
 * When such a bet exists its odds are used for the estimate instead of the competitor's own odds.
 */
using System.Linq;
using strange.extensions.mediation.impl;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
    public class CompetitorStatusMediator : Mediator, ICompetitorStatusMediator
    {   
        [Inject] public ICompetitorStatusView CompetitorStatusView { get; set; }
        [Inject] public IHPTablesManager Tables { get; set; }

        private ICompetitorInfo competitorInfo;
        private int runnerCount;
        private float stake;
        private bool forceShowEstWin;

        public override void OnRegister()
        {
            if (CompetitorStatusView != null)
            {
                CompetitorStatusView.Init(this);
            }
        }

        public void Show(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool forceShowEstWin)
        {
            this.competitorInfo = competitorInfo;
            this.runnerCount = runnerCount;
            this.stake = stake;
            this.forceShowEstWin = forceShowEstWin;

            RefreshView();
        }

        private void RefreshView()
        {
            // Without tables or a competitor the call returns early and the view keeps whatever it
            // showed before.
            if (Tables == null || competitorInfo == null)
                return;

            var estimatedPlaceWin = 0d;
            // -1 means no bet was found; it is replaced by the bet record's id when a match
            // exists.
            var betId = -1L;
            var bet = Tables.GetRecords<BetRecord.Info>().FirstOrDefault(b => b.CompetitorKey.Equals(competitorInfo.Key));
            if (bet != null)
            {
                estimatedPlaceWin = OddsHelper.GetEstimatedPlaceWin(bet.WinNumerator, bet.WinDenominator, bet.PlaceNumerator, bet.PlaceDenominator, stake, runnerCount);
                betId = bet.Id;
            }
            else
            {
                estimatedPlaceWin = OddsHelper.GetEstimatedPlaceWin(competitorInfo.WinNumerator, competitorInfo.WinDenominator, competitorInfo.PlaceNumerator, competitorInfo.PlaceDenominator, stake, runnerCount);
            }
            
            if (competitorInfo.Status == CompetitorStatus.Runner)
            {
                // A runner with a bet shows the bet status unless forceShowEstWin asks for the
                // estimate instead.
                if (betId != -1 && !forceShowEstWin)
                {
                    CompetitorStatusView.ShowBetStatus(betId, runnerCount);
                }
                else
                {
                    // Without a bet the estimate is shown with a multiplier of 1.
                    CompetitorStatusView.ShowEstWin(estimatedPlaceWin, bet != null ? bet.WinMultiplier : 1);
                }
            }
            else
            {
                // Any status other than Runner is displayed as cancelled.
                CompetitorStatusView.ShowCancelled();
            }
        }
    }
}
