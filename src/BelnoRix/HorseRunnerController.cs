/*
 * Builds a horse race from a list of competitor times. Initialize creates one HorseRunner per
 * non-null competitor, passes them to the herd navigator, places the stalls and starts
 * DoStartScenario. Some randomly chosen runners spawn in front of the stalls and walk in. When
 * none is still moving, RunnersAreInStalls fires and turns the stalls camera off. The race then
 * starts, recording is scheduled from the earliest time, and the stalls are hidden after
 * removeStallsDelay.
 */
using BelnoRix.Networking;
using UnityLibrary.Tables;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Additions;

namespace BelnoRix
{
	public class HorseRunnerController : RunnerController
	{
		/// <summary>
		/// Seconds after StartRace completes before the stalls are deactivated.
		/// </summary>
		[SerializeField] protected float removeStallsDelay = 30f;
		[SerializeField] private HorseRunner runnerPrefab;
		[SerializeField] private HorseStalls stallsPrefab;
		/// <summary>
		/// Front spawns lie between spawnAreaShift and spawnAreaShift + spawnAreaLength behind the
		/// start point.
		/// </summary>
		[SerializeField] private float spawnAreaShift = 5f;
		[SerializeField] private float spawnAreaLength = 15f;
		[SerializeField] private float minPercentNotInStalls = 0.1f;
		[SerializeField] private float maxPercentNotInStalls = 0.3f;
		[SerializeField] private int maxCountNotInStalls = 9;
		[SerializeField] private float minWalkSpeed = 1.5f;
		[SerializeField] private float maxWalkSpeed = 2.5f;

		public event System.Action RunnersAreInStalls;

		private bool isStallsInstantiated;
		private HorseStalls horseStalls;
		private bool isInplay;

		/// <see cref="MonoBehaviour.Awake"/>
		protected override void Awake()
		{
			base.Awake();

			this.Check("runnerPrefab", runnerPrefab != null, LogType.Warning);
			this.Check("stallsPrefab", stallsPrefab != null, LogType.Warning);
			this.Check("objectsInHerdCenter", objectsInHerdCenter.Any(o => o != null), LogType.Warning);
			this.Check("startEffect", startEffect != null, LogType.Warning);
		}

		public override bool Initialize(ICollection<CompetitorTime> competitorTimeList, StartPointBase startPoint, Finish finish,
		bool isInplay, ILiveOddsData liveOddsData)
		{
			// Call base initialization
			base.Initialize(competitorTimeList, startPoint, finish, isInplay, liveOddsData);

			this.isInplay = isInplay;

			// Invalid init parameters
			if (competitorTimeList == null || competitorTimeList.Count <= 0 ||
			competitorTimeList.All(c => c == null) || startPoint == null || finish == null)
				return false;

			// Calculate layers used in the race
			int navLayerMask = NavigationLayerManager.GetAreaMask(startPoint.NavLayer) | runnerPrefab.RunnerMovingAgent.AreaMask;

			// Prepare parameters for competitors
			IList<HorseRunnerDetails> runnersDetails = CreateRunners(competitorTimeList, navLayerMask, startPoint);

			// Set up property for the base class
			runners = runnersDetails.Select(rd => rd.Runner).Cast<Runner>().ToList();

			// Initialize herd's navigator
			if (!herdNavigator.Init(runnersDetails.Cast<RunnerDetails>().ToList(), true, finish, startPoint.Distance, startPoint))
				Debug.LogWarning("Failed to ininalize herd navigator");

			//
			// Instantiate stalls

			HorseStalls stalls = SetUpStalls(startPoint, runners.Count);

			// Call to raise initialized event
			RaiseInitialized();

			// The camera goes on here and is turned off by RunnersAreInStalls once the walk-in
			// ends.
			if (stalls != null) stalls.TurnCameraOn();

			// Let them go
			StartCoroutine(DoStartScenario(runnersDetails, startPoint, finish));

			return true;
		}

