namespace BelnoRix
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using System.Collections.Generic;

    /// <summary>
    /// Greyhound race controller.
    /// </summary>
    public class GreyhoundRaceController : RaceController
    {
        [SerializeField]
        private CameraController cameraController;

        /// <summary>
        /// Gets the greyhound runner controller.
        /// </summary>
        /// <value>The greyhound runner controller.</value>
		[Inject]
		public GreyhoundRunnerController GreyhoundRunnerController {
			get;
			set;
		}

        /// <summary>
        /// Gets the camera controller.
        /// </summary>
        /// <value>The camera controller.</value>
		public override CameraController CameraController {
			get {
				return this.cameraController;
			}
		}

        /// <summary>
        /// Gets the runner controller.
        /// </summary>
        /// <value>The runner controller.</value>
		public override RunnerController RunnerController {
			get {
				return this.GreyhoundRunnerController;
			}
		}

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected override void Awake()
        {
            // The base setup runs first, so the checks below see the serialized fields as the base
            // class left them.
            base.Awake();

            // The weather effect manager is only checked and logged as a warning; it is never
            // looked up here, so it may stay null.
            MonoBehaviourExtensions.Check(this, "weatherEffectManager", this.weatherEffectManager != null, LogType.Warning);
            // When the serialized camera controller is missing, fall back to the first one found
            // in the scene, which may itself be null.
            if (!MonoBehaviourExtensions.Check(this, "cameraController", this.cameraController != null, LogType.Warning))
            {
                this.cameraController = FindObjectOfType<CameraController>();
            }
        }

        /// <summary>
        /// Begin the specified competitorTimeList.
        /// </summary>
        /// <param name="competitorTimeList">Competitor time list.</param>
        protected override void Begin(ICollection<RunnerController.CompetitorTime> competitorTimeList)
        {
            this.BeginRace(competitorTimeList, this.StartPoint, this.Finish);
        }

        /// <summary>
        /// Gets the current race.
        /// </summary>
        /// <returns>The current race.</returns>
        protected override IRaceInfo GetCurrentRace()
        {
            // Stays null when there is no context data or no event key, so callers must handle a
            // missing race.
            IRaceInfo currentRace = null;
            if (this.RaceContextData != null && this.RaceContextData.EventKey != null)
            {
                currentRace = Tables.GetRecord<IRaceInfo>(this.RaceContextData.EventKey);
            }

            return currentRace;
        }

        /// <summary>
        /// Gets the competitors.
        /// </summary>
        /// <returns>The competitors.</returns>
        /// <param name="raceInfo">Race info.</param>
        protected override ICollection<ICompetitorInfo> GetCompetitors(IRaceInfo raceInfo)
        {
            // A null race yields null, not an empty list, so callers have to tell apart "no race"
            // and "no runners".
            if (raceInfo == null)
            {
                return null;
            }

            var competitors = new List<ICompetitorInfo>();
            foreach (var competitorKey in raceInfo.CompetitorKeys)
            {
                // Keys with no matching dog record are skipped without any warning.
                ICompetitorInfo competitorInfo = Tables.GetRecord<DogCompetitorTable, DogCompetitorRecord.Info>(competitorKey);
                if (competitorInfo != null)
                {
                    // Only entries with Runner status are added; every other status is dropped, so
                    // the list can be shorter than the race's key list.
                    if (competitorInfo.Status == CompetitorStatus.Runner)
                    {
                        competitors.Add(competitorInfo);
                    }
                }
            }

            return competitors;
        }
    }
}
