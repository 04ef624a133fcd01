/*
 * Runner that hands movement and distance queries to its IRunnerMovingAgent and decides when it
 * has finished. Go records the start time, starts the agent now or after a random delay, and then
 * starts the base class speed randomizing. Each Update forwards velocity and remaining distance to
 * the animator and finishes the runner once its scheduled time has run out and it is within
 * stopping distance.
 */
using System;
using System.Collections;
using UnityEngine;
using BelnoRix;
using UnityEngine.AI;
using UnityLibrary.Animations;

namespace BelnoRix
{
    public abstract class NavRunner: Runner
    {
        /// <summary>
        /// Range for the random delay before the agent starts; equal values start it at once.
        /// </summary>
        [SerializeField]
        private float minStartDelay = 0f;
        [SerializeField]
        private float maxStartDelay = 0f;

        /// <summary>
        /// Level time of Go; zero until then, which keeps Update from checking the finish.
        /// </summary>
        private float startTime;

        public override float RemainingDistance
        {
            get
            {
                return RunnerMovingAgent.RemainingDistance;
            }
        }

        public override bool IsInitialized
        {
            get
            {
                return RunnerMovingAgent != null && RunnerMovingAgent.IsInitialized;
            }
        }

        public override float CurrentRemainingDistance
        {
            get
            {
                return RunnerMovingAgent.CurrentRemainingDistance;
            }
        }

        public override void Init(ISportEventItemKey competitorId, int number)
        {
            base.Init(competitorId, number);
        }

        /// <summary>
        /// Stores the finish time in the base class and hands the waypoints to the agent unchanged.
        /// </summary>
        public override void SetPath(UnityEngine.Vector3[] waypoints, float finishTime)
        {
            base.SetPath(waypoints, finishTime);

            if (RunnerMovingAgent != null)
            {
                RunnerMovingAgent.SetWholePath(waypoints);
            }
        }

        public override void Go()
        {
            startTime = Time.timeSinceLevelLoad;

            if (RunnerMovingAgent != null)
            {
                if (maxStartDelay - minStartDelay > 0f)
                {
                    StartCoroutine(DelayedMovingAgentGo(UnityEngine.Random.Range(minStartDelay, maxStartDelay)));
                }
                else
                {
                    RunnerMovingAgent.Go();
                }
            }
            base.Go();
        }

        /// <summary>
        /// Runs the agent's Go after the delay; the runner's own Go has already returned by then.
        /// </summary>
        private IEnumerator DelayedMovingAgentGo(float delay)
        {
            yield return new WaitForSeconds(delay);
            RunnerMovingAgent.Go();
        }

        public override Vector3 Velocity
        {
            get
            {
                return RunnerMovingAgent != null ? RunnerMovingAgent.Velocity : Vector3.zero;
            }
        }

        public override bool IsMoving
        {
            get
            {
                return RunnerMovingAgent != null && RunnerMovingAgent.IsMoving;
            }
        }

        private bool isFinished;

        /// <summary>
        /// Sends the agent to a point ahead only on the first call, but raises Finished on every
        /// call, including later ones from the finish trigger.
        /// </summary>
        protected override void SetFinished()
        {
            if (!isFinished && RunnerMovingAgent != null)
            {
                RunnerMovingAgent.MoveToNearest(transform.TransformPoint(Vector3.forward * 50f));
            }
            isFinished = true;

            EmitFinshed();
        }

        public override void Stop()
        {
            if (RunnerMovingAgent != null)
            {
                RunnerMovingAgent.Stop();
            }
        }

        public override void StopImmediately()
        {
            if (RunnerMovingAgent != null)
            {
                RunnerMovingAgent.StopImmediately();
            }
        }

        protected virtual void Update()
        {
            float timeSinceJourneyStarted = Time.timeSinceLevelLoad - startTime;
            // Fraction of the scheduled time used: 30 s into a 60 s finish time gives 0.5.
            float timeFraction = timeSinceJourneyStarted / FinishTime;

            if (this.RunnerAnimatorController != null)
            {
                this.RunnerAnimatorController.Velocity = this.Velocity;
                if (RunnerMovingAgent != null)
                {
                    this.RunnerAnimatorController.RemainingDistance = this.RemainingDistance;
                }
            }

            if (!IsInitialized || RunnerMovingAgent == null || startTime <= 0f)
            {
                return;
            }

            // Both conditions must hold: the scheduled time has passed and the runner is within
            // stopping distance. Update calls SetFinished only while the runner is not yet finished.
            if (!isFinished && timeFraction >= 1f && RemainingDistance <= RunnerMovingAgent.StoppingDistance)
            {
                SetFinished();
            }
        }
    }
}
