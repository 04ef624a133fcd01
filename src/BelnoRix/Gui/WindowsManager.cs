/*
 * Decides which single lobby popup, if any, is on screen for the logged-in player. Model change
 * events and view close events all lead into UpdateWindows, which walks a fixed priority list,
 * shows the first window whose NeedToShow property is true and hides the rest. Once a window is
 * shown, isShowingWindow blocks any further change until ResetAndUpdateWindows runs after a close.
 * Which windows were already seen is kept in static fields for the running process, some of them
 * keyed by player Id. The welcome flag and the last dismissed update version are also saved
 * through PlayerPrefsManager, and Activate and Deactivate switch the whole mechanism on and off.
 */
namespace BelnoRix.Gui
{
    using BelnoRix.Networking;
    using strange.extensions.mediation.impl;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using UnityEngine;
    using UnityLibrary;
    using UnityLibrary.Additions;
    using UnityLibrary.Extensions;
    using UnityLibrary.Helpers;
    using UnityLibrary.Network;
    using UnityLibrary.SocialService;

    public class WindowsManager : View
    {
        /// <summary>
        /// Filled from the date strings by the first Awake; DateTime.MaxValue means not yet parsed,
        /// and while it stays so the discover views have no cutoff.
        /// </summary>
        private static DateTime hideDiscoverBingoDateTime = DateTime.MaxValue;
        private static DateTime hideDiscoverAwGameDateTime = DateTime.MaxValue;
        /// <summary>
        /// Static, so a discover window closed once stays closed for every later WindowsManager in
        /// the same process, but returns after a restart since it is not saved.
        /// </summary>
        private static bool isDiscoverBingoShown = false;
        private static bool isDiscoverAwGameShown = false;
        /// <summary>
        /// Holds the Player.Id the social login view was last closed for, so the view is offered
        /// again when a different player logs in.
        /// </summary>
        private static string isFacebookLoginShown = null;
        /// <summary>
        /// Flags collected from WelcomeBonusView close results for the player whose Id is in
        /// isWelcomeBonusViewShown; see OnWelcomeBonusClosed.
        /// </summary>
        private static WelcomeBonusView.Result welcomeBonusViewResult = WelcomeBonusView.Result.None;
        private static string isWelcomeBonusViewShown = null;
        private static bool isDealOfTheDayShown = false;
        /// <summary>
        /// Last app version whose update prompt was dismissed, loaded from and saved to
        /// PlayerPrefsManager under CheckForUpdatesShownVersionName.
        /// </summary>
        private static string checkForUpdatesShownVersion = null;

        [SerializeField]
        private Lobby lobby;
        [SerializeField]
        private WelcomeViewLoader welcomeViewLoader;
        [SerializeField]
        private DealOfTheDayLoader dealOfTheDayLoader;
        [SerializeField]
        private WelcomeBonusView welcomeBonusView;
        [SerializeField]
        private SocialLoginBonusView facebookLoginView;
        [SerializeField]
        private DiscoverGameLoader discoverBingoLoader;
        [SerializeField]
        private CheckForUpdatesView checkForUpdatesView;
        [SerializeField]
        private DiscoverGameLoader discoverAwGameLoader;
        /// <summary>
        /// Each entry pairs a side banner loader (Key) with the BetType of the game it advertises
        /// (Value); a banner only counts as unshown while lobby.WasGameActivated is false for that
        /// game.
        /// </summary>
        [SerializeField]
        private List<GameTypeBannerMapping> gameTypeBannerMappings;
        /// <summary>
        /// PlayerPrefsManager key names; changing a string here leaves values stored under the old
        /// key unread, so the welcome view and update prompt would appear again.
        /// </summary>
        private const string IsWelcomeShownName = "isWecomeShown";
        private const string CheckForUpdatesShownVersionName = "lastAvailableUpdate";
        private const string IsDiscoverBingoShownName = "isDiscoverBingoShown";
        /// <summary>
        /// Minimum gap of 300 seconds after a side banner hides before the next one becomes
        /// eligible.
        /// </summary>
        private const int DelayBetweenBannersInSeconds = 5 * 60;
        /// <summary>
        /// Holds a Time.realtimeSinceStartup reading, set in UpdateBannersCondition and whenever a
        /// side banner hides, and compared against the current reading in NeedToShowSideBanner.
        /// </summary>
        private static float timeSinceSideBannerWasShown;

