/*
 * Sets up and starts a greyhound race. Initialize spawns one runner per non-null competitor time
 * along the stalls, hands them to the herd navigator, builds the runners list and places the
 * stalls, then starts DoStartScenario. That coroutine releases the rabbit after a random delay
 * while the race starts. Once StartRace completes, it marks the race started, schedules recording
 * and removes the stalls. From then on the rabbit's speed is switched each frame by its distance
 * from the herd centre, and the rabbit stops when the last runner finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Networking;
using UnityEngine;
using UnityEngine.AI;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	public class GreyhoundRunnerController : RunnerController
	{
		[SerializeField]
		GreyhoundRunner runnerPrefab;

		[SerializeField]
		GreyhoundStalls stallsPrefab;
		
		[SerializeField]
		protected Rabbit rabbit;

		[SerializeField]
		Effect startRebbitEffect;

		[SerializeField]
		protected float removeStallsDelay = 1f;

		[SerializeField]
		protected float desiredDistanceToRabbit = 23f;
		
		[SerializeField]
		protected float minRabbitStartDelay = 1f;
		
		[SerializeField]
		protected float maxRabbitStartDelay = 1.5f;

        /// <summary>
        /// Rabbit speeds chosen in ManualUpdate: the normal speed while the rabbit is within
        /// desiredDistanceToRabbit of the herd centre, the slow speed once it is farther ahead.
        /// </summary>
        float rabbitNormalSpeed = 25f;
        float rabbitSlowSpeed = 10f;
		bool isStallsInstantiated;
		GreyhoundStalls greyhoundStalls;
		
		bool isStarted;

		protected override void Awake ()
		{			
			base.Awake();
			this.Check("runnerPrefab", runnerPrefab != null);
			this.Check("stallsPrefab", stallsPrefab != null);
			this.Check("rabbit", rabbit != null);
			this.Check("startRebbitEffect", startRebbitEffect != null);
			this.Check("startEffect", startEffect != null);
		}				
		
        public override bool Initialize(ICollection<CompetitorTime> competitorTimeList, StartPointBase startPoint, Finish finish, bool isInplay, ILiveOddsData liveOddsData)
		{
			base.Initialize(competitorTimeList, startPoint, finish, isInplay, liveOddsData);



            // Base initialization runs before this check, so it still happens for input that then
            // makes this method return false.
            if (competitorTimeList == null || competitorTimeList.Count <= 0 ||
                competitorTimeList.All(c => c == null) || startPoint == null || finish == null)
            {
                return false;
            }

            var greyhoundRunnerDetailsList = CreateRunners(competitorTimeList, startPoint);

            // A failed navigator setup is only logged, and the race still proceeds.
            if (!herdNavigator.Init(
                greyhoundRunnerDetailsList.Cast<RunnerDetails>().ToList(),
                true,
				finish,
				startPoint.Distance,
				startPoint
            ))
			{
				Debug.LogWarning("Failed to ininalize herd navigator");
			}

            runners = greyhoundRunnerDetailsList.Select(rd => (Runner)rd.Runner).ToList();

            RaiseInitialized();

            // Stalls are set up after runners is assigned, because SetStalls receives that list.
            SetUpStalls(startPoint, runners.Count);

            StartCoroutine(DoStartScenario(greyhoundRunnerDetailsList, startPoint, finish));

            return true;
		}
				
		public GreyhoundStalls SetUpStalls(StartPointBase startPoint, int competitorCount)
		{
			// isStallsInstantiated makes this run once per controller; later calls just return the
			// existing stalls.
			if (!isStallsInstantiated && competitorCount > 0 && stallsPrefab != null) {
				if (greyhoundStalls == null) {
                    greyhoundStalls = Instantiate(stallsPrefab, startPoint.transform.position, startPoint.StallsRotation) as GreyhoundStalls; 
					stalls = greyhoundStalls;
					if (stalls != null && this.transform.parent != null)
					{
						stalls.transform.parent = transform.parent;				
					}
				}

				if (greyhoundStalls != null) {
					greyhoundStalls.SetStalls(startPoint, this.startSpacing, runners);
				}

				isStallsInstantiated = true;
			}
			return greyhoundStalls;
			
		}
	
		IEnumerator DoStartScenario(IEnumerable<GreyhoundRunnerDetails> runnerDetails,
                StartPointBase startPoint, Finish finish)
		{
            if (runnerDetails == null || !runnerDetails.Any() || 
                startPoint == null || finish == null)
            {
                yield break;
            }
            // Not awaited: the rabbit's delay runs alongside StartRace, which is awaited before
            // the race counts as started.
            StartCoroutine(StartRabbit(UnityEngine.Random.Range(minRabbitStartDelay, maxRabbitStartDelay)));			
            yield return StartCoroutine(StartRace(runnerDetails.Cast<RunnerDetails>().ToList(), startPoint, finish));

			isStarted = true;
            // Recording is timed from the smallest runner time. With an earliest time of 60 and a
            // recordingTimeBeforeFinish of 5, StartRecording is passed 55. The list is known to be
            // non-empty from the check at the top.
            var firstRunnerTime = runnerDetails.OrderBy(rd => rd.Time).FirstOrDefault().Time;
            StartCoroutine(StartRecording(firstRunnerTime - recordingTimeBeforeFinish));            
            StartCoroutine(RemoveStalls(removeStallsDelay));		
		}
		
        IEnumerator StartRabbit(float delay)
        {
			yield return new WaitForSeconds(delay);
            if (startRebbitEffect != null)
            {
                startRebbitEffect.Play();
            }
            if (rabbit != null)
            {
			    rabbit.StartMoving();
            }
		}		    
        
        IEnumerator RemoveStalls(float delay)
        {
			yield return new WaitForSeconds(delay);
            if (greyhoundStalls != null)
            {
                greyhoundStalls.Remove();
            }
        }

        /// <summary>
        /// Keeps the runner typed as GreyhoundRunner, which Initialize reads when building the
        /// runners list.
        /// </summary>
        public class GreyhoundRunnerDetails : RunnerDetails
        {
            public GreyhoundRunnerDetails(GreyhoundRunner runner, float time) : base(runner, time)
            {
                this.Runner = runner;
            }
            
            public GreyhoundRunner Runner
            {
                get;
                private set;
            }
        }

        IList<GreyhoundRunnerDetails> CreateRunners(ICollection<CompetitorTime> competitorTimeList, StartPointBase startPoint)
        {
            var startSideDirection = startPoint.StallsSideDirection.normalized;
            var greyhoundRunnerDetailsList = new List<GreyhoundRunnerDetails>(competitorTimeList.Count);
            var index = 0;
            NavMeshHit hit;
			foreach (var competitorTime in competitorTimeList)
			{
			    // Null entries are skipped without advancing index, so the remaining runners take
			    // consecutive stall slots.
			    if (competitorTime == null)
			    {
			        continue;
			    }
				// Slot offset along the stalls' side direction: index 3 with a startSpacing of 2
				// lies 6 units from the start point.
				var stallsPosition = startPoint.transform.position +
                                     startSideDirection*index*startSpacing;
				Vector3 spawnPosition = stallsPosition;
				Quaternion spawnRotation = startPoint.StallsRotation;
				// Snaps the spawn point to the nearest NavMesh position within startSpacing times
				// the list count, searching all areas. If none is found, the raw stall position is
				// used.
				var onNavMesh = NavMesh.SamplePosition(spawnPosition, out hit, startSpacing * competitorTimeList.Count, -1);
				if (onNavMesh)
				{
					spawnPosition = hit.position;
				}
				var runner = CreateRunner(spawnPosition, spawnRotation, stallsPosition);
				// Without a competitor, the runner is numbered by its slot starting at 1 and is
				// initialized with a null key.
				var runnerNumber = competitorTime.Competitor != null ? competitorTime.Competitor.Number : index + 1;
                runner.name = runnerNumber.ToString();
				runner.Init(competitorTime.Competitor != null ? competitorTime.Competitor.Key : null, runnerNumber);
				greyhoundRunnerDetailsList.Add(new GreyhoundRunnerDetails(runner, competitorTime.Time));
				index ++;
			}
            return greyhoundRunnerDetailsList;
		}
		
		GreyhoundRunner CreateRunner (Vector3 spawnPosition, Quaternion spawnRotation, Vector3 positionInStalls)
		{
			var greyhoundRunner = this.SpawnRunner<GreyhoundRunner>(runnerPrefab, spawnPosition, spawnRotation);
			// Each spawned runner reports finishing to OnRunnerFinished.
			greyhoundRunner.Finished += OnRunnerFinished;
			return greyhoundRunner;			
		}
		
		protected override void Update ()
		{
			base.Update();
			ManualUpdate();
		}
		
		protected void ManualUpdate ()
        {
            if (rabbit.IsMoving && isStarted)
            {
                // With desiredDistanceToRabbit at 23, a rabbit 30 units from the herd centre runs
                // at the slow speed of 10 until the pack closes within 23.
                rabbit.Speed = Vector3.SqrMagnitude(rabbit.Position - herdCenter) < desiredDistanceToRabbit*desiredDistanceToRabbit ? rabbitNormalSpeed : rabbitSlowSpeed;
            }
		}        		
		
		protected override void OnLastRunnerFinished ()
		{
			base.OnLastRunnerFinished();
			if (rabbit != null) {
				rabbit.StopMoving();
			}
		}		
	}
}
