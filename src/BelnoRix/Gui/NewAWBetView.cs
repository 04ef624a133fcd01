/*
 * Window that offers a new chance for a lost around-the-world bet. Show activates it and passes
 * the request on to the mediator, first waiting frame by frame until Init has supplied a mediator
 * if that has not happened yet. The mediator then drives the view through the interface setters
 * for the price, the content visibility and the free loading indicator. The window hides itself
 * before it passes success or failure on to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
    public class NewAWBetView : InAppBillingViewBase, INewAWBetView, IGuiWindow
    {
        [SerializeField]
        private UILabel priceLabel;

        /// <summary>
        /// Format string with one slot, {0}, which the Price setter fills with the price.
        /// </summary>
        [SerializeField]
        private string priceString = "NEW CHANCE\nFOR ${0}";

        [SerializeField]
        private GameObject content;

        [SerializeField]
        protected GameObject freeLoadingIndicator;

        private INewAWBetMediator mediator;

        private bool initialized;

        public event Action Hidden;

        protected override void Awake()
        {
            base.Awake();
            this.Check("priceLabel", this.priceLabel != null, LogType.Warning);
            this.Check("content", this.content != null, LogType.Warning);
            this.Check("freeLoadingIndicator", this.freeLoadingIndicator != null, LogType.Warning);
            if (this.Check("priceString", !string.IsNullOrEmpty(this.priceString), LogType.Warning))
            {
                // Turns each \n into the platform's line break before any price is formatted.
                this.priceString = this.priceString.Replace("\n", Environment.NewLine);
            }

            // The content starts hidden, and the mediator shows it only for the paid offer.
            GameObjectHelper.SetActive(content, false);
            
        }

        private IEnumerator DelayedCallShow(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, Action onSuccess, Action<string> onError)
        {
            // Polls at the end of each frame until Init receives a non-null mediator; if that
            // never happens, the request never reaches the mediator.
            while(initialized == false)
            {
                yield return new WaitForEndOfFrame();
            }

            this.CallShow(eventKey, bets, onSuccess, onError);
        }

        private void CallShow(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, Action onSuccess, Action<string> onError)
        {
            if (this.mediator != null)
            {
                // Wraps both callbacks so that the window closes first and the caller is told the
                // result afterwards.
                this.mediator.Show(eventKey, bets, () => 
                {
                    this.Hide();
                    EventSender.SendEvent(onSuccess);
                }, (e) => 
                {
                    this.Hide();
                    EventSender.SendEvent(onError, e);
                });
            }
        }

        public void Show(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, Action onSuccess, Action<string> onError)
        {
            // Activation comes first because Unity will not start a coroutine on an inactive
            // GameObject.
            this.gameObject.SetActive(true);
            if (initialized)
            {
                this.CallShow(eventKey, bets, onSuccess, onError);
            }
            else
            {
                this.StartCoroutine(DelayedCallShow(eventKey, bets, onSuccess, onError));
            } 
        }


        public void Hide()
        {
            // Listeners are told before the object is switched off.
            EventSender.SendEvent(this.Hidden);
            this.gameObject.SetActive(false);
        }

        string INewAWBetView.Price
        {
            set
            {
                this.priceLabel.text = string.Format(this.priceString, value);
            }
        }

        bool INewAWBetView.IsContentVisible
        {
            set
            {
                GameObjectHelper.SetActive(this.content, value);
            }
        }

        void INewAWBetView.Init(INewAWBetMediator mediator)
        {
            this.mediator = mediator;
            if (mediator != null)
            {
                // A null mediator resets initialized, so later Show calls wait again.
                this.initialized = true;
            }
            else
            {   
                this.initialized = false;
            }
        }

        bool INewAWBetView.FreeLoadingIndicatorEnabled
        {
            set
            {
                GameObjectHelper.SetActive(this.freeLoadingIndicator, value);
            }
        }
    }
}
