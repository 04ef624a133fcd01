/*
 * Horse-race scene root: on Awake it places a 3D race view under itself and creates a
 * HorseRaceContext once both serialized controllers are present.
 */
using BelnoRix;
using BelnoRix.Gui;
using BelnoRix.Tutorial;
using strange.extensions.command.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Analytics;
using UnityLibrary.Extensions;
using UnityLibrary.AssetBundles;
using UnityLibrary.Helpers;

namespace Assets.Scripts.MVCS
{
	public class HorseRaceContextView : RaceContextViewBase
	{
		[SerializeField]
		HorseRaceController			raceController		 = null;

		[SerializeField]
		HorseRunnerController		runnerController	 = null;

		public HorseRaceContextView()
		{
		}

		public HorseRaceController RaceController { get { return raceController; } }
		public HorseRunnerController RunnerController { get { return runnerController; } }

		private void Awake()
		{
			// While SimpleTutorialController.isStarted is true, the tutorial prefab is loaded
			// instead of the regular one; the flag is read only here, at Awake.
			InitRace3DView( SimpleTutorialController.isStarted ? tutorialRace3DViewPrefabPath : race3DViewPrefabPath );

			// With && the second Check runs only when the first passes, and the context is built
			// only when both pass.
			if ( this.Check( "raceController", raceController != null ) &&
				 this.Check( "runnerController", runnerController != null ) )
			{
				context = new HorseRaceContext( this );
			}
		}
	}
}
