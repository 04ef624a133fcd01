/*
 * Displays the bingo screen: the selected card in a card view and a grid view, or a progress
 * indicator while nothing can be shown. Data is refreshed through UpdateBingoCardsSignal. The
 * first successful refresh while active marks the view initialized and updated, and UpdateView
 * then picks a card, shows it and schedules a coroutine that closes races that started without a
 * bet. The selected card id is static, so it is shared by instances and kept through Free. A
 * welcome popup keeps being offered until the player closes it, which is remembered in player
 * prefs.
 */
namespace BelnoRix.Gui
{
    using System.Linq;

    using UnityEngine;

    using UnityLibrary.Additions;
    using UnityLibrary.Extensions;
    using UnityLibrary.Helpers;
    using UnityLibrary.Network;
	using UnityLibrary.Tables;

    using BelnoRix.Networking;
	
	using BelnoRix.Tutorial;

    public class BingoGameView : GameViewBase
    {
		/// <summary>
		/// Player prefs key; a nonzero stored value means the welcome popup was already closed.
		/// </summary>
		private const string IsWelcomeToBingoShownName = "isWelcomeToBingoShown";

        [SerializeField]
        private BingoCardView bingoCardView;

        [SerializeField]
        private BingoCardGridView bingoCardGridView;

        [SerializeField]
        private ProgressIndicator progressIndicator;
        
        [SerializeField]
        private WelcomeToBingoLoader welcomeToBingoLoader;

		[SerializeField]
        private SetFriendsTabActiveCommand setFriendsTabActiveCommand;
        
		/// <summary>
		/// Set by BingoGame before showing when still null, and passed to
		/// setFriendsTabActiveCommand in Start.
		/// </summary>
		public FriendsLoader FriendsLoader;

		/// <summary>
		/// Static, so the selection is shared across instances and survives Free; -1 means no card
		/// is selected.
		/// </summary>
		private static long selectedBingoCardId = -1;

        /// <summary>
        /// One-shot callback from ShowAndResetView, sent and cleared by the next UpdateView.
        /// </summary>
        private System.Action onViewUpdated;

		/// <summary>
		/// Handle of the running DelayedCloseEvents coroutine, kept so Hide or a reschedule can
		/// stop it.
		/// </summary>
		private System.Collections.IEnumerator delayedCloseEventsCoroutine;

        private bool isWelcomeToBingoShown = true;

        /// <summary>
        /// Set by the first successful refresh while active and reset by Free; until then
        /// ValidateCurrentBingoCard returns false.
        /// </summary>
        private bool wasDataUpdated;

        [Inject]
        public UpdateBingoCardsSignal UpdateBingoCardsSignal
        {
            get;
            private set;
        }
        
        [Inject]
        public BingoCardSelectedSignal BingoCardSelectedSignal
        {
            get;
            private set;
        }
		
		[Inject]
		public Constants Constants
        {
            get;
            private set;
        }

        protected override void Awake()
        {
            base.Awake();
			
			this.Check("bingoCardGridView", this.bingoCardGridView != null, LogType.Warning);
            this.Check("progressIndicator", this.progressIndicator != null, LogType.Warning);

			if (this.Check("welcomeToBingoLoader", this.welcomeToBingoLoader != null, LogType.Warning))
			{
				this.welcomeToBingoLoader.Closed += this.OnWelcomeToBingoClosed;
			}
			
			if (this.Check("bingoCardView", this.bingoCardView != null, LogType.Warning))
            {
                this.bingoCardView.Hide();
                this.bingoCardView.RaceSelected += this.OnRaceSelected;
            }

			// A missing key reads as 0, meaning the popup has not been closed yet.
			this.isWelcomeToBingoShown = PlayerPrefsManager.GetInt(IsWelcomeToBingoShownName, 0) != 0;
        }
        
        protected override void Start()
        {
            base.Start();

            if (this.Check("setFriendsTabActiveCommand", this.setFriendsTabActiveCommand != null, LogType.Warning))
            {
                this.setFriendsTabActiveCommand.FriendsLoader = this.FriendsLoader;
            }
            
            this.BingoCardSelectedSignal.AddListener(this.OnBingoCardSelected);
        }

