/*
 * Sets up the parade-ring scene. It spawns a ParadeRunner for each competitor with Runner status,
 * or a configurable count of placeholder runners when no race record is found, spacing them evenly
 * along a Bezier curve. It then hands the runner list and spawn points to the movement, info and
 * camera controllers. From the race's start time on, it polls for competitor updates and listens
 * for competitor-table changes; once the race record reports Live or Finished, it stops polling
 * and loads the race scene, falling back to the lobby. RunnerDetails pairs each spawned runner
 * with its competitor key, bet type, horse number and the index of the point it is walking to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Debugging;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public class RunnerDetails
    {
        public RunnerDetails(ParadeRunner runner, ISportEventItemKey competitorId, BetType betType, int muveToPoint, int horseNumber)
        {
            this.Runner = runner;
            this.CompetitorId = competitorId;
            this.BetType = betType;
            this.MuveToPoint = muveToPoint;
            this.HorseNumber = horseNumber;
        }

        public ParadeRunner Runner;
        public ISportEventItemKey CompetitorId;
        public BetType BetType = BetType.Undefined;
        public int HorseNumber { get; private set; }
        public int MuveToPoint { get; private set; }

        /// <summary>
        /// Stores the new point index before walking, because ParadeMovementController reads
        /// MuveToPoint to choose each runner's next point and to find the runner to wait on. The
        /// single-waypoint path goes to both SetPath and Walk at speed 1.3.
        /// </summary>
        public void MoveTo(Vector3 destination, int point)
        {
            this.MuveToPoint = point;
            this.Runner.SetPath(new[] { destination }, 1.3f);
            this.Runner.Walk(new[] { destination }, 1.3f);
        }
    }

    public class ParadeController : View
    {
        [SerializeField]
        private ParadeCameraController paradeCamera;
        [SerializeField]
        private ParadeRunnerInfoController paradeInfoController;
        [SerializeField]
        private Effect crowdEffect;
        [SerializeField]
        private BezierCurve naviSpline;
        [SerializeField]
        private ParadeRunner paradeRannerPrefab;
        [SerializeField]
        private Transform conteiner;
        [SerializeField]
        private ParadeCameraController cameraController;
        [SerializeField]
        private AssetBundleSceneLoader sceneLoader;
        [SerializeField]
        private LiveCommentaryView liveCommentaryView;
        [SerializeField]
        private FlagView flagView;
        [SerializeField]
        private UILabel raceNameLabel;
        [SerializeField]
        private RaceDetailsView raceDetailsView;

        [SerializeField]
        private List<CompetitorDetails> fakeRunnersDetailList = new List<CompetitorDetails>();
        [SerializeField, Range(3, 30)]
        private int countFakeRunners = 3;

        [SerializeField]
        private int raceDataUpdateInterval = 30;

        [SerializeField]
        private float showRaceDetailsViewDelay = 0.5f;

        /// <summary>
        /// Start builds these two together: the runner spawned at index i records MuveToPoint i,
        /// and DestinationsPointList[i] holds its spawn position, so a point index names that
        /// runner's spawn spot.
        /// </summary>
        public List<RunnerDetails> RunnerList = new List<RunnerDetails>();
        public Vector3[] DestinationsPointList = new Vector3[0];
        private ParadeMovementController moveController;
        private IRaceInfo raceInfo;
        private TableContainer.EventSender eventSender;
        private bool waitingForRaceStart;

        [Inject]
        public IRaceContextData RaceContextData { get; set; }

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }

        [Inject]
        public UpdateCompetitorsSignal UpdateCompetitorsSignal { get; set; }

        [Inject]
        public IAnalyticsManager AnalyticsManager { get; set; }

        public IRaceInfo RaceInfo
        {
            get
            {
                return this.raceInfo;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            this.moveController = base.GetComponent<ParadeMovementController>();
            this.Check("ParadeMovementController component", this.moveController != null);
            // Replaces the serialized cameraController with the first ParadeCameraController found
            // in the scene; Start later calls Init on whichever one this finds.
            this.cameraController = FindObjectOfType<ParadeCameraController>();
            this.Check("crowdEffect", this.crowdEffect != null);
            this.Check("cameraController", this.cameraController != null);
            this.Check("paradeRannerPrefab", this.paradeRannerPrefab != null);

            if (this.Check("liveCommentaryView", this.liveCommentaryView != null))
            {
                this.liveCommentaryView.Hide();
            }
            this.Check("flagView", this.flagView != null);
            this.Check("raceNameLabel", this.raceNameLabel != null);
        }

        protected override void Start()
        {
            base.Start();

            //Try load runners
            this.raceInfo = this.GetCurrentRace();
            int count = 0;
            float shiftByRunner;
            // load Real Data
            if (this.raceInfo != null)
            {
                var competitors = this.GetCompetitors(this.raceInfo);
                count = competitors.Count;
                // Curve-parameter step between neighbouring runners; with 4 competitors it is
                // 0.25.
                shiftByRunner = 1f / count;

                this.DestinationsPointList = new Vector3[count];

                for (var i = 0; i < count; i++)
                {
                    if (competitors.ElementAt(i) != null)
                    {
                        // Runner i goes at parameter step*(count - i). With 4 competitors the
                        // parameters are 1.0, 0.75, 0.5 and 0.25, so the first runner sits at the
                        // curve's end and parameter 0 is never used.
                        Vector3 position = this.GetSpawnPosition(shiftByRunner * (count - i));
                        Quaternion rotation = this.GetSpawnRotation(shiftByRunner * (count - i));

                        ParadeRunner runner = Instantiate(this.paradeRannerPrefab, position, rotation);
                        runner.transform.parent = this.conteiner != null ? this.conteiner : this.transform;

                        runner.Init(competitors.ElementAt(i).Key, competitors.ElementAt(i).Number);
                        runner.RunnerMovingAgent.Init(new PathOptimizer(), false);

                        // BetType falls back to Undefined when no race context was injected.
                        this.RunnerList.Add(new RunnerDetails(runner, competitors.ElementAt(i).Key, this.RaceContextData != null ? this.RaceContextData.BetType : BetType.Undefined, i, competitors.ElementAt(i).Number));
                        this.DestinationsPointList[i] = position;
                    }
                }
            }
            // load Fake Data
            else
            {
				// Placeholder path: CreateFakeRunners refills the list with countFakeRunners
				// entries numbered from 0, and each runner gets a null competitor key; spacing and
				// point indices follow the same scheme as the real path.
				this.CreateFakeRunners();
                count = this.fakeRunnersDetailList.Count;
                shiftByRunner = 1f / count;
				this.DestinationsPointList = new Vector3[count];

				for (var i = 0; i < count; i++)
				{
                    if (this.fakeRunnersDetailList[i] != null)
                    {
                        Vector3 position = this.GetSpawnPosition(shiftByRunner * (count - i));
                        Quaternion rotation = this.GetSpawnRotation(shiftByRunner * (count - i));

						ParadeRunner runner = Instantiate(this.paradeRannerPrefab, position, rotation);
                        runner.transform.parent = this.conteiner != null ? this.conteiner : this.transform;

                        runner.Init(null, this.fakeRunnersDetailList[i].number);
						// Gives each placeholder instance a name suffix with its index.
						runner.name += " / " + i.ToString();
						runner.RunnerMovingAgent.Init(new PathOptimizer(), false);

                        this.RunnerList.Add(new RunnerDetails(runner, null, this.RaceContextData.BetType, i, this.fakeRunnersDetailList[i].number));
						this.DestinationsPointList[i] = position;
					}
				}
            }

            // These calls need RunnerList and DestinationsPointList complete. The movement
            // controller starts its first walk after a fixed delay, and the camera controller
            // picks a runner at once by taking the first of a sorted list, so at least one runner
            // must exist.
            this.moveController.Init(this.DestinationsPointList, this.RunnerList);
            this.paradeInfoController.Init(this.RunnerList, this.RaceContextData.EventKey);
            this.cameraController.Init(this.RunnerList);

            // Stays true until OnRaceTableChanged sees a Live or Finished race; the
            // UpdateCompetitors loop keeps polling while it is true.
            this.waitingForRaceStart = true;

            // OnRaceTableChanged runs on changes to the ICompetitorInfo table; the sender is
            // cleared in OnDestroy.
            this.eventSender = this.Tables.CreateEventSender<ICompetitorInfo>();
            this.eventSender += this.OnRaceTableChanged;

            if (this.RaceInfo != null)
            {
                // Seconds until the scheduled start; UpdateCompetitors waits this long before its
                // first request.
                var timeToRaceStart = this.RaceInfo.StartTime - this.DateTimeProvider.UtcNow;
                this.StartCoroutine(this.UpdateCompetitors((float)timeToRaceStart.TotalSeconds));
            }

            if (this.liveCommentaryView != null)
            {
                this.liveCommentaryView.Show(this.raceInfo, true);
            }

            if (this.flagView != null)
            {
                // Without a race record, the flag view is shown with the country id "-1".
                this.flagView.Show(this.RaceInfo != null ? this.RaceInfo.CountryId : "-1");
            }

            if (this.raceInfo != null)
            {
                this.raceNameLabel.SetLabel(this.RaceInfo.NameTimed);
            }

            this.TrackViewParadeRing(this.raceInfo, this.RaceContextData.BetType);

            // The details view receives the race info, which is null on the placeholder path. It
            // is opened after showRaceDetailsViewDelay seconds, or at the end of the frame when
            // the delay is zero or less.
            if (this.Check("raceDetailsView", this.raceDetailsView != null))
            {
                this.raceDetailsView.Show(this.RaceInfo);
                this.StartCoroutine(this.DelayedShowRaceDetails(this.showRaceDetailsViewDelay));
            }
		}

        private IEnumerator DelayedShowRaceDetails(float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
            // Checked again because the view can be destroyed during the wait, and a destroyed
            // Unity object compares equal to null.
            if (this.raceDetailsView != null)
            {
                this.raceDetailsView.Open();
            }
        }

        /// <summary>
        /// Sends nothing unless every dependency and a race record are present, so the placeholder
        /// path is never tracked. The first number is seconds since the context's InitTime on the
        /// level-load clock, rounded: InitTime 2.0 at timeSinceLevelLoad 5.6 gives 4, and an
        /// InitTime of 0 or less reports 0. The second is whole seconds until the start, truncated
        /// toward zero and negative once the start has passed.
        /// </summary>
        private void TrackViewParadeRing(IRaceInfo raceInfo, BetType betType)
        {
            if (this.AnalyticsManager == null
            || this.RaceContextData == null
            || this.DateTimeProvider == null
            || raceInfo == null)
            {
                return;
            }

            this.AnalyticsManager.TrackViewParadeRingEvent(
                raceInfo.EventKey,
                betType,
                Mathf.RoundToInt(this.RaceContextData.InitTime > 0 ? Time.timeSinceLevelLoad - this.RaceContextData.InitTime : 0f),
                (int)(raceInfo.StartTime - this.DateTimeProvider.UtcNow).TotalSeconds
            );
        }

   		protected override void OnDestroy()
        {
            // eventSender is still null if Start never ran.
            if (this.eventSender != null)
            {
                this.eventSender.Clear();
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Runs only for a race with a valid event key. After waiting until the scheduled start, it
        /// dispatches a competitor update every raceDataUpdateInterval seconds until
        /// waitingForRaceStart goes false. Success needs no action and a failure only logs, so the
        /// loop continues either way.
        /// </summary>
        private IEnumerator UpdateCompetitors(float timeToRaceStart)
        {
            if (this.RaceInfo != null && this.RaceInfo.EventKey != null && this.RaceInfo.EventKey.IsValid)
            {
                yield return new WaitForSeconds(timeToRaceStart);
                while (this.waitingForRaceStart)
                {
                    this.UpdateCompetitorsSignal.Dispatch(this.RaceInfo.EventKey, () => { }, this.OnCompetitorUpdateError, this.RaceContextData.BetType);
                    yield return new WaitForSeconds(this.raceDataUpdateInterval);
                }
            }
        }

        /// <summary>
        /// Runs on each competitor-table change and reads the race record fetched in Start. The
        /// flag is cleared before loading, so the polling loop ends after its current wait.
        /// </summary>
        private void OnRaceTableChanged()
        {
            if (this.RaceInfo != null)
            {
                if (this.RaceInfo.RaceStatus == RaceStatus.Live
                || this.RaceInfo.RaceStatus == RaceStatus.Finished)
                {
                    this.waitingForRaceStart = false;
                    this.LoadRaceScene();
                }
            }
        }

        /// <summary>
        /// Does nothing without a scene loader. The race context's scene is tried first, with its
        /// asset bundle keys. An empty scene name or a failed load falls back to the "Lobby" scene
        /// loaded without bundles, and that result is not checked.
        /// </summary>
        private void LoadRaceScene()
        {
            if (this.sceneLoader == null)
            {
                return;
            }

            bool loaded = false;
            if (!string.IsNullOrEmpty(this.RaceContextData.SceneName))
            {
                loaded = this.TryLoadScene(this.RaceContextData.SceneName, this.RaceContextData.AssetBundleKeys);
            }

            if (!loaded)
            {
                this.TryLoadScene("Lobby", null);
            }
        }

        /// <summary>
        /// A non-empty key array selects the asset-bundle overload of LoadLevel; a null or empty
        /// array loads the scene by name alone. Failures are logged with the race name, so RaceInfo
        /// must be set here, which the only caller chain through OnRaceTableChanged ensures.
        /// </summary>
        private bool TryLoadScene(string sceneName, string[] assetBundleKeys)
        {
            bool loaded = false;
            if (assetBundleKeys != null && assetBundleKeys.Any())
            {
                loaded = this.sceneLoader.LoadLevel(sceneName, assetBundleKeys);
                if (!loaded)
                {
                    Debug.LogWarningFormat("ParadeController couldn't load asset bundle scene '{0}' with '{1}' keys for race '{2}'", sceneName, string.Join("', '", assetBundleKeys), this.RaceInfo.NameTimed);
                }
            }
            else
            {
                loaded = this.sceneLoader.LoadLevel(sceneName);
                if (!loaded)
                {
                    Debug.LogWarningFormat("ParadeController couldn't load scene '{0}' for race '{1}'", sceneName, this.RaceInfo.NameTimed);
                }
            }
            return loaded;
        }

        private void OnCompetitorUpdateError(IHttpError errorMessage)
        {
            Debug.LogWarningFormat("UpdateCompetitors FAILED");
        }


        /// <summary>
        /// Start reads only number from these entries.
        /// </summary>
        [Serializable]
        class CompetitorDetails
        {
            public int number;
            public string comment;
            public int name;
        }

        /// <summary>
        /// Discards any serialized entries and creates countFakeRunners entries, 3 to 30 per the
        /// Range attribute, whose number, name and comment all come from the index 0, 1, 2 and so
        /// on.
        /// </summary>
        private void CreateFakeRunners()
        {
            this.fakeRunnersDetailList.Clear();
            for (int i = 0; i < this.countFakeRunners; i++)
            {
                this.fakeRunnersDetailList.Add(new CompetitorDetails() { comment = "comment "  + i, name = i, number = i });
            }
        }

        /// <summary>
        /// Maps a curve parameter to a world position on naviSpline; Start passes values in (0, 1].
        /// </summary>
        private Vector3 GetSpawnPosition(float i)
        {
            return this.naviSpline.GetPointAt(i);
        }

        /// <summary>
        /// Estimates the curve direction from the point 0.01 earlier, so at 1.0 it compares 0.99
        /// with 1.0. It then rotates the prefab's forward axis onto that direction.
        /// </summary>
        private Quaternion GetSpawnRotation(float shiftbyRunner)
        {
            // Looking back
            var pointPrev = this.naviSpline.GetPointAt(shiftbyRunner - 0.01f);
            var point = this.naviSpline.GetPointAt(shiftbyRunner);
            var dir = point - pointPrev;

            return Quaternion.FromToRotation(this.paradeRannerPrefab.transform.forward, dir);
        }

        /// <summary>
        /// Returns null when there is no race context or its event key is missing or invalid, which
        /// sends Start down the placeholder path.
        /// </summary>
        private IRaceInfo GetCurrentRace()
        {
            IRaceInfo result = null;
            if (this.RaceContextData != null && this.RaceContextData.EventKey != null && this.RaceContextData.EventKey.IsValid)
            {
                result = Tables.GetRecord<IRaceInfo>(this.RaceContextData.EventKey);
            }
            return result;
        }

        /// <summary>
        /// Keeps only competitors whose record exists and whose status is Runner, in CompetitorKeys
        /// order. Any missing input gives an empty list, and then Start spawns nobody.
        /// </summary>
        private ICollection<ICompetitorInfo> GetCompetitors(IRaceInfo raceInfo)
        {
            var result = new List<ICompetitorInfo>();
            if (Tables == null || raceInfo == null || raceInfo.CompetitorKeys == null)
            {
                return result;
            }
            var keys = raceInfo.CompetitorKeys.ToList();
            foreach (ISportEventItemKey key in keys)
            {
                ICompetitorInfo competitor = Tables.GetRecord<ICompetitorInfo>(key);
                if (competitor != null && competitor.Status == CompetitorStatus.Runner)
                {
                    result.Add(competitor);
                }
            }
            return result;
        }
    }
}
