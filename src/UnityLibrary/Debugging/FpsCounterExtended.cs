/*
 * Shows an IMGUI panel with a toggle that starts frame counting, two fps readouts and an optional
 * histogram of how long each fps value lasted. Update counts frames in unscaled time and, at the
 * end of each window of about 0.2 s, computes the window fps and the running average since
 * activation, and bumps the histogram bucket for that fps if statistics are enabled. OnGUI draws
 * the toggles and values and resets the counters when counting is switched on; ShowStats turns the
 * histogram into text rows. All of it is gated by DebugManager.IsDebugMode.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Debugging
{
    public sealed class FpsCounterExtended : MonoBehaviour
    {
        /// <summary>
        /// Unscaled run time at which the current window ends.
        /// </summary>
        private float dt1;
        private int lastFps1;
        private int frameCounter1;
        private int lastFpsTotal;
        /// <summary>
        /// Frames since activation, summed per window; held as a float, so the average at the end
        /// of Update divides in floating point.
        /// </summary>
        private float frameCounterTotal;
        private float runTimeUnscaled;
        private const float updateInterval1 = 0.2f;
        private const int statisticsLen = 300;
        private bool startStats;
        private bool showStats;
        private bool enableStats;
        /// <summary>
        /// Histogram indexed by fps: statistics[60] counts the 0.2 s windows that measured 60 fps,
        /// and 300 buckets cover 0 to 299.
        /// </summary>
        private int[] statistics = new int[statisticsLen];
        /// <summary>
        /// Reused row buffer; there is at most one row per bucket, so 300 entries suffice.
        /// </summary>
        private string[] statsArray = new string[statisticsLen];

        [UsedImplicitly]
        [SerializeField]
        private string template = "fps({0}):{1}";

        [UsedImplicitly]
        [SerializeField]
        private int fontSize = 16;

        [SerializeField]
        private TextAnchor anchor;

        [SerializeField]
        private Vector2 shift = new Vector2(3, 3);

        private void Awake()
        {
            this.Check("template", this.template != null, LogType.Warning);

            if (!DebugManager.IsDebugMode)
            {
                return;
            }

            this.fontSize = Mathf.Max(1, this.fontSize);
            // The first window ends 0.2 s after counting starts.
            this.dt1 = FpsCounterExtended.updateInterval1;
        }

        private void OnGUI()
        {
            if (!DebugManager.IsDebugMode)
            {
                return;
            }

            var deltaY = 0;

            GUI.color = Color.white; 
            
            // Kept to detect the frame on which the toggle goes from off to on.
            var cachedStartStats = this.startStats;

            this.startStats = GUI.Toggle(new Rect(this.shift.x, this.shift.y + deltaY, 150, 25), this.startStats, "Activate fps counter");
            // While off, nothing else is drawn and Update stops counting, but the values stay as
            // they were.
            if (!this.startStats)
            {
                return;
            }

            deltaY += 50;

            this.ShowFps(this.lastFps1, deltaY, FpsCounterExtended.updateInterval1 + "s");
            this.ShowFps(this.lastFpsTotal, deltaY += 25, "total");

            // Reached only while the toggle is on, so this runs on the off-to-on switch: the run
            // clock, the total and the histogram restart, and the first window again ends at 0.2
            // s.
            if (cachedStartStats != this.startStats)
            {
                this.showStats = false;
                this.enableStats = false;
                this.frameCounterTotal = 0;
                this.runTimeUnscaled = 0;

                this.dt1 = FpsCounterExtended.updateInterval1;
                this.showStats = false;
                for (var i = 0; i < FpsCounterExtended.statisticsLen; i++)
                {
                    this.statistics[i] = 0;
                }
            }

            GUI.color = Color.white;
            deltaY += 25;
            this.showStats = GUI.Toggle(new Rect(this.shift.x, this.shift.y + deltaY, 150, 25), this.showStats, "Show statistics");

            deltaY += 25;
            this.enableStats = GUI.Toggle(new Rect(this.shift.x, this.shift.y + deltaY, 150, 25), this.enableStats, "Enable statistics");

            deltaY += 25;
            if (this.showStats)
            {
                this.ShowStats(this.statistics, "Statistics");
            }
        }

        private void Update()
        {
            if (!DebugManager.IsDebugMode)
            {
                return;
            }

            if (!this.startStats)
            {
                return;
            }

            this.runTimeUnscaled += Time.unscaledDeltaTime;
            this.frameCounter1 += 1;

            if (this.runTimeUnscaled >= this.dt1)
            {
                // Window length is the 0.2 s interval plus the overshoot past the deadline: with
                // dt1 0.4, runTime 0.41 and 12 frames, 12 / (0.41 - 0.4 + 0.2) = 57.
                this.lastFps1 = Mathf.RoundToInt(this.frameCounter1 / (this.runTimeUnscaled - this.dt1 + FpsCounterExtended.updateInterval1));
                // The next deadline counts from now, so overshoot does not accumulate across
                // windows.
                this.dt1 = this.runTimeUnscaled + FpsCounterExtended.updateInterval1;

                // An fps of 300 or more has no bucket and is not recorded.
                if (this.enableStats && this.lastFps1 < FpsCounterExtended.statisticsLen)
                {
                    this.statistics[this.lastFps1] += 1;
                }
                this.frameCounterTotal += this.frameCounter1;
                this.frameCounter1 = 0;
                // Average over the whole run since activation, updated only at window ends: 600
                // frames over 10 s gives 60.
                this.lastFpsTotal = Mathf.RoundToInt(this.frameCounterTotal / this.runTimeUnscaled);
            }
        }

        private void ShowFps(int fps, int ShiftY, string fpsDescription)
        {
            var cachedFontSize = GUI.skin.label.fontSize;
            var cachedAlignment = GUI.skin.label.alignment;

            // Same thresholds as FpsCounter: red below 10, yellow below 29, green otherwise, with
            // larger text for the slower bands.
            if (fps < 10)
            {
                GUI.skin.label.fontSize = Mathf.RoundToInt(this.fontSize * 1.4f);
                GUI.color = Color.red;
            }
            else if (fps < 29)
            {
                GUI.skin.label.fontSize = Mathf.RoundToInt(this.fontSize * 1.2f);
                GUI.color = Color.yellow;
            }
            else
            {
                GUI.skin.label.fontSize = this.fontSize;
                GUI.color = Color.green;
            }

            GUI.skin.label.alignment = this.anchor;
            // The template gets the description first, giving for example fps(0.2s):57 or
            // fps(total):60.
            GUI.Label(new Rect(
                          this.shift.x,
                          this.shift.y + ShiftY,
                          Screen.width,
                          Screen.height),
                      string.IsNullOrEmpty(this.template) ? fps.ToString() : string.Format(this.template, fpsDescription, fps));

            GUI.skin.label.fontSize = cachedFontSize;
            GUI.skin.label.alignment = cachedAlignment;
        }

        private void ShowStats(int[] stats, string tittle)
        {
            int ColorStep = 20;
            int maxFontSize = 15;
            int StatsTableWidth = 100;
            Vector2 psats = new Vector2(this.shift.x + 200, this.shift.y);
            GUI.Label(new Rect(psats.x, psats.y, StatsTableWidth, ColorStep), tittle);

            int strCount = 0;
            for (int i = 0; i < FpsCounterExtended.statisticsLen; i++)
            {
                if (stats[i] > 0)
                {
                    // Counts become seconds, so 25 windows at 60 fps read 60 fps => 5s; rows come
                    // out in ascending fps.
                    this.statsArray[strCount] = string.Format("{0} fps => {1}s", i, stats[i] * FpsCounterExtended.updateInterval1);
                    strCount += 1;
                }
            }

            // Row spacing shares the height below the panel top among the rows, capped at 15 px:
            // 30 rows on a 300 px screen with y 3 gives 9.9. With no rows the float division gives
            // infinity, which the cap turns into 15, and the loop draws nothing.
            float FontSize = (Screen.height - psats.y) / strCount;
            if (FontSize > maxFontSize)
            {
                FontSize = maxFontSize;
            }

            float ShiftY = psats.y;
            for (int i = 0; i < strCount; i++)
            {
                ShiftY += FontSize;
                // Rows start one step below the title; ColorStep is only the label height.
                GUI.Label(new Rect(psats.x, ShiftY, StatsTableWidth, ColorStep), this.statsArray[i]);
            }
        }
    }
}
