/*
 * Greyhound-race scene root: on Awake it places the standard 3D race view under itself, then
 * creates a GreyhoundRaceContext only when both serialized controllers are assigned. Otherwise the
 * inherited context field stays unset.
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
	public class GreyhoundRaceContextView : RaceContextViewBase
	{
		[SerializeField]
		GreyhoundRaceController 	raceController 		= null;

		[SerializeField]
		GreyhoundRunnerController 	runnerController 		= null;

		public GreyhoundRaceContextView()
		{
		}

		public GreyhoundRaceController RaceController { get { return raceController; } }
		public GreyhoundRunnerController RunnerController { get { return runnerController; } }

		private void Awake()
		{
			InitRace3DView(race3DViewPrefabPath);

			// The && chain stops at the first failed Check, so a missing raceController means
			// runnerController is never checked.
			if (this.Check("raceController", raceController != null) &&
				this.Check("runnerController", runnerController != null))
			{
				context = new GreyhoundRaceContext(this);
			}
		}
	}
}
