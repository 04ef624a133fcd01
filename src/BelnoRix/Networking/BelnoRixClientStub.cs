/*
 * An offline client that answers each server command from one template string held in memory
 * instead of a network call. Each command replaces placeholder tokens such as {RACESTATUS} or
 * {CURRENTDATE} in the template, reads the result through the base class's begin and end reading
 * transaction, and reports the outcome through SendEvent. It drives one scripted race. Login
 * resets the session and connects, PlaceBet records bets that are settled at once and schedules
 * the race to go live, and the finish signal moves it to Finished. The race status, start time,
 * race key, bets and bet counter are shared by all commands and cleared on login and logout.
 */
namespace BelnoRix.Networking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityLibrary.Additions;
    using UnityLibrary.Debuging;
    using UnityLibrary.Network;
    using UnityLibrary.Serialization;
    using UnityLibrary.SocialService;

    using IDateTimeProvider = UnityLibrary.Network.IDateTimeProvider;

    public partial class BelnoRixClientStub : ClientBase, IBelnoRixClient
    {
        /// <summary>
        /// Template text from the constructor. The commands that read data build their payload by
        /// replacing tokens in a copy of it, while PlaceBet and CloseBets pass it to SendEvent
        /// unchanged.
        /// </summary>
        private string data = string.Empty;

        /// <summary>
        /// Set on the first UpdateRaces or UpdateCompetitors call to the current UTC time shifted
        /// by Dt minutes, and cleared by Reset. Every later call in the same session therefore
        /// reports the same race date and time.
        /// </summary>
        private DateTime? tutorialRaceStartDateTime = null;

        /// <summary>
        /// Moves from Undefined to Waiting on the first update, to Live in SetLiveTutorialRace, and
        /// to Finished in FinishTutorialRace. Its integer value fills the {RACESTATUS} token.
        /// </summary>
        private RaceStatus tutorialRaceStatus = RaceStatus.Undefined;

        /// <summary>
        /// PlaceBet adopts a bet's event key only while this is null, which is the value Reset
        /// leaves it at.
        /// </summary>
        private ISportEventKey tutorialRaceKey = SportEventKey.InvalidKey;

        /// <summary>
        /// Delay passed to SendMainThreadEvent after a bet is placed, before SetLiveTutorialRace
        /// runs.
        /// </summary>
        private const float SetLiveTutorialRaceDelay = 2f;

        private LoginRequestData loginRequest;

        /// <summary>
        /// Remembers whether the last reported state was Connected, so LoggedIn and LoggedOut fire
        /// only when that changes and not on every state change.
        /// </summary>
        private bool isLastLoggedIn;

        /// <summary>
        /// Lower bound for the coins Login reports. If the level's MaxStake is 50000, Max(100000,
        /// 200000) gives 200000 coins.
        /// </summary>
        private const long PlayerCoins = 100000;

        /// <summary>
        /// Level written into every payload. Login also looks up this level and the next one to
        /// work out coins and experience.
        /// </summary>
        private const short PlayerLevel = 2;

        /// <summary>
        /// Minutes added to the current UTC time to give the race start, so the race begins five
        /// minutes in the past.
        /// </summary>
        private const int Dt = -5;

        /// <summary>
        /// Keeps the FinishTutorialRace listener from being added twice, or removed when it was
        /// never added. Login, Logout and the finalizer all check it.
        /// </summary>
        private bool finishTutorialRaceSignalConnected;

        /// <summary>
        /// Source of bet ids. Reset sets it back to 0, so the first bet of a session gets id 1.
        /// </summary>
        private int lastBetId;

        /// <summary>
        /// Only the template is kept here; every other argument goes to the base class.
        /// </summary>
        public BelnoRixClientStub(
            string data,
            string racecourseContextsData,
            IPlayer player,
            IDataSerializable miscData,
            AWData awData,
            Constants constants,
            ITableDataSerializable racecourses,
            BetTable bets,
            JackpotEventTable jackpotEvents,
            BingoCardTable bingoCards,
            IDataSerializable jockeys,
            IDataSerializable trainers,
            IDataSerializable playerLevels,
            IDataSerializable coinPacks,
            IDataSerializable racecoursesContexts,
            IDataSerializable generalAssetBundles,
            IDictionary<SportEventType, SportEventDataSerializables> eventDataSerializablesMap)
            : base(
                player,
                miscData,
                awData,
                constants,
                racecourses,
                bets,
                jackpotEvents,
                bingoCards,
                jockeys,
                trainers,
                playerLevels,
                coinPacks,
                racecoursesContexts,
                generalAssetBundles,
                eventDataSerializablesMap)
        {
            this.data = data;
        }

        public event Action LoggedIn;

        public event Action LoggedOut;

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public GameSettings GameSettings { get; set; }

        [Inject]
        public FinishTutorialRaceSignal FinishTutorialRaceSignal { get; set; }

        [Inject]
        public StopTutorialSignal StopTutorialSignal { get; set; }


        /// <summary>
        /// Detaches the finish listener if Logout has not already done so.
        /// </summary>
        ~BelnoRixClientStub()
        {
            if (this.FinishTutorialRaceSignal != null && this.finishTutorialRaceSignalConnected)
            {
                this.FinishTutorialRaceSignal.RemoveListener(this.FinishTutorialRace);
                this.finishTutorialRaceSignalConnected = false;
            }
        }

        protected override string AppURL
        {
            get { return null; }
        }

        /// <summary>
        /// Any state other than Connected resets the player, including Connecting. LoggedIn or
        /// LoggedOut is raised only on a change of connection. For example, going from Connecting
        /// to Connected raises LoggedIn once, and going from Connected to Disconnected raises
        /// LoggedOut once.
        /// </summary>
        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            if (this.State != ClientState.Connected
                && this.player != null)
            {
                this.player.Reset();
            }

            if (this.State == ClientState.Connected && !this.isLastLoggedIn)
            {
                this.isLastLoggedIn = true;
                EventSender.SendEvent(this.LoggedIn);
            }
            else if (this.State != ClientState.Connected && this.isLastLoggedIn)
            {
                this.isLastLoggedIn = false;
                EventSender.SendEvent(this.LoggedOut);
            }
        }

        /// <summary>
        /// Every failure drops the client to Disconnected. When the signal has been injected, it
        /// also dispatches StopTutorialSignal.
        /// </summary>
        protected override void OnFail(IHttpError error)
        {
            this.State = ClientState.Disconnected;
            if (this.StopTutorialSignal != null)
            {
                this.StopTutorialSignal.Dispatch();
            }
        }

        protected override IDictionary<string, string> SetHeaders(HttpMethodType methodType)
        {
            return null;
        }

        #region IBelnoRixClient implementation

        bool IBelnoRixClient.HasApiConflict
        {
            get
            {
                return false;
            }
        }

        bool IClient.IsUsed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fills only the status and player tokens and reads nothing between opening and closing
        /// the transaction. Success therefore depends only on the begin and end steps.
        /// </summary>
        void IBelnoRixClient.UpdateRacecourseContexts(Action onSuccess, Action<IHttpError> onError)
        {
            var dt = DateTime.UtcNow;
            Debug.Log(string.Format("BelnoRixClientStub loading '{0}'...", Commands.UpdateRacecourseContexts));

            string source = this.data
                                 .Replace("{RACESTATUS}", ((int)this.tutorialRaceStatus).ToString())
                                 .Replace("{PLAYERCOINS}", 0.ToString())
                                 .Replace("{PLAYERLEVEL}", PlayerLevel.ToString())
                                 .Replace("{PLAYEREXP}", 0.ToString());

            IDataSerializeTransaction transaction;
            IControlledDataSerializer dataSerializer;
            var bResult = this.BeginReadingTransaction(source, out transaction, out dataSerializer);

            bResult = this.EndReadingTransaction(dataSerializer, transaction, bResult);

            // The elapsed time reported is the number of seconds since dt was taken at the start
            // of the call.
            this.SendEvent(
                bResult,
                Commands.UpdateRacecourseContexts,
                source,
                onSuccess,
                onError,
                null,
                (DateTime.UtcNow - dt).TotalSeconds,
                -1,
                -1,
                true);
        }

        /// <summary>
        /// Initialises the race status and start time if this is the first call of the session,
        /// then fills the date and time tokens from the race start. {NEXTDATE} comes from midnight
        /// of the day after the start's date. The date is padded to eight digits and the time to
        /// four, so a time value of 905 becomes "0905".
        /// </summary>
        void IBelnoRixClient.UpdateRaces(IEnumerable<SportEventType> sportEventTypes, IDateTimeProvider dateTimeProvider, Action onSuccess, Action<IHttpError> onError, bool abortable)
        {
            var dt = DateTime.UtcNow;
            Debug.Log(string.Format("BelnoRixClientStub started '{0}'...", Commands.UpdateRaces));

            if (this.tutorialRaceStatus == RaceStatus.Undefined)
            {
                this.tutorialRaceStatus = RaceStatus.Waiting;
            }

            if (this.tutorialRaceStartDateTime == null)
            {
                this.tutorialRaceStartDateTime = DateTime.UtcNow.AddMinutes(Dt);
            }

            int currentDate, currentTime;
            DataSerializableHelper.DateTimeToIntPair(this.tutorialRaceStartDateTime.Value, out currentDate, out currentTime);

            int nextDate, nextTime;
            DataSerializableHelper.DateTimeToIntPair(this.tutorialRaceStartDateTime.Value.Date.AddDays(1d), out nextDate, out nextTime);

            string source = this.data
                .Replace("{LOBBYDATA}", "data")
                .Replace("{CURRENTDATE}", currentDate.ToString("00000000"))
                .Replace("{NEXTDATE}", nextDate.ToString("00000000"))
                .Replace("{CURRENTTIME}", currentTime.ToString("0000"))
                .Replace("{RACESTATUS}", ((int)this.tutorialRaceStatus).ToString())
                .Replace("{PLAYERCOINS}", 0.ToString())
                .Replace("{PLAYERLEVEL}", PlayerLevel.ToString())
                .Replace("{PLAYEREXP}", 0.ToString());

            IDataSerializeTransaction transaction;
            IControlledDataSerializer dataSerializer;
            var bResult = this.BeginReadingTransaction(source, out transaction, out dataSerializer);

            // The lobby data is filtered by GameSettings.SportEventTypeFilter. Because of the
            // short-circuit &&, this step does not run if opening the transaction failed.
            bResult = bResult
                && this.UpdateLobbyRacesData(GameSettings.SportEventTypeFilter, dataSerializer, null, dateTimeProvider);

            bResult = this.EndReadingTransaction(dataSerializer, transaction, bResult);

            this.SendEvent(
                bResult,
                Commands.UpdateRaces,
                source,
                onSuccess,
                onError,
                null,
                (DateTime.UtcNow - dt).TotalSeconds,
                -1,
                -1,
                true);
        }

        void IBelnoRixClient.CollectLikeBonus(Action onSuccess, Action<IHttpError> onError)
        {
            EventSender.SendEvent(onSuccess);
        }

        /// <summary>
        /// Stores every non-null bet item as a BetRecord that is settled immediately. A competitor
        /// whose Place in the tables is 1 to 3 makes the bet Won. A place of 4, a place of 0 or a
        /// missing competitor makes it Lost. A null bet, or one with no items, fails the whole call
        /// and schedules nothing.
        /// </summary>
        void IBelnoRixClient.PlaceBet(BetRequestData bet, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError)
        {
            var dt = DateTime.UtcNow;
            Debug.Log(string.Format("BelnoRixClientStub started '{0}'...", Commands.PlaceBet));

            bool bResult = true;
            if (bet != null && bet.BetDataItems != null && bet.BetDataItems.Any())
            {
                // Walks the items by index. Null items are skipped and do not use up a bet id.
                for (int i = 0; i < bet.BetDataItems.Count(); i++)
                {
                    var betItem = bet.BetDataItems.ElementAtOrDefault(i);
                    if (betItem != null)
                    {
                        var competitor = this.Tables.GetRecord<ICompetitorInfo>(betItem.CompetitorKey);
                        BetStatus betStatus = competitor != null && competitor.Place > 0 && competitor.Place <= 3
                                                ? BetStatus.Won
                                                : BetStatus.Lost;
                        // The bet id continues from the last id given out in this session,
                        // starting at 1 after Reset, and the same number becomes the record's
                        // string id.
                        int generatedBetId = ++this.lastBetId;
                        this.bets.Add(
                            generatedBetId,
                            new BetRecord(
                                generatedBetId.ToString(),
                                bet.EventKey,
                                bet.BetType,
                                betItem.Stake,
                                betItem.Numerator,
                                betItem.Denominator,
                                1,
                                betStatus,
                                betItem.CompetitorKey));
                    }
                }

                if (bResult)
                {
                    // The first bet after Reset fixes the race key, and later bets keep that first
                    // key.
                    if (this.tutorialRaceKey == null)
                    {
                        this.tutorialRaceKey = bet.EventKey;
                    }

                    // Every successful call schedules SetLiveTutorialRace. Its Waiting check means
                    // that only the first scheduled run changes the status.
                    EventSender.SendMainThreadEvent(
                        SetLiveTutorialRaceDelay,
                        () =>
                            {
                                this.SetLiveTutorialRace();
                            });
                }
            }
            else
            {
                bResult = false;
            }

            // Wraps onSuccess so that it receives PlaceBetResult.Success.
            this.SendEvent(
                bResult,
                Commands.PlaceBet,
                this.data,
                () => EventSender.SendEvent(onSuccess, PlaceBetResult.Success),
                onError,
                null,
                (DateTime.UtcNow - dt).TotalSeconds,
                -1,
                -1,
                true);
        }

        void IBelnoRixClient.UpdateCompetitors(
            ISportEventKey eventKey,
            Action onSuccess,
            Action<IHttpError> onError,
            bool abortable,
            BetType betType)
        {
            this.UpdateCompetitors(eventKey, onSuccess, onError, abortable);
        }

        /// <summary>
        /// Called after a successful Login and from Logout. It clears the race state and the bets
        /// table, and restarts bet ids at 1.
        /// </summary>
        private void Reset()
        {
            this.tutorialRaceStartDateTime = null;
            this.tutorialRaceStatus = RaceStatus.Undefined;
            this.tutorialRaceKey = null;
            this.bets.Clear();
            this.lastBetId = 0;
        }

        /// <summary>
        /// Runs after a delay, so it checks again that the client is connected, a race key is set
        /// and the race is still Waiting. A logout or finish before the delay expires leaves the
        /// status unchanged. When the checks pass, it re-reads the competitors without callbacks so
        /// the Live status is loaded.
        /// </summary>
        private void SetLiveTutorialRace()
        {
            if (this.State == ClientState.Connected
                && this.tutorialRaceKey != null
                && this.tutorialRaceStatus == RaceStatus.Waiting)
            {
                this.tutorialRaceStatus = RaceStatus.Live;
                this.UpdateCompetitors(this.tutorialRaceKey, null, null, false);
            }
        }

        /// <summary>
        /// Handler for FinishTutorialRaceSignal. It moves a Waiting or Live race straight to
        /// Finished but loads nothing itself, so the next update call is the one that reports
        /// Finished.
        /// </summary>
        private void FinishTutorialRace()
        {
            if (this.State == ClientState.Connected && this.tutorialRaceKey != null)
            {
                if (this.tutorialRaceStatus == RaceStatus.Live
                    || this.tutorialRaceStatus == RaceStatus.Waiting)
                {
                    this.tutorialRaceStatus = RaceStatus.Finished;
                }
            }
        }

        /// <summary>
        /// Uses the same lazy start time and status as UpdateRaces, and reads race data for
        /// eventKey. {PLAYERID} becomes "-1" when there is no player. UpdateRaceData runs only if
        /// the transaction opened and is not null.
        /// </summary>
        private void UpdateCompetitors(ISportEventKey eventKey, Action onSuccess, Action<IHttpError> onError, bool abortable)
        {
            DateTime dt = DateTime.UtcNow;
            Debug.Log(string.Format("BelnoRixClientStub started '{0}'...", Commands.UpdateCompetitors));

            if (this.tutorialRaceStartDateTime == null)
            {
                this.tutorialRaceStartDateTime = DateTime.UtcNow.AddMinutes(Dt);
            }

            int currentDate, currentTime;
            DataSerializableHelper.DateTimeToIntPair(this.tutorialRaceStartDateTime.Value, out currentDate, out currentTime);

            if (this.tutorialRaceStatus == RaceStatus.Undefined)
            {
                this.tutorialRaceStatus = RaceStatus.Waiting;
            }

            int nextDate, nextTime;
            DataSerializableHelper.DateTimeToIntPair(this.tutorialRaceStartDateTime.Value.Date.AddDays(1d), out nextDate, out nextTime);

            string source = this.data
                                 .Replace("{RACEDATA}", "data")
                                 .Replace("{CURRENTDATE}", currentDate.ToString("00000000"))
                                 .Replace("{NEXTDATE}", nextDate.ToString("00000000"))
                                 .Replace("{CURRENTTIME}", currentTime.ToString("0000"))
                                 .Replace("{RACESTATUS}", ((int)this.tutorialRaceStatus).ToString())
                                 .Replace("{PLAYERID}", this.player != null ? this.player.Id : "-1")
                                 .Replace("{PLAYERCOINS}", 0.ToString())
                                 .Replace("{PLAYERLEVEL}", PlayerLevel.ToString())
                                 .Replace("{PLAYEREXP}", 0.ToString());

            IDataSerializeTransaction transaction;
            IControlledDataSerializer dataSerializer;
            var bResult = this.BeginReadingTransaction(source, out transaction, out dataSerializer);

            bResult = bResult
                && transaction != null
                && this.UpdateRaceData(dataSerializer, eventKey);

            bResult = this.EndReadingTransaction(dataSerializer, transaction, bResult);

            this.SendEvent(
                bResult,
                Commands.UpdateCompetitors,
                source,
                onSuccess,
                onError,
                null,
                (DateTime.UtcNow - dt).TotalSeconds,
                -1,
                -1,
                true);
        }

        /// <summary>
        /// Stores the request, switches to Connecting, and then builds and reads the player payload
        /// on the main thread. On success it attaches the finish listener, calls Reset and then
        /// sets Connected, so the race state is already fresh when LoggedIn fires. On failure,
        /// OnFail disconnects the client and onError receives a BadRequest error.
        /// </summary>
        void IBelnoRixClient.Login(string deviceId, string userSocialId, Action<MobileServiceUser> onSuccess, Action<IHttpError> onError)
        {
            Debug.Log("BelnoRixClientStub logining...");

            this.loginRequest = new LoginRequestData(deviceId, userSocialId);

            this.State = ClientState.Connecting;

            EventSender.InitMainThreadEvents();
            EventSender.SendMainThreadEvent(() =>
                {
                    // The tables must hold records for level 2 and level 3, because both are
                    // dereferenced below.
                    var level = this.Tables.GetRecord<PlayerLevelRecord.Info>(PlayerLevel);
                    var nextLevel = this.Tables.GetRecord<PlayerLevelRecord.Info>(PlayerLevel + 1L);

                    int currentDate, currentTime;
                    // Uses the seconds variant of the conversion, which is why the time below is
                    // padded to six digits rather than four.
                    DataSerializableHelper.DateTimeToSecIntPair(DateTime.UtcNow, out currentDate, out currentTime);

                    // Experience is set to half the gap to the next level, rounded. With Xp values
                    // of 1000 and 1600, it is 300.
                    string source = this.data
                                         .Replace("{LOBBYDATA}", "data")
                                         .Replace("{RACESTATUS}", ((int)this.tutorialRaceStatus).ToString())
                                         .Replace("{CURRENTDATE}", currentDate.ToString("00000000"))
                                         .Replace("{CURRENTTIME}", currentTime.ToString("000000"))
                                         .Replace("{PLAYERID}", this.player != null ? this.player.Id : "-1")
                                         .Replace("{PLAYERCOINS}", Math.Max(PlayerCoins, level.MaxStake * 4).ToString())
                                         .Replace("{PLAYERLEVEL}", PlayerLevel.ToString())
                                         .Replace("{PLAYEREXP}", Mathf.RoundToInt((nextLevel.Xp - level.Xp) / 2f).ToString());

                    IDataSerializeTransaction transaction;
                    IControlledDataSerializer dataSerializer;
                    var bResult = this.BeginReadingTransaction(source, out transaction, out dataSerializer);

                    bResult = bResult
                        && this.UpdatePlayer(dataSerializer, dataSerializer);

                    bResult = this.EndReadingTransaction(dataSerializer, transaction, bResult);

                    if (bResult)
                    {
                        if (this.FinishTutorialRaceSignal != null && !this.finishTutorialRaceSignalConnected)
                        {
                            this.FinishTutorialRaceSignal.AddListener(this.FinishTutorialRace);
                            this.finishTutorialRaceSignalConnected = true;
                        }

                        Debug.Log("BelnoRixClientStub login success");

                        this.Reset();

                        this.State = ClientState.Connected;
                        // onSuccess receives a null user.
                        EventSender.SendEvent(onSuccess, null as MobileServiceUser);
                    }
                    else
                    {
                        string strError = "Client login failed";

                        Debug.LogWarning(strError);

                        var error = new HttpError(System.Net.HttpStatusCode.BadRequest, strError);
                        this.OnFail(error);
                        EventSender.SendEvent(onError, error as IHttpError);
                    }
                });
        }

        /// <summary>
        /// Clears the request and race state, detaches the finish listener, and sets Disconnected.
        /// </summary>
        void IBelnoRixClient.Logout()
        {
            Debug.Log("BelnoRixClientStub logout success");

            this.loginRequest = null;
            
            this.Reset();

            if (this.FinishTutorialRaceSignal != null && this.finishTutorialRaceSignalConnected)
            {
                this.FinishTutorialRaceSignal.RemoveListener(this.FinishTutorialRace);
                this.finishTutorialRaceSignalConnected = false;
            }

            this.State = ClientState.Disconnected;
        }

        /// <summary>
        /// Starts at 300×20 and is replaced on each draw by GuiWindowFunction with a size of at
        /// least 200×300.
        /// </summary>
        private Vector2 guiSizeHint = new Vector2(300, 20);

        Vector2 IGuiDebug.GuiSizeHint 
        {
            get
            {
                return this.guiSizeHint;
            }
        }

        /// <summary>
        /// Stores the viewport size so the scroll view can size itself, then draws the framed box
        /// and its contents.
        /// </summary>
        void IGuiDebug.UpdateGui(Rect viewport)
        {
            this.viewportSize = viewport.size;
            GUI.Box(viewport, "Client");
            this.GuiWindowFunction(viewport);
        }

        private Vector2 scrollVector = Vector2.zero;

        private Vector2 viewportSize = Vector2.zero;

        /// <summary>
        /// Measures the "STUB" label to size the scroll content. The scroll area starts 20 units
        /// below the top of the viewport so the box title stays visible.
        /// </summary>
        private void GuiWindowFunction(Rect viewport)
        {
            var f = new Rect();

            GUIContent c = new GUIContent();
            c.text += "STUB";
            var c1 = Mathf.CeilToInt(GUI.skin.label.CalcSize(c).x);
            var c2 = Mathf.CeilToInt(GUI.skin.label.CalcSize(c).y);
            f.width = Mathf.Max(f.width, c1);
            f.height += Mathf.Max(f.width, c2);

            // Clamps the hint to at least 200×300. A label measuring 40×18 yields 200×300.
            this.guiSizeHint.x = Mathf.Max(200, f.width);
            this.guiSizeHint.y = Mathf.Max(300, f.height);

            this.scrollVector = GUI.BeginScrollView(new Rect(viewport.x, viewport.y + 20, this.viewportSize.x, this.viewportSize.y - 20), this.scrollVector, f);

            float y = 0.0f;
            GUI.Label(new Rect(0, y, c1, c2), c.text);

            GUI.EndScrollView();
        }

        /// <summary>
        /// Closes the listed bets in the bets table, and that result decides success. The template
        /// is passed to SendEvent unchanged.
        /// </summary>
        void IBelnoRixClient.CloseBets(BetType betType, IDictionary<ISportEventKey, IList<string>> betsMap, Action onSuccess, Action<IHttpError> onError)
        {
            DateTime dt = DateTime.UtcNow;
            Debug.Log(string.Format("BelnoRixClientStub loading '{0}'...", Commands.CloseBets));

            // Flattens the id lists of all events into one list. SelectMany throws
            // ArgumentNullException if betsMap is null.
            var betsIdList = betsMap.SelectMany(b => b.Value).ToList();

            var bResult = this.bets.CloseBets(betsIdList, true);

            this.SendEvent(
                bResult,
                Commands.CloseBets,
                this.data,
                onSuccess,
                onError,
                null,
                (DateTime.UtcNow - dt).TotalSeconds,
                -1,
                -1,
                true);
        }

        /// <summary>
        /// Null before the first Login and after Logout.
        /// </summary>
        LoginRequestData IBelnoRixClient.LoginRequest
        {
            get { return this.loginRequest; }
        }

        /// <summary>
        /// Builds a new ServerInfo on each read, with a null app token.
        /// </summary>
        ServerInfo IBelnoRixClient.CurrentServerInfo
        {
            get
            {
                return new ServerInfo("Stub", "localhost", null);
            }
        }

        bool IClient.IsServeUnavailable
        {
            get { return false; }
        }

        /// <summary>
        /// True only while Connected, so the Connecting state counts as logged out.
        /// </summary>
        bool IUserScoresService.IsLoggedIn
        {
            get { return this.State == ClientState.Connected; }
        }

        /// <summary>
        /// Reports success without reading or changing any data.
        /// </summary>
        void IBelnoRixClient.UpdateJackpotEvents(Action onSuccess, Action<IHttpError> onError)
        {
            EventSender.SendEvent(onSuccess);
        }

        #endregion
    }

    /// <summary>
    /// Read-only holder for a server's name, URL and token. The constructor overwrites the
    /// empty-string defaults, so null values are stored as given, as with the token in
    /// CurrentServerInfo.
    /// </summary>
    public class ServerInfo
    {
        private string name = string.Empty;
        
        private string url = string.Empty;
        
        private string appToken = string.Empty;

        public ServerInfo(string name, string url, string appToken)
        {
            this.name = name;
            this.url = url;
            this.appToken = appToken;
        }

        public string Name { get { return this.name; } }

        public string Url { get { return this.url; } }

        public string AppToken { get { return this.appToken; } }
    }
}
