/*
 * Drives the lobby top bar: coin totals, wins, level and XP progress, the social avatar and login
 * button, and the deal-of-the-day timer. Awake validates the serialized references and keeps each
 * label's initial text as a fallback. Start subscribes UpdatePlayer to bet-table, social and
 * player changes, and OnDestroy removes those subscriptions. Coin labels show the player's total
 * minus loanSumm, the coins still being animated: BeginAddCoins reserves an amount, EndAddCoins
 * runs the fly animation and releases it on completion, and TerminateAddCoins releases it without
 * animation. The deal-of-the-day block schedules a coroutine that refreshes it when the deal ends.
 */
using System.Collections;
using System.Collections.Generic;
using BelnoRix.Gui;
using BelnoRix.Tutorial;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using UnityLibrary.SocialService;
using UnityLibrary.Tables;

namespace BelnoRix {

    public class TopBarView : View {
        #region Data
        /// <summary>
        /// Sum of every amount in loans; it is subtracted from the displayed coin total so coins
        /// already credited appear only when their animation lands.
        /// </summary>
        private long loanSumm = 0;
        /// <summary>
        /// Maps a loan id from BeginAddCoins to the transaction id received in OnCoinsAdded;
        /// entries are dropped when the loan is released.
        /// </summary>
        private Dictionary<int, int> transactionMap = new Dictionary<int, int>();

        private TableContainer.EventSender eventSender;
        #endregion

        #region Serialized Fields

        [SerializeField]
        private UITexture userIcon;
   
        [SerializeField]
        private UILabel winsLabel;

        [SerializeField]
        private UILabel coinsLabel;

        [SerializeField]
        private UILabel coinsFullLabel;

        [SerializeField]
        private UILabel levelLabel;

        [SerializeField]
        private UISlider levelSlider;

        [SerializeField]
        private UILabel xpProgressLabel;

        [SerializeField]
        private UILabel nextLevelLabel;

        [SerializeField]
        private EventButton autentificatButton;

        [SerializeField]
        private CoinsFlyView coinsFlyView;

        [SerializeField]
        private Effect addCoinsEffect;

        [SerializeField]
        private Lobby lobby;

        [SerializeField]
        private GameObject showOnNotDealOfTheDay;

        [SerializeField]
        private GameObject showOnDealOfTheDay;

        [SerializeField] private TimeoutView dealOfTheDayTimeoutView;

        [SerializeField]
        private LobbyMenu winsBarPopupMenu;

        [SerializeField]
        private UILabel winsBarPopupMenuLabel;

        [SerializeField]
        private string coinsTemplate = "{0}";

        [SerializeField]
        private string coinsFullTemplate = "{0}";


        [SerializeField]
        private string levelTemplate = "{0} LVL";

        [SerializeField]
        private string xpProgressTemplate = "{0}/{1}";

        [SerializeField]
        private string nextLevelTemplate = "NEXT LEVEL: {0}";
        #endregion



        #region Private Fields

        /// <summary>
        /// Label text captured in Awake and shown while no player data is available.
        /// </summary>
        private string defaultWinsValue;
        private string defaultCoinsValue;
        private string defaultCoinsFullValue;
        private string defaultXpValue;
        private string defaultLevelValue;
        private string defaultNextLevelValue;

        private Texture defauUserltIcon;

        #endregion

        #region Properties

        [Inject]
        public IGuiSocialService SocialService { get; set; }

        [Inject]
        public IPlayer Player { get; set; }

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public IMiscData MiscData { get; set; }

        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }

        #endregion

        #region Overrides

