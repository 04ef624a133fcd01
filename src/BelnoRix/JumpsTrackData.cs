/*
 * Adapts the base track data to jump races, where each race type owns its own group of start
 * points, obstacles and cameras. Awake checks the configured groups and collects each group's
 * JumpingObstacle and StartPointBase children. SetRaceType then activates only the chosen group
 * and switches the others off. GetDefaultRoute finds which group holds the base class's default
 * start point and selects it, and GetRoute scales the requested distance before the base lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityLibrary.Helpers;
using System.Linq;
using System;
using UnityLibrary.Extensions;

namespace BelnoRix
{
    [Serializable]
    public class JumpsTrackData : TrackData 
    {
        [SerializeField]
        private JumpsTrackData.RaceTypeData[] raceDataList;

        [SerializeField]
        private float distanceFactor = 0.5f;

        protected override void Awake()
        {
            base.Awake();

            this.Check("RaceDataList", raceDataList.Any(), LogType.Warning);
            // Each id must be above zero and appear exactly once in the array. The RaceTypeData
            // default of -1 fails this check.
            this.Check("RaceDataList.RaceTypeId", raceDataList.All(d => d.RaceTypeId > 0 && raceDataList.Count(r => r.RaceTypeId == d.RaceTypeId) == 1), LogType.Warning);

            // The lists are filled only if every entry has its Obstacles object. One missing
            // object leaves all obstacle lists empty, so SetRaceType then switches no obstacles.
            if (this.Check("RaceDataList.Obstacles", raceDataList.All(d => d.Obstacles != null), LogType.Warning))
            {
                foreach (var data in raceDataList)
                {
                    data.UpdateObstacles();
                    this.Check("RaceDataList.ObstacleList", data.ObstacleList.Any(), LogType.Warning);
                }
            }

            if (this.Check("RaceDataList.StartPoints", raceDataList.All(d => d.StartPoints != null), LogType.Warning))
            {
                foreach (var data in raceDataList)
                {
                    data.UpdateStartPoints();
                    this.Check("RaceDataList.StartPointList", data.StartPointList.Any(), LogType.Warning);
                }
            }

            this.Check("RaceDataList.Cameras", raceDataList.All(d => d.Cameras != null), LogType.Warning);
        }

        public override void GetRoute(int raceTypeId, float distance, int groundTypeId, out StartPointBase startPoint, out Finish endPoint)
        {
            // Example: with the default factor 0.5, a request for 2000 is looked up as 1000.
            base.GetRoute(raceTypeId, distance * distanceFactor, groundTypeId, out startPoint, out endPoint);
        }

        protected override bool SetRaceType(int raceTypeId)
        {
            // The base startPoints field is set to null first, so this happens even when the id is
            // not found below.
            startPoints = null;
            var raceDataByRaceType = raceDataList.FirstOrDefault(rd => rd.RaceTypeId == raceTypeId);
            if (raceDataByRaceType == null)
            {
                Debug.LogWarningFormat("JumpsTrackData failed to set raceTypeId '{0}'", raceTypeId);
                return false;
            }
            else
            {
                Debug.LogFormat("JumpsTrackDat has set raceTypeId '{0}'", raceTypeId);
            }

            // Only the matching entry's start points, cameras and obstacles end up active; every
            // other entry's are switched off.
            foreach (var data in raceDataList)
            {
                GameObjectHelper.SetActive(data.StartPoints, data == raceDataByRaceType);
                GameObjectHelper.SetActive(data.Cameras, data == raceDataByRaceType);
                foreach (var o in data.ObstacleList)
                {
                    o.Activated = data == raceDataByRaceType;
                }
            }
            return true;
        }

        public override void GetDefaultRoute(out StartPointBase startPoint, out Finish endPoint)
        {
            base.GetDefaultRoute(out startPoint, out endPoint);
            // The default start point decides the race type, so it must belong to one of the
            // collected start point lists.
            var raceType = GetRaceTypeIdFor(startPoint);
            if (raceType != -1)
            {
                // The return value can be ignored here because the id was taken from raceDataList,
                // so a matching entry exists.
                SetRaceType(raceType);
            }
            else
            {
                Debug.LogWarningFormat("Could not define RaceType by StartPoint '{0}'", defaultStartPoint);
            }
        }

        private int GetRaceTypeIdFor(StartPointBase startPoint)
        {
            int raceTypeId = -1;
            if (startPoint != null)
            {
                foreach (var raceType in raceDataList)
                {
                    // The first entry in list order whose list holds this start point wins. The
                    // method returns -1 for a null start point or no match, and that value cannot
                    // clash with valid ids, which are above zero.
                    if (raceType.StartPointList.Any(sp => sp == startPoint))
                    {
                        raceTypeId = raceType.RaceTypeId;
                        break;
                    }
                }
            }

            return raceTypeId;
        }

        [Serializable]
        private class RaceTypeData
        {
            public int RaceTypeId = -1;
            public GameObject StartPoints;
            public GameObject Obstacles;
            public GameObject Cameras;

            List<JumpingObstacle> obstacleList = new List<JumpingObstacle>();
            private List<StartPointBase> startPointList = new List<StartPointBase>();

            #region Public Methods

            public List<StartPointBase> StartPointList
            {
                get
                {
                    return startPointList;
                }
            }

            public List<JumpingObstacle> ObstacleList
            {
                get
                {
                    return obstacleList;
                }
            }

            /// <summary>
            /// GetComponentsInChildren without arguments includes the Obstacles object itself and
            /// skips inactive objects, so only obstacles active at call time are collected.
            /// </summary>
            public void UpdateObstacles()
            {
                obstacleList.Clear();
                if (Obstacles != null)
                {
                    obstacleList.AddRange(Obstacles.GetComponentsInChildren<JumpingObstacle>());
                }
            }

            public void UpdateStartPoints()
            {
                startPointList.Clear();
                if (StartPoints != null)
                {
                    startPointList.AddRange(StartPoints.GetComponentsInChildren<StartPointBase>());
                }
            }

            #endregion
        }
    }
}
