/*
 * Drives the lobby screen: it owns a set of game views keyed by bet type, keeps one of them
 * active, and switches between that game and a race betting view. Awake restores the persisted
 * list of played bet types and wires the mapping buttons and game events. Start subscribes to
 * client, social service, billing and player events, activates the game picked by the static
 * betType, then starts social service or client initialisation. Notification deep links either
 * reload the scene with a new static betType or, once the active game is initialised, open the
 * linked race. A throttled purchase check consumes pending coin pack purchases, credits the coins
 * at once, and then commits or rolls them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using strange.extensions.mediation.impl;
using UnityLibrary;
using UnityLibrary.Billing;
using UnityLibrary.Network;
using UnityLibrary.Additions;
using UnityLibrary.Tables;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.SocialService;
using UnityLibrary.Serialization;
using UnityLibrary.Extensions;
using UnityLibrary.Audio;
using BelnoRix.Networking;
using BelnoRix.Tutorial;
using UnityEngine.SceneManagement;

namespace BelnoRix.Gui
{
    public class Lobby : View
    {
        #region Fields

        /// <summary>
        /// Static so the value survives ReloadScene; Start reads it after a reload to choose which
        /// game to activate, and every successful game switch writes it back.
        /// </summary>
        public static BetType betType = BetType.Undefined;

        /// <summary>
        /// Inspector-configured links between a bet type, its game view, its selector button and
        /// the objects toggled while that game is on screen.
        /// </summary>
        [SerializeField]
        private List<BetTypeGameMapping> gamesMap = new List<BetTypeGameMapping>();

        [SerializeField]
        private RaceBettingView raceBettingView;

        [SerializeField]
        private LevelUpView levelUpView;

        [SerializeField]
        private SceneLoader sceneLoader;

        [SerializeField]
        private InfoPopupView infoPopupView;

        [SerializeField]
        private WindowsManager windowsManager;

        [Inject]
        public IBelnoRixClient BelnoRixClient
        {
            get;
            set;
        }

        [Inject]
        public IPlayer Player
        {
            get;
            set;
        }

        [Inject]
        public IGuiSocialService SocialService { get; set; }

        [Inject]
        public InitSocialServiceSignal InitSocialServiceSignal { get; set; }

        [Inject]
        public InitClientSignal InitClientSignal { get; set; }

        [Inject]
        public LevelUpSignal LevelUpSignal { get; set; }

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public AddCoinsSignal AddCoinsSignal { get; set; }

        [Inject]
        public NotifyNativeSignal NotifyNativeSignal { get; set; }

        [Inject]
        public BindClientStubSignal BindClientStubSignal { get; set; }

        [Inject]
        public BindClientSignal BindClientSignal { get; set; }

        [Inject]
        public StopTutorialSignal StopTutorialSignal { get; set; }

        public event Action Initialized;

        public event Action Unitialized;

        public event Action<IGame> GameActivated;

        /// <summary>
        /// Milliseconds; a betting view closed sooner than this after the bet was created delays
        /// the game refresh by the remainder (see OnRaceBettingViewClosed).
        /// </summary>
        private const float BetPlacedRacesUpdateDelay = 1200f;
        /// <summary>
        /// Seconds, compared with Time.realtimeSinceStartup; non-forced purchase checks closer
        /// together than this are skipped.
        /// </summary>
        private const int CheckPurchasesMinInterval = 180;
        private const string PlayedGamesName = "playedGames";

        /// <summary>
        /// Bet types the user has ever activated, persisted as a JSON array in player prefs under
        /// PlayedGamesName.
        /// </summary>
        private List<BetType> playedBetTypes = new List<BetType>();

        private IInAppBillingController billingController;
        private IGame activeGame;
        private bool isGameShown;
        /// <summary>
        /// Static and only ever set to true here, so after one race is opened from a deep link,
        /// UpdateWindows keeps the windows manager deactivated for the rest of the process.
        /// </summary>
        private static bool wasLaunchedViaDeepLink;
        /// <summary>
        /// Static so the purchase check throttle also spans scene reloads; 0 means no check has run
        /// yet, which disables the interval test.
        /// </summary>
        private static float lastCheckPurchasesTime = 0f;
        /// <summary>
        /// Player id of the last purchase check; OnPlayerChanged forces a fresh (unforced) check
        /// when the current id differs, so the first player change after load normally triggers
        /// one.
        /// </summary>
        private string lastCheckPurchasesPlayerId = "-1";
        /// <summary>
        /// True while social service or client initialisation is in flight; OnNotificationDeepLink
        /// ignores links during that time.
        /// </summary>
        private bool isInitialising = false;

        #endregion

        #region .ctor

        public Lobby()
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// With no game on screen (for example while the betting view is open) the lobby counts as
        /// initialised; otherwise it waits for the active game. &amp;&amp; binds tighter than ||,
        /// so no parentheses are needed.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return !isGameShown || activeGame != null && activeGame.IsInitialized;
            }
        }

        public bool IsGameShown
        {
            get
            {
                return isGameShown;
            }
        }

        public string WinsDescription
        {
            get
            {
                // Null when no game is active, as for GetWins.
                return activeGame != null ? activeGame.WinsDescription : null;
            }
        }

        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();

            // Check appears to validate and report a required reference; its result is used below
            // as a guard where the code depends on it.
            this.Check("levelUpView", levelUpView != null);

            // Restore played games
            var playedGames = PlayerPrefsManager.GetString(PlayedGamesName, string.Empty);
            playedBetTypes = string.IsNullOrEmpty(playedGames) ? new List<BetType>() : JsonSerializer.Deserialize<BetType[]>(playedGames).ToList();

            // Windows stay off until UpdateWindows decides they may be shown.
            if (this.Check("windowsManager", windowsManager != null))
            {
                windowsManager.Deactivate();
            }

            // This only validates the setup; the loop below still tolerates null entries and null
            // buttons or games one by one.
            this.Check("gamesMap", gamesMap != null && gamesMap.Any() && gamesMap.All(m => m != null && m.BetType != BetType.Undefined && m.Game != null && m.Button != null));
            foreach (var mapping in gamesMap)
            {
                if (mapping != null)
                {
                    if (mapping.Button != null)
                    {
                        // Each game button and game event is routed to a shared handler that finds
                        // its mapping again by reference; OnDestroy removes the same handlers.
                        mapping.Button.BtnClicked += OnGameButtonClicked;
                    }

                    if (mapping.Game != null)
                    {
                        mapping.Game.RaceSelected += OnGameRaceSelected;
                        mapping.Game.Initialized += OnGameInitialized;
                        // Every game starts hidden, and its ObjectsToHide are active and
                        // ObjectsToShow inactive, the same state ShowRace and ActivateGame restore
                        // when a game leaves the screen.
                        mapping.Game.Hide();
                    }

                    foreach (var o in mapping.ObjectsToHide)
                    {
                        GameObjectHelper.SetActive(o, true);
                    }

                    foreach (var o in mapping.ObjectsToShow)
                    {
                        GameObjectHelper.SetActive(o, false);
                    }
                }
            }

            if (this.Check("raceBettingView", raceBettingView != null))
            {
                raceBettingView.Init(16);
                raceBettingView.Hide();
                // Closing the betting view returns to the active game via OnRaceBettingViewClosed.
                raceBettingView.Closed += OnRaceBettingViewClosed;
            }

            if (this.Check("infoPopupView", infoPopupView != null))
            {
                // The info popup is shown with empty text during Awake; Start and a successful
                // client connection hide it again.
                infoPopupView.Show(string.Empty, null);
            }

            // Looked up on the same GameObject; Start and CheckPurchases go through its
            // BillingManager.
            billingController = GetComponent<InAppBillingController>();
            this.Check("IInAppBillingController", billingController != null);
        }

        protected override void Start()
        {
            base.Start();

            // Any commentary audio still playing from another scene is stopped when the lobby
            // starts.
            StopCommentary();

            if (infoPopupView != null)
            {
                infoPopupView.Hide();
            }

            this.Check("Tables", Tables != null);
            this.Check("AddCoinsSignal", AddCoinsSignal != null);
            this.Check("NotifyNativeSignal", NotifyNativeSignal != null);

            // All event subscriptions happen before ActivateGame and initialisation below, so
            // state changes raised during that work reach these handlers.
            if (this.Check("Client", BelnoRixClient != null))
            {
                BelnoRixClient.StateChanged += OnClientStateChanged;
            }

            if (this.Check("BindClientStubSignal", this.BindClientStubSignal != null))
            {
                // Both the stub and the real client binding signals lead to the same scene reload
                // in OnBindClient.
                this.BindClientStubSignal.AddListener(OnBindClient);
            }

            if (this.Check("BindClientSignal", this.BindClientSignal != null))
            {
                this.BindClientSignal.AddListener(OnBindClient);
            }

            if (this.Check("SocialService", SocialService != null))
            {
                SocialService.FocuseChanged += OnSocialServiceFocuseChanged;
                SocialService.Initialized += OnSocialServiceInitialized;
                SocialService.LoggedIn += OnSocialServiceChanged;
                SocialService.LoggedOut += OnSocialServiceChanged;
            }

            if (billingController != null && this.Check("InAppBillingManager", billingController.BillingManager != null))
            {
                billingController.BillingManager.Initialized += OnInAppBillingManagerInitialized;
            }

            if (this.Check("Player", this.Player != null))
            {
                this.Player.Changed += OnPlayerChanged;
            }

            // race selection when bet buttons clicked in other scenes
            if (betType != BetType.Undefined)
            {
                var game = gamesMap.Select(m => m.Game).FirstOrDefault(g => g != null && g.BetType == betType);
                if (game != null)
                {
                    ActivateGame(game);
                }
                else
                {
                    ActivateGame(gamesMap.Select(m => m.Game).FirstOrDefault(g => g != null));
                }
            }
            else
            {
                ActivateGame(gamesMap.Select(m => m.Game).FirstOrDefault(g => g != null));
            }

            // If the social service still needs initialising, client initialisation is deferred
            // until the social service reports in via OnSocialServiceInitialized or
            // OnSocialServiceChanged; otherwise the client is initialised at once.
            var b = InitSocialServiceSignal != null && SocialService != null && !SocialService.IsInitialized;
            if (b)
            {
                isInitialising = true;
                InitSocialServiceSignal.Dispatch();
            }
            else
            {
                InitClient();
            }

            if (LevelUpSignal != null && levelUpView != null)
            {
                // The level-up view is shown directly by the signal with whatever arguments it
                // dispatches.
                LevelUpSignal.AddListener(levelUpView.Show);
            }

            UpdateWindows();

            // A static event, so it must be removed in OnDestroy or the static list would keep
            // calling a destroyed lobby.
            NotificationManagerBase.DeepLink += OnNotificationDeepLink;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to the active game; null when no game is active.
        /// </summary>
        public string GetWins(IPlayer player, IHPTablesManager tables)
        {
            return activeGame != null ? activeGame.GetWins(player, tables) : null;
        }

        private void OnGameButtonClicked(EventButton button)
        {
            if (button == null)
            {
                return;
            }

            // The game is found by button reference; clicking the current game's button still
            // re-shows it, because ActivateGame always ends with ShowGame.
            var mapping = gamesMap.FirstOrDefault(m => m.Button == button);
            if (mapping != null && mapping.Game != null)
            {
                ActivateGame(mapping.Game);
            }
        }

        /// <summary>
        /// Unlike the lookup in Start, this matches the mapping's configured BetType rather than
        /// the game's own BetType; an unmapped bet type does nothing.
        /// </summary>
        public void ActivateGame(BetType betType)
        {
            var mapping = gamesMap.FirstOrDefault(m => m.BetType == betType);
            if (mapping != null && mapping.Game != null)
            {
                ActivateGame(mapping.Game);
            }
        }

        /// <summary>
        /// True for any bet type ever activated on this device, including in earlier sessions,
        /// since the list is restored from player prefs in Awake.
        /// </summary>
        public bool WasGameActivated(BetType betType)
        {
            return playedBetTypes.Contains(betType);
        }

        /// <summary>
        /// Duplicates are ignored, so prefs are written only when a new bet type is added and only
        /// if serialization succeeds.
        /// </summary>
        private void AddPlayedGame(BetType betType)
        {
            if (playedBetTypes.Contains(betType))
            {
                return;
            }
            playedBetTypes.Add(betType);

            string json;
            if (JsonSerializer.Serialize(playedBetTypes, out json))
            {
                PlayerPrefsManager.SetString(PlayedGamesName, json);
            }
        }

        /// <summary>
        /// Switching frees the old game with Free(true), restores its lobby objects, then makes the
        /// new game active, stores its bet type in the static betType and records it as played.
        /// Passing null or the already active game skips all of that, but the game is still
        /// re-shown.
        /// </summary>
        private void ActivateGame(IGame game)
        {
            if (game != null && activeGame != game)
            {
                if (activeGame != null)
                {
                    activeGame.Free(true);

                    foreach (var mapping in gamesMap)
                    {
                        if (mapping.Game == activeGame)
                        {
                            foreach (var o in mapping.ObjectsToHide)
                            {
                                GameObjectHelper.SetActive(o, true);
                            }

                            foreach (var o in mapping.ObjectsToShow)
                            {
                                GameObjectHelper.SetActive(o, false);
                            }
                            break;
                        }
                    }
                }
                
                activeGame = game;
                betType = game.BetType;
                AddPlayedGame(game.BetType);

                // Listeners learn of the switch first; Unitialized then tells them the new game is
                // not ready, and Initialized follows from OnGameInitialized once it is.
                EventSender.SendEvent<IGame>(GameActivated, activeGame);

                if (!activeGame.IsInitialized)
                {
                    EventSender.SendEvent(Unitialized);
                }
            }

            // Also hides the betting view and refreshes the windows, so this call doubles as
            // "return to the game".
            ShowGame(0f);
        }

        /// <summary>
        /// Shared by every mapped game, so the IsInitialized test on activeGame filters out events
        /// from games that are not current. A pending deep link gets the first chance; windows are
        /// refreshed only if no race was opened.
        /// </summary>
        private void OnGameInitialized()
        {
            if (activeGame != null && activeGame.IsInitialized)
            {
                EventSender.SendEvent(Initialized);
            }

            if (!TryUseDeepLink())
            {
                UpdateWindows();
            }
        }

        private void OnGameRaceSelected(IRaceInfo raceInfo)
        {
            ShowRace(raceInfo);
        }
        
        /// <summary>
        /// Clears isInitialising and tries the pending deep link on success; on error the deep link
        /// is dropped and isInitialising is left as it is.
        /// </summary>
        private void InitClient()
        {
            if (InitClientSignal != null)
            {
                isInitialising = true;
                InitClientSignal.Dispatch(
                    () => 
                    {
                        isInitialising = false;
                        TryUseDeepLink();
                    },
                    e =>
                    {
                        RemoveDeepLink();
                    });
            }
        }
        
        /// <summary>
        /// Checks singleton initialisation before touching Instance, so a scene without the audio
        /// listener is left alone.
        /// </summary>
        private void StopCommentary()
        {
            if (MonoBehaviourSingletone<AudioStreamListener>.Initialized && MonoBehaviourSingletone<AudioStreamListener>.Instance.IsAvailable && MonoBehaviourSingletone<AudioStreamListener>.Instance.IsPlaying)
            {
                MonoBehaviourSingletone<AudioStreamListener>.Instance.Stop();
            }
        }

        /// <summary>
        /// A link carrying a valid race key or only a bet type stores that bet type and reloads the
        /// scene; the payload is not removed here, so after the reload TryUseDeepLink can read it
        /// again and open the race. While the tutorial runs, the tutorial is stopped instead and
        /// the scene is kept. Unknown payloads are discarded.
        /// </summary>
        private void OnNotificationDeepLink(string payload)
        {
            if (isInitialising)
            {
                return;
            }
            ISportEventKey eventKey;
            BetType bType;
            if (NotificationManagerBase.GetDeepLinkRaceInfo(out eventKey, out bType) && eventKey != null && eventKey.IsValid)
            {               
                Debug.LogFormat("Lobby started deep link with eventKey='{0}', betType='{1}'...", eventKey, bType);

                if (SimpleTutorialController.isStarted && StopTutorialSignal != null)
                {
                    StopTutorialSignal.Dispatch();
                }
                else
                {
                    betType = bType;
                    ReloadScene();
                }
            }
            else if (NotificationManagerBase.GetDeepLinkBetType(out bType))
            {
                Debug.LogFormat("Lobby started deep link with betType='{0}'", bType);

                if (SimpleTutorialController.isStarted && StopTutorialSignal != null)
                {
                    StopTutorialSignal.Dispatch();
                }
                else
                {
                    betType = bType;
                    ReloadScene();
                }
            }
            else
            {
                Debug.LogFormat("Lobby failed to start unknown deep link: '{0}'", NotificationManagerBase.DeepLinkPayload);
                RemoveDeepLink();
            }
        }

        /// <summary>
        /// On connection the game is re-shown, a forced purchase check runs, billing is initialised
        /// if it is not ready yet, and the info popup is closed.
        /// </summary>
        private void OnClientStateChanged(ClientState clientState)
        {
            if (clientState == ClientState.Connected)
            {
                ShowGame(0f);
                CheckPurchases(true);
                if (billingController != null && billingController.BillingManager != null && !billingController.BillingManager.IsInitialized)
                {
                    billingController.BillingManager.TryInit();
                }
                if (infoPopupView != null)
                {
                    infoPopupView.Hide();
                }
            }
        }

        /// <summary>
        /// Only a change of player id triggers a check, and it is not forced, so the 180 second
        /// throttle still applies.
        /// </summary>
        private void OnPlayerChanged()
        {
            if (lastCheckPurchasesPlayerId != Player.Id)
            {
                CheckPurchases(false);
            }
        }

        /// <summary>
        /// Only the not-logged-in case is handled here; when already logged in, nothing is done,
        /// and OnSocialServiceChanged is also subscribed to LoggedIn.
        /// </summary>
        private void OnSocialServiceInitialized()
        {
			if (SocialService != null && SocialService.IsInitialized && !SocialService.IsLoggedIn)
			{
                OnSocialServiceChanged();
			}
        }

        /// <summary>
        /// The client is re-initialised when its login token no longer equals the social service
        /// user id (connected or connecting), and always when disconnected; other states are left
        /// alone. With no login request yet, a connected or connecting client is not touched.
        /// </summary>
        private void OnSocialServiceChanged()
        {
            isInitialising = false;
            // reconnect BelnoRixClient when social service User id changed
            if (SocialService != null && BelnoRixClient != null)
            {
                switch (BelnoRixClient.State)
                {
                case ClientState.Connected:
                    if (BelnoRixClient.LoginRequest != null && BelnoRixClient.LoginRequest.appToken != SocialService.UserId)
                    {
                        InitClient();
                    }
                    break;
                case ClientState.Connecting:
                    if (BelnoRixClient.LoginRequest != null && BelnoRixClient.LoginRequest.appToken != SocialService.UserId)
                    {
                        InitClient();
                    }
                    break;
                case ClientState.Disconnected:
                    InitClient();
                    break;
                }
            }
        }

        /// <summary>
        /// Removes every handler added in Awake and Start. The active game is freed with
        /// Free(false), whereas a switch in ActivateGame uses Free(true).
        /// </summary>
        protected override void OnDestroy()
        {
            foreach (var mapping in gamesMap)
            {
                if (mapping != null)
                {
                    if (mapping.Button != null)
                    {
                        mapping.Button.BtnClicked -= OnGameButtonClicked;
                    }

                    if (mapping.Game != null)
                    {
                        mapping.Game.RaceSelected -= OnGameRaceSelected;
                        mapping.Game.Initialized -= OnGameInitialized;
                    }
                }
            }

            if (activeGame != null)
            {
                activeGame.Free(false);
            }

            if (raceBettingView != null)
            {
                raceBettingView.Closed -= OnRaceBettingViewClosed;
            }
            
            if (BelnoRixClient != null)
            {
                BelnoRixClient.StateChanged -= OnClientStateChanged;
            }

            if (this.BindClientStubSignal != null)
            {
                this.BindClientStubSignal.RemoveListener(OnBindClient);
            }

            if (this.BindClientSignal != null)
            {
                this.BindClientSignal.RemoveListener(OnBindClient);
            }

            if (SocialService != null)
            {
                SocialService.FocuseChanged -= OnSocialServiceFocuseChanged;
                SocialService.Initialized -= OnSocialServiceInitialized;
                SocialService.LoggedIn -= OnSocialServiceChanged;
                SocialService.LoggedOut -= OnSocialServiceChanged;
            }

            if (LevelUpSignal != null && levelUpView != null)
            {
                LevelUpSignal.RemoveListener(levelUpView.Show);
            }
            if (this.billingController != null && this.billingController.BillingManager != null)
            {
                this.billingController.BillingManager.Initialized -= OnInAppBillingManagerInitialized;
            }

            if (this.Player != null)
            {
                this.Player.Changed -= OnPlayerChanged;
            }
            this.Player = null;

            NotificationManagerBase.DeepLink -= OnNotificationDeepLink;

            base.OnDestroy();
        }

        /// <summary>
        /// The initialised flag is ignored; an inactive lobby skips the check, and otherwise the
        /// check is forced past the time throttle.
        /// </summary>
        private void OnInAppBillingManagerInitialized(bool initialized)
        {
            if (!this.gameObject.activeInHierarchy)
            {
                return;
            }

            CheckPurchases(true);
        }

        /// <summary>
        /// Callback for billingController.ConsumePurchasedProducts. An empty DeveloperPayload
        /// passes the player check; a non-empty one must equal the current player id when
        /// checkPlayerId is set. Coins are credited locally at once as a transaction, the request
        /// goes to the server, and the transaction is committed or rolled back depending on the
        /// consume result passed back through onSuccess's callback.
        /// </summary>
        private void CompleteCoinsBuy(CoinPackRecord.Info coinPackRecord, IPurchase purchase, bool checkPlayerId, bool logoutOnFail, Action<bool, Action<bool>> onSuccess, Action<string> onError)
        {
            if (purchase == null || checkPlayerId && !string.IsNullOrEmpty(purchase.DeveloperPayload) && purchase.DeveloperPayload != this.Player.Id)
            {
                var error = purchase == null ? "Applying purchase failed due to purchase is not found in inventory" : "Applying purchase failed due to error invalid DeveloperPayload";
                Debug.LogWarning(error);
                EventSender.SendEvent<string>(onError, error);
                return;
            }

            Debug.LogFormat("Applying purchase: '{0}'...", purchase);

            // The sale percentage is added on top before rounding, e.g. CoinCount 1000 with Sale
            // 20 gives 1000 + 1000 * 20 / 100 = 1200 coins.
            var coinAmount = OddsHelper.RoundCoinsToInt(coinPackRecord.CoinCount + (coinPackRecord.CoinCount * coinPackRecord.Sale / 100f));

            var purchaseRecord = Tables.GetRecord<PurchaseRecord.Info>(coinPackRecord.PurchaseId);
            // send to server and wait buy event came from server as from Google
            if (AddCoinsSignal != null)
            {
                AddCoinsSignal.Dispatch(
                    new AddCoinsRequestData(
                        coinAmount,
                        coinPackRecord.Key,
                        purchase.Sku,
                        purchase.Token,
                        logoutOnFail),
                    c =>
                    {
                        // immediatelly add coins to player to update UI
                        var trId = this.Player.AddCoinsTransaction(coinAmount, PlayerCoinsSource.CoinStore);
                        // onSuccess gets whether the server reported a positive result and a
                        // callback that must be invoked with whether the purchase was consumed;
                        // only that callback commits or rolls back trId.
                        EventSender.SendEvent<bool, Action<bool>>(onSuccess, c > 0, isConsumed =>
                        {
                            // clear consumed payloads
                            if (isConsumed)
                            {
                                if (coinAmount > 0 && NotifyNativeSignal != null)
                                {
                                    NotifyNativeSignal.Dispatch(new KeyValuePair<string, string>(
                                        "Coin Store",
                                        string.Format("Your '{0}' buy has been completed successfully.", purchaseRecord != null ? purchaseRecord.Name : coinPackRecord.Name)));
                                }

                                Debug.LogFormat("Lobby consumed unfinnished buy of coins pack with '{0}' ID", coinPackRecord.Id);
                                this.Player.CommitAddCoinsTransaction(trId);
                            }
                            else 
                            {
                                // rollback immediatelly added coins
                                this.Player.RollbackAddCoinsTransaction(trId);

                                Debug.LogWarning(string.Format("Lobby failed consume unfinnished buy of coins pack with '{0}' ID", coinPackRecord.Id));
                                if (NotifyNativeSignal != null)
                                {
                                    NotifyNativeSignal.Dispatch(new KeyValuePair<string, string>(
                                        "Coin Store", 
                                        string.Format("Please bear with us. Due to a minor technical issue your uncompleted '{0}' buy will be completed soon.", purchaseRecord != null ? purchaseRecord.Name : coinPackRecord.Name)));
                                }
                            }
                        });
                    },
                    e => EventSender.SendEvent<string>(onError, e.Error));
            }
        }

        /// <summary>
        /// Skips when billing, tables or the signal are missing, billing is not ready or busy, the
        /// client is not logged in, the player is anonymous or the tutorial runs. Unforced calls
        /// are also throttled: last check at 100 s and now 250 s gives 150 &lt; 180, so it is
        /// skipped.
        /// </summary>
        private void CheckPurchases(bool forceCheck)
        {
            if (this.Tables == null || this.AddCoinsSignal == null || this.billingController == null || this.billingController.BillingManager == null ||
                !this.billingController.BillingManager.IsInitialized || billingController.BillingManager.IsBusy || !this.BelnoRixClient.IsLoggedIn || 
                this.Player.PlayerStatus == PlayerStatus.Anonymous || SimpleTutorialController.isStarted || 
                !forceCheck && lastCheckPurchasesTime > 0 && Time.realtimeSinceStartup - lastCheckPurchasesTime < CheckPurchasesMinInterval)
            {
                return;
            }
            // Time and player id are stored before the store query so repeated triggers during the
            // consume are throttled too.
            lastCheckPurchasesTime = Time.realtimeSinceStartup;
            lastCheckPurchasesPlayerId = Player.Id;

            var playerId = this.Player.Id;

            var coinPackRecords = this.Tables.GetRecords<CoinPackRecord.Info>();
            if (coinPackRecords != null && coinPackRecords.Any())
            {
                // Keyed by the store's item id so the billing controller can map owned products
                // back to coin packs; two packs sharing a StoreItemId would make Add throw. Packs
                // without a purchase record are left out.
                var items = new Dictionary<string, CoinPackRecord.Info>();
                foreach (var record in coinPackRecords)
                {
                    var purchaseRecord = this.Tables.GetRecord<PurchaseRecord.Info>(record.PurchaseId);
                    if (purchaseRecord != null)
                    {
                        items.Add(purchaseRecord.StoreItemId, record);
                    }
                }

                if (items.Count > 0)
                {
                    // consume and buy
                    this.billingController.ConsumePurchasedProducts<CoinPackRecord.Info>(items, true, "Coin Store", playerId, CompleteCoinsBuy, null, null);
                }
            }
		}

        /// <summary>
        /// Time.timeScale is 0 while the social service reports focus and 1 otherwise.
        /// </summary>
        private void OnSocialServiceFocuseChanged(bool hasFocuse)
        {
            Time.timeScale = hasFocuse ? 0 : 1;
        }

        /// <summary>
        /// Resolves the key through the tables, so the race must be present in Tables to be shown.
        /// </summary>
        private bool ShowRace(ISportEventKey eventKey)
        {
            if (eventKey == null || !eventKey.IsValid || Tables == null)
            {
                return false;
            }
            return ShowRace(Tables.GetRecord<IRaceInfo>(eventKey));
        }

        /// <summary>
        /// Races with no odds are refused. Otherwise the game is hidden with its lobby objects
        /// restored, and the betting view opens for the race with the active game's bet type.
        /// </summary>
        private bool ShowRace(IRaceInfo raceInfo)
        {
            if (raceBettingView == null)
            {
                return false;
            }

            if (raceInfo == null || raceInfo.RaceStatus == RaceStatus.NoOdds)
            {
                return false;
            }

            if (activeGame != null)
            {
                isGameShown = false;
                activeGame.Hide();

                foreach (var mapping in gamesMap)
                {
                    if (mapping.Game == activeGame)
                    {
                        foreach (var o in mapping.ObjectsToHide)
                        {
                            GameObjectHelper.SetActive(o, true);
                        }

                        foreach (var o in mapping.ObjectsToShow)
                        {
                            GameObjectHelper.SetActive(o, false);
                        }
                        break;
                    }
                }
            }

            // -1 means no bingo pick. For a bingo game the pick is the race's 1-based position
            // across cards taken 9 per card, e.g. card Id 2 with the race at index 3 gives (2 - 1)
            // * 9 + 3 + 1 = 13.
            long bingoPick = -1;
            if (activeGame != null && activeGame.BetType == BetType.Bingo)
            {
                var bingoCard = Tables.GetRecords<BingoCardRecord.Info>().FirstOrDefault(r => r.SportEventKeys != null && r.SportEventKeys.Contains(raceInfo.EventKey));
                if (bingoCard != null)
                {
                    bingoPick = (bingoCard.Id - 1) * 9 + bingoCard.SportEventKeys.ToList().IndexOf(raceInfo.EventKey) + 1;
                }
            }
            raceBettingView.Show(raceInfo, activeGame != null ? activeGame.BetType : BetType.Undefined, bingoPick);

            return true;
        }

        private void RemoveDeepLink()
        {
            // Only clears the stored payload when notifications are set up and a payload exists.
            if (NotificationManagerBase.IsNotificationsInitialized && !string.IsNullOrEmpty(NotificationManagerBase.DeepLinkPayload))
            {
                NotificationManagerBase.RemoveDeepLink();
            }
        }

        /// <summary>
        /// Reads the pending link first, then returns false without touching it while the active
        /// game is missing or not initialised, so OnGameInitialized can try again later.
        /// </summary>
        private bool TryUseDeepLink()
        {
            ISportEventKey eventKey;
            BetType bType;

            NotificationManagerBase.GetDeepLinkRaceInfo(out eventKey, out bType);

            // wait for Game initialized
            if (activeGame == null || !activeGame.IsInitialized)
            {
                return false;
            }

            if (TryOpenRace(eventKey, bType))
            {
                wasLaunchedViaDeepLink = true;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Expects activeGame to be non-null, as TryUseDeepLink ensures. A missing bet type falls
        /// back to Lobby. A race under another game's bet type reloads the scene with that bet type
        /// and keeps the link; in every other failing case the link is removed.
        /// </summary>
        private bool TryOpenRace(ISportEventKey eventKey, BetType bType)
        {
            if (bType == BetType.Undefined)
            {
                // by default
                bType = BetType.Lobby;
            }

            if (eventKey != null && eventKey.IsValid && bType != BetType.Undefined)
            {
                // find required game
                IGame game = gamesMap.Where(m => m.BetType == bType && m.Game != null).Select(map => map.Game).FirstOrDefault();
                if (game == null)
                {
                    RemoveDeepLink();

                    Debug.LogWarningFormat("Lobby failed to open deep link with raceId='{0}' due to failed to get game of '{1}' type", eventKey, bType);
                    return false;
                }

                // reload level if toggled from other game
                if (game != activeGame && activeGame != null && activeGame.BetType != bType)
                {
                    betType = bType;
                    ReloadScene();
                    return false;
                }
                
                if (activeGame.IsRaceEnabled(eventKey))
                {
                    RemoveDeepLink();

                    Debug.LogFormat("Lobby opens deep link with raceId='{0}'", eventKey);
                    // Showing is deferred to a coroutine that re-checks readiness before opening
                    // the race.
                    StartCoroutine(DelayedShowRace(eventKey));

                    return true;
                }
                else
                {
                    Debug.LogWarningFormat("Lobby failed to open deep link with raceId='{0}' due to race is unavailable", eventKey);
                }
                
            }

            RemoveDeepLink();

            return false;
        }
        
        /// <summary>
        /// Polls once per frame until the active game is initialised, then shows the race only if
        /// it is still enabled.
        /// </summary>
        private IEnumerator DelayedShowRace(ISportEventKey eventKey)
        {
            if (activeGame != null && eventKey != null)
            {
                while (!activeGame.IsInitialized)
                {
                    yield return null;
                }

                if (activeGame.IsRaceEnabled(eventKey))
                {
                    ShowRace(eventKey);
                }
            }
        }


        /// <summary>
        /// A bet placed moments ago delays the game refresh, e.g. closed 400 ms after CreateTime
        /// gives (1200 - 400) / 1000 = 0.8 s; no bet, an inactive lobby or an older bet refreshes
        /// at once.
        /// </summary>
        private void OnRaceBettingViewClosed(BetRequestData betRequest)
        {
            var updateDelay = 0f;
            if (betRequest != null && this.gameObject.activeInHierarchy)
            {
                if ((DateTime.UtcNow - betRequest.CreateTime).TotalMilliseconds < BetPlacedRacesUpdateDelay)
                {
                    updateDelay = (float)((BetPlacedRacesUpdateDelay - (DateTime.UtcNow - betRequest.CreateTime).TotalMilliseconds) / 1000);
                }
            }

            ShowGame(updateDelay);
        }

        /// <summary>
        /// The reverse of the hiding in ShowRace: the betting view closes, the game is shown, its
        /// ObjectsToHide are deactivated and its ObjectsToShow activated.
        /// </summary>
        private void ShowGame(float updateDelay)
        {
            if (raceBettingView != null)
            {
                raceBettingView.Hide();
            }

            if (activeGame != null)
            {
                isGameShown = true;
                activeGame.Show(updateDelay);

                foreach (var mapping in gamesMap)
                {
                    if (mapping.Game == activeGame)
                    {
                        foreach (var o in mapping.ObjectsToHide)
                        {
                            GameObjectHelper.SetActive(o, false);
                        }

                        foreach (var o in mapping.ObjectsToShow)
                        {
                            GameObjectHelper.SetActive(o, true);
                        }
                        break;
                    }
                }
            }

            UpdateWindows();
        }

        /// <summary>
        /// Windows are shown for the static betType only when no deep link opened a race, this
        /// object is active itself and any active game is initialised; otherwise they are turned
        /// off.
        /// </summary>
        private void UpdateWindows()
        {
            if (windowsManager == null)
            {
                return;
            }

            if (!wasLaunchedViaDeepLink && gameObject.activeSelf && (activeGame == null || activeGame.IsInitialized))
            {
                windowsManager.Activate(betType);
            }
            else
            {
                windowsManager.Deactivate();
            }
        }

        /// <summary>
        /// The scene is reloaded with the Lobby bet type so every view restarts with the new client
        /// binding.
        /// </summary>
        private void OnBindClient()
        {
            // reload scene for correct user session switch
            betType = BetType.Lobby;
            ReloadScene();
        }

        /// <summary>
        /// Reloads the active scene by name through the scene loader; returns false when no loader
        /// is assigned.
        /// </summary>
        private bool ReloadScene()
        {
            return sceneLoader != null ? sceneLoader.LoadLevel(SceneManager.GetActiveScene().name) : false;
        }

        /// <summary>
        /// Hides the betting view and lets the active game reset itself; without an active game
        /// only a warning is logged and onFinish is not called.
        /// </summary>
        public void ResetView(Action onFinish)
        {
            if (raceBettingView != null)
            {
                raceBettingView.Hide();
            }

            if (activeGame != null)
            {
                activeGame.ShowAndResetView(onFinish);
            }
            else
            {
                Debug.LogWarning(@"Lobby failed to reset view due to active game is null");
            }
        }

        #endregion

        #region Subtypes

        /// <summary>
        /// One Inspector entry per selectable game. Its ObjectsToShow are active only while its
        /// game is on screen, and its ObjectsToHide only while it is not.
        /// </summary>
        [Serializable]
        private class BetTypeGameMapping
        {
            #region Fields

            [SerializeField]
            private Game game;
            [SerializeField]
            private EventButton button;
            [SerializeField]
            private BetType betType = BetType.Undefined;
            [SerializeField]
            private List<GameObject> objectsToShow = new List<GameObject>();
            [SerializeField]
            private List<GameObject> objectsToHide = new List<GameObject>();

            #endregion

            #region .ctor

            public BetTypeGameMapping()
            {

            }

            #endregion

            #region Properties

            public Game Game
            {
                get
                {
                    return game;
                }
            }

            public EventButton Button
            {
                get
                {
                    return button;
                }
            }

            public BetType BetType
            {
                get
                {
                    return betType;
                }
            }

            public IEnumerable<GameObject> ObjectsToShow
            {
                get
                {
                    return objectsToShow;
                }
            }

            public IEnumerable<GameObject> ObjectsToHide
            {
                get
                {
                    return objectsToHide;
                }
            }

            #endregion
        }

        #endregion
    }
}
