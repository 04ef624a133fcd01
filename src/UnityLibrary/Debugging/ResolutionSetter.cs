/*
 * Shrinks the display resolution by a whole-number factor when the monitor is at least twice as
 * tall as a target height, and restores it on destroy. Awake applies the change and OnDestroy
 * reverts it, using the pre-change size held in an instance field. The target and the applied flag
 * are static, so CanAdjustResolution gives one answer for every instance.
 */
using UnityEngine;

namespace UnityLibrary.Debugging
{
	/// <summary>
	/// Resolution setter.
	/// </summary>
	public sealed class ResolutionSetter : MonoBehaviour 
	{
        /// <summary>
        /// The target resolution.
        /// </summary>
        private static int targetResolution = 540;

		/// <summary>
		/// The can adjust resolution.
		/// </summary>
        private static bool canAdjustResolution = false;

        /// <summary>
        /// The initial resolution.
        /// </summary>
        private Vector2 initialResolution = Vector2.zero;

        /// <summary>
        /// Apply custom resolution.
        /// </summary>
		private void ApplyResolution()
		{
			// The target never drops below 100 rows, which also keeps the divisor below above
			// zero.
			targetResolution = Mathf.Max (100, targetResolution);

			if (Screen.height <= 0 || Screen.width <= 0)
				return;

			// Gives a whole factor of monitor height to target. For example, 2160 / 540 gives 4
			// and 1079 / 540 gives 1; only a factor of 2 or more causes a change, so 1920x1080
			// becomes 960x540.
			float divider = Mathf.FloorToInt ((float)Screen.currentResolution.height / targetResolution);

			if (divider >= 2f)
			{
				canAdjustResolution = true;

				int resWidth = Mathf.RoundToInt (Screen.currentResolution.width / divider);
				int resHeight = Mathf.RoundToInt (Screen.currentResolution.height / divider);

				initialResolution = new Vector2 (Screen.currentResolution.width, Screen.currentResolution.height);

				Screen.SetResolution (resWidth, resHeight, Screen.fullScreen);
                Debug.Log(string.Format("ResolutionSetter changed screen resolution to {0}x{1}", resWidth, resHeight));
			}
		}

        public static bool CanAdjustResolution
        {
            get { return canAdjustResolution || Mathf.FloorToInt((float)Screen.currentResolution.height / targetResolution) >= 2; }
        }

        /// <summary>
        /// Reverts applied changes
        /// </summary>
        private void RevertResolution()
        {
            // A zero vector means nothing was applied or it was already restored, so a second call
            // does nothing.
            if (initialResolution.magnitude > 0)
            {
                Screen.SetResolution(Mathf.RoundToInt(initialResolution.x), Mathf.RoundToInt(initialResolution.y), Screen.fullScreen);
                Debug.Log(string.Format("ResolutionSetter restored screen resolution to {0}x{1}", initialResolution.x, initialResolution.y));
                initialResolution = Vector2.zero;
            }
        }

        /// <summary>
        /// Awake this instance.
        /// </summary>
		private void Awake()
		{
			ApplyResolution ();
		}

        /// <summary>
        /// On destroy.
        /// </summary>
        private void OnDestroy()
        {
            RevertResolution();
        }
	}
}
