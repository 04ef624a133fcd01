/*
 * Displays one race as a pooled list row. Show stores the race, or defers to Start when the view
 * is not yet initialized, and then UpdateView rebuilds the row: the name, flag, icon (downloaded,
 * with key checks against stale results), coloration, weather and ground. UpdateView then derives
 * a ViewState from the player's lobby bets, and UpdateRaceState switches the status overlays and
 * the countdown. Jackpot and race-of-the-day sub-views are borrowed from static pools that every
 * instance shares, and they are returned when the race no longer needs them. Coroutines schedule
 * the highlight, the about-to-start labels and a re-show at start time, and each UpdateView first
 * stops the ones left over from the last update. Clipping hides the content and defers updates
 * until the row is unclipped again.
 */
using UnityEngine;
using UnityLibrary.Tables;
using Object = UnityEngine.Object;
using UnityLibrary.Network;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityLibrary.Helpers.NGUI;
using System.Linq;
using BelnoRix.Tutorial;

namespace BelnoRix.Gui
{
    public class RaceView2 : strange.extensions.mediation.impl.View
    {
        /// <summary>
        /// The state is recomputed by CurrentViewState on each update and passed to the sub-views.
        /// Undefined is also the value after Hide, and the value when there is no race or no
        /// tables.
        /// </summary>
        public enum ViewState
        {
            Undefined = -1,
            NoOdds,
            CanBet,
            InPlayRndBet,
            EstWin,
            Won,
            Lost,
            HorseCancelled,
            RaceCancelled
        }

        /// <summary>
        /// Tracks one popup from the InfoPopupView singleton. Show opens the popup empty at once,
        /// anchored to the target, and then dispatches the loading signal; the reply either fills
        /// the popup or closes it.
        /// </summary>
        public class RaceInfoPopup
        {
            private const int INVALID_INFO_ID = -1;

            /// <summary>
            /// Holds the id returned by InfoPopupView.Show. Hide resets it, so a success reply that
            /// arrives after Hide is ignored. The callbacks read this field when the reply arrives,
            /// not the id that was current when the request was sent.
            /// </summary>
            private int showInfoId = INVALID_INFO_ID;

            public void Show(
                ISportEventKey eventKey,
                Transform target,
                strange.extensions.signal.impl.Signal<ISportEventKey, Action<string>, Action<IHttpError>> loadRaceInfoSignal)
            {
                // A null key or a null signal does nothing and logs nothing.
                if (eventKey != null && loadRaceInfoSignal != null)
                {
                    if (MonoBehaviourSingletone<InfoPopupView>.Initialized)
                    {
                        // The popup opens with empty text so that it is visible while the info
                        // loads; a null target passes a null anchor.
                        showInfoId = MonoBehaviourSingletone<InfoPopupView>.Instance.Show(string.Empty, target != null ? target.transform : null);

                        loadRaceInfoSignal.Dispatch(
                            eventKey,
                            (text) =>
                            {
                                if (showInfoId != INVALID_INFO_ID && MonoBehaviourSingletone<InfoPopupView>.Initialized)
                                {
                                    // A null or empty reply closes the popup instead of leaving it
                                    // blank.
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        MonoBehaviourSingletone<InfoPopupView>.Instance.UpdateFor(showInfoId, text, target != null ? target.transform : null);
                                    }
                                    else
                                    {
                                        MonoBehaviourSingletone<InfoPopupView>.Instance.HideFor(showInfoId);
                                    }
                                }
                            },
                            (e) =>
                            {
                                // On a load error, the popup for the id held at that moment is
                                // closed.
                                MonoBehaviourSingletone<InfoPopupView>.Instance.HideFor(showInfoId);
                            });
                    }
                    else
                    {
                        Debug.LogWarning("RaceView failed to show InfoPopupView due to it is not initialized");
                    }
                }
            }

            public void Hide()
            {
                // The id is reset below even when the singleton is gone, so later replies are
                // dropped.
                if (showInfoId != INVALID_INFO_ID && MonoBehaviourSingletone<InfoPopupView>.Initialized)
                {
                    MonoBehaviourSingletone<InfoPopupView>.Instance.HideFor(showInfoId);
                }

                showInfoId = INVALID_INFO_ID;
            }
        }