        protected override void Awake() {
            base.Awake();

            // Default avatar, restored whenever the user is logged out or the icon download yields
            // no texture.
            defauUserltIcon = this.Check("userIcon", userIcon != null, LogType.Warning) ? userIcon.mainTexture : null;
            this.Check("lobby", lobby != null, LogType.Warning);

            //popup
            this.Check("winsBarPopupMenuLabel", winsBarPopupMenuLabel != null, LogType.Warning);
            this.Check("winsBarPopupMenu", winsBarPopupMenu != null, LogType.Warning);

            defaultXpValue = this.Check("xpProgressLabel", xpProgressLabel != null, LogType.Warning) ? xpProgressLabel.text : string.Empty;
            defaultNextLevelValue = this.Check("nextLevelLabel", nextLevelLabel != null, LogType.Warning) ? nextLevelLabel.text : string.Empty;
            this.Check("nextLevelTemplate", !string.IsNullOrEmpty(nextLevelTemplate), LogType.Warning);


            defaultCoinsValue = this.Check("coinsLabel", coinsLabel != null, LogType.Warning) ? coinsLabel.text : string.Empty;
            defaultCoinsFullValue = this.Check("coinsFullLabel", coinsFullLabel != null, LogType.Warning) ? coinsFullLabel.text : string.Empty;
            defaultWinsValue = this.Check("winsLabel", winsLabel != null, LogType.Warning) ? winsLabel.text : string.Empty;
            defaultLevelValue = this.Check("levelLabel", levelLabel != null, LogType.Warning) ? levelLabel.text : string.Empty;
            this.Check("levelSlider", levelSlider != null, LogType.Warning);

            this.Check("coinsFlyView", coinsFlyView != null, LogType.Warning);
            this.Check("addCoinsEffect", addCoinsEffect != null, LogType.Warning);

            this.Check("showOnNotDealOfTheDay", showOnNotDealOfTheDay != null, LogType.Warning);
            this.Check("showOnDealOfTheDay", showOnDealOfTheDay != null, LogType.Warning);
            this.Check("dealOfTheDayTimeoutView", dealOfTheDayTimeoutView != null, LogType.Warning);

            this.Check("coinsTemplate", !string.IsNullOrEmpty(coinsTemplate), LogType.Warning);
            this.Check("coinsFullTemplate", !string.IsNullOrEmpty(coinsFullTemplate), LogType.Warning);
            this.Check("xpProgressTemplate", !string.IsNullOrEmpty(xpProgressTemplate), LogType.Warning);
            this.Check("levelTemplate", !string.IsNullOrEmpty(levelTemplate), LogType.Warning);

            if (this.Check("autentificatButton", autentificatButton != null, LogType.Warning)) {
                autentificatButton.Clicked += OnAutentificatButtonClicked;
            }
        }

        protected override void Start() {
            base.Start();

            if (this.Check("Tables", Tables != null, LogType.Warning)) {
                // Refreshes on changes to the race-info records or the bet table; the sender is
                // cleared in OnDestroy.
                eventSender = Tables.CreateEventSender<IRaceInfo>()
                    .SubscribeTableChanged<BetTable>();

                eventSender += UpdatePlayer;
            }

            if (this.Check("SocialService", SocialService != null, LogType.Warning)) {
                SocialService.Changed += UpdatePlayer;
            }

            if (this.Check("Player", Player != null, LogType.Warning)) {
                // Coin gains start the fly animation, and a rollback releases the reservation with
                // the given id.
                Player.Changed += UpdatePlayer;
                Player.CoinsAdded += OnCoinsAdded;
                Player.CoinsAddTransactionRollback += TerminateAddCoins;
            }

            if (this.Check("DateTimeProvider", DateTimeProvider != null, LogType.Warning)) {
                DateTimeProvider.Changed += UpdateDealOfTheDay;
            }

            // Fills the bar once immediately rather than waiting for the first change event.
            UpdatePlayer();
        }

        /// <summary>
        /// Removes every subscription made in Awake and Start so the injected services no longer
        /// call into this destroyed view.
        /// </summary>
        protected override void OnDestroy() {
            if (Player != null) {
                Player.Changed -= UpdatePlayer;
                Player.CoinsAdded -= OnCoinsAdded;
                Player.CoinsAddTransactionRollback -= TerminateAddCoins;
            }

            if (SocialService != null) {
                SocialService.Changed -= UpdatePlayer;
            }

            if (eventSender != null) {
                eventSender.Clear();
            }

            if (autentificatButton != null) {
                autentificatButton.Clicked -= OnAutentificatButtonClicked;
            }

            if (DateTimeProvider != null) {
                DateTimeProvider.Changed -= UpdateDealOfTheDay;
            }

            base.OnDestroy();
        }

        #endregion

        #region Logic

        private void UpdateCoinCount() {

            // Example: TotalCoins 1500 with loanSumm 200 shows 1300, and if loanSumm meets or
            // exceeds the total, 0 is shown. The fallback text is used when there is no player,
            // the status is PreloginUndefined or the total is negative.
            long playerCoins = Player != null ? Player.TotalCoins : 0;

            string labelText = Player != null && Player.PlayerStatus != PlayerStatus.PreloginUndefined && playerCoins >= 0
                ? string.Format(coinsTemplate, OddsHelper.CoinsToString(playerCoins > loanSumm ? playerCoins - loanSumm : 0))
                : defaultCoinsValue;
            NGUIHelper.SetLabel(coinsLabel, labelText);

            // The full label shows the raw number, while the short label goes through
            // OddsHelper.CoinsToString.
            labelText = Player != null && Player.PlayerStatus != PlayerStatus.PreloginUndefined && playerCoins >= 0
                ? string.Format(coinsFullTemplate, (playerCoins > loanSumm ? playerCoins - loanSumm : 0))
                : defaultCoinsFullValue;
            NGUIHelper.SetLabel(coinsFullLabel, labelText);
        }

