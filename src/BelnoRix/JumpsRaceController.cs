// The game's own jumps race controller (missing from the sources), sibling of GreyhoundRaceController and TrottingRaceController.
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	/// <summary>
	/// Race controller for jumps (steeplechase) races; its runners come from the injected JumpsRunnerController.
	/// </summary>
	public class JumpsRaceController : RaceController
	{
		[Inject]
		public JumpsRunnerController JumpsRunnerController { get; set; }

		[SerializeField]
		protected CameraController cameraController;

		public override CameraController CameraController
		{
			get { return cameraController; }
		}

		public override RunnerController RunnerController
		{
			get { return JumpsRunnerController; }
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
			return GetRunners<JumpsCompetitorTable>(raceInfo);
		}
	}
}
