/*
 * Opens the new around-the-world bet window when ShowNewAWBetSignal fires. The signal's arguments
 * are stored first and Show is called after that. ShowGuiWindow passes the stored values on to the
 * window, so each new dispatch replaces the previous values.
 */
using BelnoRix.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace BelnoRix.Gui
{
    public class NewAWBetLoader : GuiWindowLoader<NewAWBetView>
    {
        [Inject]
        public ShowNewAWBetSignal ShowNewAWBetSignal { get; private set; }

        private ISportEventKey eventKey;
        private IEnumerable<BetRecord.Info> bets;
        private Action onSuccess;
        private Action<string> onError;

        protected override void Start()
        {
            base.Start();
            // The listener is removed again in OnDestroy, so a destroyed loader receives no
            // further dispatches.
            ShowNewAWBetSignal.AddListener(this.OnShowNewBingoBet);
        }

        protected override void OnDestroy()
        {
            ShowNewAWBetSignal.RemoveListener(OnShowNewBingoBet);
            base.OnDestroy();
        }

        private void OnShowNewBingoBet(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, Action onSuccess, Action<string>onError)
        {
            this.eventKey = eventKey;
            this.bets = bets;
            this.onSuccess = onSuccess;
            this.onError = onError;
            this.Show();
        }

        protected override void ShowGuiWindow(NewAWBetView guiWindow)
        {
            if(guiWindow != null)
            {
                guiWindow.Show(eventKey, bets, this.onSuccess, this.onError);
            }
        }
    }
}
