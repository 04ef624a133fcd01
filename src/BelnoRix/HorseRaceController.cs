// The game's own horse race controller (missing from the sources), sibling of GreyhoundRaceController and TrottingRaceController.
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	/// <summary>
	/// Race controller for flat horse races; its runners come from the injected HorseRunnerController.
	/// </summary>
	public class HorseRaceController : RaceController
	{
		[SerializeField]
		protected CameraController cameraController;

		[Inject]
		public HorseRunnerController HorseRunnerController { get; set; }

		public override CameraController CameraController
		{
			get { return cameraController; }
		}

		public override RunnerController RunnerController
		{
			get { return HorseRunnerController; }
		}

		protected override void Awake()
		{
			base.Awake();

			if (!this.Check("cameraController", cameraController != null, LogType.Warning))
			{
				cameraController = FindObjectOfType<CameraController>();
			}
		}

		protected override void Begin(ICollection<RunnerController.CompetitorTime> competitorTimeList)
		{
			BeginRace(competitorTimeList, StartPoint, Finish);
		}

		protected override IRaceInfo GetCurrentRace()
		{
			return RaceContextData != null && RaceContextData.EventKey != null
				? Tables.GetRecord<IRaceInfo>(RaceContextData.EventKey)
				: null;
		}

		/// <summary>
		/// Only competitors with Runner status; keys with no record are skipped.
		/// </summary>
		protected override ICollection<ICompetitorInfo> GetCompetitors(IRaceInfo raceInfo)
		{
			if (raceInfo == null)
			{
				return null;
			}

			var competitors = new List<ICompetitorInfo>();
			foreach (var competitorKey in raceInfo.CompetitorKeys)
			{
				var competitor = Tables.GetRecord<HorseCompetitorTable, HorseCompetitorRecord.Info>(competitorKey);
				if (competitor != null && competitor.Status == CompetitorStatus.Runner)
				{
					competitors.Add(competitor);
				}
			}

			return competitors;
		}
	}
}
