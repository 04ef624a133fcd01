/*
 * Points the tutorial at an unclipped race view in the upcoming races list, requesting display
 * whenever the race grid is shown. Start also hooks BetViewHint.OnRaceSelected to upcoming race
 * selections, so the betting hint's runner word follows the chosen race. Activate refuses when no
 * target is found, and selecting a race finishes the hint.
 */
using System;
using BelnoRix.Gui;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix.Hint
{
	[Serializable]
	public class RaceViewHint : HintBase
	{
		
		[SerializeField]
		RaceGridView raceGridView;
		[SerializeField]
		UpcomingRacesView upcomingRacesView;

        bool targetWasDisabled;

		#region HintBase implementation

		protected override void Start()
		{
			base.Start();
			if (this.Check("upcomingRacesView", upcomingRacesView != null, LogType.Warning))
			{
                // Remove-then-add keeps one handler when Start reruns through ResetHint.
                upcomingRacesView.RaceSelected -= BetViewHint.OnRaceSelected;
                upcomingRacesView.RaceSelected += BetViewHint.OnRaceSelected;
            }
			if (this.Check("raceGridView", raceGridView != null, LogType.Warning))
			{
				raceGridView.Shown -= SendRequestToShow;
				raceGridView.Shown += SendRequestToShow;
				raceGridView.Hiden += ChangeViewButton_Clicked;
			}
        }

		void OnRaceSelected(IRaceInfo obj)
		{
            // Unhooks BetViewHint's handler too, so later selections no longer update its runner
            // word.
            upcomingRacesView.RaceSelected -= BetViewHint.OnRaceSelected;
            Finish();
		}

		protected override void OnDestroy()
		{
			if (upcomingRacesView != null)
                upcomingRacesView.RaceSelected -= BetViewHint.OnRaceSelected;
            if (raceGridView != null)
			{
                raceGridView.Shown -= SendRequestToShow;
                raceGridView.Hiden -= ChangeViewButton_Clicked;
			}
			base.OnDestroy();
		}

		void ChangeViewButton_Clicked()
		{
		}

		protected override bool Activate(Action onFinish)
		{
			// Without a visible race view the activation is refused; RequestToBeShown still keeps
			// this hint as current but inactive, so a later request can replace it.
			if (!GetTarget())
			{
				isActivated = false;
				return false;
			}
			return base.Activate(onFinish);
		}

		bool GetTarget()
		{
			RaceView unclippedRaceView = upcomingRacesView.GetUnclipedRaceView();
			target = unclippedRaceView != null ? unclippedRaceView.TargetHint : null;
            // Subscribes once a target is found; Deactivate removes the subscription, so an active
            // hint keeps only one.
            upcomingRacesView.RaceSelected -= OnRaceSelected;
            if (target != null)
                upcomingRacesView.RaceSelected += OnRaceSelected;
            return target != null;
		}

		protected override bool Deactivate()
		{
			if (!base.Deactivate())
				return false;
            if (upcomingRacesView != null)
                upcomingRacesView.RaceSelected -= OnRaceSelected;
			target = null;
			return true;
		}
		#endregion

	}
}
