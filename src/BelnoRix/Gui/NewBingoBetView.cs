/*
 * Window offering one extra bingo bet. Show activates it and forwards the request to the mediator,
 * waiting frame by frame until Init has supplied a mediator. The success and error callbacks are
 * wrapped so the window hides before the caller's callback runs. The Price setter formats the
 * price into the label.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using BelnoRix.Gui;


namespace BelnoRix.Gui
{
    public class NewBingoBetView : InAppBillingViewBase, INewBingoBetView, IGuiWindow
    {
        [SerializeField]
        private string priceString = "NEW CHANCE\nFOR ${0}";

        [SerializeField]
        private UILabel priceLabel;
        private INewBingoBetMediator mediator;
        private bool initialized;


        protected override void Awake()
        {
            base.Awake();
            this.Check("priceLabel", priceLabel != null);

            if (this.Check("priceString", !string.IsNullOrEmpty(priceString)))
            {
                priceString = priceString.Replace("\n", Environment.NewLine);
            }
        }

        private IEnumerator DelayedCallShow(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, Action onSuccess, Action<string> onError)
        {
            // Polls at each frame end until Init supplies a non-null mediator.
            while (!initialized)
            {
                yield return new WaitForEndOfFrame();
            }

            CallShow(eventKey, bets, onSuccess, onError);
        }

        private void CallShow(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, Action onSuccess, Action<string> onError)
        {
            if (mediator != null)
            {
                // In both paths, Hide runs before the caller's callback.
                mediator.Show(eventKey, bets, () => { Hide(); onSuccess.SendEvent(); }, e => { Hide(); onError.SendEvent(e); } );
            }
        }

        public event System.Action Hidden; 
    
        public void Show(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, Action onSuccess, Action<string> onError)
        {
            gameObject.SetActive(true);

            // With a mediator present the request goes straight through; otherwise it waits in
            // DelayedCallShow.
            if (initialized)
            {
                CallShow(eventKey, bets, onSuccess, onError);
            }
            else
            {
                StartCoroutine(DelayedCallShow(eventKey, bets, onSuccess, onError));
            }
        }

        public void Hide()
        {
            Hidden.SendEvent();
            gameObject.SetActive(false);
        }

        string INewBingoBetView.Price
        {
            set
            {
                priceLabel.text = string.Format(priceString, value);
            }
        }

        void INewBingoBetView.Init(INewBingoBetMediator mediator)
        {
            this.mediator = mediator;
            // A null mediator leaves the view uninitialized, so later Show calls wait in
            // DelayedCallShow.
            if (mediator != null)
            {
                initialized = true;
            }
            else
            {
                initialized = false;
            }
        }
    }
}
