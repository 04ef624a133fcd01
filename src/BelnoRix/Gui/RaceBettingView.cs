/*
 * Drives the betting screen for one race: a scrolling list of competitor rows, a betting slip,
 * race details (name, distance, racecourse, flag, ground, weather) and a status or countdown
 * label. Show stores the race, asks for fresh competitor data through a signal and renders at
 * once. Table change notifications, slip events and settings changes all lead into TryUpdateView,
 * which rebuilds the competitor list from the tables, reconciles the slip with bets already placed
 * and binds a reusable pool of row views. Coroutines run the timed parts: periodic competitor
 * refresh, the bets-closed window at start time, the status label, a refresh after a successful
 * bet, and the Shown event. Hide resets all per-race state so the same instance can show another
 * race, and a Show made before Start is replayed from Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Networking;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using UnityLibrary.SocialService;
using UnityLibrary.Tables;
using Random = UnityEngine.Random;
using strange.extensions.mediation.impl;
using BelnoRix.Gui;

namespace BelnoRix.Gui
{
	/// <summary>
	/// Derives from the mediation View, so the [Inject] properties below are filled by the
	/// injection framework rather than the inspector.
	/// </summary>
	public class RaceBettingView : View
	{
		[SerializeField] private BettingSlipView bettingSlipView;
		[SerializeField] private UIGrid grid;
		[SerializeField] private UIScrollView scrollView;
		[SerializeField] private CompetitorViewCommon competitorViewPrefab;
		[SerializeField] private TimeoutView timeoutView;
		[SerializeField] private UILabel nameLabel;
		[SerializeField] private FlagView flagView;
		[SerializeField] private EventButton cancelButton;
		[SerializeField] private ProgressIndicator loadingIndicator;
		[SerializeField] private UILabel distanceLadel;
		[SerializeField] private RacecourseView racecourseView;
		[SerializeField] private GroundView groundView;
		[SerializeField] private WeatherView weatherView;
		[SerializeField] private GameObject betsClosedWindow;
		[SerializeField] private PlaceBetResultView placeBetResultView;
		[SerializeField] private GoodLuckLoader goodLuckView;
		[SerializeField] private EventButton raceInfoButton;
		[SerializeField] private UIRoot uiRoot;
		[SerializeField] private GameObject objectToMoveOnHideRaceDetailes;
		[SerializeField] private UILabel runnerHeaderLabel;
		[SerializeField] private UILabel silkHeaderLabel;

		/// <summary>
		/// Seconds between competitor refreshes, counted from the event sender's last load time;
		/// zero or less turns off the periodic refresh in SetDelayedUpdateCompetitors.
		/// </summary>
		[SerializeField] private int competitorsUpdateInterval = 30;
		/// <summary>
		/// Switched on and off together with this object by SetVisible.
		/// </summary>
		[SerializeField] private List<GameObject> showObjects = new List<GameObject>();
		/// <summary>
		/// These status texts are assigned to timeoutView.TimeOutTemplate by ShowAboutToStartLabel,
		/// depending on race status.
		/// </summary>
		[SerializeField] private string aboutToStartText = "About to start";
		[SerializeField] private string inPlayText = "In-Play";
		[SerializeField] private string liveText = "Live";
		[SerializeField] private string finishedText = "Finished";
		[SerializeField] private string canceledText = "Canceled";
		[SerializeField] private string awaitingResultText = "Race pending";
		/// <summary>
		/// Added to the saved local position of objectToMoveOnHideRaceDetailes when neither ground
		/// nor weather is shown; the default moves it 250 units left.
		/// </summary>
		[SerializeField] private Vector2 moveShiftOnHideRaceDetailes = new Vector2(-250, 0);

		/// <summary>
		/// Per sport event type column header texts; Show uses the first entry whose type matches
		/// the race and leaves both headers empty when none matches.
		/// </summary>
		[Serializable]
		class HeadersMapping
		{
			[SerializeField] private SportEventType sportEventType;
			[SerializeField] private string runner;
			[SerializeField] private string silk;

			public SportEventType SportEventType
			{
				get { return sportEventType; }
			}

			public string Runner
			{
				get { return runner; }
			}

			public string Silk
			{
				get { return silk; }
			}
		}

		[SerializeField] List<HeadersMapping> headersList = new List<HeadersMapping>();

		/// <summary>
		/// Popup opened from raceInfoButton; it is given LoadRaceInfoSignal with each show call.
		/// </summary>
		private RaceView2.RaceInfoPopup raceInfoPopup = new RaceView2.RaceInfoPopup();

		/// <summary>
		/// Carries the placed bet request when Close runs after a bet made in this session, and
		/// null in every other close path.
		/// </summary>
		public event Action<BetRequestData> Closed;
		/// <summary>
		/// Raised two frames after the list first goes from empty to filled.
		/// </summary>
		public event Action Shown;
		public event Action RunnerSelected;

		private IRaceInfo raceInfo;
		/// <summary>
		/// Only used when building bingo bet requests in DispatchPlaceBetSignal.
		/// </summary>
		private long racePos;
		/// <summary>
		/// Number of rows bound by the last TryUpdateView; also read by Update to trigger the first
		/// reposition.
		/// </summary>
		private int competitorCount;

		private string defaultName;
		private string defaultDistance;

		/// <summary>
		/// Set in Start; until then Show only stores its arguments and sets showOnStart.
		/// </summary>
		private bool initialized;
		private bool showOnStart;
		private BetType betType = BetType.Undefined;
		/// <summary>
		/// Scroll panel width recorded by Reposition; Update repositions again whenever the current
		/// width differs.
		/// </summary>
		private float panelWidth;
		/// <summary>
		/// True once a bet exists for this race, either placed here or found among the player's
		/// open bets; blocks row clicks from editing the slip.
		/// </summary>
		private bool betPlaced;
		private BetRequestData betRequest;

		/// <summary>
		/// Coroutine handles are kept so each timer can be stopped on its own; null means no timer
		/// of that kind is tracked.
		/// </summary>
		private IEnumerator delayedUpdateView;
		private IEnumerator delayedUpdateCompetitors;
		private IEnumerator onRaceStarted;
		private IEnumerator delayedEmitUpdated;

		private UIPanel scrollViewPanel;
		private Camera mCam;
		/// <summary>
		/// Screen positions of the scroll panel's four world corners; UpadateClipping reads index 0
		/// as the lower and index 1 as the upper y bound.
		/// </summary>
		private Vector2[] screenCorners;

		/// <summary>
		/// Each pair holds a row view and the key of the competitor it shows, or null when the row
		/// is unused. After TryUpdateView, entry i shows competitors[i].
		/// </summary>
		private List<UnityKeyValuePair<CompetitorViewCommon, ISportEventItemKey>> competitorBetViewPool =
			new List<UnityKeyValuePair<CompetitorViewCommon, ISportEventItemKey>>();

		/// <summary>
		/// Whether the previous TryUpdateView found competitors; the scroll reset and Shown event
		/// happen only on the change from empty to filled.
		/// </summary>
		private bool wasShown;
		/// <summary>
		/// Ensures Update repositions once after competitors appear, even if the panel width did
		/// not change.
		/// </summary>
		private bool updatedCompetitors;

		/// <summary>
		/// Pixels per UI unit, Screen.height / uiRoot.activeHeight; for example 1080 / 720 gives
		/// 1.5.
		/// </summary>
		private float screenScale = 1f;

		private TableContainer.EventSender eventSender;

		private List<ICompetitorInfo> competitors = new List<ICompetitorInfo>();

		private bool isRepositionEnabled = true;

		/// <summary>
		/// Saved in Awake so TryUpdateView can restore or shift from a fixed base instead of piling
		/// up offsets.
		/// </summary>
		private Vector3 defaultObjectToMoveOnHideRaceDetailesPos = Vector3.zero; 
		/// <summary>
		/// Horizontal anchor offsets applied to every row against the scroll view, so rows stretch
		/// with its width.
		/// </summary>
		private int itemLeftAnchorAbsolute = 33;
		private int itemRightAnchorAbsolute = -15;

		[Inject] public IHPTablesManager Tables { get; set; }
		[Inject] public PlaceBetSignal PlaceBetSignal { get; set; }
		[Inject] public PlaceBingoBetSignal PlaceBingoBetSignal { get; set; }
		[Inject] public PlaceAWBetSignal PlaceAWBetSignal { get; set; }
		[Inject] public GameSettings GameSettings { get; set; }
		[Inject] public IDateTimeProvider DateTimeProvider { get; set; }
		[Inject] public UpdateCompetitorsSignal UpdateCompetitorsSignal { get; set; }
		[Inject] public LoadRaceInfoSignal LoadRaceInfoSignal { get; set; }
		[Inject] public Constants Constants { get; set; }
		[Inject] public IAnalyticsManager AnalyticsManager { get; set; }
		[Inject] public IGuiSocialService SocialService { get; set; }
		[Inject] public IPlayer Player { get; set; }
		[Inject] public LackOfCoinsSignal LackOfCoinsSignal { get; private set; }

		public bool IsRepositionEnabled
		{
			get { return isRepositionEnabled; }
			set { isRepositionEnabled = value; }
		}

		public bool IsBetPlaced
		{
			get { return betPlaced; }
		}

		public IRaceInfo RaceInfo
		{
			get { return raceInfo; }
		}

		/// <summary>
		/// Each Check result gates the matching event subscription or setup, so a missing reference
		/// skips only that part.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			if (this.Check("bettingSlipView", bettingSlipView != null))
			{
				bettingSlipView.BetRemoved += OnBetRemoved;
				bettingSlipView.Updated += UpdateView;
				bettingSlipView.BetPlaced += OnBetPlaced;
				bettingSlipView.Closed += OnCloseButtonClicked;
			}
			this.Check("runnerHeaderLabel", runnerHeaderLabel != null);
			this.Check("silkHeaderLabel", silkHeaderLabel != null);
			if (this.Check("cancelButton", cancelButton != null))
			{
				cancelButton.Clicked += OnCancelButtonClicked;
			}
			if (this.Check("betsClosedWindow", betsClosedWindow != null))
			{
				betsClosedWindow.SetActive(false);
			}
			if (this.Check("placeBetResultView", placeBetResultView != null))
			{
				placeBetResultView.Hide();
			}
			this.Check("uiRoot", uiRoot != null);
			this.Check("grid", grid != null);
			this.Check("scrollView", scrollView != null);
			this.Check("competitorViewPrefab", competitorViewPrefab != null);
			this.Check("timeoutView", timeoutView != null);
			// Used as the name label whenever no race is set.
			defaultName = this.Check("nameLabel", nameLabel != null) ? nameLabel.text : string.Empty;
			defaultDistance = this.Check("distanceLadel", distanceLadel != null) ? distanceLadel.text : string.Empty;
			// The distance default is always emptied, so a race with no positive distance shows a
			// blank distance label.
			defaultDistance = string.Empty;
			if (this.Check("loadingIndicator", loadingIndicator))
			{
				loadingIndicator.Hide();
			}
			this.Check("flagView", flagView != null);
			this.Check("groundView", groundView != null);
			this.Check("weatherView", weatherView != null);
			if (this.Check("objectToMoveOnHideRaceDetailes", objectToMoveOnHideRaceDetailes != null))
			{
				defaultObjectToMoveOnHideRaceDetailesPos = objectToMoveOnHideRaceDetailes.transform.localPosition;
			}
			// Uses the scroll view's panel if it reports one, otherwise a UIPanel on the same
			// object.
			if (this.Check("scrollView", scrollView != null))
			{
				if (scrollView.panel == null)
				{
					scrollViewPanel = scrollView.GetComponent<UIPanel>();
				}
				else
				{
					scrollViewPanel = scrollView.panel;
				}

				if (this.Check("scrollView.panel", scrollViewPanel != null))
				{
					// Scrolling moves the clip, which recomputes each row's IsClipped flag.
					scrollViewPanel.ClipMoved += OnClipMoved;
				}
			}
			// Camera used to project the panel corners and rows into screen space.
			mCam = NGUITools.FindCameraForLayer(gameObject.layer);
			this.Check("UICamera", mCam != null);

			if (this.Check("raceInfoButton", raceInfoButton != null))
			{
				raceInfoButton.Clicked += OnRaceInfoButtonClicked;
				// Stays hidden until TryUpdateView finds a race that has info.
				raceInfoButton.SetActive(false);
			}
		}


		private void OnRaceInfoButtonClicked()
		{
			if (raceInfoButton != null && raceInfo != null)
			{
				// The popup is anchored at the button and loads the race's info through the
				// signal.
				raceInfoPopup.Show(raceInfo.EventKey, raceInfoButton.transform, LoadRaceInfoSignal);
			}
		}

		/// <summary>
		/// Injected members are used from here on. Creates a change sender for competitor records,
		/// so any table update calls OnDataChanged.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			GameSettings.Changed += UpdateView;
			if (this.Check("TablesManager", Tables != null))
			{
				eventSender = Tables.CreateEventSender<ICompetitorInfo>();
				eventSender += OnDataChanged;
			}
			initialized = true;
			// Replays a Show that came in before initialization, with the arguments it stored.
			if (showOnStart)
			{
				Show(raceInfo, betType, racePos);
			}
			showOnStart = false;
		}

		/// <summary>
		/// The condition reads as (panel width changed) or (competitors present and not yet
		/// repositioned), since &amp;&amp; binds tighter than ||.
		/// </summary>
		private void Update()
		{
			if (scrollViewPanel != null && scrollViewPanel.width != panelWidth ||
			    competitorCount > 0 && !updatedCompetitors)
			{
				Reposition(true);
				// Stays true while competitors are listed, so the second clause fires once per
				// fill rather than every frame.
				updatedCompetitors = competitorCount > 0;
			}
		}

		/// <summary>
		/// Unhooks every handler subscribed in Awake, Start and the pool, so destroyed views are
		/// not called back.
		/// </summary>
		protected override void OnDestroy()
		{
			foreach (var competitorViewKV in competitorBetViewPool)
			{
				if (competitorViewKV != null)
				{
					competitorViewKV.Key.Clicked -= OnCompetitorViewClicked;
				}
			}
			competitorBetViewPool.Clear();
			if (eventSender != null)
			{
				eventSender.Clear();
			}
			if (bettingSlipView != null)
			{
				bettingSlipView.BetRemoved -= OnBetRemoved;
				bettingSlipView.Updated -= UpdateView;
				bettingSlipView.BetPlaced -= OnBetPlaced;
				bettingSlipView.Closed -= OnCloseButtonClicked;
			}
			if (cancelButton != null)
			{
				cancelButton.Clicked -= OnCancelButtonClicked;
			}
			GameSettings.Changed -= UpdateView;
			if (scrollViewPanel != null)
			{
				scrollViewPanel.ClipMoved -= OnClipMoved;
			}
			scrollViewPanel = null;

			if (raceInfoButton != null)
			{
				raceInfoButton.Clicked -= OnRaceInfoButtonClicked;
			}
			base.OnDestroy();
		}

		/// <summary>
		/// On regaining focus while active, schedules a competitor refresh timed from the last load
		/// instead of refreshing at once.
		/// </summary>
		private void OnApplicationFocus(bool focusStatus)
		{
			if (!focusStatus)
			{
				return;
			}

			if (!gameObject.activeSelf)
			{
				return;
			}
            
			SetDelayedUpdateCompetitors(null);
		}

		/// <summary>
		/// racePos defaults to -1. Betting state is reset and the detail views are hidden until
		/// TryUpdateView decides which to show again.
		/// </summary>
		public void Show(IRaceInfo raceInfo, BetType betType, long racePos = -1)
		{
			this.raceInfo = raceInfo;
			this.betType = betType;
			this.racePos = racePos;
			betPlaced = false;
			SetBetsClosedWindowVisible(false);
			SetVisible(true);
			if (delayedUpdateView != null)
			{
				StopCoroutine(delayedUpdateView);
			}
			delayedUpdateView = null;

			// Header texts come from the first mapping for the race's sport type.
			var headers = raceInfo != null ? headersList.Find(h => h.SportEventType == raceInfo.SportEventType) : null;
			runnerHeaderLabel.SetLabel(headers != null ? headers.Runner : string.Empty);
			silkHeaderLabel.SetLabel(headers != null ? headers.Silk : string.Empty);
			if (racecourseView != null)
			{
				racecourseView.Hide();
			}
			if (flagView != null)
			{
				flagView.Hide();
			}
			if (groundView != null)
			{
				groundView.Hide();
			}

			// Before Start, the arguments are stored and Start calls Show again.
			if (!initialized)
			{
				showOnStart = true;
				return;
			}
			// The signal fetches fresh competitors asynchronously; TryUpdateView meanwhile renders
			// whatever the tables hold now, and the later table change renders again.
			UpdateCompetitors(raceInfo, null);
			TryUpdateView();
			TrackShowRace(raceInfo, betType);
		}

		public void Init(int count)
		{
		}

		/// <summary>
		/// Stops all coroutines and clears per-race state; row views are hidden and unbound but
		/// stay in the pool for reuse.
		/// </summary>
		public void Hide()
		{
			StopAllCoroutines();
			delayedUpdateCompetitors = null;
			delayedUpdateView = null;
			onRaceStarted = null;
			delayedEmitUpdated = null;
			competitors.Clear();
			IsRepositionEnabled = true;
			wasShown = false;
			betPlaced = false;
			betRequest = null;
			SetBetsClosedWindowVisible(false);
			SetVisible(false);
			raceInfo = null;
			betType = BetType.Undefined;
			racePos = 0;
			competitorCount = 0;
			foreach (var competitorViewKV in competitorBetViewPool)
			{
				if (competitorViewKV != null)
				{
					competitorViewKV.Key.Hide();
					competitorViewKV.Value = null;
				}
			}
			if (bettingSlipView != null)
			{
				bettingSlipView.Hide();
			}
			if (racecourseView != null)
			{
				racecourseView.Hide();
			}
			if (flagView != null)
			{
				flagView.Hide();
			}
			if (groundView != null)
			{
				groundView.Hide();
			}
			if (weatherView != null)
			{
				weatherView.Hide();
			}
			if (goodLuckView != null)
			{
				goodLuckView.Hide();
			}

			raceInfoPopup.Hide();
		}

		/// <summary>
		/// Toggles this object and every non-null entry of showObjects together.
		/// </summary>
		public void SetVisible(bool visible)
		{
			gameObject.SetActive(visible);
			foreach (var showObj in showObjects)
			{
				if (showObj != null)
				{
					showObj.SetActive(visible);
				}
			}
		}

		/// <summary>
		/// Picks definite, non-non-runner competitors not already in the slip, takes EmptySlotCount
		/// + 2 of them, then drops index 1 or 2 at random and, if more than three remain, index 2
		/// or 3. With EmptySlotCount 3 and keys a..e, b or c goes, then one of the next two,
		/// leaving three keys with a always kept.
		/// </summary>
		public IEnumerable<CompetitorViewCommon> GetRandomCompetitorViews()
		{
			if (bettingSlipView == null || competitors == null || !competitors.Any())
			{
				return null;
			}

			if (raceInfo != null && raceInfo.CompetitorKeys != null)
			{
				List<ISportEventItemKey> competitorKeys =
					competitors
						.Where(
							c =>
								c.IsDefinite && c.Status != CompetitorStatus.NonRunner && !bettingSlipView.Contains(c.Key))
						.Take(bettingSlipView.EmptySlotCount + 2)
						.Select(i => i.Key)
						.ToList();
				if (competitorKeys.Count > 2)
				{
					competitorKeys.RemoveAt(Random.Range(1, 3));
				}

				if (competitorKeys.Count > 3)
				{
					competitorKeys.RemoveAt(Random.Range(2, 4));
				}
				// Returns the bound rows in pool order, not in the order of the chosen keys.
				return
					competitorBetViewPool.Where(p => competitorKeys.Contains(p.Value)).Select(v => v.Key);
			}
			return null;
		}

		/// <summary>
		/// Returns the first EmptySlotCount rows of the pool, whether or not they are bound to a
		/// competitor.
		/// </summary>
		public IEnumerable<CompetitorViewCommon> GetTopCompetitorViews()
		{
			if (bettingSlipView == null)
			{
				return null;
			}
			return competitorBetViewPool.Take(bettingSlipView.EmptySlotCount).Select(v => v.Key);
		}

		/// <summary>
		/// Considers bound, unclipped rows whose competitor is not in the slip, ordered by world y
		/// ascending. With three or more it returns the second, with exactly two the first, and
		/// with fewer it returns null.
		/// </summary>
		public CompetitorViewCommon GetAnyCompetitorViews()
		{
			if (bettingSlipView == null)
			{
				return null;
			}
			var values = competitorBetViewPool
				.Where(p => p.Value != null && !p.Key.IsClipped && !bettingSlipView.Contains(p.Value)).ToList();

			values = values.OrderBy(pair => pair.Key.transform.position.y).ToList();
			if (values.Any() && values.Count() > 1)
			{
				return values.Count() > 2 ? values.ElementAt(1).Key : values.First().Key;
			}
			return null;
		}

		/// <summary>
		/// Reports a view-odds event with seconds until start, negative once the race has started;
		/// nothing is sent while the simple tutorial runs.
		/// </summary>
		private void TrackShowRace(IRaceInfo raceInfo, BetType betType)
		{
			if (AnalyticsManager == null || DateTimeProvider == null || raceInfo == null ||
				Tutorial.SimpleTutorialController.isStarted)
			{
				return;
			}
			AnalyticsManager.TrackViewOddsEvent(raceInfo.EventKey, betType, raceInfo.RaceStatus,
				(int)(raceInfo.StartTime - DateTimeProvider.UtcNow).TotalSeconds);
		}

		/// <summary>
		/// Parameterless wrapper for event subscriptions; the result of TryUpdateView is not used.
		/// </summary>
		private void UpdateView()
		{
			if (TryUpdateView())
			{
			}
		}

		/// <summary>
		/// Rebuilds the whole view from the tables and returns true when at least one competitor is
		/// listed. Does nothing while the object is inactive in the hierarchy.
		/// </summary>
		private bool TryUpdateView()
		{
			if (!gameObject.activeInHierarchy)
			{
				return false;
			}
			// Kept so the grid is repositioned only when the number of rows changes.
			int wasCompetitorsCount = competitorCount;
			competitorCount = 0;
			if (raceInfo != null && raceInfo.CompetitorKeys != null && bettingSlipView != null)
			{
				// Records missing from the tables or not definite are left out of the list.
				competitors.Clear();
				foreach (var competitorKey in raceInfo.CompetitorKeys)
				{
					ICompetitorInfo competitor = Tables.GetRecord<ICompetitorInfo>(competitorKey);
					if (competitor != null && competitor.IsDefinite)
					{
						competitors.Add(competitor);
					}
				}
				if (competitors != null)
				{
					// The player's bets on this race and bet type that are not closed. The query
					// is lazy, so each later use reads the tables again.
					var bets = Tables != null
						? Tables.GetRecords<BetRecord.Info>()
							.Where(b => b != null && b.BetStatus != BetStatus.Closed &&
										b.IsPlacedOnRace(raceInfo.EventKey, betType))
						: null;
					if (raceInfo.SportEventType == SportEventType.Greyhounds)
					{
						// For greyhounds, competitors that are not runners are dropped unless the
						// player already has a bet on them.
						competitors.RemoveAll(c => c.Status != CompetitorStatus.Runner && (bets == null || bets.All(b => !b.CompetitorKey.Equals(c.Key))));
					}
					// Row order follows the competitors' own comparison.
					competitors.Sort();
					competitorCount = competitors.Count();

                    // For in-play random bets with no existing bet, the player must cover stake
                    // times the maximum bet count; for example stake 100 with a maximum of 3 needs
                    // 300 coins. Otherwise a lack-of-coins signal is sent and the view closes with
                    // null.
                    bool inPlayRndBet = (bets == null || !bets.Any()) && raceInfo.InPlayRndBetAllowed;

                    if(inPlayRndBet)
                    {
                        long totalStake = bettingSlipView.Stake * Constants.GetMaxBetCount(betType, raceInfo.RunnerCount);
                        if(Player.TotalCoins < totalStake)
                        {
                            LackOfCoinsSignal.Dispatch(totalStake);
                            Closed.SendEvent(null);
                            return false;
                        }
                    }

					// The slip is shown for this race before the membership checks below read it.
					bettingSlipView.Show(raceInfo, betType);

					// Removes slip selections of non-runners unless a bet on that competitor
					// already exists for this sport type.
					foreach (var competitor in competitors)
					{
						if (competitor.Status == CompetitorStatus.NonRunner && bettingSlipView.Contains(competitor.Key) &&
							!bets.Any(
								b => b != null && b.CompetitorKey.Equals(competitor.Key) && b.SportEventType == raceInfo.SportEventType))
						{
							bettingSlipView.DeleteCompetitorBet(competitor.Key);
						}
					}

					// Makes sure there are enough rows and hides rows past competitorCount.
					UpdateCompetitorBetViewPool(competitorCount);

					var runnersCount = competitors.Count(cmp => cmp.Status == CompetitorStatus.Runner);

					for (int i = 0; i < competitorCount && i < competitorBetViewPool.Count(); i++)
					{
						if (competitorBetViewPool[i] != null)
						{
							ICompetitorInfo competitor = competitors.ElementAt(i);
							var bet = bets.FirstOrDefault(br => br.CompetitorKey.Equals(competitor.Key));
							competitorBetViewPool[i].Value = competitor.Key;
							// Winnings use RaceOfDayWinMultiplier for highlighted races and 1
							// otherwise; the last argument marks an existing bet that is not
							// cancelled.
							competitorBetViewPool[i].Key.Show(competitor, runnersCount,
																bettingSlipView.Stake,
																raceInfo.IsHighlighted ? Constants.RaceOfDayWinMultiplier : 1,
																bettingSlipView.Contains(competitor.Key),
                                                                bet != null && bet.BetStatus != BetStatus.Cancelled);
						}
					}

					if (wasCompetitorsCount != competitorCount)
					{
						Reposition(false);
					}

					// Bets already placed are put back on the slip and fixed at their amount.
					// betRequest is cleared, so Close reports null for bets not placed in this
					// session.
					foreach (var bet in bets)
					{
						ICompetitorInfo competitor = competitors.Find(c => c.Key.Equals(bet.CompetitorKey));
						if (competitor != null)
						{
							bettingSlipView.Add(competitor, true);
							bettingSlipView.FixBet(bet.Amount);
							betPlaced = true;
							betRequest = null;
						}
					}
				}
				else
				{
					UpdateCompetitorBetViewPool(0);
				}

				// Any earlier start timer is dropped before the bets-closed rule is applied again.
				if (onRaceStarted != null)
				{
					StopCoroutine(onRaceStarted);
				}
				onRaceStarted = null;
				// With no bet, a waiting race, no in-play random betting, a start time in the
				// future and a provider outside the live-betting list, the bets-closed window
				// opens at start time; a start 90 s away waits 90 s.
				if (!betPlaced && raceInfo.RaceStatus == RaceStatus.Waiting && !raceInfo.InPlayRndBetAllowed &&
					DateTimeProvider != null && raceInfo.StartTime > DateTimeProvider.UtcNow && !Constants.LiveBettingProviderIds.Contains(raceInfo.EventKey.ProviderId))
				{
					SetBetsClosedWindowVisible(false);
					onRaceStarted = OnRaceStarted((float)(raceInfo.StartTime - DateTimeProvider.UtcNow).TotalSeconds);
					StartCoroutine(onRaceStarted);
				}
				else if (competitors != null && competitors.Any() && !betPlaced && raceInfo.RaceStatus != RaceStatus.Waiting && !raceInfo.InPlayRndBetAllowed)
				{
					SetBetsClosedWindowVisible(true);
				}
			}
			else
			{
				UpdateCompetitorBetViewPool(0);
			}

			// Refreshes the status or countdown label for the race's current state.
			StartCoroutine(ShowAboutToStartLabel(raceInfo, Constants.AboutToStartDuration));

			nameLabel.SetLabel(raceInfo != null ? raceInfo.NameTimed : defaultName);
			distanceLadel.SetLabel(raceInfo != null && raceInfo.Distance > 0
				? MetricsHelper.GetMetrics(raceInfo.Distance, GameSettings.GameMetricSystemType, raceInfo != null && raceInfo.SportEventType == SportEventType.Greyhounds)
				: defaultDistance);

			// The info button is visible only for races reporting HasInfo.
			raceInfoButton.SetActive(raceInfo != null && raceInfo.HasInfo);

			if (loadingIndicator != null)
			{
				// The loading indicator stays up until at least one competitor record of the race
				// is in the tables.
				if (raceInfo == null || raceInfo.CompetitorKeys == null ||
					!raceInfo.CompetitorKeys.Any() || raceInfo.CompetitorKeys
						.All(c => Tables.GetRecord<ICompetitorInfo>(c) == null))
				{
					loadingIndicator.Show(raceInfo != null ? raceInfo.SportEventType : SportEventType.Undefined);
				}
				else
				{
					loadingIndicator.Hide();
				}
			}

			if (racecourseView != null && raceInfo != null && raceInfo.CompetitorKeys != null &&
				raceInfo.CompetitorKeys.Any())
			{
				racecourseView.Show(raceInfo != null ? raceInfo.RacecourseId : "-1");
			}
			if (flagView != null)
			{
				var countryId = raceInfo != null ? raceInfo.CountryId : "-1";
				flagView.Show(countryId);
			}
			// Ground and weather apply only to horse racing, trotting and jumping; if neither is
			// shown, the linked object is shifted by moveShiftOnHideRaceDetailes.
			bool showedGroundOrWeather = false;
			if (groundView != null && raceInfo != null && raceInfo.CompetitorKeys != null &&
				raceInfo.CompetitorKeys.Any())
			{
				if (raceInfo.SportEventType == SportEventType.HorseRacing
					|| raceInfo.SportEventType == SportEventType.Trotting
					|| raceInfo.SportEventType == SportEventType.Jumping)
				{
					groundView.Show(raceInfo != null ? raceInfo.GroundTypeId : -1);
					showedGroundOrWeather = true;
				}
				else
				{
					groundView.Hide();
				}
			}
			else if (groundView != null)
			{
				groundView.Hide();
			}
			if (weatherView != null && raceInfo != null && raceInfo.CompetitorKeys != null &&
				raceInfo.CompetitorKeys.Any())
			{
				if (raceInfo.SportEventType == SportEventType.HorseRacing
					|| raceInfo.SportEventType == SportEventType.Trotting
					|| raceInfo.SportEventType == SportEventType.Jumping)
				{
					weatherView.Show(raceInfo != null ? raceInfo.WeatherId : -1);
					showedGroundOrWeather = true;
				}
				else
				{
					weatherView.Hide();
				}
			}
			else if (weatherView != null)
			{
				weatherView.Hide();
			}
			if (objectToMoveOnHideRaceDetailes != null)
			{
				if (showedGroundOrWeather)
				{
					objectToMoveOnHideRaceDetailes.transform.localPosition = defaultObjectToMoveOnHideRaceDetailesPos;
				}
				else
				{
					objectToMoveOnHideRaceDetailes.transform.localPosition = defaultObjectToMoveOnHideRaceDetailesPos + new Vector3(moveShiftOnHideRaceDetailes.x, moveShiftOnHideRaceDetailes.y, 0);
				}
			}
			bool hasCompetitors = competitorCount > 0;
			// On the first fill, the scroll resets to the top and Shown is emitted two frames
			// later, unless repositioning has been turned off.
			if (hasCompetitors && !wasShown && IsRepositionEnabled)
			{
				Reposition(true);
				if (delayedUpdateView != null)
				{
					StopCoroutine(delayedUpdateView);
				}
				delayedEmitUpdated = DelayedEmitUpdated();
				StartCoroutine(delayedEmitUpdated);
			}
			wasShown = hasCompetitors;
			return hasCompetitors;
		}

		/// <summary>
		/// Grows the pool to competitorCount and never shrinks it. Rows from competitorCount
		/// onward, or every row when hide is true, are hidden and unbound; with 10 rows and 6
		/// competitors, rows 6 to 9 are hidden.
		/// </summary>
		private void UpdateCompetitorBetViewPool(int competitorCount, bool hide = false)
		{
			if (competitorViewPrefab == null || grid == null)
			{
				return;
			}

			while (competitorBetViewPool.Count < competitorCount)
			{
				var competitorBetView = Instantiate(competitorViewPrefab);
				var uiWidget = competitorBetView.GetComponent<UIWidget>();
				// Each new row is anchored left and right to the scroll view with the fixed
				// offsets, so it follows the list width.
				uiWidget.leftAnchor.target = scrollView.transform;
				uiWidget.leftAnchor.absolute = itemLeftAnchorAbsolute;
				uiWidget.rightAnchor.target = scrollView.transform;
				uiWidget.rightAnchor.absolute = itemRightAnchorAbsolute;
				uiWidget.UpdateAnchors();
				competitorBetView.transform.parent = grid.transform;
				competitorBetView.transform.ResetLocal();
				// Anchors are updated again because reparenting and ResetLocal change the row's
				// transform.
				uiWidget.UpdateAnchors();
				competitorBetView.Clicked += OnCompetitorViewClicked;
				competitorBetViewPool.Add(new UnityKeyValuePair<CompetitorViewCommon, ISportEventItemKey>(competitorBetView, null));
			}

			for (int i = hide ? 0 : competitorCount; i < competitorBetViewPool.Count; ++i)
			{
				if (competitorBetViewPool[i] != null)
				{
					if (competitorBetViewPool[i].Key != null)
					{
						competitorBetViewPool[i].Key.Hide();
					}
					competitorBetViewPool[i].Value = null;
				}
			}
		}

		/// <summary>
		/// Besides toggling the window, every call stops the pending competitor refresh, delayed
		/// view refresh and start timer, and forgets the Shown emitter. Showing the window also
		/// disables betting on the slip.
		/// </summary>
		private void SetBetsClosedWindowVisible(bool visible)
		{
			if (betsClosedWindow != null)
			{
				betsClosedWindow.gameObject.SetActive(visible);
			}
			if (visible && bettingSlipView)
			{
				bettingSlipView.DissableBetting();
			}
			if (delayedUpdateCompetitors != null)
			{
				StopCoroutine(delayedUpdateCompetitors);
			}
			delayedUpdateCompetitors = null;
			if (delayedUpdateView != null)
			{
				StopCoroutine(delayedUpdateView);
			}
			delayedUpdateView = null;
			if (onRaceStarted != null)
			{
				StopCoroutine(onRaceStarted);
			}
			onRaceStarted = null;
			delayedEmitUpdated = null;
		}

		/// <summary>
		/// A removal from the slip re-renders so the rows' in-slip marks follow.
		/// </summary>
		private void OnBetRemoved(ISportEventItemKey competitorId)
		{
			if (!gameObject.activeSelf)
			{
				return;
			}
			UpdateView();
		}

		/// <summary>
		/// Reports the request placed in this session, or null if no bet was placed here.
		/// </summary>
		public void Close()
		{
			if (!gameObject.activeSelf)
			{
				return;
			}
			Closed.SendEvent(betPlaced ? betRequest : null);
		}

		private void OnCancelButtonClicked()
		{
			Close();
		}

		/// <summary>
		/// Closing from the slip always reports null.
		/// </summary>
		private void OnCloseButtonClicked()
		{
			if (!gameObject.activeSelf)
			{
				return;
			}
			Closed.SendEvent(null);
		}

		/// <summary>
		/// The grid is laid out when repositioning is enabled or before the first fill; the scroll
		/// reset and the width record happen only when it is enabled.
		/// </summary>
		private void Reposition(bool reset)
		{
			if (IsRepositionEnabled || !wasShown)
			{
				if (grid != null)
				{
					grid.Reposition();
				}
			}
			if (IsRepositionEnabled && scrollView != null)
			{
				if (reset)
				{
					scrollView.ResetPosition();
				}
				panelWidth = scrollView.panel.width;
			}
		}

		/// <summary>
		/// Projects the panel corners to screen space and refreshes the UI-to-pixel scale before
		/// recomputing the clip flags.
		/// </summary>
		private void OnClipMoved(UIPanel panel)
		{
			if (panel == null || mCam == null || !gameObject.activeSelf)
			{
				return;
			}
			if (screenCorners == null)
			{
				screenCorners = new Vector2[4];
			}
			var localCorners = panel.worldCorners;
			for (int i = 0; i < 4; ++i)
			{
				screenCorners[i] = mCam.WorldToScreenPoint(localCorners[i]);
			}

			// Falls back to 1 when there is no root or its active height is not positive.
			screenScale = uiRoot != null && uiRoot.activeHeight > 0 ? Screen.height / (float)uiRoot.activeHeight : 1f;

			UpadateClipping();
		}

		/// <summary>
		/// A bound row counts as clipped when its screen y band lies wholly below corner 0 or
		/// wholly above corner 1. GetAnyCompetitorViews skips clipped rows.
		/// </summary>
		private void UpadateClipping()
		{
			if (scrollViewPanel == null || mCam == null || screenCorners == null)
			{
				return;
			}

			foreach (var competitorViewKV in competitorBetViewPool)
			{
				if (competitorViewKV != null && competitorViewKV.Key != null && competitorViewKV.Value != null)
				{
					var camToScreenPoint = mCam.WorldToScreenPoint(competitorViewKV.Key.transform.position);
					// Half-height of the band in pixels; BoundsSize.y 90 at scale 1.5 gives 90. A
					// row at y 100 with the lower bound at 200 has 100 + 90 < 200, so it is
					// clipped.
					var itemBoundsSize = competitorViewKV.Key.BoundsSize.y / 1.5f * screenScale;
					if (camToScreenPoint.y + itemBoundsSize < screenCorners[0].y ||
						camToScreenPoint.y - itemBoundsSize > screenCorners[1].y)
					{
						competitorViewKV.Key.IsClipped = true;
					}
					else
					{
						competitorViewKV.Key.IsClipped = false;
					}
				}
			}
		}

		/// <summary>
		/// Any competitor table change re-renders, resets the scroll when nothing is listed, and
		/// schedules the next periodic refresh.
		/// </summary>
		private void OnDataChanged()
		{
			if (!gameObject.activeSelf)
			{
				return;
			}
			UpdateView();

			if (competitorCount <= 0)
			{
				Reposition(true);
			}
			SetDelayedUpdateCompetitors(null);
		}

		private void UpdateCompetitors(IRaceInfo raceInfo, Action onSuccess)
		{
			if (raceInfo != null && UpdateCompetitorsSignal != null)
			{
				// Fetches competitors for the race and bet type; failures are ignored, and the
				// results come back through table changes.
				UpdateCompetitorsSignal.Dispatch(raceInfo.EventKey, () =>
				{
					onSuccess.SendEvent();
				}, e => { }, betType);
			}
		}

		/// <summary>
		/// Replaces any pending refresh. The delay is the interval minus the time since the last
		/// load, at least 1 s: with interval 30, a load 12 s ago gives 18 s and a load 40 s ago
		/// gives 1 s.
		/// </summary>
		private void SetDelayedUpdateCompetitors(Action onSuccess)
		{
			if (!gameObject.activeSelf || raceInfo == null)
			{
				return;
			}
			if (delayedUpdateCompetitors != null)
			{
				StopCoroutine(delayedUpdateCompetitors);
			}
			delayedUpdateCompetitors = null;
			if (competitorsUpdateInterval > 0)
			{
				float delay = competitorsUpdateInterval - (Time.realtimeSinceStartup - eventSender.LastLoadTime);
				delayedUpdateCompetitors = DelayedUpdateCompetitors(Math.Max(1, delay), onSuccess);
				StartCoroutine(delayedUpdateCompetitors);
			}
		}

		/// <summary>
		/// After the wait the handle is cleared, so a later schedule does not try to stop a
		/// finished timer, and competitors are refreshed if a race is still shown.
		/// </summary>
		private IEnumerator DelayedUpdateCompetitors(float delay, Action onSuccess)
		{
			yield return new WaitForSeconds(delay);
			if (delayedUpdateCompetitors != null)
			{
				StopCoroutine(delayedUpdateCompetitors);
			}
			delayedUpdateCompetitors = null;
			if (raceInfo != null && UpdateCompetitorsSignal != null)
			{
				UpdateCompetitors(raceInfo, onSuccess);
			}
		}

		/// <summary>
		/// At start time the bets-closed window opens only if the player has no open bet on this
		/// race and bet type.
		/// </summary>
		private IEnumerator OnRaceStarted(float delay)
		{
			yield return new WaitForSeconds(delay);
			if (Tables != null && raceInfo != null)
			{
				SetBetsClosedWindowVisible(
					!Tables.GetRecords<BetRecord.Info>()
						.Any(b => b != null && b.IsPlacedOnRace(raceInfo.EventKey, betType) && !(b.BetStatus == BetStatus.Closed)));
			}
		}

		/// <summary>
		/// Shown fires only after two frame ends have passed since the list was first filled.
		/// </summary>
		private IEnumerator DelayedEmitUpdated()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			delayedUpdateCompetitors = null;
			Shown.SendEvent();
		}

		/// <summary>
		/// Used after a successful bet to re-render 3 s later, picking up the new bet records.
		/// </summary>
		private IEnumerator DelayedUpdateView(float delay)
		{
			yield return new WaitForSeconds(delay);
			delayedUpdateView = null;
			UpdateView();
		}

		/// <summary>
		/// A click toggles the competitor in the slip only if no bet is placed yet and the
		/// competitor is a Runner; other clicks are ignored.
		/// </summary>
		private void OnCompetitorViewClicked(ISportEventItemKey competitorId)
		{
			if (raceInfo == null)
			{
				return;
			}
			CompetitorStatus competitorStatus = CompetitorStatus.Undefined;
			ICompetitorInfo competitor = Tables.GetRecord<ICompetitorInfo>(competitorId);
			if (competitor != null)
			{
				competitorStatus = competitor.Status;
			}
			if (!betPlaced && competitorStatus == CompetitorStatus.Runner && bettingSlipView != null)
			{
				if (!bettingSlipView.Contains(competitor.Key))
				{
					bettingSlipView.Add(competitor, false);
				}
				else
				{
					bettingSlipView.DeleteCompetitorBet(competitor.Key);
				}
				RunnerSelected.SendEvent();
				UpdateView();
			}
		}

		/// <summary>
		/// Bingo bets are copied into a BingoBetRequestData carrying racePos, one entry per bet
		/// data item; Around the World bets and every other type are sent unchanged through their
		/// own signals.
		/// </summary>
		private void DispatchPlaceBetSignal(BetRequestData bet, int maxCompetitorCount, Action<PlaceBetResult> placeBetDelagate)
		{
			if (bet.BetType == BetType.Bingo)
			{
				if (PlaceBingoBetSignal != null)
				{
					BingoBetRequestData bingoBet = new BingoBetRequestData(bet.EventKey, racePos, bet.BetType);
					foreach (BetRequestData.BetData betData in bet.BetDataItems)
					{
						bingoBet.AddBetData(betData.CompetitorKey, betData.Numerator, betData.Denominator, betData.Stake);
					}
					PlaceBingoBetSignal.Dispatch(bingoBet, maxCompetitorCount, placeBetDelagate);
				}
			}

			else if (bet.BetType == BetType.AroundTheWorld)
			{
				if (PlaceAWBetSignal != null)
				{
					PlaceAWBetSignal.Dispatch(bet, maxCompetitorCount, placeBetDelagate);
				}
			}
			else
			{
				if (PlaceBetSignal != null)
				{
					PlaceBetSignal.Dispatch(bet, maxCompetitorCount, placeBetDelagate);
				}
			}
		}

		/// <summary>
		/// Ignores requests for other races. Sending happens only when PlaceBetSignal is injected,
		/// whichever signal the bet type then selects.
		/// </summary>
		private void OnBetPlaced(BetRequestData bet, int maxCompetitorCount)
		{
			if (bet == null || raceInfo == null || !bet.EventKey.Equals(raceInfo.EventKey))
			{
				return;
			}
			betPlaced = true;
			betRequest = bet;
			ISportEventKey rKey = raceInfo.EventKey;
			if (PlaceBetSignal != null)
			{
				DispatchPlaceBetSignal(bet, maxCompetitorCount,
						r =>
						{
							// The result is applied only if the same race is still shown and the
							// view is active; rKey is captured for that check.
							if (raceInfo != null && raceInfo.EventKey.Equals(rKey) && gameObject.activeSelf)
							{
								if (placeBetResultView != null)
								{
									// On failure the result is shown, competitors are fetched
									// again, and only then is the slip unfixed and betPlaced
									// cleared.
									if (r != PlaceBetResult.Success)
									{
										placeBetResultView.Show(r);
										if (UpdateCompetitorsSignal != null)
										{
											UpdateCompetitorsSignal.Dispatch(rKey, () =>
											{
												if (bettingSlipView != null)
												{
													betPlaced = false;
													bettingSlipView.UnfixBet();
												}

											}, e => { }, betType);
										}
									}
									else if (gameObject.activeInHierarchy)
									{
										// The good-luck loader shows only for lobby bets on
										// jackpot races when the social service is initialized and
										// logged in.
										if (betType == BetType.Lobby && raceInfo.JackpotInfo != null && goodLuckView != null && SocialService != null && SocialService.IsInitialized && SocialService.IsLoggedIn)
										{
											goodLuckView.Show();
										}

										if (bettingSlipView != null)
										{
											bettingSlipView.HideBeforeTheRaceView();
										}
										delayedUpdateView = DelayedUpdateView(3);
										StartCoroutine(delayedUpdateView);
									}
								}
							}
						});
			}
		}

		/// <summary>
		/// Waiting or started races count down to start, then show aboutToStartText for what
		/// remains of aboutToStartDuration after start, then awaitingResultText. With duration 60,
		/// opened 20 s after start, the countdown is skipped and the about-to-start text stays for
		/// 40 s. Other statuses show a fixed text anchored at the current time.
		/// </summary>
		private IEnumerator ShowAboutToStartLabel(IRaceInfo raceInfo, int aboutToStartDuration)
		{
			if (timeoutView != null && raceInfo != null)
			{
				float delay = (float)(raceInfo.StartTime - DateTimeProvider.UtcNow).TotalSeconds;

				if(raceInfo.RaceStatus == RaceStatus.Waiting ||
					raceInfo.RaceStatus == RaceStatus.Started)
				{
					if (delay > 0)
					{
						timeoutView.Show(raceInfo.StartTime);
						yield return new WaitForSeconds(delay);
					}

					float duration = aboutToStartDuration - (float)(DateTimeProvider.UtcNow - raceInfo.StartTime).TotalSeconds;
					if (duration > 0)
					{
						timeoutView.TimeOutTemplate = aboutToStartText;
						timeoutView.Show(raceInfo.StartTime);
						yield return new WaitForSeconds(duration);
					}

					timeoutView.TimeOutTemplate = awaitingResultText;
					timeoutView.Show(raceInfo.StartTime);
				}
				else if(raceInfo.InPlayRndBetAllowed)
				{
					timeoutView.TimeOutTemplate = inPlayText;
					timeoutView.Show(DateTimeProvider.UtcNow);
				}
				else if(raceInfo.RaceStatus == RaceStatus.Live)
				{
					timeoutView.TimeOutTemplate = liveText;
					timeoutView.Show(DateTimeProvider.UtcNow);
				}
				else if(raceInfo.RaceStatus == RaceStatus.Finished)
				{
					timeoutView.TimeOutTemplate = finishedText;
					timeoutView.Show(DateTimeProvider.UtcNow);
				}
				else if(raceInfo.RaceStatus == RaceStatus.Cancelled)
				{
					timeoutView.TimeOutTemplate = canceledText;
					timeoutView.Show(DateTimeProvider.UtcNow);
				}
				else
				{
					timeoutView.Hide();
				}
			}
		}
	}
}
