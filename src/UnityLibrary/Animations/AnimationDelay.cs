/*
 * Holds back the Animation and Animator on this GameObject for a set number of seconds each time
 * the component is enabled; a negative delay is clamped to zero, which means no hold.
 */
using System.Collections;
using UnityEngine;

namespace UnityLibrary.Animations
{
    public class AnimationDelay : MonoBehaviour
    {
        [SerializeField]
        private float delay;
        private Animator animator;
        private Animation anim;

        void Awake()
        {
            delay = Mathf.Max(0.0f, delay);
            animator = GetComponent<Animator>();
            anim = GetComponent<Animation>();
        }
        
        void OnEnable()
        {
            // Stopping earlier coroutines restarts the wait on every re-enable instead of running
            // two waits.
            StopAllCoroutines();
            if (delay > 0.0f)
            {
                if (anim != null)
                    anim.enabled = false;
                StartCoroutine(DelayAnimation());
            }
        }

        IEnumerator DelayAnimation()
        {
            // The Animator keeps playing until the end of the first frame; only then is its speed
            // set to zero.
            yield return new WaitForEndOfFrame();
            // If delay - stop animation for a bit
            if (delay > 0)
            {
                if (anim != null)
                    anim.enabled = false;
                if (animator != null)
                    animator.speed = 0;
            }
            // After the wait both are resumed, with Animator speed set to 1 whatever it was
            // before.
            yield return new WaitForSeconds(delay);
            if (anim != null)
                anim.enabled = true;
            if (animator != null)
                animator.speed = 1;
        }
    }
}
