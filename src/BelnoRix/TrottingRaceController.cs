/*
 * Race controller for trotting races. It supplies the injected TrottingRunnerController as the
 * runner controller and provides a camera controller, finding one in the scene when none is
 * assigned. Races begin from the StartPoint and Finish held by the base class. The current race
 * and its competitors are looked up in the injected tables.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;
using strange.extensions.injector.api;

namespace BelnoRix
{
    public class TrottingRaceController : RaceController
    {
        [Inject]
        public TrottingRunnerController TrottingRunnerController { get; set; }

        [SerializeField] protected CameraController cameraController;
        
        public override CameraController CameraController
        {
            get { return cameraController; }
        }

        public override RunnerController RunnerController
        {
            get { return TrottingRunnerController; }
        }

        protected override void Awake()
        {
            base.Awake();
            
            if (!this.Check("cameraController", cameraController != null))
            {
                // The check fails when the field is empty, so any CameraController found in the
                // scene is used instead.
                cameraController = FindObjectOfType<CameraController>();
            }
        }

        protected override void Begin(ICollection<RunnerController.CompetitorTime> competitorTimeList)
        {
            BeginRace(competitorTimeList, StartPoint, Finish);
        }

        protected override IRaceInfo GetCurrentRace()
        {
            // used for debugging only
            IRaceInfo currentRace = null;
            // No context or event key gives null, so callers must handle a missing race.
            if (RaceContextData != null && RaceContextData.EventKey != null)
            {
                currentRace = Tables.GetRecord<IRaceInfo>(RaceContextData.EventKey);
            }
            return currentRace;
        }
        
        protected override ICollection<ICompetitorInfo> GetCompetitors(IRaceInfo raceInfo)
        {
            // A null race gives null rather than an empty list.
            if (raceInfo == null)
                return null;

            var participants = new List<ICompetitorInfo>();
            foreach (var competitorKey in raceInfo.CompetitorKeys)
            {
                var part = Tables.GetRecord<TrottingCompetitorTable, HorseCompetitorRecord.Info>(competitorKey);
                // Competitors without a record, or whose status is not Runner, are left out.
                if (part != null && part.Status == CompetitorStatus.Runner)
                {
                    participants.Add(part);
                }
            }

            return participants;
        }
    }
}
