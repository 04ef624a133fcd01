/*
 * Coin store window that lists coin packs sorted by coin count, lets the player pick one, buys it
 * through the in-app billing base class and credits the coins. `Show` and `ShowLackOfCoins` go
 * through `ShowWindow`. `ShowWindow` waits for `Start` if needed, asks for deal-of-the-day details
 * and builds the tiles in `UpdateView`. `UpdateView` fills a reusable pool of `CoinPackView`
 * instances, gives each a state and preselects the `Sale` pack. Tile clicks set
 * `selectedCoinPackKey`, which `Buy` and `CheckCanBuy` read. `CompleteBuy` checks the purchase,
 * computes the coin amount, confirms it through `AddCoinsSignal` and then credits the player and
 * hides the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
    public class CoinStoreView : InAppBillingView, IGuiWindow
    {
        /// <summary>
        /// Raised at the end of `Hide`.
        /// </summary>
        public event Action Hidden;

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public IPlayer Player { get; set; }

        [Inject]
        public AddCoinsSignal AddCoinsSignal { get; set; }

        [Inject]
        public GetDealOfTheDayDetailsSignal GetDealOfTheDayDetailsSignal { get; set; }

        [Inject]
        public ShowQuestionNativeSignal ShowQuestionNativeSignal { get; set; }

        [Inject]
        public LogoutSignal LogoutSignal { get; set; }

        [Inject]
        public IAnalyticsManager AnalyticsManager { get; set; }

        [Inject]
        public UnityLibrary.Network.IDateTimeProvider DateTimeProvider { get; set; }

        [SerializeField]
        private UIGrid grid;

        [SerializeField]
        private UIScrollView scrollView;

        [SerializeField]
        private GameObject comingSoonMark;

        [SerializeField]
        private CoinPackView coinPackViewPrefab;

        [SerializeField]
        private Effect addCoinsEffect;

        [SerializeField]
        private GameObject title;

        [SerializeField]
        private GameObject lackOfCoinsTitle;

        private bool initialized;

        private bool showOnStart;

        /// <summary>
        /// Coins the player lacks; a positive value swaps the regular title for the shortfall
        /// title.
        /// </summary>
        private long lackOfCoins;

        /// <summary>
        /// The pool only grows. Tiles beyond the current pack count are hidden and kept for reuse.
        /// </summary>
        private List<CoinPackView> viewPool = new List<CoinPackView>();

        /// <summary>
        /// Deal-of-the-day pack and multiplier from the server reply, reset to "-1" and 1 by
        /// `Hide`.
        /// </summary>
        private string dealOfTheDayCoinPackKey = "-1";

        private uint dealOfTheDayMultiplier = 1u;

        /// <summary>
        /// "-1" means nothing is selected, and `Buy` and `CheckCanBuy` then refuse.
        /// </summary>
        private string selectedCoinPackKey = "-1";

        /// <summary>
        /// Lets `UpdateDealOfTheDay` ignore replies that arrive after `Hide`.
        /// </summary>
        private bool isShown;

        protected override void Awake()
        {
            base.Awake();
            this.Check("title", title != null);
            this.Check("lackOfCoinsTitle", lackOfCoinsTitle != null);
            this.Check("addCoinsEffect", addCoinsEffect != null);
            this.Check("comingSoonMark", comingSoonMark != null);
            this.Check("grid", grid != null);
            this.Check("scrollView", scrollView != null);
            this.Check("coinPackViewPrefab", coinPackViewPrefab != null);
        }

        protected override void Start()
        {
            base.Start();
            this.Check("Tables", Tables != null);
            this.Check("Player", Player != null);
            this.Check("LogoutSignal", LogoutSignal != null);
            initialized = true;
            if (showOnStart)
            {
                // Replays the `ShowWindow` call that arrived before `Start`, with the shortfall it
                // stored.
                ShowWindow(lackOfCoins);
            }
            showOnStart = false;
        }

        protected override void OnDestroy()
        {
            // Unsubscribes every pooled tile so the destroyed window gets no more clicks.
            foreach (CoinPackView view in viewPool)
            {
                if (view != null)
                {
                    view.Clicked -= OnViewClicked;
                }
            }
            viewPool.Clear();
            base.OnDestroy();
        }

        protected override void Buy()
        {
            // Returns without any message when there is no selection, no tables or player, a
            // player Id of "-1", or billing that is not initialized.
            if (selectedCoinPackKey == "-1" || Tables == null || Player == null || Player.Id == "-1" || InAppBillingController == null || !InAppBillingController.BillingManager.IsInitialized)
            {
                return;
            }
            CoinPackRecord.Info record = Tables.GetRecord<CoinPackRecord.Info>(selectedCoinPackKey);
            if (record == null)
            {
                Debug.LogWarning($"CoinStoreView failed to get coins pack with '{selectedCoinPackKey}' key");
                return;
            }
            string shopName = "Coin Store";
            string playerId = Player.Id;
            // Passes the pack record through as context for `CompleteBuy`. Both remaining
            // callbacks just refresh the loading indicator.
            InAppBillingController.PurchaseProduct(record.PurchaseId, record, shopName, playerId, CompleteBuy , UpdateLoadingIndicator,
                delegate
                {
                    UpdateLoadingIndicator();
                });
        }

        private void CompleteBuy(CoinPackRecord.Info coinPackRecord, UnityLibrary.Billing.IPurchase purchase, bool checkPlayerId, bool logoutOnFail, Action<bool, Action<bool>> onSuccess, Action<string> onError)
        {
            long coinAmount;
            // Rejects a missing purchase. When `checkPlayerId` is set, it also rejects a non-empty
            // `DeveloperPayload` that differs from the current player Id; an empty payload is
            // accepted.
            if (purchase == null || (checkPlayerId && !string.IsNullOrEmpty(purchase.DeveloperPayload) && purchase.DeveloperPayload != Player.Id))
            {
                string text = ((purchase == null) ? "Applying purchase failed due to purchase is not found in inventory" : "Applying purchase failed due to error invalid DeveloperPayload");
                Debug.LogWarning(text);
                EventSender.SendEvent(onError, text);
                return;
            }
            Debug.LogFormat("Applying purchase: '{0}'...", new object[] { purchase });
            // The deal multiplier applies only to the current deal pack, and only when it is above
            // 1: 1000 coins with multiplier 2 gives 2000. Otherwise 1000 coins with `Sale` 20
            // gives 1200, the same formula the tile shows.
            if (coinPackRecord.Key != "-1" && coinPackRecord.Key == dealOfTheDayCoinPackKey && dealOfTheDayMultiplier > 1)
            {
                coinAmount = OddsHelper.RoundCoinsToInt(coinPackRecord.CoinCount * dealOfTheDayMultiplier);
            }
            else
            {
                coinAmount = OddsHelper.RoundCoinsToInt(coinPackRecord.CoinCount + coinPackRecord.CoinCount * coinPackRecord.Sale / 100f);
            }
            // With no `AddCoinsSignal`, no coins are credited and neither `onSuccess` nor
            // `onError` is called.
            if (!(AddCoinsSignal == null))
            {
                AddCoinsSignal.Dispatch(new BelnoRix.Networking.AddCoinsRequestData(coinAmount, coinPackRecord.Key, purchase.Sku, purchase.Token, logoutOnFail),
                    delegate (long c)
                    {
                        // Local coins are added only after the server accepts the request, with a
                        // transaction that is opened and committed at once.
                        int num = Player.AddCoinsTransaction(coinAmount, PlayerCoinsSource.CoinStore);
                        Player.CommitAddCoinsTransaction(num);
                        // Must run before `Hide`, because `Hide` resets `dealOfTheDayCoinPackKey`
                        // to "-1".
                        if (dealOfTheDayCoinPackKey != "-1" && coinPackRecord.Key == dealOfTheDayCoinPackKey)
                        {
                            Player.MarkDealOfTheDayAsUsed(DateTimeProvider);
                        }
                        if (addCoinsEffect != null)
                        {
                            addCoinsEffect.Play();
                        }
                        Hide();
                        // Success is reported as whether the server returned a positive value.
                        EventSender.SendEvent(onSuccess, c > 0, null);
                    }, e => EventSender.SendEvent(onError, e.Error));
            }
        }

        private void Reposition()
        {
            if (grid != null)
            {
                // Lays out the grid first, then scrolls back to the start so the new layout is
                // shown from the top.
                grid.Reposition();
            }
            if (scrollView != null)
            {
                scrollView.ResetPosition();
            }
        }

        public void Show()
        {
            ShowWindow(0L);
        }

        public void ShowLackOfCoins(long lackOfCoins)
        {
            ShowWindow(lackOfCoins);
        }

        private void UpdateDealOfTheDay(BelnoRix.Networking.DealOfTheDayDetailsData dealOfTheDayDetailsData)
        {
            // Rebuilds only while the window is shown and only when the pack or multiplier
            // actually changed.
            if (isShown && dealOfTheDayDetailsData != null && (dealOfTheDayCoinPackKey != dealOfTheDayDetailsData.CoinsPackKey || dealOfTheDayMultiplier != dealOfTheDayDetailsData.CoinsMultiplier))
            {
                dealOfTheDayCoinPackKey = dealOfTheDayDetailsData.CoinsPackKey;
                dealOfTheDayMultiplier = dealOfTheDayDetailsData.CoinsMultiplier;
                UpdateView(lackOfCoins);
            }
        }

        /// <summary>
        /// Rebuilds the tiles once the deal has expired so its tile loses the deal state. Every
        /// `UpdateView` made while a deal is active starts one of these.
        /// </summary>
        private IEnumerator DelayedUpdateView(float delay)
        {
            yield return new WaitForSeconds(delay);
            UpdateView(lackOfCoins);
        }

        private void ShowWindow(long lackOfCoins)
        {
            isShown = true;
            base.gameObject.SetActive(true);
            this.lackOfCoins = lackOfCoins;
            // Clearing the selection lets `UpdateView` preselect the `Sale` pack again.
            selectedCoinPackKey = "-1";
            if (!initialized)
            {
                // Before `Start`, only five tiles are created ahead of time, and the real build is
                // left to `Start`.
                UpdateRaceViewPool(5);
                showOnStart = true;
                return;
            }
            // Details are requested only while the player's deal is still running. The reply goes
            // to `UpdateDealOfTheDay`, and errors are ignored.
            if (GetDealOfTheDayDetailsSignal != null && Player != null && Player.DealOfTheDayEndTime > DateTimeProvider.UtcNow)
            {
                GetDealOfTheDayDetailsSignal.Dispatch(UpdateDealOfTheDay, delegate
                    {
                    });
            }
            UpdateView(lackOfCoins);
            Reposition();
            TrackShow(lackOfCoins);
            CheckInAppBillingManager();
        }

        private void UpdateView(long lackOfCoins)
        {
            // Shows one title or the other by shortfall, but if one object is unassigned the other
            // is shown anyway.
            GameObjectHelper.SetActive(title, lackOfCoins <= 0 || lackOfCoinsTitle == null);
            GameObjectHelper.SetActive(lackOfCoinsTitle, lackOfCoins > 0 || title == null);
            GameObjectHelper.SetActive(comingSoonMark, false);
            if (Tables != null && Player != null)
            {
                bool showDealOfTheDay = DateTimeProvider != null && Player.DealOfTheDayEndTime > DateTimeProvider.UtcNow;
                // Keeps packs with a positive coin count, in ascending order of `CoinCount`.
                List<CoinPackRecord.Info> allCoinsPack = (from p in Tables.GetRecords<CoinPackRecord.Info>()
                                                          where p.CoinCount > 0
                                                          select p).ToList().OrderBy((CoinPackRecord.Info r) => r.CoinCount).ToList();
                UpdateRaceViewPool(allCoinsPack.Count());
                for (int i = 0; i < allCoinsPack.Count() && i < viewPool.Count(); i++)
                {
                    if (viewPool[i] != null)
                    {
                        // Reverse index into the pool, so the largest pack goes to tile 0. With 4
                        // packs, i=0 (smallest) fills tile 3 and i=3 (largest) fills tile 0.
                        int num = allCoinsPack.Count() - 1 - i;
                        bool flag = showDealOfTheDay && dealOfTheDayCoinPackKey != "-1" && allCoinsPack.ElementAt(i).Key == dealOfTheDayCoinPackKey;
                        uint multiplier = (flag ? dealOfTheDayMultiplier : 1u);
                        CoinPackView.State state;
                        if (flag)
                        {
                            state = CoinPackView.State.DealOfTheDay;
                        }
                        else if (num == 0 && allCoinsPack.Count() > 1)
                        {
                            state = CoinPackView.State.BestDeal;
                        }
                        else if (i == Mathf.FloorToInt((float)allCoinsPack.Count() / 2f))
                        {
                            state = CoinPackView.State.Sale;
                        }
                        else
                        {
                            state = CoinPackView.State.Regular;
                        }
                        // Only the deal tile gets a countdown, and it ends at the player's deal
                        // end time.
                        DateTime timeout = ((state == CoinPackView.State.DealOfTheDay) ? Player.DealOfTheDayEndTime : DateTime.MinValue);
                        CoinPackView coinPackView = viewPool[num];
                        coinPackView.Show(allCoinsPack.ElementAt(i).Key, state, multiplier, timeout);
                        if (selectedCoinPackKey == "-1" && state == CoinPackView.State.Sale)
                        {
                            // Simulates a click, which sets `selectedCoinPackKey` through
                            // `OnViewClicked`, so later tiles skip this branch.
                            coinPackView.OnClick();
                        }
                    }
                }
                if (!allCoinsPack.Any())
                {
                    Debug.LogWarning("CoinStoreView failed to show empty CoinPackTable");
                }
                if (showDealOfTheDay)
                {
                    // The delay is the number of seconds left until the deal ends.
                    StartCoroutine(DelayedUpdateView((float)(Player.DealOfTheDayEndTime - DateTimeProvider.UtcNow).TotalSeconds));
                }
            }
            else
            {
                Debug.LogWarning("CoinStoreView failed to get TablesManager");
                // Without tables or player, every pooled tile is hidden.
                UpdateRaceViewPool(0);
            }
            UpdateLoadingIndicator();
            UpdateButtons();
        }

        private void TrackShow(long lackOfCoins)
        {
            if (AnalyticsManager == null)
            {
                return;
            }
            AnalyticsManager.TrackViewCoinStoreEvent(lackOfCoins);
        }

        public void Hide()
        {
            isShown = false;
            base.gameObject.SetActive(false);
            selectedCoinPackKey = "-1";
            lackOfCoins = 0L;
            dealOfTheDayCoinPackKey = "-1";
            dealOfTheDayMultiplier = 1u;
            EventSender.SendEvent(Hidden);
        }

        private void UpdateRaceViewPool(int coinsPackCount)
        {
            if (coinPackViewPrefab == null || grid == null)
            {
                return;
            }
            while (viewPool.Count < coinsPackCount)
            {
                // New tiles go under the grid with a reset local transform and are subscribed to
                // clicks.
                CoinPackView coinPackView = UnityEngine.Object.Instantiate(coinPackViewPrefab);
                coinPackView.transform.parent = grid.transform;
                coinPackView.transform.ResetLocal();
                coinPackView.Clicked += OnViewClicked;
                viewPool.Add(coinPackView);
            }
            for (int i = coinsPackCount; i < viewPool.Count; i++)
            {
                if (viewPool[i] != null)
                {
                    viewPool[i].Hide();
                }
            }
        }

        private void OnViewClicked(string coinPackKey)
        {
            // Ignores clicks from tiles that have no pack assigned.
            if (coinPackKey != "-1")
            {
                selectedCoinPackKey = coinPackKey;
                UpdateButtons();
            }
        }

        protected override bool CheckCanBuy()
        {
            return selectedCoinPackKey != "-1";
        }
    }
}
