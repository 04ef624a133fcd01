/*
 * A marker for one runner that shows the runner's number on a label and the runner's main colour
 * on a sprite, with its content hidden until Show is called. UpdateColoration writes only when the
 * runner changes, and SetContentDepth sets the panel depth that orders overlapping markers.
 */
using System;
using System.Collections;

using strange.extensions.mediation.impl;

using UnityEngine;

using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
    public class RunnerRelativeView : MonoBehaviour
    {
        [SerializeField] private UILabel numberLabel;
        [SerializeField] private UISprite PositionBall;

        [SerializeField] private GameObject content;
        [SerializeField] private UIPanel contentPanel;

        private string defaultName;
        private Runner runner;

        [Inject] public IHPTablesManager Tables { get; set; }
        
        #region mono

        private void Awake()
        {
            this.Check("numberLabel", numberLabel != null, LogType.Warning);
            this.Check("PositionBall", PositionBall != null, LogType.Warning);
            this.Check("contentPanel", contentPanel != null, LogType.Warning);

            if(this.Check("content", content != null, LogType.Warning))
            {
                content.SetActive(false);
            }
        }

        #endregion mono

        private IEnumerator DelayedShow(float delay)
        {
            yield return new WaitForSeconds(delay);

            Show();
        }

        #region call_to

        /// <summary>
        /// Negative delays are clamped to zero before the coroutine waits.
        /// </summary>
        public void Show(float delay)
        {
            StartCoroutine(DelayedShow(Math.Max(delay, 0)));
        }

        public void Show()
        {
            GameObjectHelper.SetActive(content, true);
        }

        public void UpdateColoration(Runner runner, bool showColor)
        {
            // A repeated call with the same runner, or a call with null, changes nothing, so
            // refreshing every frame repeats no label work. With showColor false, the sprite keeps
            // its previous colour.
            if (this.runner == runner
                || runner == null)
            {
                return;
            }

            this.runner = runner;

            NGUIHelper.SetLabel(numberLabel, runner.Number);

            if (PositionBall != null
                && showColor)
            {
                PositionBall.color = runner.MainColor;
            }
        }

        public void Hide()
        {
            GameObjectHelper.SetActive(content, false);
        }

        public void SetContentDepth(int depth)
        {
            // The depth is set only when both content and its panel are assigned.
            if (content != null
                && contentPanel != null)
            {
                contentPanel.depth = depth;
            }
        }

        #endregion call_to
    }
}
