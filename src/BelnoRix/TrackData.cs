/*
 * Picks the start point and finish for a race on a track built from child components. Start points
 * are gathered lazily from the children and cached. Awake checks them for clashing distances and
 * tries to re-derive those distances from the start point names. Start settles the default start
 * point and the shared finish. GetRoute filters start points by the ground's surface type, takes
 * the one nearest the requested distance, and pairs it with its own finish or the shared one. In
 * debug mode, OnGUI buttons write a chosen start point into RaceContextData and dispatch
 * ReloadRaceSignal; Start and GetRoute read those values back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;
using strange.extensions.injector.api;
using strange.extensions.mediation.impl;

namespace BelnoRix
{
	[Serializable]
	public class TrackData : View
	{
		[SerializeField]
		protected StartPointBase defaultStartPoint;
		
		[SerializeField]
		protected Finish finish;
		
		[SerializeField]
		private int maxRunnerCount;

		/// <summary>
		/// Filled on the first read of StartPoints and never refreshed, so start points added as
		/// children later are not picked up; Start reads this field directly and relies on earlier
		/// reads having filled it.
		/// </summary>
		protected List<StartPointBase> startPoints;

	    /// <summary>
	    /// The start point last chosen by GetRoute or GetDefaultRoute; only used to mark its button
	    /// in OnGUI.
	    /// </summary>
	    private StartPointBase roteStartPoint;
	    
		[Inject] public IRaceContextData RaceContextData { get; set; }
		[Inject] public IHPTablesManager Tables { get; set; }

		[Inject]
		public RaceCourse3DView.ReloadRaceSignal ReloadRaceSignal { get; set; }

#region Public

		public IList<StartPointBase> StartPoints
		{
			get { return startPoints ?? (startPoints = GetChildStartPoints()); }
		}
        
		/// <summary>
		/// Returns null for a null start point and the shared finish for one not in StartPoints;
		/// otherwise it returns the start point's own finish if set, or the shared one.
		/// </summary>
		public Finish GetFinish(StartPointBase startPoint)
		{
			if (startPoint == null) return null;

			if (StartPoints.Contains(startPoint))
			{
				return startPoint.ParticularFinish ?? finish;
			}

			return finish;
		}

		public int MaxRunnerCount
		{
			get { return maxRunnerCount; }
		}
		
        /// <summary>
        /// Sets startpoint and endpoint
        /// </summary>
        public virtual void GetRoute(int raceTypeId, float distance, int groundTypeId, out StartPointBase startPoint, out Finish endPoint)
		{
			// SetRaceType
			SetRaceType(raceTypeId);

			// Without start points or a shared finish no route is given, even when some start
			// point carries its own finish.
			if (StartPoints == null ||
                !StartPoints.Any() ||
                finish == null)
			{
				startPoint = null;
				endPoint = null;
			    roteStartPoint = null;
			    return;
			}

			// The surface stays Undefined when groundTypeId is -1 or has no table record, which
			// turns off all surface filtering below.
			var surfaceType = GroundRecord.SurfaceType.Undefined;
			if (groundTypeId != -1)
			{
				var surfaceTypeRecord = Tables.GetRecord<GroundRecord.Info>(groundTypeId);
				if (surfaceTypeRecord != null)
					surfaceType = surfaceTypeRecord.SurfaceType;
			}

			// There are three modes. If some start point has the ground's surface, only those
			// compete. If none does but the track mixes typed and untyped start points, only
			// untyped ones compete. Otherwise every non-null start point competes.
			var matchesSurfaceType = surfaceType != GroundRecord.SurfaceType.Undefined && StartPoints.Any(
                                s => s != null && s.SurfaceType == surfaceType);

			var requiresNonMatchedType = !matchesSurfaceType 
			                             && surfaceType != GroundRecord.SurfaceType.Undefined
			                             && StartPoints.Any(s => s != null && s.SurfaceType != GroundRecord.SurfaceType.Undefined)
			                             && StartPoints.Any(s => s != null && s.SurfaceType == GroundRecord.SurfaceType.Undefined);

			StartPointBase bestMatch = null;
			var bestDistance = 0f;

			foreach (var sp in StartPoints)
			{
				if (sp == null || 
				    (matchesSurfaceType && sp.SurfaceType != surfaceType) || 
				    (requiresNonMatchedType && sp.SurfaceType != GroundRecord.SurfaceType.Undefined))
					continue;

				// if null or smaller 
				if (bestMatch == null || Mathf.Abs(sp.Distance - distance) < bestDistance)
				{
					// The nearest distance wins, and the strict comparison keeps the earlier start
					// point on ties: for a 1600 request, start points at 1400 and 1800 are both
					// 200 off, so the one listed first is kept.
					bestMatch = sp;
					bestDistance = Mathf.Abs(distance - bestMatch.Distance);
				}
			}

		    // In debug mode the default start point replaces the match, ignoring surface and
		    // distance.
		    if (DebugManager.IsDebugMode 
                && RaceContextData != null
                && RaceContextData.UseDefaultStartpoint 
                && RaceContextData.DefaultDistance > 0 && defaultStartPoint != null)
		    {
		        bestMatch = defaultStartPoint;
		    }

			startPoint = bestMatch;
            roteStartPoint = startPoint;
			// A start point's own finish overrides the shared one.
			endPoint = startPoint != null && startPoint.ParticularFinish != null
				? startPoint.ParticularFinish
				: finish;
		}

		/// <summary>
		/// Returns first startpoint and endpoint
		/// </summary>
		public virtual void GetDefaultRoute(out StartPointBase startPoint, out Finish endPoint)
		{
            // Default startpoint not assigned, just take the first one
		    if (defaultStartPoint == null)
		    {
		        // Caches the first child start point as the default, so later calls return the
		        // same one.
		        defaultStartPoint = StartPoints.FirstOrDefault();
		    }

            startPoint = defaultStartPoint;
            roteStartPoint = startPoint;
			endPoint = startPoint != null && startPoint.ParticularFinish != null
				? startPoint.ParticularFinish
				: finish;
		}
        
		/// <summary>
		/// Hook for subclasses; the base accepts every race type, and GetRoute ignores the result.
		/// </summary>
		protected virtual bool SetRaceType(int raceTypeId)
		{
			return true;
		}

#endregion

		protected override void Awake()
		{
            base.Awake();

            this.Check("defaultStartPoint", defaultStartPoint != null, LogType.Warning);
            
		    // Fix reads StartPoints, so the child start points are cached here in Awake.
		    Fix();
		}

        /// <summary>
        /// Detects start points with duplicated distances and tries to correct them
        /// </summary>
        private void Fix()
        {
            var duplicates = GetDuplicatedDistances();
            if (duplicates != null && duplicates.Any())
            {
                var messages = string.Empty;
                foreach (var duplicate in duplicates)
                {
                    // Builds one entry per flagged distance, such as "(A, B) > 1600m".
                    messages += (!string.IsNullOrEmpty(messages) ? ", " : string.Empty) + string.Format("({0}) > {1}m", string.Join(", ", duplicate.Value.Select(sp => sp.name).ToArray()), duplicate.Key);
                }
                
                // Try to auto-correct
                UpdateData();
                
                // Checks again after distances are re-derived from names, to report whether the
                // clash was cleared.
                var remaining = GetDuplicatedDistances();
                if (remaining != null && remaining.Any())
                {
                    Debug.LogWarningFormat("TrackData contains {0} duplicated distances in following start points: {1}", duplicates.Count(), messages);
                }
                else
                {
                    Debug.LogWarningFormat("TrackData has fixed {0} duplicated distances in following start points: {1}", duplicates.Count(), messages);
                }
            }
        }

        private IEnumerable<KeyValuePair<float, List<StartPointBase>>> GetDuplicatedDistances()
        {
            var distances = new Dictionary<float, List<StartPointBase>>();
            foreach (var sp in StartPoints)
            {
                if(sp != null)
                {
                    List<StartPointBase> duplicates;
                    if(distances.TryGetValue(sp.Distance, out duplicates))
                    {
                        duplicates.Add(sp);
                    }
                    else
                    {
                        duplicates = new List<StartPointBase> 
                        {
                            sp
                        };
                        distances.Add(sp.Distance, duplicates);
                    }
                }
            }

            // Groups start points by exact distance and flags a group when its distance is zero or
            // negative, or when two of its members share a surface type. Two start points at 1600
            // on different surfaces pass, two on the same surface are flagged, and a single one at
            // 0 is flagged.
            return from p in distances
                   where p.Key <= 0f || 
                   (p.Value.Count > 1 && 
                   p.Value.GroupBy(s => s.SurfaceType).Count() != p.Value.Count)
                   select p;
        }

        protected override void Start()
		{
            base.Start();
            
            if (defaultStartPoint == null)
            {
                defaultStartPoint = StartPoints.FirstOrDefault();
            }
            
            this.Check("ReloadRaceSignal", ReloadRaceSignal != null, LogType.Warning);
			this.Check("startPoints", StartPoints.Count > 0 && 
                StartPoints.All(sp => sp != null), LogType.Warning);
		    if (DebugManager.IsDebugMode 
                && RaceContextData != null
                && RaceContextData.UseDefaultStartpoint)
		    {
		        // Picks a start point within 1 of the debug distance on the debug surface; if none
		        // matches, the earlier default is kept.
		        var defaultPoint = startPoints.Find(p =>
		            Mathf.Abs(p.Distance - RaceContextData.DefaultDistance) < 1 && p.SurfaceType == RaceContextData.DefaultSurfaceType);
		        if (defaultPoint != null)
		        {
		            defaultStartPoint = defaultPoint;
		        }
		    }
		    
		    // Replaces any finish set in the inspector with the first child Finish.
		    finish = GetChildFinish();
			this.Check("finish", finish != null, LogType.Warning);
		}

        protected virtual List<StartPointBase> GetChildStartPoints()
		{
			return GetComponentsInChildren<StartPointBase>().ToList();
		}

		protected virtual Finish GetChildFinish()
		{
			return GetComponentsInChildren<Finish>().FirstOrDefault();
		}
        
	    private void OnGUI()
	    {
	        if (!DebugManager.IsDebugMode || RaceContextData == null)
	            return ;

	        for (var i = 0; i < StartPoints.Count; ++i)
	        {
	            if (StartPoints[i] != null)
	            {
	                var spName = StartPoints[i].name;
	                if (roteStartPoint != null && roteStartPoint == StartPoints[i])
	                    spName = string.Format("==>{0}<==", spName);

	                // Buttons stack 23 pixels apart from y=150, so the third start point (i = 2)
	                // is drawn at y = 196.
	                if (GUI.Button(new Rect(3, 150 + 23 * i, 150, 20), spName))
	                {
	                    // Stores the clicked start point's distance and surface as the debug
	                    // default and asks for a race reload.
	                    RaceContextData.DefaultDistance = StartPoints[i].Distance;
                        RaceContextData.DefaultSurfaceType = StartPoints[i].SurfaceType;
	                    RaceContextData.UseDefaultStartpoint = true;
	                    if (ReloadRaceSignal != null)
	                    {
	                        ReloadRaceSignal.Dispatch();
	                    }
	                }
	            }
	        }
	    }

		/// <summary>
		/// Updates the data.
		/// </summary>
		[ContextMenu("UpdateData")]
		public void UpdateData()
		{
			finish = GetChildFinish();
			SetStartPointsDistancesByName();
		}

		/// <summary>
		/// Sets the start points distances by name.
		/// </summary>
		[ContextMenu("Set StartPoints Distances By Name")]
		private void SetStartPointsDistancesByName()
		{
			foreach (var sp in StartPoints)
			{
				if (sp != null)
				{
				    var gauge = sp.GetComponent<RouteGauge>();
				    var distMeter = sp.GetComponent<DistanceMeter>();
				    // The distance comes from the start point's name. It is read with the
				    // RouteGauge's metric system first, then the DistanceMeter's, and otherwise
				    // through GetMetricMetrics.
				    if (gauge != null)
				    {
				        sp.Distance = MetricsHelper.GetMetrics(sp.name, gauge.MetricSystemType);
				    }
				    else if (distMeter != null)
				    {
				        sp.Distance = MetricsHelper.GetMetrics(sp.name, distMeter.MetricSystemType);
				    }
				    else
				    {
				        sp.Distance = MetricsHelper.GetMetricMetrics(sp.name);
				    }
				}
			}
		}
	}
}