		public HorseStalls SetUpStalls(StartPointBase startPoint, int competitorCount)
		{
			//
			// Instantiate stalls

			if (!isStallsInstantiated && competitorCount > 0 && stallsPrefab != null)
			{
				if (horseStalls == null)
				{
					// The stalls go one startSpacing before the first stall slot along the side
					// direction.
					horseStalls = Instantiate(stallsPrefab, startPoint.transform.position + startPoint.StallsSideDirection.normalized * -1 * startSpacing,
					startPoint.StallsRotation);

					// Assign base class property
					stalls = horseStalls;

					if (stalls != null && transform.parent != null) stalls.transform.parent = transform.parent;
				}

				if (horseStalls != null)
				{
					horseStalls.SetStalls(startPoint, startSpacing, this.runners);

					RunnersAreInStalls += horseStalls.TurnCameraOff;
				}

				isStallsInstantiated = true;
			}

			return horseStalls;
		}

		// Method to describe sequence of competitor's actions from stalls to the finish
		private IEnumerator DoStartScenario(IEnumerable<HorseRunnerDetails> runnerDetails, StartPointBase startPoint, Finish finish)
		{
			if (runnerDetails == null || !runnerDetails.Any() || startPoint == null || finish == null) yield break;

			//
			// When in-play skip delays

			if (isInplay)
			{
				// Zeroing the base start delays lets an in-play race start at once; in-play races
				// also spawn every runner in its stall.
				minStartDelay = maxStartDelay = 0;
			}

			//
			// First they walk into stalls (if required)

			yield return StartCoroutine(WalkIntoStalls(runnerDetails, startPoint));

			//
			// Wait to prepare the whole scenario

			yield return StartCoroutine(StartRace(runnerDetails.Cast<RunnerDetails>().ToList(), startPoint, finish));

			//
			// Recording must start before time of the first runner minus recordingTimeBeforeFinish

			float firstRunnerTime = runnerDetails.OrderBy(rd => rd.Time).FirstOrDefault().Time;
			// Sorting by time ascending gives the earliest time, and recording starts
			// recordingTimeBeforeFinish before it. Neither coroutine is awaited.
			StartCoroutine(StartRecording(firstRunnerTime - recordingTimeBeforeFinish));

			StartCoroutine(RemoveStalls(removeStallsDelay));
		}

		// Runners in stalls cameras outputs stalls geometry 
		// even not parented to them (especially stars) 
		// hide it after stalls are reached

		private IEnumerator RemoveStalls(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			stalls.SetActive(false);
		}

		private IList<HorseRunnerDetails> CreateRunners(ICollection<CompetitorTime> competitorTimeList,
		int navLayerMask, StartPointBase startPoint)
		{
			List<HorseRunnerDetails> runnerDetails = new List<HorseRunnerDetails>(competitorTimeList.Count);
			int runnerCount = 0;
			Vector3 directionBack = startPoint.StallsRotation * Vector3.back;
			Vector3 right = startPoint.StallsSideDirection.normalized;

			//
			// Calculate random count of runners who start from in front of the stalls 

			float runnersNotInStallsPercent = Random.Range(minPercentNotInStalls, maxPercentNotInStalls);

			// No runner leaves the stalls in-play or with fewer than 3 competitors. Otherwise 12
			// competitors at 0.2 give round(2.4) = 2, capped by maxCountNotInStalls.
			int countRunnersNotInStalls = isInplay || competitorTimeList.Count < 3 ? 0 : Mathf.RoundToInt(Mathf.Min(maxCountNotInStalls,
			Mathf.RoundToInt(runnersNotInStallsPercent * competitorTimeList.Count)));

			List<int> runnerStallsReferenceIndexes = new List<int>(competitorTimeList.Count);
			for (int i = 0; i < competitorTimeList.Count; i++) runnerStallsReferenceIndexes.Add(i);

			// Remove random runners

			for (int i = 0; i < countRunnersNotInStalls; i++)
			{
				// randomIndex is a stall position, not a list slot, and a pick is kept only while
				// both its neighbours remain. So positions 0 and Count - 1 are never removed, and
				// no two removed positions are adjacent.
				int randomIndex = Random.Range(0, runnerStallsReferenceIndexes.Count);

				// Exlcuding the cases of 2 runners not in stalls near

				while (!runnerStallsReferenceIndexes.Contains(randomIndex + 1) ||
				!runnerStallsReferenceIndexes.Contains(randomIndex - 1)) randomIndex = Random.Range(0,
					runnerStallsReferenceIndexes.Count);

				runnerStallsReferenceIndexes.Remove(randomIndex);
			}

			//
			// Create runners and initialize them

			Vector3 stallsPosition, spawnPosition;
			Quaternion spawnRotation;
			bool isSpawnedInStalls;
			foreach (var competitorTime in competitorTimeList)
			{
				if (competitorTime == null) continue;

				NavMeshHit hit = new NavMeshHit();

				// Calculate spawn position

				// in stalls
				stallsPosition = startPoint.transform.transform.position + right * runnerCount * startSpacing;

				if (runnerStallsReferenceIndexes.Contains(runnerCount))
				{
					// spawn in stalls
					spawnPosition = stallsPosition;
					spawnRotation = startPoint.StallsRotation;
					isSpawnedInStalls = true;
				}
				else
				{
					// spawn in front
					spawnPosition = startPoint.transform.transform.position + directionBack * spawnAreaShift +
					directionBack * Random.Range(0f, spawnAreaLength) + right * Random.Range(0f, startSpacing * competitorTimeList.Count);

					spawnRotation = Quaternion.LookRotation(stallsPosition - spawnPosition);
					isSpawnedInStalls = false;
				}

				// Try find closest point on the nav mesh

				bool isSampled = NavMesh.SamplePosition(spawnPosition, out hit, spawnAreaShift +
				spawnAreaLength + startSpacing * competitorTimeList.Count, navLayerMask);

				if (isSampled) spawnPosition = hit.position;

				// Create spawn it

				HorseRunner runner = CreateRunner(spawnPosition, spawnRotation, stallsPosition);
				// Without competitor data, the number falls back to the 1-based spawn position,
				// and Init gets a null key, so random colours are used.
				int competitorNumber = competitorTime.Competitor != null ? competitorTime.Competitor.Number : runnerCount + 1;
				runner.name = competitorNumber.ToString();
				runner.RunnerMovingAgent.AreaMask = navLayerMask;

				// Init it
				runner.Init(competitorTime.Competitor != null ? competitorTime.Competitor.Key : null, competitorNumber);

				runnerDetails.Add(new HorseRunnerDetails(runner, competitorTime.Time, isSpawnedInStalls));

				runnerCount++;
			}

			return runnerDetails;
		}

