/*
 * Runs a herd race scene. After Initialize and spawning runners with SpawnRunner, the StartRace
 * coroutine raises RunnersReady, assigns NavMesh paths, waits until every runner is initialised
 * and a random start delay has passed, then opens the stalls and starts the runners and the herd
 * navigator. Each frame, Update raises FinishSoon once when the leader gets close, and it keeps
 * the herd-center objects at the runners' average position. Finishes reported through
 * OnRunnerFinished stop the start effect and, after the last one, stop recording and play a
 * slow-motion replay. A debug-mode overlay draws odds bars.
 */
using BelnoRix.Networking;
using strange.extensions.mediation.impl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	[RequireComponent(typeof(INavigator))]
	public abstract class RunnerController : View
	{
		/// <summary>
		/// Pairs a competitor with a time. Both values are fixed at construction.
		/// </summary>
		public class CompetitorTime
		{
			public ICompetitorInfo Competitor
			{
				get;
				private set;
			}
			public float Time
			{
				get;
				private set;
			}
			
			public CompetitorTime(ICompetitorInfo competitor, float time)
			{
				Competitor = competitor;
				Time = time;
			}
		}
		
		/// <summary>
		/// Pairs a spawned runner with the time handed to Runner.SetPath in SetPaths.
		/// </summary>
		public class RunnerDetails
		{	
			public Runner Runner
			{
				get;
				private set;
			}
			public float Time
			{
				get;
				private set;
			}
			
			public RunnerDetails(Runner runner, float time)
			{
				Runner = runner;
				Time = time;
			}
		}
		
		[SerializeField]
		protected GameObject runnerContainer;
		[SerializeField]
		protected float startSpacing = 1.2f;
		[SerializeField]
		protected float finishSpacing = 0.5f;
		[SerializeField]
		public List<GameObject> objectsInHerdCenter = new List<GameObject>();
		[SerializeField]
		protected float minStartDelay = 2;
		[SerializeField]
		protected float maxStartDelay = 3;
		[SerializeField]
		protected float recordingTimeBeforeFinish = 2;
		[SerializeField]
		protected float recordingTimeAfterFinish = 2;
		[SerializeField]
		protected float walkTimeAfterFinish = 1;
		[SerializeField]
		protected float slowMotionTimeScale = 0.33f;
		[SerializeField]
		public Effect startEffect;
		
		/// <summary>
		/// Once the leading runner's RemainingDistance drops below this distance, Update raises
		/// FinishSoon.
		/// </summary>
		private float finishSoonDistance = 50.0f;
		
		protected List<Runner> runners = new List<Runner>();
		
		private Runner firstRunner;
		/// <summary>
		/// Frame number of the last leader search. FirstRunner reuses firstRunner while this equals
		/// Time.frameCount.
		/// </summary>
		private int firstRunnerReculcFrame;
		
		protected Stalls stalls;
		
		/// <summary>
		/// Counts finishes reported through OnRunnerFinished. OnLastRunnerFinished resets it to 0.
		/// </summary>
		private int runnerFinishedCounter = 0;
		
		protected INavigator herdNavigator;
		
		protected Vector3 herdCenter = Vector3.zero;
		
		/// <summary>
		/// Longest recording length across runners, set by StopRecording. DoRunAfterFinish waits
		/// while it is 0 or less.
		/// </summary>
		private float playbackTime = 0;
		private bool isReplayFinishedEmited = false;
		/// <summary>
		/// Becomes true after the first LastRunnerFinished. Any later LastRunnerFinished, such as
		/// during a replayed race, only emits ReplayFinished.
		/// </summary>
		private bool isFinished = false;

		public event Action Initialized;
		public event Action RunnersReady;
		public event Action RaceStarted;
		public event Action FinishSoon;
		public event Action FirstRunnerFinished;
		public event Action LastRunnerFinished;
		public event Action ReplayStarted;
		public event Action ReplayFinished;
		
		private float absrunnersDistance;

		[Inject]
		public GameSettings GameSettings
		{
			get;
			set;
		}

		public List<Runner> Runners
		{
			get
			{
				return runners;
			}
		}

		public float StartSpacing
		{
			get
			{
				return startSpacing;
			}
		}

		public float FinishSpacing
		{
			get
			{
				return finishSpacing;
			}
		}

		public bool IsInitialized
		{
			get
			{
				return isInitialized;
			}
		}

		public bool IsRaceStarted
		{
			get
			{
				return raceStarted;
			}
		}

		public float RaceStartTime
		{
			get
			{
				return raceStartTime;
			}
		}

		public bool AreRunnersReady
		{
			get
			{
				return areRunnersReady;
			}
		}

		public bool IsFinishSoon
		{
			get;
			set;
		}

		private bool areRunnersReady;
		private bool raceStarted = false;
		private bool isInitialized = false;
		private float raceStartTime;

		private ILiveOddsData liveOddsData;

		private bool showOdds = false;

		protected override void Awake()
		{
			base.Awake();

			this.Check("runnerContainer", runnerContainer != null, LogType.Error);
			this.Check("objectsInHerdCenter", objectsInHerdCenter.All(obj => obj != null), LogType.Error);

			// The INavigator is guaranteed by RequireComponent and drives speed correction, path
			// calculation and distances.
			herdNavigator = GetComponent<INavigator>();

			// The controller's own finish handlers are subscribed here, so the events sent from
			// OnRunnerFinished also reach them.
			FirstRunnerFinished += OnFirstRunnerFinished;
			LastRunnerFinished += OnLastRunnerFinished;
		}

		protected void IncreasePriorityOfLeaders()
		{
			// Orders runners by FinishTime and takes the three earliest. The loop then lowers
			// their avoidancePriority by 3, 2 and 1 respectively.
			var leaders = Runners.OrderBy(r => r.FinishTime).Take(3);
			for (var i = 0; i < 3; i++)
			{
				var agent = leaders.ElementAt(i).GetComponent<NavMeshAgent>();
				// less value - more priority
				agent.avoidancePriority -= (3 - i);
			}
		}

		protected virtual void Update()
		{
			// FirstRunner is only queried after the race has started. IsFinishSoon latches, so
			// FinishSoon is sent at most once until something resets it.
			if(!IsFinishSoon && raceStarted && FirstRunner().RemainingDistance < finishSoonDistance)
			{
				IsFinishSoon = true;
				EventSender.SendEvent(FinishSoon);
			}

			MoveObjectsToHerdCenter();
		}

		/// <summary>
		/// Returns the runner with the smallest RemainingDistance. A tie keeps the earlier list
		/// entry, and the result is cached for the rest of the frame.
		/// </summary>
		private Runner FirstRunner()
		{
			if(firstRunnerReculcFrame == Time.frameCount && firstRunner != null)
			{
				return firstRunner;
			}

			firstRunner = runners.First();
			
			for(var i = 1; i < runners.Count; i++)
			{
				if(runners[i].RemainingDistance < firstRunner.RemainingDistance)
				{
					firstRunner = runners[i];
				}
			}

			firstRunnerReculcFrame = Time.frameCount;
			
			return firstRunner;
		}

		public IDictionary<Runner, float> GetRunnersDistances(out float absDist)
		{
			absDist = absrunnersDistance;
			// absDist is overwritten by the navigator's out value, so the caller receives the
			// navigator's figure.
			var dics = herdNavigator.GetRunnersDistances(out absDist);
			return dics;
		}

		/// <summary>
		/// Averages runner positions, e.g. runners at x = 0 and x = 4 give x = 2. With no runners,
		/// herdCenter keeps its previous value and the objects are not moved.
		/// </summary>
		private void MoveObjectsToHerdCenter()
		{
			var center = Vector3.zero;
			for(var i = 0; i < runners.Count; i++)
			{
				center += runners[i].transform.position;
			}
						
			if(runners.Count > 0)
			{
				herdCenter = center / (float)runners.Count;
				for(var i = 0; i < objectsInHerdCenter.Count; i++)
				{
					objectsInHerdCenter[i].transform.position = herdCenter;
				}
			}
		}

		/// <summary>
		/// The base version only stores the live odds and enables the odds overlay when live data
		/// exists. It returns true unconditionally.
		/// </summary>
		public virtual bool Initialize(
			ICollection<CompetitorTime> competitorTimeList, 
			StartPointBase startPoint,
			Finish finish,
			bool isInplay,
			ILiveOddsData liveOddsData)
		{
			this.liveOddsData = liveOddsData;
			showOdds = liveOddsData != null;
			
			return true;
		}

		/// <summary>
		/// A null prefab yields null. Otherwise the instance is parented under runnerContainer, or
		/// under this controller if that is missing.
		/// </summary>
		protected TRunner SpawnRunner<TRunner>(TRunner runnerPrefab, Vector3 position, Quaternion rotation) where TRunner : Runner
		{
			if(runnerPrefab == null)
			{
				return null;
			}

			var runner = (TRunner)Instantiate(runnerPrefab, position, rotation);

			if(runner != null)
			{
				runner.transform.parent = runnerContainer != null ? runnerContainer.transform : transform;
			}

			return runner;
		}

		protected IEnumerator StartRace(List<RunnerDetails> runnerDetails, StartPointBase startPoint, Finish finish)
		{
			// RunnersReady is raised before any paths exist. The start delay is then drawn at
			// random between minStartDelay and maxStartDelay, for example 2–3 seconds past the
			// current level time.
			RaiseRunnersReady();

			var timeToStart = Time.timeSinceLevelLoad;
			timeToStart += UnityEngine.Random.Range(minStartDelay, maxStartDelay);

			yield return new WaitForEndOfFrame();

			SetPaths(runnerDetails, startPoint, finish);

			yield return new WaitForEndOfFrame();

			// Both conditions must clear: every runner reports IsInitialized and the random start
			// time has passed.
			while(Runners.Any(r => !r.IsInitialized) || Time.timeSinceLevelLoad < timeToStart)
			{
				yield return new WaitForEndOfFrame();
			}
			
			StartRunners();

			// Speed correction is enabled just before the navigator starts, so it applies only
			// once the runners are going.
			herdNavigator.UseSpeedCorrection = true;
			herdNavigator.StartRace(startPoint);

			RaiseRaceStarted();
		}

		protected void RaiseInitialized()
		{
			isInitialized = true;

			EventSender.SendEvent(Initialized);
		}

		/// <summary>
		/// Idempotent: repeated calls send RunnersReady only once.
		/// </summary>
		protected void RaiseRunnersReady()
		{
			if(areRunnersReady)
			{
				return;
			}

			areRunnersReady = true;
			EventSender.SendEvent(RunnersReady);
		}

		protected void RaiseRaceStarted()
		{
			raceStarted = true;
			raceStartTime = Time.timeSinceLevelLoad;

			EventSender.SendEvent(RaceStarted);
		}

		/// <summary>
		/// Builds a waypoint array with one extra slot for the finish point. Each runner receives a
		/// path plus its time and is stopped so it waits for StartRunners.
		/// </summary>
		private void SetPaths(IEnumerable<RunnerDetails> runnerDetails, StartPointBase startPoint, Finish finish)
		{
			var points = new Vector3[startPoint.Waypoints.Count + 1];
			var pointsCounter = 0;
			foreach(var waypoint in startPoint.Waypoints)
			{
				points[pointsCounter] = waypoint.transform.position;
				pointsCounter++;
			}

			Vector3[] path = null;
			if(finish.HasDefinedSegment)
			{
				// if finish line has defined segment (2 points) we can calculate the path with nav mesh and use it for all rnnners
				// if not - we would need to calculate a separate path for each runner, that will be more cpu cosuming 

				points[points.Length - 1] = finish.transform.position;
				// The shared path is calculated from the first runner's position, so runnerDetails
				// must not be empty here.
				path = herdNavigator.CalculatePath(runnerDetails.First().Runner.transform.position, points);
			}

			var j = 0;
			foreach(var detail in runnerDetails)
			{
				var runner = detail.Runner;

				if(!finish.HasDefinedSegment)
				{
					// Each runner targets a point shifted along the finish's local right axis. For
					// example, with finishSpacing 0.5, the third runner (j = 2) aims 1.0 units
					// right of the finish.
					points[points.Length - 1] = finish.transform.TransformPoint(Vector3.right * GetFinishShift(j)); /// new segment, each runner has own dest point
					path = herdNavigator.CalculatePath(runner.transform.position, points);
				}

				runner.SetPath(path, detail.Time);
				runner.Stop();
				j++;
			}
		}

		/// <summary>
		/// Opens the stalls and plays the start effect when present, then calls Go on each runner
		/// in list order.
		/// </summary>
		private void StartRunners()
		{
			if(stalls != null)
			{
				stalls.Open();
			}
			
			if(startEffect != null)
			{
				startEffect.Play();
			}

			foreach(var runner in Runners)
			{
				runner.Go();
			}
		}

		/// <summary>
		/// Started alongside StopRecording. It waits its own delay, then keeps polling until
		/// StopRecording has set a positive playbackTime before replaying.
		/// </summary>
		private IEnumerator DoRunAfterFinish(float delay)
		{
			yield return new WaitForSeconds(delay);

			while(playbackTime <= 0)
			{
				yield return null;
			}

			foreach(Runner runnerX in runners)
			{
				if (runnerX != null)
				{
					// Every runner is stopped and switched to replay before any recorder replay
					// starts.
					runnerX.StopImmediately();
					runnerX.Replay ();
				}
			}
			foreach(Runner runnerX in runners)
			{
				if (runnerX != null && runnerX.AnimationRecorder)
				{
					runnerX.AnimationRecorder.Replay(slowMotionTimeScale);

				}
			}

			yield return new WaitForEndOfFrame();
			EventSender.SendEvent(ReplayStarted);

			// we need to wait (playbackTime / slowMotionTimeScale) seconds, where playback time - time of recorded animation
			// if it is recorded with speed == slowMotionTimeScale != 1 , we need to divide playbackTime with that value
			yield return new WaitForSeconds(playbackTime / slowMotionTimeScale);
			if(!isReplayFinishedEmited)
			{
				EventSender.SendEvent(ReplayFinished);
				isReplayFinishedEmited = true;
			}
		}

		/// <summary>
		/// Wraps the shift into the range 0 to 10. For example, with spacing 0.5, index 3 gives 1.5
		/// and index 25 gives 12.5 % 10 = 2.5.
		/// </summary>
		protected float GetFinishShift(int index)
		{
			return index * finishSpacing % 10;
		}

		protected IEnumerator StartRecording(float delay)
		{
			yield return new WaitForSeconds(delay);

			foreach(var runner in runners)
			{
				if(runner != null && runner.AnimationRecorder)
				{
					runner.AnimationRecorder.StartRecording();
				}
			}
		}

		/// <summary>
		/// Resets playbackTime, then keeps the longest duration returned by any runner's recorder.
		/// Runners without a recorder are skipped.
		/// </summary>
		private IEnumerator StopRecording(float delay)
		{
			yield return new WaitForSeconds(delay);

			playbackTime = 0;

			foreach(var runner in runners)
			{
				if(runner != null && runner.AnimationRecorder)
				{
					var recTime = runner.AnimationRecorder.StopRecording();
					if(recTime > playbackTime)
					{
						playbackTime = recTime;
					}
				}
			}
		}

		/// <summary>
		/// With one runner, both FirstRunnerFinished and LastRunnerFinished are sent on the same
		/// call. The &gt;= check means any further finishes also resend LastRunnerFinished until
		/// the counter is reset.
		/// </summary>
		protected void OnRunnerFinished(Runner runner)
		{
			runnerFinishedCounter++;

			if(runnerFinishedCounter == 1)
			{
				EventSender.SendEvent(FirstRunnerFinished);
			}

			if(runnerFinishedCounter >= Runners.Count)
			{
				EventSender.SendEvent(LastRunnerFinished);
			}
		}

		protected virtual void OnFirstRunnerFinished()
		{
			if(!isFinished)
			{
				if(startEffect != null)
				{
					startEffect.Stop();
				}
			}
		}

		/// <summary>
		/// On the first pass, this schedules recording stop after recordingTimeAfterFinish and the
		/// replay after walkTimeAfterFinish. The counter and the flags are then updated so a
		/// replayed race takes the else branch.
		/// </summary>
		protected virtual void OnLastRunnerFinished()
		{		
			if(!isFinished)
			{
				StartCoroutine(StopRecording(recordingTimeAfterFinish));
				StartCoroutine(DoRunAfterFinish(walkTimeAfterFinish));
			}
			else if(!isReplayFinishedEmited)
			{
				// if we replayed Race (it was a finished race), there's no need to do any additional stuff
				EventSender.SendEvent(ReplayFinished);
				isReplayFinishedEmited = true;
			}

			runnerFinishedCounter = 0;
			herdNavigator.IsFinished = true;
			isFinished = true;
		}

		/// <summary>
		/// Debug-only overlay with a toggle and one odds bar per runner that has static win odds.
		/// Bar lengths are scaled against the largest odds ratio found.
		/// </summary>
		private void OnGUI()
		{
			if(!DebugManager.IsDebugMode)
			{
				return;
			}
			const int yOffset = 40;
			const int xOffset = 180;
			const int vIndent = 2;
			const int barHeight = 20;

			const int labelWidth = 450;
			const int runnerLabelWidth = 220;
			
			if (runners != null)
			{
				if (runners.Any (r => r.CompetitorInfo != null)) 
				{
					// Collects the largest numerator/denominator ratio among runners' static win
					// odds and live odds of present runners. Entries with a zero denominator are
					// skipped.
					var maxNumerator = float.MinValue;
					foreach (var runner in runners) {
						if (runner != null && 
						    runner.CompetitorInfo != null &&
						    runner.CompetitorInfo.WinDenominator > 0) 
						    
						    {
							if((float)runner.CompetitorInfo.WinNumerator / (float)runner.CompetitorInfo.WinDenominator > maxNumerator) 
							{
								maxNumerator = (float)
									(runner.CompetitorInfo.WinNumerator) / 
									(float)runner.CompetitorInfo.WinDenominator;
							}
						}
					}

					if (liveOddsData != null) 
					{
						foreach (var pair in liveOddsData.CurrentCompetitorsOdds) 
						{
							if (runners.Any(ri => ri.CompetitorInfo != null && ri.CompetitorInfo.Key.ItemId == pair.Key) && 
							    pair.Value.Denominator > 0) 
							    {
								if((float)pair.Value.Numerator / (float)pair.Value.Denominator > maxNumerator) 
								{
									maxNumerator = (float)
										pair.Value.Numerator / 
										(float)pair.Value.Denominator;
								}
							}
						}
					}
	
					// GUI.skin is shared, so the label alignment and font style are saved here and
					// restored after drawing.
					var currentAlignment = GUI.skin.label.alignment;
					var currentStyle = GUI.skin.label.fontStyle;
					GUI.skin.label.alignment = TextAnchor.MiddleLeft;
					GUI.skin.label.fontStyle = FontStyle.Bold;

					var x = xOffset;
					var y = yOffset;
					showOdds = GUI.Toggle(new Rect(x, y, labelWidth, barHeight), showOdds, "  ODDS");

					if (showOdds) 
					{
						for (var i = 0; i < runners.Count(); ++i) 
						{
							if (runners[i] != null && runners[i].CompetitorInfo != null && runners[i].CompetitorInfo.WinDenominator > 0) 
							{
								// Rows sit below the toggle. Row i is at y = 40 + 22·(i + 1), so
								// the first runner is drawn at y = 62.
								y = yOffset + (barHeight + vIndent) * (i + 1);
								x = xOffset + 25;

								var competitorInfo = runners[i].CompetitorInfo;
								var percent = 0.0f;
								var winOdds = 
									OddsHelper.OddsToString(
										competitorInfo.WinNumerator, 
										competitorInfo.WinDenominator, 
										1,
										GameSettings.GameOddsType);

								string netOdds = null;
								if (liveOddsData != null && liveOddsData.CurrentCompetitorsOdds.ContainsKey(competitorInfo.Key.ItemId)) 
								{
									var liveOdds = liveOddsData.CurrentCompetitorsOdds[runners[i].CompetitorInfo.Key.ItemId];
									netOdds = 
										OddsHelper.OddsToString(
											liveOdds.Numerator,
											liveOdds.Denominator,
											1,
											GameSettings.GameOddsType);
	
									// Live odds take precedence over the runner's static win odds
									// when the live data contains this competitor.
									percent = liveOdds.Denominator != 0 ? (float)liveOdds.Numerator / (float)liveOdds.Denominator : 0.0f;
								} 
								else 
								{
									percent = competitorInfo.WinDenominator != 0 ? (float)competitorInfo.WinNumerator / (float)competitorInfo.WinDenominator : 0.0f;
								}

								// The bar width scales the space left up to labelWidth by this
								// runner's share of the maximum, with a minimum of 10. For
								// example, with x = 205, odds of 2/1 against a maximum of 4/1 give
								// 245 × 0.5 = 122.5.
								var barWidth = Mathf.Max((labelWidth - x) * (percent / maxNumerator), 10);
								// draw background line
								GUI.Box(new Rect(x, y, barWidth, barHeight), string.Empty);
								string label;
								if(liveOddsData != null)
								{
									
									// With live data, the label shows the static odds followed by
									// the live odds, or "---" when this competitor has none.
									label = string.Format("{0})    {1} => {2}", competitorInfo.Number, winOdds, !string.IsNullOrEmpty(netOdds) ? netOdds : "---");
								}
								else
								{
									label = string.Format("{0})    {1}", competitorInfo.Number, winOdds);
								}
								
								
								x = xOffset;
								GUI.Label(new Rect(x, y, runnerLabelWidth, barHeight), label);
							}
						}
					}

					GUI.skin.label.alignment = currentAlignment;
					GUI.skin.label.fontStyle = currentStyle;
				}
			}
		}
	}
}
