/*
 * Shows, in an NGUI label, the time left until a target UTC moment or the time passed since it,
 * read from the injected DateTimeProvider. Show stores the target and makes the view visible.
 * Update recomputes the difference each frame but redraws only when the whole-second value or its
 * sign changes, and UpdateLabel picks the running or timed-out template. Hide and the two template
 * setters redraw with the last cached span, so the text reflects a new setting without waiting for
 * a tick.
 */
using System;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;

namespace BelnoRix.Gui {

    public class TimeoutView : View {
        #region Fields

        [SerializeField]
        private UILabel label;
        [SerializeField]
        private string template = string.Empty;
        [SerializeField]
        private string hiddenText = "---";
        [SerializeField]
        private string timedOutTemplate = "{0} ago";
        [SerializeField]
        private bool simpleViewMode;
        /// <summary>
        /// When true the span is target minus now, a countdown; when false it is now minus target,
        /// so a past target counts up as a positive span.
        /// </summary>
        [SerializeField]
        private bool remainingMode = true;
        [SerializeField]
        private bool showHoursInSimpleViewMode = true;
        [SerializeField]
        private bool changeColorOnTimeOut;
        [SerializeField]
        private Color timedOutColor = Color.white;
        /// <summary>
        /// When set, Awake turns each literal backslash-n pair in the three templates into
        /// Environment.NewLine, so breaks typed in the inspector display as real line breaks.
        /// </summary>
        [SerializeField]
        private bool isReachFormat;

        private bool visible;
        private DateTime dateTime = DateTime.UtcNow;
        /// <summary>
        /// Last span drawn; Update compares against it, and Hide and the setters reuse it.
        /// </summary>
        private TimeSpan timeSpan = new TimeSpan();
        private Color defaultLabelColor = Color.white;

        #endregion

        #region Properties

        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }

        public string TimeOutTemplate {
            get { return timedOutTemplate; }
            set {
                if (timedOutTemplate != value) {
                    timedOutTemplate = value;
                    UpdateLabel(timeSpan);
                }
            }
        }

        public string HiddenText {
            get { return hiddenText; }
            set {
                if (hiddenText != value) {
                    hiddenText = value;
                    UpdateLabel(timeSpan);
                }
            }
        }

        #endregion

        #region Overrides

        protected override void Awake() {
            base.Awake();

            if (this.Check("label", label != null, LogType.Warning)) {
                // Captured once so UpdateLabel can restore the original colour after timedOutColor
                // was applied.
                defaultLabelColor = label.color;
            }

            if (isReachFormat) {
                template = template.Replace("\\n", Environment.NewLine);
                hiddenText = hiddenText.Replace("\\n", Environment.NewLine);
                timedOutTemplate = timedOutTemplate.Replace("\\n", Environment.NewLine);
            }

            // Starts hidden, so the label shows hiddenText until Show is called.
            Hide();
        }

        protected override void Start() {
            base.Start();
            this.Check("DateTimeProvider", DateTimeProvider != null, LogType.Warning);
        }

        #endregion

        #region Mono

        private void Update() {
            if (visible) {
                TimeSpan currentTimeSpam = (remainingMode) ? dateTime - DateTimeProvider.UtcNow : DateTimeProvider.UtcNow - dateTime;
                // Whole seconds are compared so the label redraws about once per second. The sign
                // checks catch the deadline crossing, since 0.4 s and -0.4 s both truncate to 0.
                if ((uint)currentTimeSpam.TotalSeconds != (uint)timeSpan.TotalSeconds || (currentTimeSpam.TotalSeconds > 0 && timeSpan.TotalSeconds < 0) || (currentTimeSpam.TotalSeconds < 0 && timeSpan.TotalSeconds > 0)) {
                    UpdateLabel(currentTimeSpam);
                }
            }
        }

        #endregion

        #region Logic

        private void UpdateLabel(TimeSpan timeSpan) {
            this.timeSpan = timeSpan;

            string labelText;
            if (!visible) {
                labelText = hiddenText;
            }
            else {
                label.color = defaultLabelColor;

                // Only a strictly positive span counts as running; zero or negative falls to the
                // timed-out branch. Example: a target 90 s ahead in remainingMode gives +90 s and
                // the main template. Five seconds past the target gives -5 s, which is formatted
                // as 5 s through timedOutTemplate, or the template is shown literally if it has no
                // {0}.
                if (timeSpan.TotalSeconds > 0) {
                    labelText = !string.IsNullOrEmpty(template) && template.Contains("{0}") ? string.Format(template, TimeSpanToString(timeSpan)) : TimeSpanToString(timeSpan);
                }
                else {
                    labelText = !string.IsNullOrEmpty(timedOutTemplate) && timedOutTemplate.Contains("{0}") ? string.Format(timedOutTemplate, TimeSpanToString(timeSpan.Duration())) : timedOutTemplate;

                    if (changeColorOnTimeOut) {
                        label.color = timedOutColor;
                    }
                }
            }

            NGUIHelper.SetLabel(label, labelText);
        }

        /// <summary>
        /// Always formats the absolute value, so the caller's sign only chooses the template.
        /// </summary>
        private string TimeSpanToString(TimeSpan timeLeft) {
            if (!simpleViewMode) {
                return DateTimeHelper.TimeSpanToString(timeLeft.Duration());
            }
            else {
                return DateTimeHelper.TimeSpanToSimpleString(timeLeft.Duration(), showHoursInSimpleViewMode);
            }
        }

        #endregion

        #region Publuc API

        public void Show(DateTime dateTime) {
            // Without a time source the label is cleared and the visible flag keeps its previous
            // value.
            if (DateTimeProvider == null) {
                NGUIHelper.SetLabel(label, string.Empty);
                return;
            }

            this.dateTime = dateTime;
            TimeSpan currentTimeSpam = (remainingMode) ? dateTime - DateTimeProvider.UtcNow : DateTimeProvider.UtcNow - dateTime;
            visible = true;
            UpdateLabel(currentTimeSpam);
        }

        public void Hide() {
            visible = false;
            UpdateLabel(timeSpan);
        }

        #endregion
    }
}