        public WindowsManager()
        {            
        }

        [Inject]
        public CheckForUpdatesSignal CheckForUpdatesSignal { get; set; }

        [Inject]
        public IBelnoRixClient BelnoRixClient { get; set; }

        [Inject]
        public IPlayer Player { get; set; }

        [Inject]
        public IGuiSocialService SocialService { get; set; }
        
        [Inject]
        public IMiscData MiscData { get; set; }

        [Inject]
        public Constants Constants { get; set; }

        [Inject]
        public UnityLibrary.Network.IDateTimeProvider DateTimeProvider { get; set; }

        /// <summary>
        /// Day/month/year strings that Awake parses into the static cutoff fields; after a cutoff
        /// passes, the matching discover view is no longer offered.
        /// </summary>
        string hideDiscoverBingoDate = "04/04/2017";
        string hideDiscoverAwGameDate = "04/08/2017";
        /// <summary>
        /// True while one window is on screen; each UpdateXxx(true) sets it, it makes UpdateWindows
        /// return early so events cannot swap windows, and only HideAll and ResetAndUpdateWindows
        /// clear it.
        /// </summary>
        private bool isShowingWindow;
        /// <summary>
        /// Set by Activate; side banners are only offered when it is BetType.Lobby.
        /// </summary>
        private BetType currentBetType;
        /// <summary>
        /// Master switch set by Activate and Deactivate; while it is false, UpdateWindows hides
        /// everything.
        /// </summary>
        private bool isShown;
        /// <summary>
        /// Overwritten in Awake from PlayerPrefsManager, where 0 or a missing key means the welcome
        /// view has not been closed yet.
        /// </summary>
        private bool isWelcomeShown = true;
        /// <summary>
        /// Built in UpdateBannersCondition: each banner is paired with true if its game had not
        /// been activated at Awake, and only true entries can become side banners.
        /// </summary>
        private List<UnityKeyValuePair<DiscoverGameLoader, bool>> gameBannersBoolPairs = new List<UnityKeyValuePair<DiscoverGameLoader, bool>>();
        /// <summary>
        /// The side banner currently displayed; its Hidden event is hooked to
        /// CurrentSideBannerHidden.
        /// </summary>
        private DiscoverGameLoader currentSideBanner;
        /// <summary>
        /// Banners excluded from the next side banner choice; ResetShowedBanners rebuilds it from
        /// the lobby's activated games.
        /// </summary>
        private List<DiscoverGameLoader> shownBanners = new List<DiscoverGameLoader>();

