/*
 * Serves start points and the finish from one of two course objects, re-chosen by the current
 * month each time ActualCourseData is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelnoRix
{
    public class NewmarketTrackData : TrackData
    {
        [SerializeField]
        private GameObject RowleyMileCourseData;

        [SerializeField]
        private GameObject JulyCourseData;

        [SerializeField, Range(1, 12)]
        private int julyFromMonth = 1;

        [SerializeField, Range(1, 12)]
        private int julyToMonth = 1;

        public GameObject ActualCourseData
        {
            get
            {
                return SelectTrackData();
            }
        }

        private GameObject SelectTrackData()
        {
            var currentMonth = DateTime.Now.Month;

            // The month range is inclusive: with 6 and 8, months 6 to 8 give the July course. If
            // julyFromMonth is above julyToMonth, no month matches and the Rowley Mile course is
            // used.
            return (currentMonth >= julyFromMonth && currentMonth <= julyToMonth) ? JulyCourseData : RowleyMileCourseData;
        }

        protected override List<StartPointBase> GetChildStartPoints()
        {
            return ActualCourseData != null ? ActualCourseData.GetComponentsInChildren<StartPointBase>().ToList() : new List<StartPointBase>();
        }

        protected override Finish GetChildFinish()
        {
            return ActualCourseData != null ? (Finish)ActualCourseData.GetComponentsInChildren<Finish>().FirstOrDefault() : null;
        }
    }
}
