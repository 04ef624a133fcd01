/*
 * Drives a set of greyhound starting stages through two animators that stay disabled until needed.
 * Awake turns both off and starts the waiting effect. Open enables the opening animator and stops
 * that effect, and Remove enables the removal animator. Nothing enforces an order between Open and
 * Remove.
 */
using UnityEngine;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;

namespace BelnoRix
{
    public class GreyhoundStages : MonoBehaviour 
    {
        [SerializeField]
        private Animator openStagesAnimator;

        [SerializeField]
        private Animator removeStagesAnimator;

        [SerializeField]
        private Effect waitingEffect;

        void Awake()
        {
            // A disabled Animator does not update, so the stage holds its pose until Open or
            // Remove enables it again.
            if (this.Check("stageAnimator", openStagesAnimator != null, LogType.Warning))
            {
                openStagesAnimator.enabled = false;
            }

            if (this.Check("removeStagesAnimator", removeStagesAnimator != null, LogType.Warning))
            {
                removeStagesAnimator.enabled = false;
            }

            if (this.Check("waitingEffect", waitingEffect != null, LogType.Warning))
            {
                waitingEffect.Play();
            }
        }

        public void Open()
        {
            if (openStagesAnimator != null)
            {
                openStagesAnimator.enabled = true;
            }

            if (waitingEffect != null)
            {
                waitingEffect.Stop();
            }
        }

        public void Remove()
        {
            if (removeStagesAnimator != null)
            {
                removeStagesAnimator.enabled = true;
            }
        }
    }
}
