/*
 * Opens the new bingo bet purchase window on request. The signal handler stores the event key,
 * bets and both callbacks, then calls Show, and ShowGuiWindow forwards the stored values to the
 * window. The listener is added in Start and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;

using BelnoRix.Gui;


namespace BelnoRix.Gui
{
    public class NewBingoBetLoader : GuiWindowLoader<NewBingoBetView>
    {
        [Inject]
        public ShowNewBingoBetSignal ShowNewBingoBetSignal { get; private set; }


        private ISportEventKey eventKey;

        private IEnumerable<BetRecord.Info> bets;

        private Action onSuccess;
        private Action<string> onError;


        protected override void Start()
        {
            base.Start();

            ShowNewBingoBetSignal.AddListener(OnShowNewBingoBet);
        }

        protected override void OnDestroy()
        {
            ShowNewBingoBetSignal.RemoveListener(OnShowNewBingoBet);

            base.OnDestroy();
        }

        private void OnShowNewBingoBet(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, Action onSuccess, Action<string> onError)
        {
            // Kept in fields because the window receives them later through ShowGuiWindow; each
            // new signal overwrites the previous request.
            this.eventKey = eventKey;
            this.bets = bets;

            this.onSuccess = onSuccess;
            this.onError = onError;

            Show();
        }

        protected override void ShowGuiWindow(NewBingoBetView guiWindow)
        {
            if (guiWindow != null)
            {
                guiWindow.Show(eventKey, bets, onSuccess, onError);
            }
        }
    }
}
