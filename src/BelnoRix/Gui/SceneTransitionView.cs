/*
 * Holds a scene-transition overlay whose tween starts after a short delay. The tween is disabled
 * in Awake. Start then runs a coroutine that waits the set number of end-of-frames and plays the
 * tween forward. Hide deactivates the object and raises Hidden.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Debugging;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
    public class SceneTransitionView : MonoBehaviour, IGuiWindow 
    {
        [SerializeField]
        private UITweener tweener;
        /// <summary>
        /// With 0 or less, the coroutine does not wait, and the tween plays at once during Start.
        /// </summary>
        [SerializeField]
        private int waitForEndOfFrameCount = 1;

        public event Action Hidden;

        void Awake()
        {
            if (this.Check("tweener", tweener != null, LogType.Error))
            {
                // Disabled so the tween does not run by itself before DelayedShow plays it.
                tweener.enabled = false;
            }
        }

        void Start()
        {
            StartCoroutine(DelayedShow());
        }

        public void Hide()
        {
            gameObject.SetActive(false);

            EventSender.SendEvent(Hidden);
        }

        private IEnumerator DelayedShow()
        {
            for (int i = 0; i < waitForEndOfFrameCount; i++)
                yield return new WaitForEndOfFrame();

            if (tweener != null)
                tweener.PlayForward();
        }
    }
}
