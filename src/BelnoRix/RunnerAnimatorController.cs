/*
 * Feeds a runner's speed into an Animator float parameter, writing it only when the velocity set
 * from outside changes. On start the animator plays at a large random speed until two end-of-frame
 * waits pass, then returns to normal speed.
 */
using UnityEngine;
using System.Collections;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace BelnoRix
{
    public class RunnerAnimatorController : OptimizedMonoBehaviour
    {
        [SerializeField]
        protected Animator animator;
        [SerializeField]
        private string speedParameterName = "Speed";

        private Vector3 velocity = Vector3.zero;
        protected Vector3 lastVelocity = Vector3.zero;

        public Vector3 Velocity
        {
            get
            {
                return velocity;
            }
            set
            {
                velocity = value;
            }
        }

        public float RemainingDistance
        {
            get;
            set;
        }

        protected virtual void Awake()
        {
            this.Check("speedParameterName", !string.IsNullOrEmpty(this.speedParameterName), LogType.Warning);
            if (this.Check("animator", this.animator != null, LogType.Warning))
            {
                animator.speed = Random.Range(1000f, 10000f);
            }
        }

        private IEnumerator Start()
        {
            UpdateSpeed();

            if (animator != null)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                animator.speed = 1f;
            }
        }

        protected virtual void Update()
        {
            // Exact vector comparison; any change at all triggers a write.
            if (lastVelocity != this.Velocity)
            {
                UpdateSpeed();
            }
        }

        private void UpdateSpeed()
        {
            lastVelocity = this.Velocity;
            // The floor keeps the parameter just above zero even when the runner stands still.
            animator.SetFloat(this.speedParameterName, Mathf.Max(0.0005f, this.Velocity.magnitude));
        }
    }
}
