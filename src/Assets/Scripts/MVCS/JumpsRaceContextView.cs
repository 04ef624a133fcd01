/*
 * Jumps-race scene root: on Awake it places the standard 3D race view under itself, then creates a
 * JumpsRaceContext only if both serialized controllers are assigned.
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
	public class JumpsRaceContextView : RaceContextViewBase
	{
		[SerializeField]
		JumpsRaceController 	raceController 		= null;

		[SerializeField]
		JumpsRunnerController 	runnerController 		= null;

		public JumpsRaceContextView()
		{
		}

		public JumpsRaceController RaceController { get { return raceController; } }
		public JumpsRunnerController RunnerController { get { return runnerController; } }

		private void Awake()
		{
			InitRace3DView(race3DViewPrefabPath);

			// The second Check is reached only when the first passes; a failure leaves context
			// unset.
			if (this.Check("raceController", raceController != null) &&
				this.Check("runnerController", runnerController != null))
			{
				context = new JumpsRaceContext(this);
			}
		}
	}
}