		private HorseRunner CreateRunner(Vector3 spawnPosition, Quaternion spawnRotation, Vector3 positionInStalls)
		{
			var runner = SpawnRunner(runnerPrefab, spawnPosition, spawnRotation);
			runner.Finished += OnRunnerFinished;
			runner.PositionInStalls = positionInStalls;
			return runner;
		}

		#region Walk into the stalls

		private IEnumerator WalkIntoStalls(IEnumerable<HorseRunnerDetails> runnerLocations, StartPointBase startPoint)
		{
			yield return StartCoroutine(DoWalkIntoStalls(runnerLocations, startPoint));

			while (Runners.Any(r => r.IsMoving)) yield return null;

			EventSender.SendEvent(RunnersAreInStalls);
		}

		private IEnumerator DoWalkIntoStalls(IEnumerable<HorseRunnerDetails> runnerDetails, StartPointBase startPoint)
		{
			// Walk orders are given only at the end of the frame in which the runners were
			// spawned.
			yield return new WaitForEndOfFrame();

			foreach (var rd in runnerDetails)
			{
				HorseRunner runner = rd.Runner;

				if (!rd.IsSpawnedInStalls)
				{
					// A runner first walks to a point 3 units back from its stall along
					// StallsForwardDirection, then into the stall, at a random walking speed.
					Vector3 positionInFront = runner.PositionInStalls - startPoint.StallsForwardDirection * 3f;
					runner.transform.rotation = Quaternion.LookRotation(positionInFront - runner.transform.position);
					runner.Walk(new[] { positionInFront, runner.PositionInStalls }, Random.Range(minWalkSpeed, maxWalkSpeed));
				}
			}
		}

		#endregion

		public class HorseRunnerDetails : RunnerDetails
		{
			/// <summary>
			/// Keeps the runner typed as HorseRunner, plus whether it started in its stall.
			/// </summary>
			public HorseRunnerDetails(HorseRunner runner, float time, bool isSpawnedInStalls) : base(runner, time)
			{
				Runner = runner;
				IsSpawnedInStalls = isSpawnedInStalls;
			}

			public HorseRunner Runner { get; private set; }
			public bool IsSpawnedInStalls { get; private set; }
		}
	}
}
