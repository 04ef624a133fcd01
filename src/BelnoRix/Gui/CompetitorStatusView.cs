/*
 * Displays one of three status panels (bet status, estimated win or cancelled) as directed by its
 * mediator. Show calls go straight to the mediator once Init has supplied one. Calls made before
 * then are deferred by a coroutine that checks at the end of every frame. Each Show method hides
 * the other two panels before showing its own, so at most one is visible.
 */
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
    public class CompetitorStatusView : View, ICompetitorStatusView
    {
        [SerializeField] private BetStatusView betStatusView = null;
        [SerializeField] private CurrencyView estimatedWinView = null;
        [SerializeField] private GameObject cancelledView = null;

        private bool initialized = false;
        private ICompetitorStatusMediator mediator;

        protected override void Awake()
        {
            base.Awake();
            this.Check("betStatusView", betStatusView != null);
            this.Check("estimatedWinView", estimatedWinView != null);
            this.Check("cancelledView", cancelledView != null);
        }
        
        public void Show(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool forceShowEstWin)
        {
            if (!initialized)
            {
                // Each early Show starts its own coroutine, so several can wait at once and each
                // forwards its own arguments once initialized.
                StartCoroutine(CallShow(competitorInfo, runnerCount, stake, winMultiplier, forceShowEstWin));
            }
            else
            {
                mediator.Show(competitorInfo, runnerCount, stake, winMultiplier, forceShowEstWin);    
            }
        }
        
        private System.Collections.IEnumerator CallShow(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool forceShowEstWin)
        {
            while (!initialized)
            {
                // Waiting a frame at a time lets the mediator's registration run before the call
                // is forwarded.
                yield return new WaitForEndOfFrame();
            }
            mediator.Show(competitorInfo, runnerCount, stake, winMultiplier, forceShowEstWin);
        }
        

        void ICompetitorStatusView.Init(ICompetitorStatusMediator mediator)
        {
            this.mediator = mediator;
            // Passing null leaves the view uninitialized, so deferred Show calls keep waiting.
            this.initialized = mediator != null;
        }

        void ICompetitorStatusView.ShowBetStatus(long betId, int runnerCount)
        {
            estimatedWinView.Hide();
            GameObjectHelper.SetActive(cancelledView, false);
            betStatusView.Show(betId, runnerCount);
        }

        void ICompetitorStatusView.ShowEstWin(double sum, int multiplier)
        {
            betStatusView.Hide();
            GameObjectHelper.SetActive(cancelledView, false);
            estimatedWinView.Show(sum, -1, multiplier);
        }

        void ICompetitorStatusView.ShowCancelled()
        {
            betStatusView.Hide();
            estimatedWinView.Hide();
            GameObjectHelper.SetActive(cancelledView, true);
        }

        /// <summary>
        /// Hide turns off all three panels, so nothing is left showing.
        /// </summary>
        void ICompetitorStatusView.Hide()
        {
            betStatusView.Hide();
            estimatedWinView.Hide();
            GameObjectHelper.SetActive(cancelledView, false);
        }
    }
}
