/*
 * Animates a run of zero to three dots in the UILabel, placed into the {0} slot of the template.
 * OnEnable sets the starting dot count and starts a coroutine that restarts itself. Each time it
 * runs, it adds one dot, wraps back to zero and redraws the label.
 */
namespace BelnoRix.Gui
{
    using System.Collections;
    using UnityEngine;
    using UnityLibrary.Extensions;
    using UnityLibrary.Helpers.NGUI;

    [RequireComponent(typeof(UILabel))]
    public class ProgressLabel : MonoBehaviour
    {
        [SerializeField]
        private string template = "Loading{0}";

        [SerializeField]
        private float interval = 0.3f;

        private UILabel label;

        private int dotCount;

        private const int maxDotCount = 3;

        protected void Awake()
        {
            this.Check("template", this.template.Contains("{0}"), LogType.Warning);
            this.label = this.GetComponent<UILabel>();
        }

        private void OnEnable()
        {
            if (this.interval > 0)
            {
                // Starting at the maximum makes the first tick wrap to zero, so the default
                // template shows "Loading...", "Loading", "Loading.", "Loading.." and then
                // repeats.
                this.dotCount = ProgressLabel.maxDotCount;
                this.StartCoroutine(this.DelayedAddDot(this.interval));
            }
            else
            {
                // With a zero or negative interval no coroutine starts, and the label stays as the
                // bare template, for example "Loading".
                this.dotCount = 0;
            }

            this.UpdateView();
        }

        private void UpdateView()
        {
            string dotsStr = string.Empty;

            // Builds one dot per count; a count of zero gives an empty string, so the placeholder
            // disappears from the text.
            for (int i = 0; i < this.dotCount; i += 1)
            {
                dotsStr += ".";
            }

            this.label.SetLabel(string.Format(this.template, dotsStr));
        }

        private IEnumerator DelayedAddDot(float delay)
        {
            yield return new WaitForSeconds(delay);

            this.dotCount += 1;

            if (this.dotCount > ProgressLabel.maxDotCount)
            {
                this.dotCount = 0;
            }

            this.UpdateView();

            // The coroutine does not loop; it schedules a fresh copy of itself, and that copy
            // reads the interval again each time.
            this.StartCoroutine(this.DelayedAddDot(this.interval));
        }
    }
}
