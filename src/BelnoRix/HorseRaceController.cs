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
		[Inject]
		public HorseRunnerController HorseRunnerController { get; set; }

		[SerializeField]
		protected CameraController cameraController;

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

		protected override ICollection<ICompetitorInfo> GetCompetitors(IRaceInfo raceInfo)
		{
			return GetRunners<HorseCompetitorTable>(raceInfo);
		}
	}
}
