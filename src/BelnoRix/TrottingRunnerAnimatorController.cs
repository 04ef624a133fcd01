/*
 * Drives the jockey's animator parameters: a lean that follows how fast the horse turns, a small
 * random wobble added to it, random left or right rein pulls, and a greeting trigger. Update
 * computes the lean from the change in velocity direction and speed. It smooths the lean and the
 * noise and sends their sum to the animator before the base update runs. StartPulling launches two
 * endless coroutines, one for the pulls and one for the noise, and guards against starting them
 * twice.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using System.Collections;

namespace BelnoRix
{
    public class TrottingRunnerAnimatorController : HorseRunnerAnimatorController
    {
        public float JockeySlope
        {
            get {return jockeySlope; }
            set
            {
                // The clamp leaves room for the noise. With maxJockeySlopeNoise 0.1 the slope
                // stays in [-0.9, 0.9], the noise is at most ±0.05, and their sum cannot leave
                // [-1, 1].
                jockeySlope = Mathf.Clamp(value, -1 + maxJockeySlopeNoise, 1- maxJockeySlopeNoise); ;
            }
        }
      
        [SerializeField]
        [Range(-1f, 1f)]
        private float jockeySlope;

        private bool isPullingStarted;
        private float currentJockeySlope;
        private float jockeySlopeNoise;
        private float currentJockeySlopeNoise;
        /// <summary>
        /// Smoothed, signed turn rate in degrees per second, carried between frames.
        /// </summary>
        private float diractionAngle;

        [SerializeField]
        private string greetingParameterName = "Greeting";
        [SerializeField]
        private string jockeySlopeParameterName = "JockeySlope";
        [SerializeField]
        private string pullSpeedParameterName = "PullSpeed";
        [SerializeField]
        private string pullLeftParameterName = "PullLeft";
        [SerializeField]
        private string pullRightParameterName = "PullRight";

        [SerializeField]
        private float maxPullingInterval = 2;
        [SerializeField]
        private float jockeySlopeDamping = 5;
        [SerializeField]
        private float jockeySlopeNoiseDamping = 20;
        [SerializeField]
        private float minJockeySlopingPullingInterval = 0.08f;
        [SerializeField]
        private float maxJockeySlopingPullingInterval = 0.14f;
        [SerializeField]
        private float minJockeyPullingSpeed = 1;
        [SerializeField]
        private float maxJockeyPullingSpeed = 2;
        [SerializeField]
        private float minJockeyPullingDuration = 0.05f;
        [SerializeField]
        private float maxJockeyPullingDuration = 1;
        [SerializeField]
        [Range(0f, 1f)]
        private float maxJockeySlopeNoise = 0.1f;

        [SerializeField]
        private float diractionAngleDamping = 2;
        [SerializeField]
        private float tiltAngleScale = 0.85f;

        protected override void Awake()
        {
            base.Awake();

            this.Check("greetingParameterName", !string.IsNullOrEmpty(greetingParameterName), LogType.Warning);
            this.Check("pullLeftParameterName", !string.IsNullOrEmpty(pullLeftParameterName), LogType.Warning);
            this.Check("pullRightParameterName", !string.IsNullOrEmpty(pullRightParameterName), LogType.Warning);

            // Clears any inspector value so every runner starts upright.
            jockeySlope = 0;
        }

        /// <summary>
        /// The turn angle is the angle between lastVelocity and Velocity, negated when the cross
        /// product's y is negative, so left and right turns lean opposite ways. It is then turned
        /// into a rate and smoothed. For example, a 2 degree turn over dt 0.02 is 100 deg/s; once
        /// smoothed at speed 10 with scale 0.85, that gives 100 * 10 * 0.85 / 360 ≈ 2.36, which the
        /// setter clamps to 0.9. A zero velocity on either frame counts as no turn.
        /// </summary>
        private void UpdateJockeySlope(float dt)
        {
            float angle;
            if (lastVelocity == Vector3.zero || Velocity == Vector3.zero)
                angle = 0;
            else
            {
                angle = Vector3.Angle(lastVelocity, Velocity);

                if (Vector3.Cross(lastVelocity, Velocity).y < 0)
                    angle = -angle;
            }

            // When timeScale is zero, dt is zero, so the division is skipped, and the Lerp factor
            // of zero keeps diractionAngle unchanged.
            if (!Time.timeScale.Equals(0))
                angle = angle / dt;

            diractionAngle = Mathf.Lerp(diractionAngle, angle, diractionAngleDamping * dt);

            // This local hides the field, and the value goes through the property so the clamp
            // applies.
            float jockeySlope = (diractionAngle * Velocity.magnitude * tiltAngleScale) / 360f;

            if (JockeySlope != jockeySlope)
                JockeySlope = jockeySlope;
        }

        /// <summary>
        /// Picks a new noise target every 0.08 to 0.14 seconds for as long as the coroutine lives.
        /// With no animator it ends at once.
        /// </summary>
        private IEnumerator RandomizeJockeySlopeNoise()
        {
            if (animator != null)
            {
                while (true)
                {
                    jockeySlopeNoise = UnityEngine.Random.Range(-maxJockeySlopeNoise, maxJockeySlopeNoise) / 2f;
                    yield return new WaitForSeconds(UnityEngine.Random.Range(minJockeySlopingPullingInterval, maxJockeySlopingPullingInterval));
                }
            }
        }

        public void Greet()
        {
            if (animator != null)
            { 
                animator.SetTrigger(greetingParameterName);
            }
        }

        public void StartPulling()
        {
            if (isPullingStarted)
                return;

            isPullingStarted = true;

            StartCoroutine(Pulling());
            StartCoroutine(RandomizeJockeySlopeNoise());
        }

        protected override void Update()
        {
            if (animator != null && animator.enabled)
            {
                // At timeScale 1 this equals Time.deltaTime; at 0 it is zero, which freezes all
                // the smoothing below.
                float dt = Time.deltaTime * Time.timeScale;

                UpdateJockeySlope(dt);

                // The Lerp factor is damping * dt. With damping 5 and dt 0.02, each frame moves
                // 10% of the remaining gap toward the target, and the noise with damping 20 moves
                // 40%.
                currentJockeySlope = Mathf.Lerp(currentJockeySlope, jockeySlope, jockeySlopeDamping * dt);
                currentJockeySlopeNoise = Mathf.Lerp(currentJockeySlopeNoise, jockeySlopeNoise, jockeySlopeNoiseDamping * dt);

                animator.SetFloat(jockeySlopeParameterName, currentJockeySlope + currentJockeySlopeNoise);
            }

            base.Update();
        }

        /// <summary>
        /// Each cycle waits 0 to maxPullingInterval seconds, sets a random pull speed, then pulls
        /// left, right or both. It holds the pull for a random duration and releases both sides.
        /// With no animator the coroutine ends at once.
        /// </summary>
        private IEnumerator Pulling()
        {
            if(animator!= null)
            {
                while (true)
                {
                    yield return new WaitForSeconds(UnityEngine.Random.Range(0, maxPullingInterval));

                    animator.SetFloat(pullSpeedParameterName, UnityEngine.Random.Range(minJockeyPullingSpeed, maxJockeyPullingSpeed));

                    // The integer Random.Range excludes 3, so the values are 0 for left, 1 for
                    // right and 2 for both reins.
                    int jockeyPullingSide = UnityEngine.Random.Range(0, 3);

                    if (jockeyPullingSide == 0)
                        animator.SetBool(pullLeftParameterName, true);
                    else if (jockeyPullingSide == 1)
                        animator.SetBool(pullRightParameterName, true);
                    else
                    {
                        animator.SetBool(pullLeftParameterName, true);
                        animator.SetBool(pullRightParameterName, true);
                    }

                    yield return new WaitForSeconds(UnityEngine.Random.Range(minJockeyPullingDuration, maxJockeyPullingDuration));

                    animator.SetBool(pullLeftParameterName, false);
                    animator.SetBool(pullRightParameterName, false);
                }
            }    
        }
    }
}