        protected override void Awake()
        {
            base.Awake();            
            isWelcomeShown = PlayerPrefsManager.GetInt(IsWelcomeShownName, 0) != 0;            
            checkForUpdatesShownVersion = PlayerPrefsManager.GetString(CheckForUpdatesShownVersionName, null);
            // gameBannersBoolPairs is filled only when banner mappings were assigned in the
            // inspector.
            if(this.Check("gameTypeBannerMapping", gameTypeBannerMappings != null && gameTypeBannerMappings.Count > 0))            
            {
                UpdateBannersCondition();
            }
            // The MaxValue test means only the first instance in the process parses the date;
            // ParseExact with the invariant culture throws FormatException when the string does
            // not match two-digit day, two-digit month and four-digit year.
            if(hideDiscoverBingoDateTime == DateTime.MaxValue && this.Check("hideDiscoverBingoDate", !string.IsNullOrEmpty(hideDiscoverBingoDate))) 
            {
                hideDiscoverBingoDateTime = DateTime.ParseExact(hideDiscoverBingoDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            if (hideDiscoverAwGameDateTime == DateTime.MaxValue && this.Check("hideDiscoverAwGameDate", !string.IsNullOrEmpty(hideDiscoverAwGameDate))) {
                hideDiscoverAwGameDateTime = DateTime.ParseExact(hideDiscoverAwGameDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            // Each view's close event leads back into ResetAndUpdateWindows, directly or after
            // first recording the window as seen, and that is what moves on to the next window by
            // priority.
            if (this.Check("facebookLoginView", facebookLoginView != null)) {
                facebookLoginView.Closed += OnFacebookViewClosed;
            }
            if (this.Check("dealOfTheDayLoader", dealOfTheDayLoader != null)) {
                dealOfTheDayLoader.Hidden += OnDealOfTheDayLoaderClosed;
            }
            if (this.Check("welcomeViewLoader", welcomeViewLoader != null)) {
                welcomeViewLoader.Closed += OnWelcomeViewClosed;
            }
            if (this.Check("discoverAwGameLoader", discoverAwGameLoader != null)) {
                discoverAwGameLoader.Closed += OnDiscoverAwGameLoaderClosed;
            }
            if (this.Check("discoverBingoLoader", discoverBingoLoader != null)) {
                discoverBingoLoader.Closed += OnDiscoverBingoLoaderClosed;
            }
            if (this.Check("welcomeBonusView", welcomeBonusView != null)) {
                // Hidden up front so it only appears once UpdateWindows selects it.
                welcomeBonusView.Hide();
                welcomeBonusView.Closed += OnWelcomeBonusClosed;
            }
            if (this.Check("checkForUpdatesView", checkForUpdatesView != null)) {
                checkForUpdatesView.Closed += OnCheckForUpdatesViewClosed;
            }
        }

        private void OnDiscoverAwGameLoaderClosed() {
            ResetAndUpdateWindows();
        }

        protected override void Start()
        {
            base.Start();
            // Injected models are subscribed here; each of their change events re-runs
            // UpdateWindows.
            if (this.Check("Constants", Constants != null))
            {
                Constants.Changed += OnConstantsChanged;
            }
            if (this.Check("MiscData", MiscData != null)) {
                MiscData.Changed += OnMiscDataChanged;
            }
            if (this.Check("Player", Player != null)) {
                Player.Changed += OnPlayerChanged;
            }
            if (this.Check("Client", BelnoRixClient != null)) {
                BelnoRixClient.StateChanged += OnClientStateChanged;
            }
            if (this.Check("CheckForUpdatesSignal", CheckForUpdatesSignal != null))
            {
                CheckForUpdatesSignal.AddListener(CheckForUpdates);
            }
            // Marks banners whose games the player already activated so they are not chosen as
            // side banners.
            if (this.Check("lobby", lobby != null)) {
                foreach (var mapping in gameTypeBannerMappings)
                {
                    if(lobby.WasGameActivated(mapping.Value)) 
                    {
                        shownBanners.Add(mapping.Key);
                    }                    
                }
            }            
        }

        /// <summary>
        /// Removes the handlers added in Awake and Start so the views and injected models no longer
        /// call into this component after it is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            if (welcomeViewLoader != null) {
                welcomeViewLoader.Closed -= OnWelcomeViewClosed;
            }
            if (facebookLoginView != null) {
                facebookLoginView.Closed -= OnFacebookViewClosed;
            }
            if (welcomeBonusView != null) {
                welcomeBonusView.Closed -= OnWelcomeBonusClosed;
            }
            if (discoverBingoLoader != null) {
                discoverBingoLoader.Closed -= OnDiscoverBingoLoaderClosed;
            }
            if (dealOfTheDayLoader != null) {
                dealOfTheDayLoader.Hidden -= OnDealOfTheDayLoaderClosed;
            }
            if (checkForUpdatesView != null) {
                checkForUpdatesView.Closed -= OnCheckForUpdatesViewClosed;
            }
            if (Constants != null) {
                Constants.Changed -= OnConstantsChanged;
            }
            if (MiscData != null) {
                MiscData.Changed -= OnMiscDataChanged;
            }
            if (Player != null) {
                Player.Changed -= OnPlayerChanged;
            }
            if (BelnoRixClient != null) {
                BelnoRixClient.StateChanged -= OnClientStateChanged;
            }
            if (CheckForUpdatesSignal != null) {
                CheckForUpdatesSignal.RemoveListener(CheckForUpdates);
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Hides every window and keeps them hidden, since UpdateWindows checks isShown first.
        /// </summary>
        public void Deactivate()
        {
            isShown = false;
            HideAll();
        }

        /// <summary>
        /// Stores the bet type and re-evaluates from scratch, so the highest-priority window that
        /// is due appears right away.
        /// </summary>
        public void Activate(BetType betType)
        {
            currentBetType = betType;
            isShown = true;
            ResetAndUpdateWindows();
        }

        /// <summary>
        /// When this object itself is set inactive, activeSelf is already false here, so
        /// UpdateWindows takes its hide-all branch.
        /// </summary>
        void OnDisable()
        {
            ResetAndUpdateWindows();
        }

        /// <summary>
        /// Passes false to every window's update method; since only the show path touches
        /// isShowingWindow, the flag is cleared explicitly at the end.
        /// </summary>
        void HideAll()
        {
            UpdateWelcomeView(false);
            UpdateFacebookLoginView(false);
            UpdateWelcomeBonusView(false);
            UpdateDealofTheDayView(false);
            UpdateDiscoverBingoView(false);
            UpdateCheckForUpdatesView(false);
            UpdateSideBannerViews(false);
            UpdateDiscoverAwGameView(false);
            isShowingWindow = false;
        }

        /// <summary>
        /// Merges close results per player: repeated closes for the same player OR their flags
        /// together, while a close for a different player replaces both the flags and the owning
        /// Id. Example: player A closes with WelcomeBonus and later with LoginBonus, giving both
        /// flags; if player B then closes with LoginBonus, the value becomes LoginBonus owned by B.
        /// </summary>
        private void OnWelcomeBonusClosed(WelcomeBonusView.Result result) {
            if (Player != null && Player.Id == isWelcomeBonusViewShown) {
                welcomeBonusViewResult |= result;
            } else {
                welcomeBonusViewResult = result;
                isWelcomeBonusViewShown = (Player != null ? Player.Id : null);
            }
            ResetAndUpdateWindows();
        }

        /// <summary>
        /// Saves the welcome flag at once so the welcome view is not shown again after a restart.
        /// </summary>
        private void OnWelcomeViewClosed() {
            PlayerPrefsManager.SetInt(IsWelcomeShownName, 1);
            PlayerPrefsManager.Save();
            isWelcomeShown = true;
            ResetAndUpdateWindows();
        }

        private void OnFacebookViewClosed()
        {
            isFacebookLoginShown = (Player != null ? Player.Id : null);
            ResetAndUpdateWindows();
        }

        private void OnDiscoverBingoLoaderClosed() {
            isDiscoverBingoShown = true;
            ResetAndUpdateWindows();
        }

        private void OnDealOfTheDayLoaderClosed() {
            isDealOfTheDayShown = true;
            ResetAndUpdateWindows();
        }

        /// <summary>
        /// Records the dismissed version in memory and in PlayerPrefsManager;
        /// NeedToShowCheckForUpdatesView prompts again only once NewestAppVersion is newer than
        /// this value.
        /// </summary>
        private void OnCheckForUpdatesViewClosed(string version)
        {
            checkForUpdatesShownVersion = version;
            PlayerPrefsManager.SetString(CheckForUpdatesShownVersionName, version);
            PlayerPrefsManager.Save();
            ResetAndUpdateWindows();
        }

        /// <summary>
        /// Runs after any window closes: tears down whatever was showing, clears isShowingWindow so
        /// UpdateWindows does not return early, then picks the next window.
        /// </summary>
        private void ResetAndUpdateWindows()
        {
            if (isShowingWindow) {
                HideAll();
            }
            isShowingWindow = false;
            UpdateWindows();
        }

        private void UpdateWindows() {
            // Every window is hidden while the manager is deactivated, the object is inactive, the
            // client is missing or logged out, or the player is Invalid (reset by every login until
            // its data arrives). Player is dereferenced here without a null check.
            if (!isShown 
                || !gameObject.activeSelf
                || BelnoRixClient == null 
                || !BelnoRixClient.IsLoggedIn 
                || Player.PlayerStatus == PlayerStatus.Invalid) {
                HideAll();
                return;
            }
            // A window already on screen is left alone; model events only change the choice after
            // ResetAndUpdateWindows.
            if (isShowingWindow) {
                return;
            }
            // Priority order is welcome, social login, welcome bonus, deal of the day, update
            // prompt, discover bingo, discover AW game, then side banner. Each branch shows one
            // window and hides the other seven, and the show call sets isShowingWindow.
            if (NeedToShowWelcomeView) {
                UpdateWelcomeView(true);
                UpdateFacebookLoginView(false);
                UpdateWelcomeBonusView(false);
                UpdateDealofTheDayView(false);
                UpdateSideBannerViews(false);
                UpdateDiscoverBingoView(false);
                UpdateCheckForUpdatesView(false);
                UpdateDiscoverAwGameView(false);
            } else if (NeedToShowFacebookLoginView) {
                UpdateWelcomeView(false);
                UpdateFacebookLoginView(true);
                UpdateWelcomeBonusView(false);
                UpdateDealofTheDayView(false);
                UpdateDiscoverBingoView(false);
                UpdateSideBannerViews(false);
                UpdateCheckForUpdatesView(false);
                UpdateDiscoverAwGameView(false);
            } else if (NeedToShowWelcomeBonusView) {
                UpdateWelcomeView(false);
                UpdateFacebookLoginView(false);
                UpdateWelcomeBonusView(true);
                UpdateDealofTheDayView(false);
                UpdateDiscoverBingoView(false);
                UpdateSideBannerViews(false);
                UpdateCheckForUpdatesView(false);
                UpdateDiscoverAwGameView(false);
            } else if (NeedToShowDealOfTheDayView) {
                UpdateWelcomeView(false);
                UpdateFacebookLoginView(false);
                UpdateWelcomeBonusView(false);
                UpdateDealofTheDayView(true);
                UpdateDiscoverBingoView(false);
                UpdateSideBannerViews(false);
                UpdateCheckForUpdatesView(false);
                UpdateDiscoverAwGameView(false);
            } else if (NeedToShowCheckForUpdatesView) {
                UpdateWelcomeView(false);
                UpdateFacebookLoginView(false);
                UpdateWelcomeBonusView(false);
                UpdateDealofTheDayView(false);
                UpdateDiscoverBingoView(false);
                UpdateCheckForUpdatesView(true);
                UpdateSideBannerViews(false);
                UpdateDiscoverAwGameView(false);
            } else if (NeedToShowDiscoverBingoView) {
                UpdateWelcomeView(false);
                UpdateFacebookLoginView(false);
                UpdateWelcomeBonusView(false);
                UpdateDealofTheDayView(false);
                UpdateDiscoverBingoView(true);
                UpdateCheckForUpdatesView(false);
                UpdateDiscoverAwGameView(false);
                UpdateSideBannerViews(false);
            } else if (NeedToShowDiscoverAwGameView) {
                UpdateWelcomeView(false);
                UpdateFacebookLoginView(false);
                UpdateWelcomeBonusView(false);
                UpdateDealofTheDayView(false);
                UpdateDiscoverBingoView(false);
                UpdateDiscoverAwGameView(true);
                UpdateCheckForUpdatesView(false);
                UpdateSideBannerViews(false);
            } else if (NeedToShowSideBanner) {
                UpdateWelcomeView(false);
                UpdateFacebookLoginView(false);
                UpdateWelcomeBonusView(false);
                UpdateDealofTheDayView(false);
                UpdateDiscoverBingoView(false);
                UpdateDiscoverAwGameView(false);
                UpdateCheckForUpdatesView(false);
                UpdateSideBannerViews(true);
            } else {
                HideAll();
            }
        }

        void UpdateWelcomeView(bool visible) {
            if (welcomeViewLoader == null) {
                return;
            }
            if (visible) {
                welcomeViewLoader.Show();
                isShowingWindow = true;                
            } else {
                welcomeViewLoader.Hide();
            }
        }

        /// <summary>
        /// True until OnWelcomeViewClosed has stored the flag.
        /// </summary>
        private bool NeedToShowWelcomeView {
            get { return !isWelcomeShown && welcomeViewLoader != null; }
        }

        void UpdateFacebookLoginView(bool visible)
        {
            if (facebookLoginView == null)
            {
                return;
            }
            if (visible)
            {
                facebookLoginView.Show();
                isShowingWindow = true;
            }
            else
            {
                facebookLoginView.Hide();
            }
        }

        /// <summary>
        /// Offered when the social service is initialized but not logged in, and the view was not
        /// already closed for this player's Id.
        /// </summary>
        private bool NeedToShowFacebookLoginView {
            get { return SocialService.IsInitialized && Player != null && 
                    isFacebookLoginShown != Player.Id && facebookLoginView != null && !SocialService.IsLoggedIn; }
        }

        void UpdateWelcomeBonusView(bool visible)
        {
            if (welcomeBonusView == null)
            {
                return;
            }
            if (visible)
            {
                // The view receives both bonus amounts from MiscData.
                welcomeBonusView.Show(MiscData.WelcomeBonus, MiscData.SocialLoginBonus);
                isShowingWindow = true;
            }
            else
            {
                welcomeBonusView.Hide();
            }
        }

        /// <summary>
        /// A bonus counts as shown only if the stored flags belong to the current player. Example:
        /// WelcomeBonus 100, SocialLoginBonus 0 and flags holding WelcomeBonus for this player give
        /// false, while a newly logged-in player with the same amounts gives true.
        /// </summary>
        private bool NeedToShowWelcomeBonusView {
            get
            {
                var welcomeBonusShown = Player != null && Player.Id == isWelcomeBonusViewShown && (welcomeBonusViewResult & WelcomeBonusView.Result.WelcomeBonus) == WelcomeBonusView.Result.WelcomeBonus;
                var loginBonusShown = Player != null && Player.Id == isWelcomeBonusViewShown && (welcomeBonusViewResult & WelcomeBonusView.Result.LoginBonus) == WelcomeBonusView.Result.LoginBonus;
                return welcomeBonusView != null && MiscData != null 
                    && ((MiscData.WelcomeBonus > 0 && !welcomeBonusShown) || (MiscData.SocialLoginBonus > 0 && !loginBonusShown));
            }
        }

        void UpdateDealofTheDayView(bool visible)
        {
            if (dealOfTheDayLoader == null)
            {
                return;
            }
            if (visible)
            {
                dealOfTheDayLoader.Show();
                isShowingWindow = true;
            }
            else
            {
                dealOfTheDayLoader.Hide();
            }
        }

        /// <summary>
        /// Offered until closed once in this process, and only while the player's
        /// DealOfTheDayEndTime lies after the provider's UtcNow.
        /// </summary>
        bool NeedToShowDealOfTheDayView {
            get 
            {
                return !isDealOfTheDayShown && Player != null && DateTimeProvider != null && Player.DealOfTheDayEndTime > DateTimeProvider.UtcNow;
            }
        }

        void UpdateSideBannerViews(bool visible)
        {
            if (!visible)
            {
                // The Hidden handler is removed before Hide, so any Hidden raised by this call
                // does not run CurrentSideBannerHidden and restart the banner delay.
                if (currentSideBanner != null) {
                    currentSideBanner.Hidden -= CurrentSideBannerHidden;
                    currentSideBanner.Hide();
                }
                ResetShowedBanners();
            }
            else
            {
                if (isShowingWindow) {
                    return;
                }
                // Rebuilds the excluded set, then shows the first pair flagged true whose banner
                // is not excluded, and hooks its Hidden event so the delay restarts when it goes
                // away.
                ResetShowedBanners();
                var firstBannerForShow = gameBannersBoolPairs.FirstOrDefault(g => g.Value && !shownBanners.Contains(g.Key));
                var gameDealOfTheDay = firstBannerForShow.Key;
                gameDealOfTheDay.Show();
                shownBanners.Add(gameDealOfTheDay);
                currentSideBanner = gameDealOfTheDay;
                currentSideBanner.Hidden += CurrentSideBannerHidden;
                isShowingWindow = true;
            }
        }

        /// <summary>
        /// Requires mappings, at least one banner whose game was unactivated at Awake, a game shown
        /// in the lobby, the Lobby bet type, more than 300 seconds since
        /// timeSinceSideBannerWasShown, and a candidate pair. Example: a banner hidden at 1000 s of
        /// real time makes the next one eligible after 1300 s.
        /// </summary>
        private bool NeedToShowSideBanner
        {
            get
            {
                return gameTypeBannerMappings != null && gameTypeBannerMappings.Any() && hasUnshowedBanners
                    && lobby.IsGameShown && currentBetType == BetType.Lobby 
                    && Time.realtimeSinceStartup - timeSinceSideBannerWasShown > DelayBetweenBannersInSeconds
                    && gameBannersBoolPairs.Any(g => g.Value && !shownBanners.Contains(g.Key));
            }
        }

        /// <summary>
        /// Runs when the displayed banner hides: records the time that starts the 300 second gap,
        /// unhooks the handler, and re-evaluates so the next due window, or none, is shown.
        /// </summary>
        void CurrentSideBannerHidden()
        {
            timeSinceSideBannerWasShown = Time.realtimeSinceStartup;
            if (currentSideBanner != null) {
                currentSideBanner.Hidden -= CurrentSideBannerHidden;
            }
            ResetShowedBanners();
            ResetAndUpdateWindows();
        }

        /// <summary>
        /// Recomputes the excluded set from lobby.WasGameActivated alone, which drops banners added
        /// in UpdateSideBannerViews.
        /// </summary>
        private void ResetShowedBanners() {
            shownBanners.Clear();
            foreach (var mapping in gameTypeBannerMappings) {
                if (lobby.WasGameActivated(mapping.Value)) {
                    shownBanners.Add(mapping.Key);
                }
            }
        }

        /// <summary>
        /// Set true in UpdateBannersCondition when any mapped game was not activated at Awake;
        /// NeedToShowSideBanner requires it.
        /// </summary>
        private bool hasUnshowedBanners;

        void UpdateDiscoverBingoView(bool visible)
        {
            if (discoverBingoLoader == null) {
                return;
            }
            if (visible) {
                discoverBingoLoader.Show();
                isShowingWindow = true;
            } else {
                discoverBingoLoader.Hide();
            }
        }

        /// <summary>
        /// Offered until closed once in this process and until the cutoff passes, using the
        /// injected clock or, when none is injected, the system UTC clock.
        /// </summary>
        private bool NeedToShowDiscoverBingoView {
            get {
                return !isDiscoverBingoShown 
                    && discoverBingoLoader != null 
                    && (DateTimeProvider != null ? DateTimeProvider.UtcNow : DateTime.UtcNow) <= hideDiscoverBingoDateTime;
            }
        }

        void UpdateDiscoverAwGameView(bool visible) {
            if (discoverAwGameLoader == null) {
                return;
            }
            if (visible) {
                discoverAwGameLoader.Show();
                // This flag is set when the view is shown rather than when it closes, so the view
                // is offered at most once per process.
                isDiscoverAwGameShown = true;
                isShowingWindow = true;
            } else {
                discoverAwGameLoader.Hide();
            }
        }

        /// <summary>
        /// Same rule as the bingo view, with its own cutoff.
        /// </summary>
        private bool NeedToShowDiscoverAwGameView {
            get {
                return !isDiscoverAwGameShown && discoverAwGameLoader != null
                    && (DateTimeProvider != null ? DateTimeProvider.UtcNow : DateTime.UtcNow) <= hideDiscoverAwGameDateTime;
            }
        }

        void UpdateCheckForUpdatesView(bool visible)
        {
            if (checkForUpdatesView == null)
            {
                return;
            }
            if (visible)
            {
                checkForUpdatesView.Show();
                isShowingWindow = true;
            }
            else
            {
                checkForUpdatesView.Hide();
            }
        }

        /// <summary>
        /// Called from Awake, builds one pair per mapping; when any game is unactivated it stamps
        /// the current real time, so the first side banner waits the full 300 second gap from that
        /// moment.
        /// </summary>
        private void UpdateBannersCondition()
        {
            foreach (var mapping in gameTypeBannerMappings)
            {
                bool wasGameActivated = lobby.WasGameActivated(mapping.Value);
                gameBannersBoolPairs.Add(new UnityKeyValuePair<DiscoverGameLoader, bool>(mapping.Key, !wasGameActivated));
                if (!wasGameActivated)
                {
                    timeSinceSideBannerWasShown = Time.realtimeSinceStartup;
                    hasUnshowedBanners = true;
                }
            }
        }
        
        /// <summary>
        /// No prompt on the Facebook platform; otherwise NewestAppVersion must be newer than both
        /// the running Application.version and the last dismissed version. BelnoRix.Constants is
        /// written out to reach the type's static members, since plain Constants here means the
        /// injected instance property.
        /// </summary>
        private bool NeedToShowCheckForUpdatesView
        {
            get
            {
                var currentPlatformId = BelnoRix.Constants.PlatformId;
                return currentPlatformId != PlatformId.Facebook && BelnoRix.Constants.IsAppVersionNewer(Constants.NewestAppVersion, Application.version) && BelnoRix.Constants.IsAppVersionNewer(Constants.NewestAppVersion, checkForUpdatesShownVersion);
            }
        }

        /// <summary>
        /// Signal handler that shows the update view directly, outside UpdateWindows' priority
        /// checks, and marks a window as showing.
        /// </summary>
        private void CheckForUpdates()
        {
            UpdateCheckForUpdatesView(true);
        }

        /// <summary>
        /// Serializable subclass so Unity can show the generic key/value pair as an inspector list
        /// entry.
        /// </summary>
        [Serializable]
        class GameTypeBannerMapping : UnityKeyValuePair<DiscoverGameLoader, BetType>
        {

        }
        
        /// <summary>
        /// Model events call UpdateWindows rather than ResetAndUpdateWindows, so a window on screen
        /// stays unless the client logs out, the player becomes Invalid, or the manager is
        /// deactivated or inactive.
        /// </summary>
        void OnConstantsChanged()
        {
            UpdateWindows();
        }

        void OnMiscDataChanged()
        {
            UpdateWindows();
        }
        
        void OnPlayerChanged()
        {
            UpdateWindows();
        }

        void OnClientStateChanged(ClientState clientState)
        {
            UpdateWindows();
        }
    }
}
