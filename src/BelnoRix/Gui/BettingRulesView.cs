/*
 * Shows a rules panel with one runner row active per count returned by Constants.GetWinPlaceCount
 * for the given field size. When closeOnTap is set, any touch, left mouse press or Escape closes
 * it. Hide deactivates the object and raises Closed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Additions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using strange.extensions.mediation.impl;

using Constants = BelnoRix.Constants;

namespace BelnoRix.Gui
{
    public class BettingRulesView : View
    {
        [SerializeField]
        UIGrid grid = null;
        
        [SerializeField]
        List<GameObject> runners = new List<GameObject>();
        [SerializeField]
        bool closeOnTap = true;

        public event Action Closed;

        [Inject]
        public Constants Constants { get; set; }

        protected override void Awake()
        {
            base.Awake();
            this.Check("runners", runners.Any() && runners.All(h => h != null), LogType.Warning);
            this.Check("grid", grid != null, LogType.Warning);
        }

        /// <summary>
        /// Negative counts are clamped to zero; row i is active only when i is below
        /// GetWinPlaceCount(runnerCount), and null entries are skipped.
        /// </summary>
        public void Show(int runnerCount)
        {
            runnerCount = Mathf.Max(0, runnerCount);
            for (int i = 0; i < runners.Count(); i++)
            {
                if (runners[i] != null)
                    GameObjectHelper.SetActive(runners[i], i < Constants.GetWinPlaceCount(runnerCount));
            }

            gameObject.SetActive(true);

            if (grid != null)
                grid.Reposition();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            EventSender.SendEvent(Closed);
        }
        /// <summary>
        /// Polled each frame while active; Hide deactivates the object, so Update stops running
        /// after the first close.
        /// </summary>
        public void Update()
        {
            if (closeOnTap)
            {
                if (Input.touchCount > 0 || Input.GetMouseButton(0) || Input.GetKey(KeyCode.Escape))
                {
                    Hide();
                }
            }
        }
    }
}
