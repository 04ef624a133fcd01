/*
 * Presents a purchasable box of saved-up coins. Show asks the server for the box's coin count and
 * ShowContent fills in the labels and price. Buy then starts an in-app purchase for product id 5,
 * and its completion, CompletePurchase, asks the server to credit the coins. Crediting opens a
 * coin transfer on the top bar, and its id stays in addCoinTrId until FinishAddCoinTr closes it,
 * so Show must run first to supply the top bar. Hide closes any pending transfer before it
 * deactivates the object and raises Hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Effects;
using UnityLibrary.Network;
using UnityLibrary.Billing;

using BelnoRix.Networking;

namespace BelnoRix.Gui
{
    public class MoneyBoxView : InAppBillingView, IGuiWindow
    {
        /// <summary>
        /// Product id used both for the billing request and to look up the price record in Tables.
        /// </summary>
        private const long MoneyBoxProductId = 5;

        [SerializeField]
        private GameObject content;
        [SerializeField]
        private UILabel coinsLabel;
        [SerializeField]
        private UILabel priceLabel;
        [SerializeField]
        private string priceTemplate = "OPEN FOR ${0}";
        [SerializeField]
        private Effect openEffect;
        [SerializeField]
        private Effect addCoinsEffect;
        /// <summary>
        /// Objects switched off once the purchase is credited; Awake and Show switch them back on.
        /// </summary>
        [SerializeField]
        private List<GameObject> hideOnOpen = new List<GameObject>();
        /// <summary>
        /// Objects switched off when the coin transfer finishes; Awake and Show switch them back
        /// on.
        /// </summary>
        [SerializeField]
        private List<GameObject> hideOnAddCoins = new List<GameObject>();

        /// <summary>
        /// Coin count last received from the server; Buy rounds it through OddsHelper and sends it
        /// as the purchase amount.
        /// </summary>
        private long moneyBoxCoins;
        /// <summary>
        /// Id of the top bar coin transfer begun after crediting; -1 means none is pending.
        /// </summary>
        private int addCoinTrId = -1;

        private TopBarView topBarView;
        private IInAppBillingController inAppBillingController;

        public event Action Hidden;

        [Inject]
        public IHPTablesManager Tables { get; private set; }

        [Inject]
        public GetMoneyBoxCoinCountSignal GetMoneyBoxCoinCountSignal { get; private set; }

        [Inject]
        public AddMoneyBoxCoinsSignal AddMoneyBoxCoinsSignal { get; private set; }

        [Inject]
        public IPlayer Player { get; private set; }

        #region MonoBehaviour

        /// <summary>
        /// Starts with the loader and content hidden, so nothing shows until Show gets the coin
        /// count; the billing controller must be a component on this same object or Buy returns at
        /// once.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (this.Check("loadingIndicator", loadingIndicator != null, LogType.Warning))
                loadingIndicator.SetActive(false);

            if (this.Check("content", content != null, LogType.Warning))
                content.SetActive(false);

            this.Check("coinsLabel", coinsLabel != null, LogType.Warning);
            this.Check("priceLabel", priceLabel != null, LogType.Warning);

            this.Check("priceTemplate", !string.IsNullOrEmpty(priceTemplate), LogType.Warning);

            this.Check("openEffect", openEffect != null, LogType.Warning);
            this.Check("addCoinsEffect", addCoinsEffect != null, LogType.Warning);

            inAppBillingController = GetComponent<InAppBillingController>();
            this.Check("IInAppBillingController", inAppBillingController != null, LogType.Warning);

            if (hideOnOpen != null)
                foreach (var go in hideOnOpen)
                    GameObjectHelper.SetActive(go, true);

            if (hideOnAddCoins != null)
                foreach (var go in hideOnAddCoins)
                    GameObjectHelper.SetActive(go, true);
        }

        /// <summary>
        /// Left empty: this view switches the loading indicator itself in Buy, CompletePurchase,
        /// Show and ShowContent.
        /// </summary>
        protected override void UpdateLoadingIndicator()
        {
        }

        #endregion

        #region Buy

        protected override void Buy()
        {
            // Runs only when a player id other than "-1" is known and the billing manager is
            // initialized; the player id is sent as the purchase payload so CompletePurchase can
            // match it later.
            if (Player == null || Player.Id == "-1" || inAppBillingController == null || !inAppBillingController.BillingManager.IsInitialized)
                return;

            GameObjectHelper.SetActive(loadingIndicator, true);

            var product = MoneyBoxProductId;
            var coinAmount = OddsHelper.RoundCoinsToInt(this.moneyBoxCoins);
            var description = "Money Box";
            var payload = this.Player.Id;

            // Success goes to CompletePurchase; the other two callbacks only hide the loader and
            // leave the content visible.
            inAppBillingController.PurchaseProduct(product, coinAmount, description, payload,
                CompletePurchase,
                () => GameObjectHelper.SetActive(loadingIndicator, false),
                s => GameObjectHelper.SetActive(loadingIndicator, false));
        }

        /// <summary>
        /// Rejects a purchase that is missing or, when checkPlayerId is set, whose non-empty
        /// payload differs from the current player id; an empty payload passes the check.
        /// </summary>
        private void CompletePurchase(long coinAmount, IPurchase purchase, bool checkPlayerId, bool logoutOnFail, Action<bool, Action<bool>> onSuccess, Action<string> onError)
        {
            if (purchase == null || (checkPlayerId && !string.IsNullOrEmpty(purchase.DeveloperPayload) && purchase.DeveloperPayload != Player.Id))
            {
                var error = purchase == null ?
                    "Applying purhcase failed: purchase is not found in inventory" :
                    "Applying purhcase failed: invalid DeveloperPayload";
                Debug.LogWarning(error);
                EventSender.SendEvent(onError, error);
                return;
            }

            Debug.LogFormat("Applying purchase: '{0}'...", purchase);

            if (AddMoneyBoxCoinsSignal != null)
            {
                // The server credits the purchase; its reply c is handed to the top bar and tested
                // against zero.
                AddMoneyBoxCoinsSignal.Dispatch(
                    new PurchaseRequestData(coinAmount, purchase.Sku, purchase.Token, logoutOnFail),
                    c =>
                    {
                        GameObjectHelper.SetActive(loadingIndicator, false);

                        if (hideOnOpen != null)
                            foreach (var go in hideOnOpen)
                                GameObjectHelper.SetActive(go, false);

                        // Reset before starting, so a missing top bar leaves no pending transfer
                        // for FinishAddCoinTr.
                        addCoinTrId = -1;
                        if (topBarView != null)
                            addCoinTrId = topBarView.BeginAddCoins(c);

                        if (openEffect != null)
                            openEffect.Play();

                        // onSuccess is told whether more than zero came back; a reply of 0 reports
                        // false.
                        EventSender.SendEvent(onSuccess, c > 0, null);
                    },
                    e => EventSender.SendEvent(onError, e.Error));
            }
        }
        #endregion

        /// <summary>
        /// Closes the top bar transfer with Hide as its completion callback, hides the add-coins
        /// objects and plays the effect; resetting the id to -1 makes later calls return without
        /// touching the top bar.
        /// </summary>
        public void FinishAddCoinTr()
        {
            if (addCoinTrId != -1)
            {
                if (topBarView != null)
                    topBarView.EndAddCoins(addCoinTrId, PlayerCoinsSource.MoneyBox, Hide);

                if (hideOnAddCoins != null)
                    foreach (var go in hideOnAddCoins)
                        GameObjectHelper.SetActive(go, false);

                if (addCoinsEffect != null)
                    addCoinsEffect.Play();

                addCoinTrId = -1;
            }
        }

        /// <summary>
        /// Puts the view back into its loading state with both hide lists switched on before the
        /// count is fetched, so every Show starts from the same state; a failed fetch hides the
        /// view.
        /// </summary>
        public void Show(TopBarView topBarView)
        {
            this.topBarView = topBarView;

            GameObjectHelper.SetActive(content, false);
            GameObjectHelper.SetActive(loadingIndicator, true);

            if (hideOnOpen != null)
                foreach (var go in hideOnOpen)
                    GameObjectHelper.SetActive(go, true);
            if (hideOnAddCoins != null)
                foreach (var go in hideOnAddCoins)
                    GameObjectHelper.SetActive(go, true);

            if (GetMoneyBoxCoinCountSignal != null)
            {
                GetMoneyBoxCoinCountSignal.Dispatch(
                    ShowContent,
                    error => { Hide(); });
            }

            CheckInAppBillingManager();
        }

        private void ShowContent(long coins)
        {
            // The count can arrive after the view was hidden; a deactivated view ignores it.
            if (!gameObject.activeSelf)
                return;

            this.moneyBoxCoins = coins;
            UpdateButtons();

            GameObjectHelper.SetActive(content, true);
            GameObjectHelper.SetActive(loadingIndicator, false);

            coinsLabel.SetLabel(OddsHelper.CoinsToString(coins));

            // Without a price record the box has no price, so the view logs a warning and hides
            // itself.
            var purhcase = Tables != null ? Tables.GetRecord<PurchaseRecord.Info>(MoneyBoxProductId) : null;
            if (purhcase != null)
            {
                if (priceLabel != null)
                    priceLabel.text = string.Format(priceTemplate, purhcase.Price);
            }
            else
            {
                Debug.LogWarning(string.Format("MoneyBoxView failed to get purchase with '{0}' ID", MoneyBoxProductId));
                Hide();
            }
        }

        public void Hide()
        {
            // The pending transfer is closed first, so its effects start before the object goes
            // inactive.
            FinishAddCoinTr();
            gameObject.SetActive(false);
            EventSender.SendEvent(Hidden);
        }

        /// <summary>
        /// Always allows buying; Buy itself checks the player and billing state.
        /// </summary>
        protected override bool CheckCanBuy()
        {
            return true;
        }
    }
}