        protected override void OnDestroy()
        {
            if (this.bingoCardView != null)
            {
                this.bingoCardView.RaceSelected -= this.OnRaceSelected;
            }

            if (this.BingoCardSelectedSignal != null)
            {
                this.BingoCardSelectedSignal.RemoveListener(this.OnBingoCardSelected);
            }
			
			if (this.welcomeToBingoLoader != null)
			{
				this.welcomeToBingoLoader.Closed -= this.OnWelcomeToBingoClosed;
			}

            base.OnDestroy();
        }

        /// <summary>
        /// Stores onFinish and shows with no update delay; the callback is sent at the end of the
        /// next UpdateView.
        /// </summary>
        public void ShowAndResetView(System.Action onFinish)
        {
            this.onViewUpdated = onFinish;
            this.Show(0.0f);
        }

        public override void Hide()
        {
			if (this.bingoCardView != null)
            {
                this.bingoCardView.Hide();
            }

            if (this.bingoCardGridView != null)
            {
                this.bingoCardGridView.Hide();
            }

            if (this.progressIndicator != null)
            {
                this.progressIndicator.Hide();
            }
			
			// Races are not auto-closed while hidden; the next successful validation schedules the
			// coroutine again.
			this.StopCoroutine(ref this.delayedCloseEventsCoroutine);

            base.Hide();
        }

        public override void Free(bool otherGameActivated)
        {
			if (this.bingoCardView != null)
            {
                this.bingoCardView.Free();
            }

            // Forces the next show to wait for a fresh data refresh before a card is displayed.
            this.wasDataUpdated = false;

            base.Free(otherGameActivated);
        }

		/// <summary>
		/// A race is enabled during the tutorial; otherwise it is enabled when it is waiting and
		/// either starts in the future or comes from a live-betting provider, or when an unclosed
		/// bingo bet is placed on it. Null inputs disable it outside the tutorial. Example: a
		/// waiting race from a non-live provider that started a minute ago is enabled only if it
		/// has an open bingo bet.
		/// </summary>
		public static bool IsRaceEnabled(IRaceInfo r, System.Collections.Generic.IEnumerable<BetRecord.Info> bets, RacecourseContextsManager racecourseContextsManager, IDateTimeProvider dateTimeProvider, Constants constants)
		{
			if (SimpleTutorialController.isStarted)
			{
				return true;
			}

			if (r == null || bets == null || dateTimeProvider == null || constants == null)
			{
				return false;
			}

			var hasEventStarted = r.RaceStatus == RaceStatus.Waiting && (r.StartTime > dateTimeProvider.UtcNow ||
				constants.LiveBettingProviderIds.Contains(r.EventKey.ProviderId));

			return hasEventStarted ||
				bets.Any(b => b.IsPlacedOnRace(r.EventKey, BetType.Bingo)
					&& b.BetStatus != BetStatus.Closed);
		}

		/// <summary>
		/// Fills winsTemplate with the number of winning cards and a total equal to that number
		/// plus the cards with a lost or cancelled race. Cards with neither are left out. Example:
		/// 5 cards, 2 winning and 1 with a lost race, gives 2 and 3. Returns null without a player
		/// or tables, or when the player is not logged in.
		/// </summary>
		public override string GetWins(IPlayer player, IHPTablesManager tables)
		{
			if (player == null || tables == null || player.PlayerStatus == PlayerStatus.NotLoggedIn)
			{
				return null;
			}

			var bingoCards = tables.GetRecords<IBingoCard>().ToList();
			var bingoCardsLost = bingoCards.Count(c => c.Summary.HasCancelledRace || c.Summary.HasLostRace);
			var bingoCardsWin = bingoCards.Count(c => c.Summary.IsWinning);
			var bingoCardsTotal = bingoCardsLost + bingoCardsWin;

			return string.Format(winsTemplate, bingoCardsWin, bingoCardsTotal);
		}
		
		/// <summary>
		/// Records the close both in memory and in saved player prefs so the popup stays hidden
		/// from now on.
		/// </summary>
		private void OnWelcomeToBingoClosed()
		{
			this.isWelcomeToBingoShown = true;
			PlayerPrefsManager.SetInt(IsWelcomeToBingoShownName, 1);
			PlayerPrefsManager.Save();
		}