        /// <summary>
        /// Supplies the racecourse context table and the bet records that CurrentViewState reads.
        /// </summary>
        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }

        [Inject]
        public Constants Constants { get; set; }

        [Inject]
        public IMiscData MiscData { get; set; }

        [Inject]
        public IPlayer Player { get; set; }

        /// <summary>
        /// Handed to RaceInfoPopup.Show to request the text for the info popup.
        /// </summary>
        [Inject]
        public LoadRaceInfoSignal LoadRaceInfoSignal { get; set; }

        [Inject]
        public RacecourseContextsManager RacecourseContextsManager { get; set; }

        [Inject]
        public IAssetBundlesPreloader AssetBundlesPreloader { get; set; }

        /// <summary>
        /// Raised by OnClick with the current race, unless the jackpot level lock applies.
        /// </summary>
        public event Action<IRaceInfo> Clicked;

        /// <summary>
        /// These pools are static, so every row shares them, keyed by the prefab's instance id.
        /// OnDestroy on any row clears the pool for its prefab ids.
        /// </summary>
        private static ViewPool<RaceOfTheDayView, RaceView2> raceOfTheDayViewPool = new ViewPool<RaceOfTheDayView, RaceView2>();
        private static ViewPool<JackpotEventView, RaceView2> jackpotEventViewPool = new ViewPool<JackpotEventView, RaceView2>();

        //Cell 1
        [Space(5), Header("Cell 1")]
        [SerializeField]
        private string aboutToStartText = "About to start";
        [SerializeField]
        private string startedText = "Started";
        /// <summary>
        /// Shown after the about-to-start period when the player's bets still await a result
        /// (EstWin).
        /// </summary>
        [SerializeField]
        private string awaitingResultText = "Race pending";
        /// <summary>
        /// ShowTimeout and HideTimeout keep at most one of these three backgrounds active: the one
        /// passed as their argument. Passing null deactivates all three.
        /// </summary>
        [SerializeField]
        private GameObject aboutToStartBack;
        [SerializeField]
        private GameObject startedBack;
        [SerializeField]
        private GameObject awaitingResultBack;
        [SerializeField]
        private TimeoutView timeoutView;
        [SerializeField]
        private GameObject raceCancelledView;
        [SerializeField]
        private GameObject raceFinishedView;
        [SerializeField]
        private GameObject raceLiveView;
        [SerializeField]
        private GameObject inPlayRndBetView;
        [SerializeField]
        private UILabel timeLabel;

        //Cell 2
        [Space(5), Header("Cell 2")]
        [SerializeField]
        private FlagView flagView;
        [SerializeField]
        private UILabel racecourseNameLabel;
        [SerializeField]
        private UISprite racecourseTitleSprite;
        [SerializeField]
        private UITexture racecourseIcon;

        //Cell 3
        [Space(5), Header("Cell 3")]
        [SerializeField]
        private UILabel favouriteNameLabel;

        //Cell 4
        [Space(5), Header("Cell 4")]
        [SerializeField]
        private RaceBetsStatusView raceBetsStatusView;

        [Space(20), SerializeField]
        private GameObject content;
        [SerializeField]
        private GameObject specialRace;
        /// <summary>
        /// Awake clamps the two angles so that 0 &lt;= minStarAngle &lt;= maxStarAngle.
        /// </summary>
        [SerializeField]
        private float minStarAngle;
        [SerializeField]
        private float maxStarAngle = 30.0f;
        /// <summary>
        /// A threshold in seconds, compared against the seconds left until the start. With 900, a
        /// race under 900 s away is highlighted at once. A race 900–1800 s away gets the highlight
        /// and the re-show scheduled, and beyond 1800 s only a countdown is shown.
        /// </summary>
        [SerializeField]
        private int highlightTime = 900;
        [SerializeField]
        private GameObject highlight;
        [SerializeField]
        private WeatherView weatherView;
        [SerializeField]
        private GroundView groundView;
        /// <summary>
        /// Added to the time label's starting y once the start time has passed or the race is
        /// started, live or finished.
        /// </summary>
        [SerializeField]
        private float timeLabelShift;
        [SerializeField]
        private GameObject loadingIndicator;
        [SerializeField]
        private JackpotEventView jackpotEventViewPrefab;
        [SerializeField]
        private GameObject popularMark;
        [SerializeField]
        private GameObject newMark;
        /// <summary>
        /// While this stays Undefined, Awake skips the newMark check and the date parsing, and
        /// UpdateView shows newMark only for races of this type.
        /// </summary>
        [SerializeField]
        private SportEventType newMarkEventType = SportEventType.Undefined;
        [SerializeField]
        private string hideNewMarkDate = "30/12/2000";
        /// <summary>
        /// Static, so it is shared by all rows. It is parsed once, by the first Awake that finds it
        /// still at MaxValue, so a date serialized on a later instance is ignored. MaxValue means
        /// the mark is never hidden by time.
        /// </summary>
        private static DateTime hideNewMarkDateTime = DateTime.MaxValue;
        [SerializeField]
        private EventButton infoButton;
        [SerializeField]
        private UIWidget widget;
        [SerializeField]
        private EventButton button;
        [SerializeField]
        private BoxCollider2D cachedCollider;
        /// <summary>
        /// Maps an event type to its coloration view. ShowColoration shows the first match and
        /// hides the views of every other entry.
        /// </summary>
        [SerializeField]
        private List<ColorationViewMapping> colorationViewList = new List<ColorationViewMapping>();
        [SerializeField]
        private RaceOfTheDayView raceOfTheDayViewPrefab;

        [SerializeField]
        private UnityEngine.Transform targetHint;

        public UnityEngine.Transform TargetHint
        {
            get { return targetHint; }
        }

        /// <summary>
        /// The result of CurrentViewState from the last UpdateView. OnClick reads it, and Hide
        /// resets it to Undefined.
        /// </summary>
        private ViewState viewState = ViewState.Undefined;
        private RaceOfTheDayView raceOfTheDayView;
        private JackpotEventView jackpotEventView;
        /// <summary>
        /// Captured in Awake as the pool keys for the borrowed sub-views.
        /// </summary>
        private int raceOfTheDayViewPrefabInstanceId;
        private int jackpotEventViewPrefabInstanceId;

        //defaults
        private string defaultRacecourseName;
        private string defaultCompetitorName;

        //local resources
        private IRaceInfo raceInfo;
        private bool initialized;
        /// <summary>
        /// Set when Show is called before Start, so that Start performs the deferred UpdateView.
        /// </summary>
        private bool showOnStart;
        private float defaultTimeLabelPos;
        private Texture defaultRacecourseIcon;
        private bool clipped;
        /// <summary>
        /// False means the displayed content is stale. Show and clipping clear it, and UpdateView
        /// sets it once it gets past the clip check.
        /// </summary>
        private bool isUpdated;
        private RaceInfoPopup raceInfoPopup = new RaceInfoPopup();
        /// <summary>
        /// Fetched lazily from Tables on the first update that has a race.
        /// </summary>
        private RacecourseContextTable racecourseContextTable;
        private Transform m_transform;

        private Transform contentTransform;

        public new Transform Transform
        {
            get
            {
                if (m_transform == null)
                {
                    m_transform = base.transform;
                }
                return base.transform;
            }
        }

        /// <summary>
        /// Setting this to true while a race row is visible stops its coroutines, marks the row
        /// stale and deactivates the content. Setting it to false reactivates the content and runs
        /// UpdateView if the row is stale, initialized and has a race. For example, a row scrolled
        /// out and back in is refreshed once on return.
        /// </summary>
        public bool IsClipped
        {
            get { return clipped; }
            set
            {
                // Repeated sets with the same value return early, so they neither stop nor restart
                // the coroutines.
                if (clipped == value)
                {
                    return;
                }

                clipped = value;

                if (content != null)
                {
                    if (clipped && gameObject.activeSelf && content.activeSelf && raceInfo != null)
                    {
                        StopAllCoroutines();
                        isUpdated = false;
                    }
                    content.SetActive(!clipped);
                }

                if (!clipped && !isUpdated && initialized && raceInfo != null)
                {
                    UpdateView();
                }
            }
        }

        public Vector2 BoundsSize
        {
            // Returns zero when no widget is assigned.
            get { return widget == null ? (Vector2)Vector3.zero : widget.localSize; }
        }

        /// <summary>
        /// Validates the serialized references, subscribes the click handlers and captures the
        /// defaults. Check returns its condition, so the wiring inside each if happens only when
        /// the reference is present.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            this.Check("Collider2D Component", cachedCollider != null, LogType.Error);
            this.Check("UIWidget Component", widget != null, LogType.Error);
            if (this.Check("button", button != null, LogType.Error))
            {
                button.Clicked += OnClick;
            }

            this.Check("timeoutView", timeoutView != null, LogType.Error);
            this.Check("raceCancelledView", raceCancelledView != null, LogType.Error);
            this.Check("raceFinishedView", raceFinishedView != null, LogType.Error);
            this.Check("raceLiveView", raceLiveView != null, LogType.Error);
            this.Check("inPlayRndBetView", inPlayRndBetView != null, LogType.Error);
            this.Check("popularMark", popularMark != null, LogType.Error);
            if (newMarkEventType != SportEventType.Undefined && this.Check("newMark", newMark != null, LogType.Error))
            {
                // DateTime.ParseExact throws FormatException when the string does not match the
                // dd/MM/yyyy pattern.
                if (hideNewMarkDateTime == DateTime.MaxValue && this.Check("hideNewMarkDate", !string.IsNullOrEmpty(hideNewMarkDate), LogType.Error))
                {
                    hideNewMarkDateTime = DateTime.ParseExact(
                            hideNewMarkDate,
                            "dd/MM/yyyy",
                            CultureInfo.InvariantCulture);
                }
            }

            if (racecourseIcon != null)
            {
                // The icon assigned in the scene becomes the fallback for failed or missing
                // downloads.
                defaultRacecourseIcon = racecourseIcon.mainTexture;
            }

            if (this.Check("timeLabel", timeLabel != null, LogType.Error))
            {
                // The baseline y that UpdateView shifts from and restores to.
                defaultTimeLabelPos = timeLabel.transform.localPosition.y;
            }

            this.Check("flagView", flagView != null, LogType.Error);
            this.Check("racecourseNameLabel", racecourseNameLabel != null, LogType.Error);
            this.Check("raceBetsStatusView", raceBetsStatusView != null, LogType.Error);
            this.Check("highlight", highlight != null, LogType.Error);
            if (this.Check("jackpotEventViewPrefab", jackpotEventViewPrefab != null, LogType.Error))
            {
                jackpotEventViewPrefabInstanceId = jackpotEventViewPrefab.GetInstanceID();
            }
            if (this.Check("raceOfTheDayViewPrefab", raceOfTheDayViewPrefab != null, LogType.Error))
            {
                raceOfTheDayViewPrefabInstanceId = raceOfTheDayViewPrefab.GetInstanceID();
            }

            defaultCompetitorName = favouriteNameLabel != null ? favouriteNameLabel.text : string.Empty;
            defaultRacecourseName = racecourseNameLabel != null ? racecourseNameLabel.text : string.Empty;


            // For example, min -5 and max 3 become 0 and 3, while min 40 and max 30 become 40 and
            // 40.
            minStarAngle = Mathf.Max(0.0f, minStarAngle);
            maxStarAngle = Mathf.Max(minStarAngle, maxStarAngle);

            if (this.Check("content", content != null, LogType.Error))
            {
                // Forced active so that the clipping setter starts from a known state.
                content.SetActive(true);
                contentTransform = content.transform;
            }

            if (this.Check("infoButton", infoButton != null, LogType.Error))
            {
                infoButton.Clicked += OnInfoButtonClicked;
                // Kept hidden until UpdateView finds that the race has info.
                GameObjectHelper.SetActive(infoButton, false);
            }
        }

        /// <summary>
        /// Only in debug mode: refreshes the preload markers in the name label when the preloaded
        /// list changes, skipping hidden or empty rows.
        /// </summary>
        private void PreloadedRaceListChanged()
        {
            if (!DebugManager.IsDebugMode || !initialized || raceInfo == null || !gameObject.activeInHierarchy)
            {
                return;
            }

            UpdateView();
        }

        /// <summary>
        /// Removes the handlers added in Awake and Start, then empties the shared pools for this
        /// row's prefab ids.
        /// </summary>
        protected override void OnDestroy()
        {
            if (infoButton != null)
            {
                infoButton.Clicked -= OnInfoButtonClicked;
            }

            if (button != null)
            {
                button.Clicked -= OnClick;
            }

            if (AssetBundlesPreloader != null)
            {
                AssetBundlesPreloader.PreloadedRaceListChanged -= PreloadedRaceListChanged;
            }

            raceOfTheDayViewPool.ClearPool(raceOfTheDayViewPrefabInstanceId);
            jackpotEventViewPool.ClearPool(jackpotEventViewPrefabInstanceId);

            base.OnDestroy();
        }

        /// <summary>
        /// Runs after Awake. It checks the injected services, subscribes to preload changes and
        /// marks the row initialized, then performs any Show that arrived earlier.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            this.Check("Constants", Constants != null, LogType.Error);
            this.Check("DateTimeProvider", DateTimeProvider != null, LogType.Error);
            this.Check("Tables", Tables != null, LogType.Error);

            if (this.Check("AssetBundlesPreloader", AssetBundlesPreloader != null, LogType.Error))
            {
                AssetBundlesPreloader.PreloadedRaceListChanged += PreloadedRaceListChanged;
            }

            initialized = true;

            if (showOnStart)
            {
                UpdateView();
                showOnStart = false;

                // Resets the collider a frame later, without the tutorial doubling.
                StartCoroutine(DelayedUpdateCollider());
            }
        }

        /// <summary>
        /// Activates the GameObject first, because StartCoroutine in UpdateView requires an active
        /// object. Before Start, it only records the race and sets showOnStart.
        /// </summary>
        public void Show(IRaceInfo raceInfo)
        {
            gameObject.SetActive(true);

            this.raceInfo = raceInfo;
            isUpdated = false;

            if (!initialized)
            {
                showOnStart = true;
                return;
            }

            UpdateView();
        }

        /// <summary>
        /// Stops the coroutines before deactivating, so no delayed show or re-show fires later. It
        /// then drops the race and closes the popup.
        /// </summary>
        public void Hide()
        {
            StopAllCoroutines();

            if (highlight != null)
            {
                highlight.SetActive(false);
            }

            gameObject.SetActive(false);

            raceInfo = null;
            viewState = ViewState.Undefined;

            raceInfoPopup.Hide();
        }

        /// <summary>
        /// Builds the icon URL from AssetBundlesUrl, preferring the racecourse scene's icon path
        /// over the country default. It returns null when the icon widget or an argument is
        /// missing, or when no path is found.
        /// </summary>
        public string RequiredUrl(Constants constants, RacecourseContextsManager racecourseContextsManager, IRaceInfo raceInfo)
        {
            if (racecourseIcon == null || constants == null || racecourseContextsManager == null)
            {
                return null;
            }

            RacecourseContextsManager.RacecourseSceneInfo racecourseSceneInfo = racecourseContextsManager != null
                ? racecourseContextsManager.GetRacecourseSceneInfo(raceInfo)
                : null;

            if (racecourseSceneInfo != null)
            {
                return constants.AssetBundlesUrl + racecourseSceneInfo.IconPath;
            }
            else
            {
                string defaultIconPath = racecourseContextsManager.GetDefaultRacecourseIconPath(raceInfo.CountryId);
                if (!string.IsNullOrEmpty(defaultIconPath))
                {
                    return constants.AssetBundlesUrl + defaultIconPath;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// viewState must be computed before UpdateRaceState and the sub-views, because all of them
        /// read it.
        /// </summary>
        private void UpdateView()
        {
            // Cancels the highlight, re-show, about-to-start and texture coroutines from the
            // previous update, so the rescheduling below does not stack up.
            StopAllCoroutines();

            // Returns with isUpdated still false, so unclipping triggers the update later.
            if (IsClipped)
            {
                return;
            }

            isUpdated = true;

            if (raceInfo.EventKey != raceInfo.EventKey) //OLD_API
            {
                SetRacecourseTexture(defaultRacecourseIcon);
            }

            if (highlight != null)
            {
                highlight.SetActive(false);
            }

            if (cachedCollider != null && widget != null)
            {
                // While the tutorial is running, the collider is twice the widget's width.
                cachedCollider.size = new Vector2(SimpleTutorialController.isStarted ? widget.width * 2 : widget.width, widget.height);
            }

            if (cachedCollider != null)
            {
                // Races without odds don't take clicks.
                cachedCollider.enabled = raceInfo != null && raceInfo.RaceStatus != RaceStatus.NoOdds;
            }

            if (flagView != null)
            {
                flagView.Show(raceInfo != null ? raceInfo.CountryId : "-1");
            }

            // Debug markers. "[[x]]" means the race itself is in preloading, "[x]" means only its
            // bundles are, and x is "+" or "-" for whether the bundles are preloaded. A leading
            // "*" marks a shown race. For example, a shown race with its bundles preloaded and the
            // race in preloading reads "[[+]]*Name".
            if (DebugManager.IsDebugMode && AssetBundlesPreloader != null && AssetBundlesPreloader.IsPreloadingEnabled)
            {
                bool assetBundlesPreloaded = AssetBundlesPreloader.AreRaceAssetBundlesPreloaded(raceInfo);

                if (AssetBundlesPreloader.ContainsRaceAssetBundlesInPreloading(raceInfo))
                {
                    if (AssetBundlesPreloader.ContainsRaceInPreloading(raceInfo.Id))
                    {
                        NGUIHelper.SetLabel(racecourseNameLabel, "[[" + (assetBundlesPreloaded ? "+" : "-") + "]]"
                            + (AssetBundlesPreloader.IsRaceShown(raceInfo) ? "*" : string.Empty)
                            + (raceInfo != null ? raceInfo.Name : defaultRacecourseName));
                    }
                    else
                    {
                        NGUIHelper.SetLabel(racecourseNameLabel, "[" + (assetBundlesPreloaded ? "+" : "-") + "]"
                            + (AssetBundlesPreloader.IsRaceShown(raceInfo) ? "*" : string.Empty)
                            + (raceInfo != null ? raceInfo.Name : defaultRacecourseName));
                    }
                }
                else
                {
                    NGUIHelper.SetLabel(racecourseNameLabel, (assetBundlesPreloaded ? "+" : string.Empty)
                        + (AssetBundlesPreloader.IsRaceShown(raceInfo) ? "*" : string.Empty)
                        + (raceInfo != null ? raceInfo.Name : defaultRacecourseName));
                }
            }
            else
            {
                NGUIHelper.SetLabel(racecourseNameLabel, raceInfo != null ? raceInfo.Name : defaultRacecourseName);
            }

            if (raceInfo != null && (racecourseTitleSprite != null || racecourseIcon != null))
            {
                if (racecourseTitleSprite != null)
                {
                    // The title sprite is hidden whenever a race with an icon target is shown.
                    GameObjectHelper.SetActive(racecourseTitleSprite, false);
                }

                if (racecourseContextTable == null)
                {
                    racecourseContextTable = Tables.GetTable<RacecourseContextTable>();
                }

                string iconPath = null;
                RacecourseContextsManager.RacecourseSceneInfo racecourseSceneInfo = RacecourseContextsManager != null
                    ? RacecourseContextsManager.GetRacecourseSceneInfo(raceInfo)
                    : null;
                // A scene icon path wins; otherwise the country's default path is used.
                if (racecourseSceneInfo != null && !string.IsNullOrEmpty(racecourseSceneInfo.IconPath))
                {
                    iconPath = racecourseSceneInfo.IconPath;
                }
                else
                {
                    iconPath = RacecourseContextsManager.GetDefaultRacecourseIconPath(raceInfo.CountryId);
                }

                if (!string.IsNullOrEmpty(iconPath))
                {
                    // The key is captured so the download callback can discard a texture for a
                    // race this row no longer shows.
                    ISportEventKey key = raceInfo.EventKey; //OLD_API

                    GameObjectHelper.SetActive(loadingIndicator, true);

                    WWWLoader<Texture2D>.LoadFromBufferOrDownload(
                        Constants.DataUrl + iconPath,
                        new Action<Texture2D>(texture =>
                        {
                            // The texture is applied only if the row is still active and still
                            // shows the same event, and it is checked again at the end of the
                            // frame.
                            if (gameObject.activeInHierarchy && key == raceInfo.EventKey) //OLD_API
                            {
                                StartCoroutine(DelayedSetRacecourseTexture(texture, raceInfo.EventKey)); //OLD_API
                            }
                        }));
                }
                else
                {
                    SetRacecourseTexture(defaultRacecourseIcon);
                }
            }
            else
            {
                SetRacecourseTexture(defaultRacecourseIcon);
            }

            ShowColoration(raceInfo);

            NGUIHelper.SetLabel(favouriteNameLabel,
                raceInfo != null && !string.IsNullOrEmpty(raceInfo.FavoriteCompName) ? raceInfo.FavoriteCompName : defaultCompetitorName);

            if (weatherView != null)
            {
                int weatherId = raceInfo != null ? raceInfo.WeatherId : -1;
                weatherView.Show(weatherId);
            }

            if (groundView != null)
            {
                int groundTypeId = raceInfo != null ? raceInfo.GroundTypeId : -1;
                groundView.Show(groundTypeId);
            }

            // Defaults to 1; it becomes the race-of-the-day multiplier or the first bet's
            // multiplier.
            int winMultiplier;
            viewState = CurrentViewState(out winMultiplier);

            UpdateRaceState();

            bool jackpotEvent = raceInfo != null && raceInfo.JackpotInfo != null;
            // The jackpot view replaces the bet status view. The name label is hidden only for a
            // Won jackpot with a positive payoff.
            if (jackpotEvent)
            {
                if (jackpotEventView == null)
                {
                    // Borrowed once and kept across updates, parented under the content, or under
                    // the row when there is no content.
                    jackpotEventView = jackpotEventViewPool.MallocView(
                        jackpotEventViewPrefab, this, contentTransform != null ? contentTransform : Transform);
                }

                jackpotEventView.Show(raceInfo, viewState);

                if (raceBetsStatusView != null)
                {
                    raceBetsStatusView.Hide();
                }

                GameObjectHelper.SetActive(racecourseNameLabel, viewState != ViewState.Won || raceInfo.JackpotInfo.Payoff <= 0);
            }
            else
            {
                if (jackpotEventView != null)
                {
                    jackpotEventView.Hide();

                    // Returned to the shared pool under the prefab id so that other rows can reuse
                    // it.
                    jackpotEventViewPool.FreeView(jackpotEventViewPrefabInstanceId, jackpotEventView);
                    jackpotEventView = null;
                }

                if (raceBetsStatusView != null)
                {
                    raceBetsStatusView.Show(raceInfo, BetType.Lobby, viewState);
                }

                GameObjectHelper.SetActive(racecourseNameLabel, true);
            }

            // Race of the day appears only for highlighted, non-jackpot races that are not
            // cancelled. It receives the bet status's bet label and the win multiplier.
            if (!jackpotEvent && raceInfo != null && raceInfo.IsHighlighted 
                && viewState != ViewState.RaceCancelled
                && raceOfTheDayViewPrefab != null)
            {
                if (raceOfTheDayView == null)
                {
                    raceOfTheDayView = raceOfTheDayViewPool.MallocView(
                        raceOfTheDayViewPrefab, this, contentTransform != null ? contentTransform : Transform);
                }

                raceOfTheDayView.Show(
                    viewState,
                    raceBetsStatusView != null ? raceBetsStatusView.CanBetLabel : null,
                    winMultiplier);
            }
            else if (raceOfTheDayView != null)
            {
                raceOfTheDayView.Hide();

                raceOfTheDayViewPool.FreeView(raceOfTheDayViewPrefabInstanceId, raceOfTheDayView);
                raceOfTheDayView = null;
            }

            // The popular mark yields to both the race-of-the-day and the jackpot display.
            GameObjectHelper.SetActive(popularMark, 
                raceInfo != null && !raceInfo.IsHighlighted && MiscData != null && MiscData.PopularRacesIds != null &&
                MiscData.PopularRacesIds.Contains(raceInfo.EventKey) && !jackpotEvent);

            // Uses the injected clock when there is one, otherwise the system's UTC time.
            GameObjectHelper.SetActive(newMark,
                raceInfo != null && raceInfo.SportEventType == newMarkEventType && (DateTimeProvider != null ? DateTimeProvider.UtcNow : DateTime.UtcNow) < hideNewMarkDateTime
                && !jackpotEvent);

            GameObjectHelper.SetActive(infoButton, raceInfo != null && raceInfo.HasInfo);

            if (raceInfo != null && DateTimeProvider != null && raceInfo.RaceStatus != RaceStatus.Cancelled)
            {
                // The seconds until the start; negative once it has passed. For example, a start
                // at 10:30:00 with now at 10:10:00 gives 1200. With highlightTime 900, that is
                // above 900 and below 1800, so the highlight is scheduled in 300 s.
                double before = (raceInfo.StartTime - DateTimeProvider.UtcNow).TotalSeconds;

                if (raceInfo.RaceStatus == RaceStatus.Waiting
                    && before > 0.0 && before <= highlightTime * 2
                    && viewState == ViewState.CanBet || viewState == ViewState.NoOdds)
                {
                    if (before > highlightTime)
                    {
                        if (before < highlightTime * 2)
                        {
                            StartCoroutine(DelayedGameObjShow((float)(before - highlightTime), highlight));
                        }
                    }
                    else
                    {
                        GameObjectHelper.SetActive(highlight, true);
                    }
                }

                // Re-runs Show at the start time, so the row switches to its started state without
                // an outside refresh.
                if (before > 0.0 && before < (highlightTime * 2))
                {
                    StartCoroutine(DelayedOnRaceStarted((float)before));
                }

                if (timeLabel != null)
                {
                    // The label moves by timeLabelShift once the race is under way or over, and
                    // moves back otherwise, so reused rows don't keep a stale offset.
                    if (before <= 0.0f
                        || raceInfo.RaceStatus == RaceStatus.Finished
                        || raceInfo.RaceStatus == RaceStatus.Started
                        || raceInfo.RaceStatus == RaceStatus.Live)
                    {
                        timeLabel.transform.localPosition = new Vector3(
                            timeLabel.transform.localPosition.x,
                            defaultTimeLabelPos + timeLabelShift,
                            timeLabel.transform.localPosition.z);
                    }
                    else 
                    {
                        timeLabel.transform.localPosition = new Vector3(
                            timeLabel.transform.localPosition.x,
                            defaultTimeLabelPos,
                            timeLabel.transform.localPosition.z);
                    }
                }
            }
        }

        /// <summary>
        /// Waits one frame before resizing the collider to the widget's plain size.
        /// </summary>
        private System.Collections.IEnumerator DelayedUpdateCollider()
        {
            yield return null;

            if (cachedCollider != null && widget != null)
            {
                cachedCollider.size = new Vector2(widget.width, widget.height);
            }
        }

        private void OnInfoButtonClicked()
        {
            if (infoButton != null && raceInfo != null)
            {
                raceInfoPopup.Show(raceInfo.EventKey, infoButton.transform, LoadRaceInfoSignal);
            }
        }

        /// <summary>
        /// Clears the loading indicator and falls back to the default icon for a null texture.
        /// </summary>
        private void SetRacecourseTexture(Texture texture)
        {
            GameObjectHelper.SetActive(loadingIndicator, false);

            NGUIHelper.SetTexture(racecourseIcon, texture != null ? texture : defaultRacecourseIcon);
        }

        /// <summary>
        /// A null texture leaves the icon and the indicator unchanged. Otherwise it waits for the
        /// end of the frame and applies the texture only if the same event is still shown.
        /// </summary>
        private System.Collections.IEnumerator DelayedSetRacecourseTexture(Texture texture, ISportEventKey eventKey)
        {
            if (texture != null)
            {
                yield return new WaitForEndOfFrame();

                if (raceInfo != null && raceInfo.EventKey.Equals(eventKey)) //OLD_API
                {
                    SetRacecourseTexture(texture);
                }
            }
        }

        [Serializable]
        public class RacesourseIconData
        {
            [SerializeField]
            public Texture icon;
            [SerializeField]
            public string raseName = string.Empty;
        }

        [Serializable]
        private class ColorationViewMapping : UnityKeyValuePair<SportEventType, ColorationView>
        {
        }

        /// <summary>
        /// List.Find returns the first mapping for the race's event type, or null. Every other
        /// mapping's view is hidden, and the match is shown with the favourite's colour id.
        /// </summary>
        private void ShowColoration(IRaceInfo raceInfo)
        {
            ColorationView thisView = null;

            ColorationViewMapping mapping = colorationViewList.Find(p => p.Key == raceInfo.SportEventType);
            if (mapping != null)
            {
                thisView = mapping.Value;
            }

            foreach (ColorationViewMapping viewMapping in colorationViewList)
            {
                if (viewMapping.Value != thisView)
                {
                    viewMapping.Value.Hide();
                }
            }

            if (thisView != null)
            {
                thisView.Show(raceInfo.SportEventType, raceInfo.FavoriteCompColorId);
            }
        }

        /// <summary>
        /// Shows the countdown to the start, with the given background and text template. The
        /// defaults deactivate all backgrounds and give a plain countdown.
        /// </summary>
        private void ShowTimeout(DateTime raceStartTime, GameObject background = null, string timeOutTemplate = null)
        {
            GameObjectHelper.SetActive(aboutToStartBack, aboutToStartBack == background);
            GameObjectHelper.SetActive(startedBack, startedBack == background);
            GameObjectHelper.SetActive(awaitingResultBack, awaitingResultBack == background);

            if (timeoutView != null)
            {
                timeoutView.HiddenText = null;
                timeoutView.TimeOutTemplate = timeOutTemplate;
                timeoutView.Show(raceStartTime);
            }
        }

        /// <summary>
        /// Stops the countdown and passes hiddenText to the timeout view, with the same background
        /// rule as ShowTimeout.
        /// </summary>
        private void HideTimeout(GameObject background = null, string hiddenText = null)
        {
            GameObjectHelper.SetActive(aboutToStartBack, aboutToStartBack == background);
            GameObjectHelper.SetActive(startedBack, startedBack == background);
            GameObjectHelper.SetActive(awaitingResultBack, awaitingResultBack == background);

            if (timeoutView != null)
            {
                timeoutView.HiddenText = hiddenText;
                timeoutView.TimeOutTemplate = null;
                timeoutView.Hide();
            }
        }

        /// <summary>
        /// Sets the overlays and the countdown from the race status and viewState. The first
        /// matching branch wins: no odds, then started on a live-odds provider, then waiting or
        /// started, then everything else.
        /// </summary>
        private void UpdateRaceState()
        {
            if (raceInfo == null)
            {
                return;
            }

            GameObjectHelper.SetActive(raceCancelledView, raceInfo.RaceStatus == RaceStatus.Cancelled);

            // Suppressed for a Won jackpot with a payoff, which the jackpot view presents, and in
            // the in-play state, which has its own view.
            GameObjectHelper.SetActive(raceFinishedView,
                raceInfo.RaceStatus == RaceStatus.Finished
                && (viewState != ViewState.Won || raceInfo.JackpotInfo == null || raceInfo.JackpotInfo.Payoff <= 0) 
                && viewState != ViewState.InPlayRndBet);

            GameObjectHelper.SetActive(raceLiveView, raceInfo.RaceStatus == RaceStatus.Live && viewState != ViewState.InPlayRndBet);

            GameObjectHelper.SetActive(inPlayRndBetView, viewState == ViewState.InPlayRndBet);

            if (raceInfo.RaceStatus == RaceStatus.NoOdds)
            {
                ShowTimeout(raceInfo.StartTime);
            }
            else if (raceInfo.RaceStatus == RaceStatus.Started && Constants.LiveOddsProviderIds.Contains(raceInfo.EventKey.ProviderId))
            {
                HideTimeout(startedBack, startedText);
            }
            else if (raceInfo.RaceStatus == RaceStatus.Waiting || raceInfo.RaceStatus == RaceStatus.Started)
            {
                // For example, with highlightTime 900, a race 2000 s away gets a plain countdown.
                // One 1500 s away, or already past its start, gets the about-to-start coroutine.
                double diff = (raceInfo.StartTime - DateTimeProvider.UtcNow).TotalSeconds;
                if (diff > highlightTime * 2)
                {
                    ShowTimeout(raceInfo.StartTime);
                }
                else
                {
                    StartCoroutine(ShowAboutToStartLabel(raceInfo, Constants.AboutToStartDuration, viewState));
                }
            }
            else
            {
                HideTimeout();
            }
        }

        /// <summary>
        /// Counts down to the start, then shows about-to-start. For EstWin rows it switches to
        /// awaiting-result after aboutToStartDuration seconds. state is fixed when the coroutine
        /// starts and is not re-read.
        /// </summary>
        private System.Collections.IEnumerator ShowAboutToStartLabel(
            IRaceInfo raceInfo, int aboutToStartDuration, ViewState state)
        {
            if (raceInfo != null)
            {
                DateTime raceStartTime = raceInfo.StartTime;
                float delay = (float)(raceStartTime - DateTimeProvider.UtcNow).TotalSeconds;

                if (delay > 0)
                {
                    ShowTimeout(raceStartTime);
                    yield return new WaitForSeconds(delay);
                }

                // The seconds since the start, measured after any wait. With a duration of 60, an
                // EstWin row reaching this point at start+20 shows about-to-start, waits 40 s and
                // then shows awaiting-result; at start+90 it shows awaiting-result at once.
                float duration = (float)(DateTimeProvider.UtcNow - raceStartTime).TotalSeconds;

                if (state == ViewState.EstWin && duration > aboutToStartDuration)
                {
                    ShowTimeout(raceStartTime, awaitingResultBack, awaitingResultText);
                }
                else
                {
                    ShowTimeout(raceStartTime, aboutToStartBack, aboutToStartText);
                    if (state == ViewState.EstWin && duration <= (aboutToStartDuration * 2))
                    {
                        yield return new WaitForSeconds(aboutToStartDuration - duration);
                        ShowTimeout(raceStartTime, awaitingResultBack, awaitingResultText);
                    }
                }
            }
        }

        /// <summary>
        /// Activates go after delay seconds, or at once when delay is not positive. A null go does
        /// nothing.
        /// </summary>
        private System.Collections.IEnumerator DelayedGameObjShow(float delay, GameObject go)
        {
            if (go != null)
            {
                if (delay > 0)
                {
                    yield return new WaitForSeconds(delay);
                }

                go.SetActive(true);
            }
        }

        private System.Collections.IEnumerator DelayedOnRaceStarted(float delay)
        {
            yield return new WaitForSeconds(delay);

            OnRaceStarted();
        }

        /// <summary>
        /// Shows the same race again, which clears isUpdated and re-runs the whole update.
        /// </summary>
        private void OnRaceStarted()
        {
            Show(raceInfo);
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. For example, a finished race with
        /// a Lost and a Won bet yields Won, because Won is checked before Lost. A finished race
        /// with no bets falls through to Undefined.
        /// </summary>
        private ViewState CurrentViewState(out int winMultiplier)
        {
            winMultiplier = 1;

            if (raceInfo == null || Tables == null)
            {
                return ViewState.Undefined;
            }

            if (raceInfo.IsHighlighted)
            {
                winMultiplier = Constants.RaceOfDayWinMultiplier;
            }

            ViewState viewState = ViewState.Undefined;
            RaceStatus raceStatus = raceInfo.RaceStatus;

            //NOTE: getting bets only for a 'OLD' type of events
            List<BetRecord.Info> bets = Tables.GetRecords<BetRecord.Info>()
                .Where(b => b.IsPlacedOnRace(raceInfo.EventKey, BetType.Lobby))
                .ToList();

            // The first matching bet's multiplier overrides the race-of-the-day multiplier.
            if (bets != null && bets.Any())
            {
                winMultiplier = bets.First().WinMultiplier;
            }

            if (raceStatus == RaceStatus.NoOdds)
            {
                viewState = ViewState.NoOdds;
            }
            else if (raceStatus == RaceStatus.Cancelled)
            {
                viewState = ViewState.RaceCancelled;
            }
            else if (raceInfo.InPlayRndBetAllowed && !bets.Any())
            {
                viewState = ViewState.InPlayRndBet;
            }
            else if (raceStatus == RaceStatus.Waiting && !bets.Any())
            {
                viewState = ViewState.CanBet;
            }
            else if (bets.Any(bet => bet.BetStatus == BetStatus.Waiting)
                || (bets.Any(bet => bet.IsClosable) && (raceStatus == RaceStatus.Waiting || raceStatus == RaceStatus.Live || raceStatus == RaceStatus.Started)))
            {
                viewState = ViewState.EstWin;
            }
            else if (raceInfo.RaceStatus == RaceStatus.Finished && bets.Any(bet => bet.BetStatus == BetStatus.Won))
            {
                viewState = ViewState.Won;
            }
            else if (raceInfo.RaceStatus == RaceStatus.Finished && bets.Any(bet => bet.BetStatus == BetStatus.Lost))
            {
                viewState = ViewState.Lost;
            }
            else if (bets.Any(bet => bet.BetStatus == BetStatus.Cancelled))
            {
                viewState = ViewState.HorseCancelled;
            }

            return viewState;
        }

        #region Action

        /// <summary>
        /// When the row can take bets on a jackpot whose minimum level is above the player's level,
        /// the lock info is shown instead of raising Clicked.
        /// </summary>
        private void OnClick()
        {
            if (raceInfo != null)
            {
                if (viewState == ViewState.CanBet && raceInfo.JackpotInfo != null && this.Player != null && (long)this.Player.Level < raceInfo.JackpotInfo.MinLevelToBet)
                {
                    jackpotEventView.ShowLockInfo();
                }
                else
                {
                    EventSender.SendEvent(Clicked, raceInfo);
                }
            }
        }

        #endregion
    }
}
