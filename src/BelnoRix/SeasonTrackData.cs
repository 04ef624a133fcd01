/*
 * Passes the start points and finish of the selected seasonal route to the base track data through
 * the two child overrides. When no route matches, these give an empty list and a null finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelnoRix
{
    /// <summary>
    /// Chooses one child route by the current month. The choice is made once, before the base Awake
    /// runs.
    /// </summary>
    public class SeasonTrackData : TrackData
    {
        /// <summary>
        /// Assigned only in Awake, and stays null when no route covers the current month.
        /// </summary>
        SeasonRoute selectedSeasonRoute;

        [SerializeField]
        private List<SeasonRoute> seasonRoutes = new List<SeasonRoute>();

        protected override void Awake()
        {
            // This must run before base.Awake, which is where the child start points are first
            // read through this route; the finish is read in Start.
            selectedSeasonRoute = SelectSeasonRoute();
            base.Awake();
        }

        private SeasonRoute SelectSeasonRoute()
        {
            var currentMonth = DateTime.Now.Month;
            // Routes are tried in list order and the first whose inclusive range holds the month
            // wins, so overlapping ranges resolve to the earlier entry. A range such as 11 to 2
            // matches no month, since it needs from <= month <= to.
            return seasonRoutes.FirstOrDefault(sr => sr.MonthFrom <= currentMonth && sr.MonthTo >= currentMonth);
        }

        protected override List<StartPointBase> GetChildStartPoints()
        {
            if (selectedSeasonRoute == null)
            {
                return new List<StartPointBase>();
            }
            return selectedSeasonRoute.GetStartPoints();
        }

        protected override Finish GetChildFinish()
        {
            if (selectedSeasonRoute == null)
            {
                return null;
            }
            return selectedSeasonRoute.GetFinish();
        }

        [Serializable]
        public class SeasonRoute
        {
            [SerializeField]
            private GameObject particularTrackData;

            [SerializeField, Range(1, 12)]
            private int monthFrom = 1;

            [SerializeField, Range(1, 12)]
            private int monthTo = 1;

            #region Public Methods

            public int MonthFrom
            {
                get
                {
                    return monthFrom;
                }
            }

            public int MonthTo
            {
                get
                {
                    return monthTo;
                }
            }

            /// <summary>
            /// A new list is built on each call from the active objects under particularTrackData,
            /// including the object itself.
            /// </summary>
            public List<StartPointBase> GetStartPoints()
            {
                if (particularTrackData != null)
                {
                    return particularTrackData.GetComponentsInChildren<StartPointBase>().ToList();
                }
                return new List<StartPointBase>();
            }

            /// <summary>
            /// Returns the first Finish found under particularTrackData, or null when that object
            /// is missing or holds none.
            /// </summary>
            public Finish GetFinish()
            {
                var allFinishLines = new List<Finish>();

                if (particularTrackData != null)
                {
                    allFinishLines.AddRange(particularTrackData.GetComponentsInChildren<Finish>().ToList());
                }

                return allFinishLines.FirstOrDefault();
            }

            #endregion
        }
    }
}