        /// <summary>
        /// True only for a closable bet whose race record exists and is Finished or Cancelled; a
        /// missing record gives false.
        /// </summary>
        private bool IsBetClosable(BetRecord.Info bet) {

            if (bet == null || !bet.IsClosable)
                return false;

            IRaceInfo raceInfo = Tables.GetRecord<IRaceInfo>(bet.EventKey);
            if (raceInfo != null) {
                if (raceInfo.RaceStatus == RaceStatus.Finished || raceInfo.RaceStatus == RaceStatus.Cancelled) {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Shows the wins popup only when both the menu and a non-empty lobby wins description
        /// exist.
        /// </summary>
        public void OnWinsBarPopupClicked() {

            if (winsBarPopupMenu == null)
                return;

            string restrictionText = lobby != null ? lobby.WinsDescription : null;

            if (string.IsNullOrEmpty(restrictionText))
                return;

            NGUIHelper.SetLabel(winsBarPopupMenuLabel, restrictionText);
            winsBarPopupMenu.Show();
        }

        private void UpdatePlayer() {
            string winsLabelText = null;

            winsLabelText = lobby != null ? lobby.GetWins(Player, Tables) : null;
            if (winsLabelText == null)
                winsLabelText = defaultWinsValue;

            string xpProgress;
            string nextLevel;
            string levelValue;
            float sliderValue = 0f;

            if (Player != null && Tables != null) {
                levelValue = (Player.Level > 0) ? string.Format(levelTemplate, Player.Level) : defaultLevelValue;
                // The threshold comes from the record for the next level. Example: Level 4,
                // Experience 250 and a level-5 record with Xp 1000 give "250/1000", slider 0.25
                // and next level "5". With no such record, or Xp 0, the bar is full and the
                // next-level text is empty.
                PlayerLevelRecord.Info levelInfo = Tables.GetRecord<PlayerLevelRecord.Info>((long)Player.Level + 1);
                long xpLine = levelInfo != null ? levelInfo.Xp : 0;

                xpProgress = (xpLine > 0)
                    ? string.Format(xpProgressTemplate, OddsHelper.CoinsToString(Player.Experience), OddsHelper.CoinsToString(xpLine))
                    : OddsHelper.CoinsToString(Player.Experience);

                if (xpLine > 0) {
                    sliderValue = Player.Experience / (float)xpLine;
                    nextLevel = (Player.Level + 1).ToString();
                }
                else {
                    sliderValue = 1f;
                    nextLevel = string.Empty;
                }
            }
            else {
                xpProgress = defaultXpValue;
                levelValue = defaultLevelValue;
                nextLevel = defaultNextLevelValue;
            }

            UpdateCoinCount();
            NGUIHelper.SetLabel(winsLabel, winsLabelText);
            NGUIHelper.SetLabel(levelLabel, levelValue);
            if (levelSlider != null) {
                // A minimum of 0.003 keeps the bar from being drawn fully empty at zero progress;
                // with no player or at level 0 it is set to 0.
                levelSlider.value = (Player != null && Player.Level > 0)
                    ? Mathf.Clamp(sliderValue, 0.003f, 1f)
                    : 0f;
            }
            NGUIHelper.SetLabel(xpProgressLabel, xpProgress);
            NGUIHelper.SetLabel(nextLevelLabel, !string.IsNullOrEmpty(nextLevel) ? string.Format(nextLevelTemplate, nextLevel) : string.Empty);

            // Re-evaluated on every player refresh, so a changed DealOfTheDayEndTime reschedules
            // the timer.
            UpdateDealOfTheDay();

            if (autentificatButton != null) {
                // Login is offered only once the service is initialized and the user is logged
                // out.
                autentificatButton.IsEnabled = SocialService != null && SocialService.IsInitialized && !SocialService.IsLoggedIn;
            }

            if (SocialService == null || !SocialService.IsLoggedIn) {
                UpdateUserIcon(null);
            }
            else {
                // The texture arrives through UpdateUserIcon, which checks the login state again
                // before applying it.
                WWWLoader<Texture2D>.LoadFromBufferOrDownload(SocialService.IconUrl, UpdateUserIcon);
            }
        }

        private IEnumerator DelayedUpdateDealOfTheDay(float delay) {
            yield return new WaitForSeconds(delay);
            UpdateDealOfTheDay();
        }

        private void UpdateDealOfTheDay() {
            // StartCoroutine cannot run on an inactive GameObject, so nothing is updated while
            // this object is deactivated.
            if (!gameObject.activeSelf) {
                return;
            }
            // Cancels any earlier scheduled refresh so at most one timer is pending. This stops
            // every coroutine on this component, and DelayedUpdateDealOfTheDay is the only one it
            // starts.
            StopAllCoroutines();
            if (Player != null && DateTimeProvider != null && Player.DealOfTheDayEndTime > DateTimeProvider.UtcNow) {
                GameObjectHelper.SetActive(showOnDealOfTheDay, true);
                GameObjectHelper.SetActive(showOnNotDealOfTheDay, false);
                if (dealOfTheDayTimeoutView != null) {
                    dealOfTheDayTimeoutView.Show(Player.DealOfTheDayEndTime);
                }
                // Re-runs this method when the deal ends, which then takes the else branch.
                // Example: an end time 30 s ahead waits 30 s.
                StartCoroutine(DelayedUpdateDealOfTheDay((float) (Player.DealOfTheDayEndTime - DateTimeProvider.UtcNow).TotalSeconds));
            }
            else {
                GameObjectHelper.SetActive(showOnDealOfTheDay, false);
                GameObjectHelper.SetActive(showOnNotDealOfTheDay, true);
                if (dealOfTheDayTimeoutView != null) {
                    dealOfTheDayTimeoutView.Hide();
                }
            }
        }

        private void OnAutentificatButtonClicked() {
            if (SocialService == null || !SocialService.IsInitialized)
                return;

            if (!SocialService.IsLoggedIn) {
                SocialService.Login();
            }
        }

        private void UpdateUserIcon(Texture2D texture) {
            NGUIHelper.SetTexture(userIcon, SocialService != null && SocialService.IsLoggedIn && texture != null ? texture : defauUserltIcon);
        }

        private void OnCoinsAdded(int transactionIt, long count, PlayerCoinsSource coinsSource) {

            // -1 means there is no fly view or the count is not positive; then no reservation is
            // made and the label already shows the full total.
            int loanId = BeginAddCoins(count);
            if (loanId == -1)
                return;

            // Starts the animation at once with no completion callback; the mapping is recorded
            // afterwards.
            EndAddCoins(loanId, coinsSource, null);
            transactionMap.Add(loanId, transactionIt);
        }

        #endregion

        #region Public API

        /// <summary>
        /// Incremented before use, so ids start at 1 and -1 stays free as the failure value.
        /// </summary>
        private int addCoinTransactionId;
        /// <summary>
        /// Reserved amount per id; loanSumm always equals the sum of these values.
        /// </summary>
        private Dictionary<int, long> loans = new Dictionary<int, long>();

        /// <summary>
        /// Reserves count coins so the label hides them until they are released. Example: the
        /// player's total of 1000 already includes a 100-coin reward, and BeginAddCoins(100) drops
        /// the shown total to 900. It stays there until the EndAddCoins animation or
        /// TerminateAddCoins releases the reservation, so callers must pass the returned id to one
        /// of them.
        /// </summary>
        public int BeginAddCoins(long count) {

            if (coinsFlyView != null && count > 0) {
                addCoinTransactionId++;
                loanSumm += count;
                loans.Add(addCoinTransactionId, count);

                UpdateCoinCount();

                return addCoinTransactionId;
            }

            return -1;
        }

        /// <summary>
        /// Does nothing for an unknown id or a missing fly view, and in that case onFinish is never
        /// called.
        /// </summary>
        public void EndAddCoins(int id, PlayerCoinsSource coinsSource, System.Action onFinish) {

            if (coinsFlyView != null && loans.ContainsKey(id)) {
                // PlayAddCoinsEffect is handed to the fly view as a callback, and the final lambda
                // releases the reservation.
                coinsFlyView.AddCoins(loans[id], coinsSource, PlayAddCoinsEffect, () => {
                        // Checked again because TerminateAddCoins may already have released this
                        // loan during the animation; onFinish is sent either way.
                        if (loans.ContainsKey(id)) {
                            loanSumm -= loans[id];
                            loans.Remove(id);

                            if (transactionMap.ContainsKey(id)) {
                                transactionMap.Remove(id);
                            }

                            UpdateCoinCount();
                        }

                        EventSender.SendEvent(onFinish);
                    }
                );
            }
        }

        /// <summary>
        /// Releases a reservation without animation; unknown ids are ignored, so repeated calls are
        /// harmless.
        /// </summary>
        public void TerminateAddCoins(int id) {
            if (loans.ContainsKey(id)) {
                loanSumm -= loans[id];
                loans.Remove(id);

                if (transactionMap.ContainsKey(id)) {
                    transactionMap.Remove(id);
                }

                UpdateCoinCount();
            }
        }

        #endregion

        #region Segments

        private void PlayAddCoinsEffect() {
            if (addCoinsEffect != null) {
                addCoinsEffect.Play();
            }
        }

        #endregion
    }
}
