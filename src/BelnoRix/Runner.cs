/*
 * Abstract base for a competitor in a race scene: holds its number, finish time, camera and HUD
 * targets, and raises Finished. Subclasses supply movement, distance and finishing. Go starts a
 * coroutine that keeps picking a random signed speedShift while the finish is more than shiftDist
 * away. Finishing can also come from entering a trigger tagged Finish.
 */
using BelnoRix;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityLibrary.Additions;
using UnityLibrary.Animations;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix
{
    public abstract class Runner : OptimizedMonoBehaviour
    {
        [SerializeField]
        protected UnityEngine.Camera firstPersonCamera;
        [SerializeField]
        private UnityEngine.Transform HUDTarget;
        [SerializeField]
        private UnityEngine.Transform lookingTarget;
        [SerializeField]
        protected float minDelay = 1f;
        [SerializeField]
        protected float maxDelay = 5f;
        [SerializeField]
        protected float maxSpeed = 17f;
        [SerializeField]
        private float minSpeedShiftDelta = 1f;
        [SerializeField]
        private float maxSpeedShiftDelta = 4f;
        [SerializeField]
        private float shiftDist = 800f;
        /// <summary>
        /// OnTriggerEnter accepts the finish trigger only within twice this distance of the end.
        /// </summary>
        [SerializeField]
        private float finishDelta = 10f;

        public float CorrectiveSpeed;

        public event Action<Runner> Finished;

        /// <summary>
        /// Random signed offset between minSpeedShiftDelta and maxSpeedShiftDelta, cleared by
        /// DelayedRandomizeSpeed near the finish when positive.
        /// </summary>
        protected float speedShift;

        public ICompetitorInfo CompetitorInfo { get; protected set; }

        public UnityEngine.Transform HudTarget
        {
            get
            {
                return HUDTarget;
            }
        }

        public AnimationRecorder AnimationRecorder
        {
            get
            {
                return animationRecorder;
            }
        }

        public UnityEngine.Transform LookingTarget
        {
            get
            {
                // Falls back to the runner's own transform when no target is assigned.
                return lookingTarget != null ? lookingTarget : transform;
            }
        }

        public int Number
        {
            get
            {
                return number;
            }
        }

        public bool HasFirstPersonCamera
        {
            get
            {
                return firstPersonCamera != null;
            }
        }

        private bool isReplay;
        private AnimationRecorder animationRecorder;

        public bool IsReady
        {
            get
            {
                return IsInitialized;
            }
        }

        public abstract IRunnerMovingAgent RunnerMovingAgent { get; }

        protected abstract RunnerAnimatorController RunnerAnimatorController { get; }

        public abstract bool IsMoving { get; }

        public abstract void Stop();
        public abstract void StopImmediately();

        public abstract float RemainingDistance { get; }
        public abstract float CurrentRemainingDistance { get; }

        public abstract Vector3 Velocity { get; }
        public abstract Color MainColor { get; }
        public abstract bool IsInitialized { get; }

        public float FinishTime
        {
            get
            {
                return finishTime;
            }
            set
            {
                finishTime = value;
            }
        }

        /// <summary>
        /// Scheduled time, in seconds from Go, that NavRunner compares elapsed time against.
        /// </summary>
        private float finishTime;
        protected int number;

        protected abstract void SetFinished();

        protected virtual void Awake()
        {
            // Missing targets only log a warning; LookingTarget covers a missing looking target.
            this.Check("HUDTarget", HUDTarget != null, LogType.Warning);
            this.Check("lookingTarget", lookingTarget != null, LogType.Warning);
            animationRecorder = GetComponent<AnimationRecorder>();
        }

        protected void EmitFinshed()
        {
            EventSender.SendEvent(Finished, this);
        }

        public virtual void Init(ISportEventItemKey competitorId, int number)
        {
            this.number = number;
        }

        /// <summary>
        /// Only the finish time is kept here; subclasses use the waypoints.
        /// </summary>
        public virtual void SetPath(UnityEngine.Vector3[] waypoints, float finishTime)
        {
            this.finishTime = finishTime;
        }

        public virtual void Go()
        {
            // The first shift comes later than the rest: with the defaults 1 and 5 it waits 3 to
            // 15 seconds, and later ones wait 1 to 5.
            StartCoroutine(DelayedRandomizeSpeed(UnityEngine.Random.Range(minDelay, maxDelay) * 3));
        }

        public void Replay()
        {
            this.isReplay = true;
        }

        public void ActivateFirstPersonCamera()
        {
            // Needs firstPersonCamera assigned; HasFirstPersonCamera reports whether it is.
            GameObjectHelper.SetActive(this.firstPersonCamera.gameObject, true);
        }

        public void DeactivateFirstPersonCamera()
        {
            GameObjectHelper.SetActive(this.firstPersonCamera.gameObject, false);
        }

        public virtual void OnTriggerEnter(UnityEngine.Collider collider)
        {
            if (collider.tag == "Finish")
            {
                // A NaN distance fails this test, so outside replay the trigger then does nothing;
                // with the default finishDelta of 10 the runner must be under 20 units from the
                // end.
                if (isReplay || RemainingDistance < this.finishDelta * 2)
                {
                    SetFinished();
                }
            }
        }

        protected IEnumerator DelayedRandomizeSpeed(float delay)
        {
            // прошла задержка
            yield return new WaitForSeconds(delay);

            // если расстояние до финиша больше максимальной дистанции, то случайным образом сдвигаем
            if (RemainingDistance > shiftDist)
            {
                // With the defaults the magnitude is between 1 and 4, and the int call picks the
                // sign from 0 or 1.
                speedShift = UnityEngine.Random.Range(minSpeedShiftDelta, maxSpeedShiftDelta);
                speedShift *= UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
                // Reschedules only while far from the finish, so the chain ends once the runner is
                // within shiftDist.
                StartCoroutine(DelayedRandomizeSpeed(UnityEngine.Random.Range(minDelay, maxDelay)));
            }
            else if (speedShift > 0f) // немного забегаем вбок, от торможения прихоидтся убирать
            {
                // Only a positive shift is cleared; a negative one stays to the end.
                speedShift = 0f;
            }
        }
    }
}