        protected override void UpdateView()
        {
            this.ShowCurrentBingoCard();

            EventSender.SendEvent(this.onViewUpdated);
            // Cleared after sending so a later update does not repeat the callback.
            this.onViewUpdated = null;
			
			// The popup needs initialization and more than 3 seconds of real time since
			// DiscoverGameView.PlayTime; an earlier update skips it and a later one may show it.
			if (!this.isWelcomeToBingoShown && this.IsInitialized)
			{
				if (this.welcomeToBingoLoader != null)
				{
                    const float WELCOME_TO_BINGO_SHOW_DELAY = 3.0f;

                    if (Time.realtimeSinceStartup - DiscoverGameView.PlayTime > WELCOME_TO_BINGO_SHOW_DELAY)
                    {
					    this.welcomeToBingoLoader.Show();
                    }
				}
			}
        }

        private void ShowCurrentBingoCard()
        {
            // IsInitialized is overwritten with the validation result, so it drops back to false
            // while the data has not been refreshed.
            this.IsInitialized = this.ValidateCurrentBingoCard();

            if (this.IsInitialized && selectedBingoCardId != -1)
            {
                if (this.bingoCardView != null)
                {
                    this.bingoCardView.Show(selectedBingoCardId);
                }

                if (this.bingoCardGridView != null)
                {
                    this.bingoCardGridView.Show(selectedBingoCardId);
                }
                
                if (this.progressIndicator != null)
                {
                    this.progressIndicator.Hide();
                }
            }
            else
            {
                if (this.bingoCardView != null)
                {
                    this.bingoCardView.Hide();
                }

                if (this.bingoCardGridView != null)
                {
                    this.bingoCardGridView.Hide();
                }

                if (this.progressIndicator != null)
                {
                    this.progressIndicator.Show();
                }
            }
        }

        private void OnBingoCardSelected(IBingoCard bingoCard)
        {
            // A null card clears the selection, so validation falls back to the first card.
            selectedBingoCardId = (bingoCard != null) ? bingoCard.Id : -1;
            this.UpdateView();
        }

        /// <summary>
        /// Fixes the selection first. Then, only once initialized and refreshed, it finds the
        /// earliest start among unbet pre-live races on all cards and schedules the close coroutine
        /// for it. Example: unbet races starting in 40 and 10 minutes give the 10-minute one;
        /// MinValue means none was found.
        /// </summary>
        private bool ValidateCurrentBingoCard()
        {
            var records = this.Tables.GetRecords<IBingoCard>();

            // With exactly one card that card is always the selected one.
            if (records.Count() == 1)
            {
                selectedBingoCardId = records.First().Id;
            }
            else if (selectedBingoCardId == -1)
            {
                // Show the first card if none is selected
                var record = records.FirstOrDefault();
                if (record != null)
                {
                    selectedBingoCardId = record.Id;
                }
            }

            // Warns only when initialized with nothing to select; an empty table before
            // initialization stays silent.
            if (this.IsInitialized && selectedBingoCardId == -1)
            {
                Debug.LogWarningFormat(this, "BingoGameView : No Bingo cards to show.");
            }

            if (!this.IsInitialized || !this.wasDataUpdated)
            {
                return false;
            }

            // MinValue doubles as "none found", which is why the first candidate always replaces
            // it.
            var minStartTime = System.DateTime.MinValue;
            foreach (var bingoCard in records)
            {
                // Candidates are races that are waiting or have no odds and whose provider is not
                // a live-betting one, the same filter DelayedCloseEvents uses.
                var races = bingoCard.Races.Where(r => (r.RaceStatus == RaceStatus.Waiting || r.RaceStatus == RaceStatus.NoOdds) &&
                                                          !this.Constants.LiveBettingProviderIds.Contains(r.EventKey.ProviderId));
                foreach (var r in races)
                {
                    // Only races with no bet on them count; the earliest such race sets the time.
                    if ((r.StartTime < minStartTime || minStartTime == System.DateTime.MinValue) &&
                        !bingoCard.Bets.Any(b => b.IsPlacedOnRace(r.EventKey, b.BetType)))
                    {
                        minStartTime = r.StartTime;
                    }
                }
            }

            // Called even with MinValue so that any earlier coroutine is stopped.
            this.ResetDelayedCloseEvents(minStartTime);

            return true;
        }
		
