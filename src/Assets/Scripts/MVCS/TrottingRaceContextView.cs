/*
 * Trotting-race scene root: on Awake it places the standard 3D race view, makes sure a
 * CameraController is available, then creates a TrottingRaceContext only when the race controller,
 * runner controller and camera controller are all present.
 */
using BelnoRix;
using BelnoRix.Gui;
using strange.extensions.command.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Analytics;
using UnityLibrary.Extensions;
using UnityLibrary.AssetBundles;
using UnityLibrary.Helpers;

namespace Assets.Scripts.MVCS
{
	public class TrottingRaceContextView : RaceContextViewBase
	{
		[SerializeField]
		TrottingRaceController 	raceController 		= null;

		[SerializeField]
		TrottingRunnerController 	runnerController 		= null;

		[SerializeField]
		CameraController mainCameraController = null;

		public TrottingRaceContextView()
		{
		}

		public TrottingRaceController RaceController { get { return raceController; } }
		public TrottingRunnerController RunnerController { get { return runnerController; } }
		public CameraController MainCameraController { get { return mainCameraController; } }

		private void Awake()
		{
			InitRace3DView(race3DViewPrefabPath);

			// If none is assigned in the inspector, the first active CameraController in the
			// loaded scenes is used; FindObjectOfType returns null when none exists.
			if (!this.Check("mainCameraController", mainCameraController != null))
			{
				mainCameraController = FindObjectOfType<CameraController>();
			}

			// The camera is tested with a plain null check because its Check already ran above; a
			// failed search still leaves context unset.
			if (this.Check("raceController", raceController != null) &&
				this.Check("runnerController", runnerController != null) &&
				mainCameraController != null)
			{
				context = new TrottingRaceContext(this);
			}
		}
	}
}
