/*
 * Shows the outcome of one race for one bet type. It lists the placed runners with the player's
 * winning bet amounts, totals the won and refunded coins, classifies the result as lost, win, big
 * win or jackpot, and sets panels, labels and buttons to match. Show is the entry point: it stores
 * the race, may open a menu view the first time a viewable race's results appear, waits for Start
 * if the view is not initialized yet, then sums bets from the injected tables, fills the winner
 * rows and hands off to ShowWinState. A per-player list of race id hashes, saved as JSON in player
 * prefs, records which races have had their results opened. Sharing sends a screenshot through a
 * publisher after briefly swapping the winners' bet balls, and disables the share button once
 * sharing succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Tutorial;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Serialization;
using UnityLibrary.SocialService;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
	/// <summary>
	/// Properties marked Inject are filled by the injection framework; Awake checks only serialized
	/// fields, while Tables and SocialService are checked in Start.
	/// </summary>
	public class RaceResultsView : View, IGuiWindow
	{
		/// <summary>
		/// Raised by the collect button through OnCollectCoinsButtonPressed.
		/// </summary>
		public event Action CollectAllClicked;

		public event Action CloseClicked;

		/// <summary>
		/// Raised by the view race button through ViewRace.
		/// </summary>
		public event Action ViewRaceClicked;
		
		/// <summary>
		/// Raised one frame after each completed Show, through DelayedShow; it is not raised when
		/// Show returns early for the menu view or while waiting for Start.
		/// </summary>
		public event Action Shown;

        /// <summary>
        /// Raised both by Hide and by Close; Close raises it right after CloseClicked.
        /// </summary>
        public event Action Hidden;

		[Inject]
		public IHPTablesManager Tables { get; set; }

        [Inject]
        public IPlayer Player { get; set; }

		[Inject]
		public Constants Constants { get; set; }

        [Inject]
        public IGuiSocialService SocialService { get; set; }

        [Inject]
        public IAnalyticsManager AnalyticsManager { get; set; }

        [SerializeField]
        private UILabel totalLabel;

        [SerializeField]
        private UILabel refundLabel;

        [SerializeField]
        private UILabel tittleLabel;

        [SerializeField]
        private GameObject totalView;

        [SerializeField]
        private GameObject refundView;

		[SerializeField]
		private GameObject raceCancelledView;

        [SerializeField]
        private GameObject showOnLoaded;

        [SerializeField]
        private GameObject hideOnLoaded;

        [SerializeField]
        private ProgressIndicator progressIndicator;

        [SerializeField]
        private ProgressIndicator sharingProgressIndicator;

        [SerializeField]
        private string defaultScene;

        [SerializeField]
        private GameObject comingSoonMark;

        [SerializeField]
        private EventButton viewRaceButton;

        [SerializeField]
        private EventButton collectButton;

        /// <summary>
        /// The next three texts are chosen for buttonLabel at the end of Show, depending on the
        /// refund and win totals.
        /// </summary>
        [SerializeField]
        private string collectButtonText = "COLLECT";

        [SerializeField]
        private string refundButtonText = "REFUND";

        [SerializeField]
        private string closeButtonText = "CLOSE";

        /// <summary>
        /// Caption next to the amount when the player only has a refund and no winnings; otherwise
        /// totalCoinsText is used.
        /// </summary>
        [SerializeField]
        private string refundCoinsText = "REFUND:";

        [SerializeField]
        private string totalCoinsText = "TOTAL:";

        [SerializeField]
        private UIGrid buttonGrid;
        
        [SerializeField]
        private Effect appearEffect;

        [SerializeField]
        private UILabel buttonLabel;

        /// <summary>
        /// Expected to hold exactly three rows, one per finishing place (Awake checks the count);
        /// rows beyond the current win place count are hidden by Show.
        /// </summary>
        [SerializeField]
        private List<RaceWinner> raceWinners = new List<RaceWinner>();

        [SerializeField]
        private GameObject bigWinState;

        [SerializeField]
        private GameObject regularWinState;

        [SerializeField]
        private GameObject jackpotWinState;

        [SerializeField]
        private UILabel refundLabelWin;

        [SerializeField]
        private GameObject refundViewWin;

        [SerializeField]
        private GameObject totalViewWin;

        [SerializeField]
        private UILabel coinsLabelWin;

        /// <summary>
        /// Every label in this list gets the same total text; Awake requires at least one entry and
        /// no null entries.
        /// </summary>
        [SerializeField]
        private List<UILabel> totalLabelWins = new List<UILabel>();

        /// <summary>
        /// Shown only in jackpot states, where each label displays the jackpot payoff.
        /// </summary>
        [SerializeField]
        private List<UILabel> jackpotLabelWins = new List<UILabel>();

        [SerializeField]
        private EventButton shareButton;

        [SerializeField]
        private Effect winEffect;

        [SerializeField]
        private SocialServicePublisher socialServicePublisher;

        /// <summary>
        /// Placeholder {0} receives the total plus refund and {1} the multiplied total plus refund.
        /// In Awake a literal backslash-n becomes a real line break, and a template without {1} is
        /// set to null so ShowWinState falls back to the plain total.
        /// </summary>
        private string winMultiplyTemplate = "[s]-{0}-[/s] [FFDB17]{1}[-]";

        /// <summary>
        /// Used only in jackpot states and only when not empty; in that case {1} receives jackpot,
        /// multiplied total and refund added together.
        /// </summary>
        private string jackpotWinTemplate = "[s]-{0}-[/s] [FFDB17]{1}[-]";

        private string shareWinCaption = "WIN on 'BelnoRix'";

        private string shareBigWinCaption = "BIG WIN on 'BelnoRix'";

        private string shareJackpotWinCaption = "JACKPOT WIN on 'BelnoRix'";

        private string shareWinLinkText = "I just had a great win on the 'BelnoRix' App!";

        /// <summary>
        /// {0} receives the multiplied total formatted by OddsHelper.CoinsToString when a big win
        /// is shared.
        /// </summary>
        private string shareBigWinLinkTextTemplate = "I just had a BIG WIN of {0} coins on the 'BelnoRix' App!";

        /// <summary>
        /// {0} receives the multiplied total plus the jackpot payoff when a jackpot win is shared.
        /// </summary>
        private string shareJackpotWinLinkTextTemplate = "I just had a JACKPOT WIN of {0} coins on the 'BelnoRix' App!";

        [SerializeField]
        private GameObject view;

        [SerializeField]
        private GameObject menuView;

        [SerializeField]
        private UILabel coinsLabel;

        [SerializeField]
        private Transform winnersContainer;

        [SerializeField]
        private Transform notWinPivot;

        [SerializeField]
        private Transform notWinRefundPivot;

        [SerializeField]
        private Transform winPivot;

        [SerializeField]
        private Transform winRefundPivot;

        [Space(5f)]
        [Header("2D/3D modes")]
        [SerializeField]
        private UILabel ViewRaceButtonLabel;

        [SerializeField]
        private string viewRace2DName = "VIEW RACE";

        [SerializeField]
        private string viewRace3DName = "REPLAY";

        /// <summary>
        /// These objects are active only in 2D mode; Show sets each to the inverse of mode3D.
        /// </summary>
        [SerializeField]
        private List<GameObject> objectsToHide = new List<GameObject>();

        /// <summary>
        /// The current race, bet type and mode are kept so that Start and ShowResults can run Show
        /// again with the same arguments.
        /// </summary>
        private IRaceInfo raceInfo;
        private BetType betType = BetType.Undefined;
        /// <summary>
        /// Set in Start; until then Show only records showOnStart and returns before filling any
        /// content.
        /// </summary>
        private bool initialized = false;
        private bool showOnStart = false;
        private bool mode3D = false;
        /// <summary>
        /// Holds the multiplier of the last won bet found in Show, or 1 when there is none.
        /// </summary>
        private int totalWinMultiplier = 1;
        /// <summary>
        /// Unrounded sum of estimated wins from Show; ShowWinState receives a rounded copy, while
        /// Share uses this value directly.
        /// </summary>
        private double totalCoins = 0d;
        private long jackpotCoins = 0L;
        /// <summary>
        /// True once a defined win state has been displayed since the last Hide; it keeps the win
        /// effect and the info popup hiding to one time per showing.
        /// </summary>
        private bool isShown = false;
        /// <summary>
        /// Reset by Show when the race or bet type changes and by Hide, so the share button is
        /// enabled again for a new race but stays disabled when the same race is shown again.
        /// </summary>
        private bool isShared = false;
        /// <summary>
        /// Prefab position of the winners container, used by RepositionWinners when no pivot is
        /// available.
        /// </summary>
        private Vector3 degfaultWinnersPos = Vector3.zero;
        private string defaultTitleName;
        /// <summary>
        /// Placeholder text shown wherever a name or amount cannot be produced.
        /// </summary>
        private const string error = "---";

        [NonSerialized]
        private WinState winState = WinState.Undefined;

        /// <summary>
        /// Check receives each condition together with LogType.Assert, and its boolean result
        /// controls the statements that depend on the checked reference, so a missing reference
        /// skips those steps instead of throwing.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            this.Check("socialServicePublisher", socialServicePublisher != null, LogType.Assert);

            // Captured here so RepositionWinners can restore the layout when a pivot is missing.
            degfaultWinnersPos = this.Check("winnersContainer", winnersContainer != null, LogType.Assert) ? winnersContainer.localPosition : Vector3.zero;            
            this.Check("notWinPivot", notWinPivot != null, LogType.Assert);
            this.Check("notWinRefundPivot", notWinRefundPivot != null, LogType.Assert);
            this.Check("winPivot", winPivot != null, LogType.Assert);
            this.Check("winRefundPivot", winRefundPivot != null, LogType.Assert);
            this.Check("collectButtonText", !string.IsNullOrEmpty(collectButtonText), LogType.Assert);
            this.Check("refundButtonText", !string.IsNullOrEmpty(refundButtonText), LogType.Assert);
            this.Check("refundCoinsText", !string.IsNullOrEmpty(refundCoinsText), LogType.Assert);
            this.Check("totalCoinsText", !string.IsNullOrEmpty(totalCoinsText), LogType.Assert);

            this.Check("raceCancelledView", raceCancelledView != null, LogType.Assert);
            this.Check("totalBet", totalLabel != null, LogType.Assert);
            this.Check("buttonGrid", buttonGrid != null, LogType.Assert);             
            this.Check("refundView", refundView != null, LogType.Assert);            
            this.Check("refundLabel", refundLabel != null, LogType.Assert);            
            this.Check("buttonLabel", buttonLabel != null, LogType.Assert);            
            // The prefab title is kept so Show can restore it when no race is given.
            defaultTitleName = this.Check("tittleLabel", tittleLabel != null, LogType.Assert) ? tittleLabel.text : error;            
            this.Check("coinsLabel", coinsLabel != null, LogType.Assert);
            this.Check("bigWinState", bigWinState != null, LogType.Assert);
            this.Check("regularWinState", regularWinState != null, LogType.Assert);
            this.Check("jackpotWinState", jackpotWinState != null, LogType.Assert);
            this.Check("view", view != null, LogType.Assert);
            this.Check("menuView", menuView != null, LogType.Assert);
            this.Check("totalView", totalView != null, LogType.Assert);
            this.Check("refundLabelWin", refundLabelWin != null, LogType.Assert);
            this.Check("refundViewWin", refundViewWin != null, LogType.Assert);
            this.Check("totalLabelWins", totalLabelWins != null && totalLabelWins.Any() && totalLabelWins.All(l => l != null), LogType.Assert);
            this.Check("jackpotLabelWins", jackpotLabelWins != null && jackpotLabelWins.Any() && jackpotLabelWins.All(l => l != null), LogType.Assert);
            this.Check("totalViewWin", totalViewWin != null, LogType.Assert);
            this.Check("coinsLabelWin", coinsLabelWin != null, LogType.Assert);
            
            // Starting state before results are known: showOnLoaded hidden, hideOnLoaded visible;
            // Show later flips both according to whether results can be shown.
            if (this.Check("showOnLoaded", showOnLoaded != null, LogType.Assert))
            {
                showOnLoaded.SetActive(false);
            }
            if (this.Check("hideOnLoaded", hideOnLoaded != null, LogType.Assert))
            {
                hideOnLoaded.SetActive(true);
            }            
            this.Check("progressIndicator", progressIndicator != null, LogType.Assert);            
            this.Check("sharingProgressIndicator", sharingProgressIndicator != null, LogType.Assert);            

            // Each subscription here is matched by an unsubscription in OnDestroy.
            if (this.Check("viewRaceButton", viewRaceButton != null, LogType.Assert))
            {
                viewRaceButton.Clicked += ViewRace;
            }
            if (this.Check("collectButton", collectButton != null, LogType.Assert))
            {
                collectButton.Clicked += OnCollectCoinsButtonPressed;
            }
            this.Check("closeButtonText", !string.IsNullOrEmpty(closeButtonText), LogType.Assert);
            // ShareScreenshot walks the first three rows by index, so three rows match the places
            // it marks.
            this.Check("raceWinners", raceWinners.Count == 3, LogType.Assert);
            if (this.Check("comingSoonMark", comingSoonMark != null, LogType.Assert))
            {
                comingSoonMark.SetActive(false);
            }
            if (this.Check("shareButton", shareButton != null, LogType.Assert))
            {
                shareButton.Clicked += OnShareButtonClicked;
            }
            this.Check("shareWinCaption", !string.IsNullOrEmpty(shareWinCaption), LogType.Assert);
            this.Check("shareBigWinCaption", !string.IsNullOrEmpty(shareBigWinCaption), LogType.Assert);
            this.Check("shareJackpotWinCaption", !string.IsNullOrEmpty(shareJackpotWinCaption), LogType.Assert);
            this.Check("shareWinLinkText", !string.IsNullOrEmpty(shareWinLinkText), LogType.Assert);
            this.Check("shareBigWinLinkTextTemplate", !string.IsNullOrEmpty(shareBigWinLinkTextTemplate), LogType.Assert);
            this.Check("shareJackpotWinLinkTextTemplate", !string.IsNullOrEmpty(shareJackpotWinLinkTextTemplate), LogType.Assert);
            if (this.Check("winMultiplyTemplate", !string.IsNullOrEmpty(winMultiplyTemplate), LogType.Assert))
            {
                // The replaced text is a backslash followed by n, which lets an edited template
                // carry line breaks.
                if (winMultiplyTemplate.Contains("{1}"))
                {
                    winMultiplyTemplate = winMultiplyTemplate.Replace("\\n", Environment.NewLine);
                }
                else
                {
                    winMultiplyTemplate = null;
                }
            }
            // After this block the jackpot template is either null or non-empty text containing
            // {1}; ShowWinState tests for empty before formatting.
            if (this.Check("jackpotWinTemplate", !string.IsNullOrEmpty(jackpotWinTemplate), LogType.Assert))
            {
                if (jackpotWinTemplate.Contains("{1}"))
                {
                    jackpotWinTemplate = winMultiplyTemplate.Replace("\\n", Environment.NewLine);
                }
                else
                {
                    jackpotWinTemplate = null;
                }
            }
        }

        /// <summary>
        /// Handlers are removed so buttons that outlive this view no longer call into it; the null
        /// checks match the cases where Awake skipped the subscription.
        /// </summary>
        protected override void OnDestroy()
        {
            if (viewRaceButton != null)
            {
                viewRaceButton.Clicked -= ViewRace;
            }
            if (collectButton != null)
            {
                collectButton.Clicked -= OnCollectCoinsButtonPressed;
            }
            if (shareButton != null)
            {
                shareButton.Clicked -= OnShareButtonClicked;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Loads the shown-race list if Show has not done so already, then marks the view
        /// initialized and replays a Show that was requested before Start with the stored race, bet
        /// type and mode. showOnStart is cleared afterwards, so the replay happens only once.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if (!areShownRacesLoded)
            {
                LoadShownRaces();
            }

            this.Check("IGuiSocialService", SocialService != null, LogType.Assert);
			this.Check("Tables", Tables != null, LogType.Assert);
            initialized = true;
            if (showOnStart)
            {
                Show(raceInfo, betType, mode3D);
                showOnStart = false;
            }
        }

        /// <summary>
        /// Classifies the result and updates the win panels. Only bets on this race and bet type
        /// that are not Closed count. Lost or BigWin is decided only when such bets exist and none
        /// is still Waiting. BigWin means every one of the first winCount placed runners has a won
        /// bet on it. Any won bet that misses BigWin yields Win, and a positive jackpot payoff
        /// upgrades Win or BigWin to its jackpot variant. Undefined remains when results are not
        /// ready, which hides the collect button.
        /// </summary>
        private void ShowWinState(bool showResults, IEnumerable<ICompetitorInfo> sortedRunners, int winPlaceCount, IEnumerable<BetRecord.Info> bets, IRaceInfo raceInfo, BetType betType, long refundCoins, long totalCoins, int winMultiplier)
        {
            winState = WinState.Undefined;
            jackpotCoins = 0L;
            if (showResults && bets != null && raceInfo != null)
            {
                var raceBets = bets.Where(b => b.IsPlacedOnRace(raceInfo.EventKey, betType) && b.BetStatus != BetStatus.Closed);
                var winBets = raceBets.Where(b => b.BetStatus == BetStatus.Won);
                if (raceBets.Count() > 0 && !(raceBets.Any(b => b.BetStatus == BetStatus.Waiting)))
                {
                    if (!winBets.Any())
                    {
                        winState = WinState.Lost;
                    }
                    else if (sortedRunners != null && sortedRunners.Any())
                    {                        
                        // Example: winPlaceCount 3 with two non-cancelled bets gives winCount 2.
                        // If both are won bets on the first two placed runners, the loop finds no
                        // gap and the result is BigWin; with one won bet on first place and one on
                        // third, the second runner has no won bet and the result is Lost, then Win
                        // below.
                        int winCount = Mathf.Min(winPlaceCount, raceBets.Count(b => b.BetStatus != BetStatus.Cancelled));
                        // Fewer placed runners than winCount cannot all be covered, so this counts
                        // as Lost, though a won bet still turns it into Win below.
                        if (sortedRunners.Count() < winCount)
                        {
                            winState = WinState.Lost;
                        }
                        else
                        {
                            bool haveLostBet = false;
                            for (int i = 0; i < winCount; i++)
                            {
                                var competitor = sortedRunners.ElementAt(i);
                                if (!winBets.Any(b => b.CompetitorKey.Equals(competitor.Key)))
                                {
                                    haveLostBet = true;
                                    break;
                                }
                            }
                            winState = haveLostBet ? WinState.Lost : WinState.BigWin;
                        }
                    }
                }

                // This also applies when some bets are still Waiting, so a won bet shows Win
                // before the whole race is settled.
                if (winState != WinState.BigWin && winBets.Any())
                {
                    winState = WinState.Win;
                }

                // The payoff is stored so the labels and the shared text can add it to the total.
                if ((winState == WinState.Win || winState == WinState.BigWin) && 
                    raceInfo.JackpotInfo != null && raceInfo.JackpotInfo.Payoff > 0L)
                {
                    winState = winState == WinState.BigWin ? WinState.JackpotBigWin : WinState.JackpotWin;
                    jackpotCoins = raceInfo.JackpotInfo.Payoff;
                }                                
            }

            // At most one of the three state objects is active; none is active for Lost or
            // Undefined.
            GameObjectHelper.SetActive(bigWinState, winState == WinState.BigWin);

            GameObjectHelper.SetActive(regularWinState, winState == WinState.Win);

            GameObjectHelper.SetActive(jackpotWinState, winState == WinState.JackpotWin || winState == WinState.JackpotBigWin);

            bool isWinState = winState != WinState.Lost && winState != WinState.Undefined;

            // While Undefined the collect button is hidden. For Lobby it shows in any defined
            // state. For AroundTheWorld or Bingo it shows only when the result is not a win; in 3D
            // mode this also requires every bet of that type on the race to be Cancelled. Other
            // bet types never show it.
            collectButton.SetActive(winState != WinState.Undefined && ((betType == BetType.Lobby) || 
                (((betType == BetType.AroundTheWorld) || (betType == BetType.Bingo)) && (!isWinState && (!mode3D ? true : Tables.GetRecords<BetRecord.Info>().Where(b => b.IsPlacedOnRace(raceInfo.EventKey, betType)).All(b => b.BetStatus == BetStatus.Cancelled))))));
            // Sharing is offered only for wins and only when the social service exists and is
            // initialized.
            shareButton.SetActive(isWinState && SocialService != null && SocialService.IsInitialized);

            // Win states use the win versions of the total and refund panels; the jackpot states
            // hide the win total panel and use totalLabelWins through the jackpot template
            // instead.
            GameObjectHelper.SetActive(totalView, !isWinState);
            GameObjectHelper.SetActive(refundView, !isWinState);
            GameObjectHelper.SetActive(totalViewWin, isWinState && winState != WinState.JackpotWin && winState != WinState.JackpotBigWin);
            GameObjectHelper.SetActive(refundViewWin, isWinState);

            if (isWinState)
            {                
                refundLabelWin.SetLabel(OddsHelper.CoinsToString(refundCoins));
                // The refund row is kept only when there are both a refund and winnings; a refund
                // alone is shown as the total under the refund caption.
                GameObjectHelper.SetActive(refundViewWin, refundCoins > 0 && totalCoins > 0);
                GameObjectHelper.SetActive(refundViewWin, refundCoins > 0 && totalCoins > 0);

                // Example: total 100, refund 20, multiplier 2, jackpot 500 gives {0} = 120 and {1}
                // = 500 + 200 + 20 = 720.
                if ((winState == WinState.JackpotWin || winState == WinState.JackpotBigWin) && !string.IsNullOrEmpty(jackpotWinTemplate))
                {
                    foreach (var l in totalLabelWins)
                    {
                        l.SetLabel(string.Format(jackpotWinTemplate, OddsHelper.CoinsToString(totalCoins + refundCoins), OddsHelper.CoinsToString(jackpotCoins + (totalCoins * winMultiplier) + refundCoins)));
                    }                   
                }          
                else if (winMultiplier != 1 && totalCoins > 0 && !string.IsNullOrEmpty(winMultiplyTemplate))
                {
                    foreach (var l in totalLabelWins)
                    {
                        l.SetLabel(string.Format(winMultiplyTemplate, OddsHelper.CoinsToString(totalCoins + refundCoins), OddsHelper.CoinsToString(totalCoins * winMultiplier + refundCoins)));
                    }                   
                }
				else
                {
                    foreach (var l in totalLabelWins)
                    {
                        l.SetLabel(OddsHelper.CoinsToString(totalCoins + refundCoins));
                    }
                }

                if (winState == WinState.JackpotWin || winState == WinState.JackpotBigWin)
                {
                    foreach (var l in jackpotLabelWins)
                    {
                        l.SetActive(true);
                        // The jackpot payoff is passed to the label as a float.
                        l.SetLabel((float)jackpotCoins);
                    }
                }
                else
                {
                    foreach (var l in jackpotLabelWins)
                    {
                        l.SetActive(false);
                    }
                }

                // Example: refund 50 with total 0 selects refundCoinsText; any positive total
                // selects totalCoinsText.
                coinsLabelWin.SetLabel(refundCoins > 0 && totalCoins <= 0 ? refundCoinsText : totalCoinsText);
            }
            else
            {
                // The lost and undefined branch uses the plain panels and applies the same refund
                // and multiplier rules as the win branch, without any jackpot handling.
                refundLabel.SetLabel(OddsHelper.CoinsToString(refundCoins));
                GameObjectHelper.SetActive(refundView, refundCoins > 0 && totalCoins > 0);

                if (winMultiplier != 1 && totalCoins > 0 && !string.IsNullOrEmpty(winMultiplyTemplate))
                {
                    totalLabel.SetLabel(string.Format(winMultiplyTemplate, OddsHelper.CoinsToString(totalCoins + refundCoins), OddsHelper.CoinsToString(totalCoins * winMultiplier + refundCoins)));
                }
				else
                {
                    totalLabel.SetLabel(OddsHelper.CoinsToString(totalCoins + refundCoins));
                }

                coinsLabel.SetLabel(refundCoins > 0 && totalCoins <= 0 ? refundCoinsText : totalCoinsText);
            }

            // The layout depends on whether the win panels are up and whether a refund row sits
            // beside the winnings.
            RepositionWinners(isWinState, refundCoins > 0 && totalCoins > 0, winPlaceCount);

            // Runs only for the first defined state since the last Hide, so running Show again for
            // the same race does not replay the effect.
            if (isWinState && !isShown && winEffect != null)
            {
                winEffect.Play();
            }

            if (!isShown && InfoPopupView.Initialized)
            {
                InfoPopupView.Instance.Hide();
            }
            // Stays false while Undefined, so the effect and the popup hiding can still run once
            // results arrive.
            isShown = winState != WinState.Undefined;
        }

        /// <summary>
        /// Picks one of four pivots from the win and refund flags, copies only its x and y in world
        /// space and keeps the container's own z. Without a pivot it falls back to the prefab local
        /// position. Then it lays out the rows for the win place count.
        /// </summary>
        private void RepositionWinners(bool winState, bool refund, int winPlaceCount)
        {
            if (winnersContainer == null) return;

            Transform pivot = null;
            if (winState)
            {
                pivot = refund ? winRefundPivot : winPivot;
            }
            else
            {
                pivot = refund ? notWinRefundPivot : notWinPivot;
            }
            if (pivot != null)
            {
                winnersContainer.transform.position = new Vector3(pivot.position.x, pivot.position.y, winnersContainer.transform.position.z);
            }
            else
            {
                winnersContainer.transform.localPosition = degfaultWinnersPos;
            }

            ArrangeWinners(winPlaceCount);
        } 
        
        /// <summary>
        /// Moves each active row to the local x and y configured for the given win place count,
        /// keeping its z; inactive or incomplete rows are skipped.
        /// </summary>
        private void ArrangeWinners(int winPlaceCount)
        {
            foreach (var w in raceWinners)
            {
                if (w != null && w.View != null && w.View.activeSelf)
                {
                    w.View.transform.localPosition = new Vector3(w.GetLocalPos(winPlaceCount).x, w.GetLocalPos(winPlaceCount).y, w.View.transform.localPosition.z);
                } 
            }
        }

        /// <summary>
        /// Waits for the end of the current frame before raising Shown, so listeners run after the
        /// frame in which the view changed.
        /// </summary>
        private IEnumerator DelayedShow()
        {
            yield return new WaitForEndOfFrame();
            EventSender.SendEvent(Shown);
        }

        public void ViewRace()
        {
            EventSender.SendEvent(ViewRaceClicked);
        }

        /// <summary>
        /// Marks a viewable race as shown before running Show again, so Show passes the menu
        /// redirect and opens the results view; nothing happens without a stored race or while the
        /// object is inactive.
        /// </summary>
        public void ShowResults()
        {
            if (raceInfo != null && gameObject.activeSelf)
            {
                if (IsRaceViewable(raceInfo, betType))
                {
                    AddShownRace(raceInfo.EventKey.CompositeIdHash);
                }

                Show(raceInfo, betType, mode3D);
            }
        }

        /// <summary>
        /// Only Lobby bets on Finished or Live races count; the shown-race list and the menu
        /// redirect rely on this.
        /// </summary>
        private bool IsRaceViewable(IRaceInfo raceInfo, BetType betType)
        {
            return raceInfo != null && betType == BetType.Lobby && (raceInfo.RaceStatus == RaceStatus.Finished || raceInfo.RaceStatus == RaceStatus.Live);
        }

        /// <summary>
        /// Player prefs key under which the shown-race dictionary is stored as JSON.
        /// </summary>
        private const string ShownResultsRacesName = "shownResultsRaces";

        /// <summary>
        /// Returns the number of runners in the race, placed or not, while sortedRunners receives
        /// only runners with a nonzero place, sorted by ascending place and copied into a list.
        /// Example: eight runners of which three have places gives a count of 8 and a list of
        /// three. Without a race or race record the count is 0 and the list is null.
        /// </summary>
        private int TryGetSortedRunners(IRaceInfo raceInfo, out IEnumerable<ICompetitorInfo> sortedRunners)
        {
            var runners = raceInfo != null ? GetRaceCompetitors(raceInfo.EventKey) : null;
            var filtered = raceInfo != null && runners != null ? runners.Where(c => raceInfo.CompetitorKeys.Contains(c.Key) && c.Status == CompetitorStatus.Runner) : null;
            int count = filtered != null ? filtered.Count() : 0;
            sortedRunners = filtered != null ? filtered.Where(r => r.Place != 0).OrderBy(r => r.Place).ToList() : null;
            return count;
        }

        /// <summary>
        /// Order matters: state is stored and the shown-race list loaded before the redirect test,
        /// and content is filled only after Start has run. Totals, winner rows and refunds come
        /// from the injected tables on every call, so calling again refreshes the view for the same
        /// race.
        /// </summary>
        public void Show(IRaceInfo raceInfo, BetType betType, bool mode3D)
        {
            gameObject.SetActive(true);

			// Sharing state carries over only when the same race and bet type are shown again.
			if (this.raceInfo == null || !this.raceInfo.Equals(raceInfo) || !this.betType.Equals(betType))
            {
                isShared = false;
            }
            if (shareButton != null)
            {
                shareButton.IsEnabled = !isShared;
            }

            this.raceInfo = raceInfo;
            this.betType = betType;
            this.mode3D = mode3D;

            if (!areShownRacesLoded)
            {
                LoadShownRaces();
            }

            // In 2D mode and outside the tutorial, a viewable race that has no jackpot payoff and
            // has not been marked shown opens menuView instead and returns before marking the
            // race; the same happens for any such race when menuView is absent. ShowResults later
            // marks it and shows the results.
            if (!mode3D && !SimpleTutorialController.isStarted)
            {
                if ((IsRaceViewable(raceInfo, betType) || menuView == null) && 
                    (raceInfo.JackpotInfo == null || raceInfo.JackpotInfo.Payoff <= 0) &&
                    !IsRaceShown(raceInfo.EventKey.CompositeIdHash))
                {
                    GameObjectHelper.SetActive(view, false);
                    GameObjectHelper.SetActive(menuView, true);

                    return;
                }
            }

            // From here on the results view is visible, so a viewable race is recorded as shown.
            if (IsRaceViewable(raceInfo, betType) && !IsRaceShown(raceInfo.EventKey.CompositeIdHash))
            {
                AddShownRace(raceInfo.EventKey.CompositeIdHash);
            }
            GameObjectHelper.SetActive(view, true);
            GameObjectHelper.SetActive(menuView, false);

            foreach (var o in objectsToHide)
            {
                GameObjectHelper.SetActive(o, !mode3D);
            }

            // Before Start the dependencies may not be injected yet, so the request is kept for
            // Start to replay.
            if (!initialized)
            {
                showOnStart = true;
                return;
            }

            GameObjectHelper.SetActive(comingSoonMark, false);
            ViewRaceButtonLabel.SetLabel(mode3D ? viewRace3DName : viewRace2DName);

            bool haveNotFinishedRace = false;
            IEnumerable<ICompetitorInfo> sortedRunners;
            var winnersCount = TryGetSortedRunners(raceInfo, out sortedRunners);            
            // This uses the IsPlacedOnRace overload that takes no bet type, unlike the filter in
            // ShowWinState; Closed bets are left out.
            var raceBets = raceInfo != null && Tables != null ? Tables.GetRecords<BetRecord.Info>().Where(b => b.IsPlacedOnRace(raceInfo.EventKey) && b.BetStatus != BetStatus.Closed) : null;
            totalCoins = 0d;
            totalWinMultiplier = 1;
            jackpotCoins = 0L;            
            if (raceBets != null)
            {
                foreach (var b in raceBets)
                {
                    if (b.BetStatus == BetStatus.Won)
                    {
                        // Each won bet adds its estimated place win, computed with the full runner
                        // count. The multiplier is taken from the last won bet seen rather than
                        // combined.
                        totalCoins += OddsHelper.GetEstimatedPlaceWin(b.WinNumerator, b.WinDenominator, b.PlaceNumerator, b.PlaceDenominator, b.Amount, winnersCount);
                        totalWinMultiplier = b.WinMultiplier;
                    }
                }
            }
            // Constants decides how many places are shown for this number of runners; that count
            // limits the winner rows and the BigWin check.
            int winPlaceCount = Constants.GetWinPlaceCount(winnersCount);
            int i = 0;

            // boundWinners is a prefix of raceWinners, so index j refers to the same row in both
            // lists; rows outside the prefix are hidden after the loop.
            List<RaceWinner> boundWinners = raceWinners.Take(winPlaceCount).ToList();
            for (int j = 0; j < boundWinners.Count(); j++)
            {
                if (j >= winPlaceCount || j >= boundWinners.Count() || boundWinners.ElementAtOrDefault(j) == null || boundWinners.ElementAtOrDefault(j).View == null)
                {
                    continue;
                }

                var w = boundWinners.ElementAtOrDefault(j);                
                var winnerText = error;
                var showOnBet = false;
                ICompetitorInfo winner = null;
                if (raceInfo != null && raceBets != null)
                {
                    // For a cancelled race no runner is assigned, and the flag hides this row and
                    // every later one.
                    if (raceInfo.RaceStatus == RaceStatus.Cancelled)
                    {
						haveNotFinishedRace = true;
                    }
                    else
                    {
                        // The j-th placed runner fills row j; a missing runner leaves the row
                        // hidden and does not increase i.
                        winner = sortedRunners.ElementAtOrDefault(j);

                        if (winner != null)
                        {
                            // Only a won bet on this runner with a matching sport type shows a bet
                            // amount on the row; a zero estimate shows the placeholder.
                            BetRecord.Info betRecord = raceBets.FirstOrDefault(b => b.BetStatus == BetStatus.Won && b.CompetitorKey.Equals(winner.Key) && b.SportEventType == raceInfo.SportEventType);
                            if (betRecord != null)
                            {
                                double coins = OddsHelper.GetEstimatedPlaceWin(betRecord.WinNumerator, betRecord.WinDenominator, betRecord.PlaceNumerator, betRecord.PlaceDenominator, betRecord.Amount, winnersCount);
                                w.BetLabel.SetLabel(coins > 0 ? OddsHelper.CoinsToString(coins) : error);
                                showOnBet = true;
                            }

                            if (!string.IsNullOrEmpty(winner.Name))
                            {
                                winnerText = string.Format("{0}({1})", winner.Name, winner.Number);
                            }
                            else
                            {
                                winnerText = error;
                            }                      
                            // i counts rows that received a runner; results are treated as
                            // complete only when every shown place has one.
                            i++;
                        }
                    }
                }
                else
                {
                    Debug.LogWarning(string.Format("RaceResultsView failed to get RaceRecord '{0}'", raceInfo != null ? raceInfo.EventKey.ToString() : string.Empty));
                }
                // A row is visible only when it has a runner and the race is not cancelled.
                GameObjectHelper.SetActive(w.View, winner != null && !haveNotFinishedRace);
                GameObjectHelper.SetActive(w.ShowOnBet, showOnBet);
                // Both bet balls are set active here; ShareScreenshot changes them for the capture
                // and its first callback sets YourBetBall on and MyBetBall off.
                GameObjectHelper.SetActive(w.YourBetBall, true);
                GameObjectHelper.SetActive(w.MyBetBall, true);
				raceWinners[j].NameLabel.SetLabel(winnerText);

                if (w != null && raceInfo != null)
                {
                    // The coloration is updated only when a runner was found, because
                    // ShowColoration returns early on a null key.
                    ShowColoration(w, winner != null ? winner.Key : null);
                }
            }

            var raceWinnersExcept = raceWinners.Except(boundWinners);
            foreach (var w in raceWinnersExcept)
            {
                GameObjectHelper.SetActive(w.View, false);
            }

            // Refunds are the stake amounts of Cancelled bets on this race, summed across all bet
            // types.
            long refundCoins = 0;
            if (raceInfo != null && Tables != null)
            {
                var bets = Tables.GetRecords<BetRecord.Info>().Where(b => b.IsPlacedOnRace(raceInfo.EventKey) && b.BetStatus == BetStatus.Cancelled);
                foreach (var b in bets)
                {
                    refundCoins += b.Amount;
                }
            }

			viewRaceButton.SetActive(raceInfo != null && (raceInfo.RaceStatus == RaceStatus.Finished || raceInfo.RaceStatus == RaceStatus.Live));
            // Example: total 0 with refund 50 shows refundButtonText, total 80 shows
            // collectButtonText, and both zero show closeButtonText.
            buttonLabel.SetLabel(refundCoins > 0 && totalCoins <= 0 ? refundButtonText : (totalCoins + refundCoins > 0 ? collectButtonText : closeButtonText));
            // Results count as ready when all shown places have runners, or when the race is
            // cancelled.
            bool showResults = raceInfo != null && ((winnersCount > 0 && i >= winPlaceCount) || raceInfo.RaceStatus == RaceStatus.Cancelled);
            // All bet records are passed because ShowWinState filters them by race and bet type
            // itself; the total is rounded to whole coins first.
            ShowWinState(showResults, sortedRunners, winPlaceCount, Tables.GetRecords<BetRecord.Info>(), raceInfo, betType, refundCoins, OddsHelper.RoundCoinsToInt(totalCoins), totalWinMultiplier);
            GameObjectHelper.SetActive(raceCancelledView, haveNotFinishedRace);
            GameObjectHelper.SetActive(showOnLoaded, showResults);
            GameObjectHelper.SetActive(hideOnLoaded, !showResults);
            if (buttonGrid != null)
            {
                buttonGrid.Reposition();
            }                     

            // The progress indicator stays up until results are ready and at least one competitor
            // record of the race is present in the tables.
            ShowProgress(showResults && raceInfo.CompetitorKeys.Any(c => Tables.GetRecord<ICompetitorInfo>(c) != null), raceInfo != null ? raceInfo.SportEventType : SportEventType.Undefined);

            if (raceInfo != null)
            {
                tittleLabel.SetLabel(raceInfo.Name);
            }

            // The timed name is the title that remains; without a race the prefab title captured
            // in Awake comes back.
            tittleLabel.SetLabel(raceInfo != null ? raceInfo.NameTimed : defaultTitleName);

            StartCoroutine(DelayedShow());
        }

        /// <summary>
        /// Shows or hides the main progress indicator by readiness, while the sharing indicator is
        /// always shown with the sport event type.
        /// </summary>
        private void ShowProgress(bool showResults, SportEventType sportEventType)
        {
            if (progressIndicator != null)
            {
                if (!showResults)
                {
                    progressIndicator.Show(sportEventType);
                }
                else
                {
                    progressIndicator.Hide();
                }
            }
            if (sharingProgressIndicator != null)
            {
				sharingProgressIndicator.Show(sportEventType);
            }
        }

        /// <summary>
        /// Chooses the mapping whose key equals the competitor key's event type, hides the view of
        /// every other mapping, and shows the chosen one with the competitor's coloration id when
        /// the competitor record exists. A null row or key returns before any view changes.
        /// </summary>
        private void ShowColoration(RaceWinner winnerView, ISportEventItemKey competitorKey)
        {
            if (winnerView == null || competitorKey == null)
            {	
                return;
            }

            ColorationView colorationView = null;
            RaceWinner.ColorationViewMapping mapping = winnerView.ColorationViewList.FirstOrDefault(p => p.Key == competitorKey.EventType);
            if (mapping != null)
            {
                colorationView = mapping.Value;
            }

			foreach (var m in winnerView.ColorationViewList)
            {
                if (m.Value != colorationView)
                {
                    m.Value.Hide();
                }
            }

            var competitor = Tables.GetRecord<ICompetitorInfo>(competitorKey);
            if (competitor != null && colorationView != null)
            {
                colorationView.Show(competitor.SportEventType, competitor.ColorationId);
            }
        }

        /// <summary>
        /// Reads the race record from the tables by key rather than using a passed race object.
        /// Competitor keys without a record, or whose status is not Runner, are skipped; null comes
        /// back only when the race record or its key list is missing.
        /// </summary>
        protected IEnumerable<ICompetitorInfo> GetRaceCompetitors(ISportEventKey eventKey)
        {
            var raceRecord = Tables.GetRecord<IRaceInfo>(eventKey);
            if (raceRecord == null || raceRecord.CompetitorKeys == null)
            {
                return null;
            }

            ICompetitorInfo record = null;
            List<ICompetitorInfo> runners = new List<ICompetitorInfo>();
            foreach (ISportEventItemKey c in raceRecord.CompetitorKeys)
            {
                record = Tables.GetRecord<ICompetitorInfo>(c);
                if (record != null && record.Status == CompetitorStatus.Runner)
                {
                    runners.Add(record);
                }
            }
            return runners;
        }

        /// <summary>
        /// Clears the stored race and the shown, shared and win state, so the next Show counts as a
        /// first showing again.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            raceInfo = null;
            betType = BetType.Undefined;
            isShown = false;
            isShared = false;
            winState = WinState.Undefined;

            EventSender.SendEvent(Hidden);
        }

        private void OnCollectCoinsButtonPressed()
        {
            EventSender.SendEvent(CollectAllClicked);
        }

        /// <summary>
        /// Reports closing without deactivating the object or clearing state, unlike Hide.
        /// </summary>
        public void Close()
        {
            EventSender.SendEvent(CloseClicked);
            EventSender.SendEvent(Hidden);
        }

        [NonSerialized]
        private bool areShownRacesLoded = false;

        [NonSerialized]
        private Dictionary<string, List<long>> shownRaces = new Dictionary<string, List<long>>();

        /// <summary>
        /// Reads the JSON dictionary of player id to hash array and keeps only the last 50 hashes
        /// for each player. Example: 70 stored hashes skip the first 20. Null arrays are dropped.
        /// Trimming happens only here, so a list can grow past 50 during a session. An empty stored
        /// string clears any entries.
        /// </summary>
        private void LoadShownRaces()
        {
            if (areShownRacesLoded)
            {
                return;
            }

            string str = PlayerPrefsManager.GetString(ShownResultsRacesName, string.Empty);
            if (!string.IsNullOrEmpty(str))
            {
                shownRaces.Clear();
                var deserializeObject = JsonSerializer.Deserialize<Dictionary<string, long[]>>(str);
                if (deserializeObject != null)
                {
                    foreach (var o in deserializeObject)
                    {
                        if (o.Value != null)
                        {
                            shownRaces.Add(o.Key, o.Value.Skip(Math.Max(0, o.Value.Length - 50)).ToList());
                        }
                    }
                }
            }
            else if (shownRaces != null && shownRaces.Any())
            {
                shownRaces.Clear();
            }

            areShownRacesLoded = true;
        }

        /// <summary>
        /// Writes the whole dictionary and calls Save on the prefs manager right away, so each
        /// change is stored in full.
        /// </summary>
        private void SaveShownRaces()
        {
            string json;
            JsonSerializer.Serialize(shownRaces, out json);
            PlayerPrefsManager.SetString(ShownResultsRacesName, json);
            PlayerPrefsManager.Save();
        }

        /// <summary>
        /// Ignores a hash of -1 and an unknown player (no player or id "-1"); a hash already in the
        /// list leaves it unchanged, and the prefs are written only when a hash is added.
        /// </summary>
        private void AddShownRace(long idHash)
        {
            if (idHash == -1 || Player == null || Player.Id == "-1")
            {
                return;
            }
            List<long> shownRaceIds;
            if (!shownRaces.TryGetValue(Player.Id, out shownRaceIds))
            {
                shownRaceIds = new List<long>();
                shownRaces.Add(Player.Id, shownRaceIds);
            }
            if (!shownRaceIds.Contains(idHash))
            {
                shownRaceIds.Add(idHash);
                SaveShownRaces();
            }
        }

        /// <summary>
        /// Counterpart of AddShownRace under the same guards; the prefs are written only when a
        /// hash was actually removed.
        /// </summary>
        private void RemoveShownRace(long idHash)
        {
            if (idHash == -1 || Player == null || Player.Id == "-1")
            {
                return;
            }
            List<long> shownRaceIds;
            if (shownRaces.TryGetValue(Player.Id, out shownRaceIds) && shownRaceIds.Contains(idHash))
            {
                shownRaceIds.Remove(idHash);
                SaveShownRaces();
            }
        }

        /// <summary>
        /// Returns false for an empty dictionary or a hash of -1; for an unknown player it also
        /// logs a warning, so such races are always treated as not shown.
        /// </summary>
        private bool IsRaceShown(long idHash)
        {
            if (!shownRaces.Any() || idHash == -1)
            {
                return false;
            }

            if (Player == null || Player.Id == "-1")
            {
                Debug.LogWarningFormat("RaceResultsView failed to get Player to detect is '{0}' race shown", idHash);
                return false;
            }

            List<long> shownRaceIds;
            return shownRaces.TryGetValue(Player.Id, out shownRaceIds) && shownRaceIds.Contains(idHash);
        }

        /// <summary>
        /// Empties only the current player's list and writes the prefs only if that list had
        /// entries.
        /// </summary>
        private void ClearShownRaces()
        {
            if (shownRaces == null || !shownRaces.Any() || Player == null || Player.Id == "-1")
            {
                return;
            }

            List<long> shownRaceIds;
            if (shownRaces.TryGetValue(Player.Id, out shownRaceIds) && shownRaceIds.Any())
            {
                shownRaceIds.Clear();
                SaveShownRaces();
            }
        }

        /// <summary>
        /// When the player is not logged in this call only starts login and does not share.
        /// </summary>
        public void OnShareButtonClicked()
        {
            if (SocialService == null || !SocialService.IsInitialized)
            {
                return;
            }

            if (SocialService.IsLoggedIn)
            {
                Share(raceInfo, betType);
            }
            else
            {
                SocialService.Login();
            }
        }

        /// <summary>
        /// The shared text depends on winState: BigWin reports the multiplied total, jackpot states
        /// add the jackpot payoff, and every other state uses the generic caption and text. The
        /// picture path is built from Constants.DataUrl and a file name for the state. The link
        /// carries the event type, id, provider and bet type when a race key is present, or only
        /// the tracking parameters otherwise; the user id falls back to "-1".
        /// </summary>
        public void Share(IRaceInfo raceInfo, BetType betType)
        {
            if (socialServicePublisher == null)
            {
                Debug.LogWarning("RaceResultsView failed to share due to SocialServicePublisher is null");
                return;
            }
            string caption;
            string linkText;
			string pictureUrl = Constants.DataUrl + "/icons/sharing/";
            if (winState == WinState.BigWin)
            {
                linkText = string.Format(shareBigWinLinkTextTemplate, OddsHelper.CoinsToString(totalCoins * totalWinMultiplier));
                caption = shareBigWinCaption;
                pictureUrl += "bigwin.jpg";
            }
            else if (winState == WinState.JackpotWin || winState == WinState.JackpotBigWin)
            {
                linkText = string.Format(shareJackpotWinLinkTextTemplate, OddsHelper.CoinsToString(totalCoins * totalWinMultiplier + jackpotCoins));
                caption = shareJackpotWinCaption;
                pictureUrl += "jackpot.jpg";
            }
            else 
            {
                linkText = shareWinLinkText;
                caption = shareWinCaption;
                pictureUrl += "win.jpg";
            }
            var linkUrl = raceInfo != null && raceInfo.EventKey != null ? string.Format("http://apps.example/launch/belnorix?event_type={0}&event_id={1}&event_provider={2}&bet_type={3}&pid=fb_share&fb_uid={4}", (int)raceInfo.EventKey.EventType, raceInfo.EventKey.EventId, raceInfo.EventKey.ProviderId, (int)betType, SocialService != null ? SocialService.UserId : "-1") : string.Format("http://apps.example/launch/belnorix?pid=fb_share&fb_uid={0}", SocialService != null ? SocialService.UserId : "-1");

            var rInfo = raceInfo;
            var bType = betType;

            ShareScreenshot("win", pictureUrl, linkUrl, caption, linkText, delegate (bool shared) {
                TrackSharing(shared, rInfo, bType);
            });
        }

        /// <summary>
        /// Only successful shares are reported, with the race and bet type that were captured when
        /// sharing started.
        /// </summary>
        private void TrackSharing(bool shared, IRaceInfo raceInfo, BetType betType)
        {
            if (!shared || AnalyticsManager == null || SocialService == null)
            {
                return;
            }

            AnalyticsManager.TrackShareEvent(SocialService.UserId, raceInfo.EventKey, betType);
        }

        /// <summary>
        /// Before the capture, each of the first three places that has a won bet of this bet type
        /// and sport type gets YourBetBall hidden and MyBetBall shown. The first delegate given to
        /// the publisher sets all three rows back to YourBetBall on and MyBetBall off; the second
        /// records success, disables the share button after a successful share and forwards the
        /// result. Without a publisher onFinish receives false right away.
        /// </summary>
        private void ShareScreenshot(string textureName, string pictureUrl, string linkUrl, string caption, string linkText, Action<bool> onFinish)
        {
            if (socialServicePublisher == null)
            {
                EventSender.SendEvent<bool>(onFinish, false);
                return;
            }

            // Prepare share screenshot -> mark your winning bets.
            IEnumerable<ICompetitorInfo> runners;            
            TryGetSortedRunners(raceInfo, out runners);
            for (int winner = 0; winner < 3; winner++)
            {
                if (winner >= raceWinners.Count || raceWinners[winner] == null || raceInfo == null || runners == null || Tables == null || raceInfo.RaceStatus == RaceStatus.Cancelled)
                {
                    continue;
                }                
                // Detect winner.
                ICompetitorInfo w = runners.FirstOrDefault(c => c.Place == winner + 1);
                if (w == null)
                {
                    continue;
                }

                // The lookup runs over all bet records and matches competitor, bet type, sport
                // type and Won status.
                BetRecord.Info b = Tables.GetRecords<BetRecord.Info>().FirstOrDefault(B => B.CompetitorKey.Equals(w.Key) && B.BetType == betType && B.SportEventType == raceInfo.SportEventType && B.BetStatus == BetStatus.Won);
                if (b == null)
                {
                    continue;
                }
                // Mark winning bet.
                GameObjectHelper.SetActive(raceWinners[winner].YourBetBall, false);
                GameObjectHelper.SetActive(raceWinners[winner].MyBetBall, true);                
            }

            socialServicePublisher.ShareScreenshot(pictureUrl, linkUrl, textureName, caption, linkText, delegate
                {   // Restore original view.
                    for (int i = 0; i < 3; i++)
                    {
                        if (i < raceWinners.Count && raceWinners[i] != null)
                        {
                            GameObjectHelper.SetActive(raceWinners[i].YourBetBall, true);
                            GameObjectHelper.SetActive(raceWinners[i].MyBetBall, false);
                        }
                    }
                }, 
            delegate (bool ok) 
            {
                isShared = ok;
                if (shareButton != null)
                {
                    shareButton.IsEnabled = !isShared;
                }
                EventSender.SendEvent(onFinish, ok);                
            });
        }        

        /// <summary>
        /// Same result handling as ShareScreenshot, but calls the publisher's Share without marking
        /// any rows.
        /// </summary>
        private void Share(string pictureUrl, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish)
        {
            if (socialServicePublisher == null)
            {
                EventSender.SendEvent(onFinish, false);
                return;
            }
            socialServicePublisher.Share(pictureUrl, linkUrl, textureName, caption, linkText, delegate(bool ok)
            {
                isShared = ok;
                if (shareButton != null)
                {
                    shareButton.IsEnabled = !isShared;
                }
                EventSender.SendEvent(onFinish, ok);    
            });
        } 

        /// <summary>
        /// Serialized data for one winner row: its child objects, one local position per win place
        /// count, and coloration views by sport event type.
        /// </summary>
        [Serializable]
        private class RaceWinner
        {
            [Serializable]
            public class ColorationViewMapping : UnityKeyValuePair<SportEventType, ColorationView>
            {
            }
            
            public GameObject ShowOnBet
            {
                get
                {
                    return showOnBet;
                }
            }

            public UILabel BetLabel
            {
                get
                {
                    return betLabel;
                }
            }

            public UILabel NameLabel
            {
                get
                {
                    return nameLabel;
                }
            }

            public GameObject View
            {
                get
                {
                    return view;
                }
            }

            public GameObject YourBetBall
            {
                get
                {
                    return yourBetBall;
                }
            }

            public GameObject MyBetBall
            {
                get
                {
                    return myBetBall;
                }
            }

            public IEnumerable<ColorationViewMapping> ColorationViewList
            {
                get
                {
                    return colorationViewList;
                }
            }

            /// <summary>
            /// Example: winPlaceCount 2 reads the second entry; a count of zero or beyond the list
            /// gives Vector2.zero.
            /// </summary>
            public Vector2 GetLocalPos(int winPlaceCount)
            {
                int index = winPlaceCount - 1;
                if (index < 0 || index >= winnerCountPosList.Count)
                {
                    return Vector2.zero;
                }
                return winnerCountPosList[index];
            }

            [SerializeField]
            private GameObject showOnBet;

            [SerializeField]
            private UILabel betLabel;

            [SerializeField]
            private UILabel nameLabel;

            [SerializeField]
            private GameObject view;

            [SerializeField]
            private GameObject yourBetBall;

            [SerializeField]
            private GameObject myBetBall;

            [SerializeField]
            private List<Vector2> winnerCountPosList = new List<Vector2>();

            [SerializeField]
            private List<ColorationViewMapping> colorationViewList = new List<ColorationViewMapping>();
        }

        /// <summary>
        /// Undefined means results are not settled or cannot be shown; the jackpot variants mark a
        /// positive jackpot payoff on top of a win or big win.
        /// </summary>
        private enum WinState
        {
            Undefined,
            Lost,
            Win,
            BigWin,
            JackpotWin,
            JackpotBigWin
        }
    }
}