		/// <summary>
		/// Stops any previous coroutine and starts a new one only when the start time has not yet
		/// passed; a past time or MinValue leaves nothing scheduled. Example: a start 90 seconds
		/// from now waits 90 seconds.
		/// </summary>
		protected void ResetDelayedCloseEvents(System.DateTime minStartTime)
		{
			this.StopCoroutine(ref this.delayedCloseEventsCoroutine);
			
			if (minStartTime != System.DateTime.MinValue)
			{
				var timeSpan = minStartTime - this.DateTimeProvider.UtcNow;
				var totalSeconds = (float)timeSpan.TotalSeconds;
				if (totalSeconds >= 0.0f)
				{
					this.delayedCloseEventsCoroutine = this.DelayedCloseEvents(totalSeconds);
					this.StartCoroutine(this.delayedCloseEventsCoroutine);
				}
			}
		}

        /// <summary>
        /// After the delay it re-reads all cards and gathers started, unbet, pre-live races to
        /// close, while listing every event any card has a bet on. The table close call receives
        /// both lists and runs only if at least one race qualifies.
        /// </summary>
        private System.Collections.IEnumerator DelayedCloseEvents(float delay)
        {
            yield return new UnityEngine.WaitForSeconds(delay);

            var bingoCards = this.Tables.GetRecords<IBingoCard>();
			var eventsToClose = new System.Collections.Generic.List<ISportEventKey>();
			var usedEvents = new System.Collections.Generic.List<ISportEventKey>();

            foreach (var bingoCard in bingoCards)
            {
                var races = bingoCard.Races.Where(r => (r.RaceStatus == RaceStatus.Waiting || r.RaceStatus == RaceStatus.NoOdds) &&
                                                          !this.Constants.LiveBettingProviderIds.Contains(r.EventKey.ProviderId));
                foreach (var r in races)
                {
                    if (r.StartTime < this.DateTimeProvider.UtcNow && !bingoCard.Bets.Any(b => b.IsPlacedOnRace(r.EventKey, b.BetType)))
                    {
						eventsToClose.Add(r.EventKey);
                    }
                }
				
				// Events from every card's bets are gathered, not only those of the card being
				// scanned.
				usedEvents.AddRange(bingoCard.Bets.Select(b => b.EventKey));
            }

            if (eventsToClose.Any())
            {
				global::UnityLibrary.Tables.TablesManagerBase<TablesManager>.Instance.GetTable<BingoCardTable>().CloseSportEvents(eventsToClose, usedEvents, true);
            }
        }

        /// <summary>
        /// The returned sender covers race info and also subscribes to changes of the bingo card
        /// and bet tables.
        /// </summary>
        protected override UnityLibrary.Tables.TableContainer.EventSender CreateEventSender()
        {
            return this.Tables.CreateEventSender<IRaceInfo>()
                              .SubscribeTableChanged<BingoCardTable>()
                              .SubscribeTableChanged<BetTable>();
        }
        
        /// <summary>
        /// Only the first successful refresh while active sets wasDataUpdated. If the view is not
        /// yet initialized, that refresh initializes it and updates at once when it is active in
        /// the hierarchy. onSuccess is sent after every success, and a missing signal means neither
        /// callback is sent.
        /// </summary>
        protected override void DispatchUpdateDataSignal(System.Action onSuccess, System.Action<IHttpError> onError, bool abortable)
        {
            if (this.UpdateBingoCardsSignal != null)
            {
                this.UpdateBingoCardsSignal.Dispatch(() =>
                {
                    if (!this.wasDataUpdated && this.isActive)
                    {
                        this.wasDataUpdated = true;

                        if (!this.IsInitialized)
                        {
                            this.IsInitialized = true;
                            if (this.gameObject.activeInHierarchy)
                            {
                                this.UpdateView();
                            }
                        }
                    }

                    EventSender.SendEvent(onSuccess);
                },
                (e) =>
                {
                    EventSender.SendEvent(onError, e);
                },
                abortable);
            }
        }
    }
}
