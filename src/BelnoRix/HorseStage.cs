/*
 * Holds one horse stall. Awake freezes its animator and hides its number label, SetNumber writes
 * and shows the number, and Open enables the animator so it starts playing.
 */
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
    public class HorseStage : MonoBehaviour
    {
        [SerializeField]
        private Animator stageAnimator;

        [SerializeField]
        private TextMesh numberTextMesh;

        void Awake()
        {
            if (this.Check("stageAnimator", stageAnimator != null, LogType.Warning))
            {
                stageAnimator.enabled = false;
            }
            if (this.Check("numberTextMesh", numberTextMesh != null, LogType.Warning))
            {
                numberTextMesh.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The label only appears once a number is set, and a missing TextMesh makes the call do
        /// nothing.
        /// </summary>
        public void SetNumber(int number)
        {
            if (numberTextMesh != null)
            {
                numberTextMesh.text = number.ToString();
                numberTextMesh.gameObject.SetActive(true);
            }
        }

        public void Open()
        {
            if (stageAnimator != null)
            {
                stageAnimator.enabled = true;
            }
        }
    }
}
