/*
 * Adds around-the-world behaviour to the replaceable race view: on each state update it shows
 * exactly one of the finished, cancelled, live or timeout markers based on race status, then
 * refreshes the estimated win with the AroundTheWorld bet type. Init stores the mediator, time
 * provider and about-to-start duration, and counts as initialized only when both references are
 * non-null.
 */
using BelnoRix.AroundTheWorld;
using UnityEngine;
using UnityLibrary.Helpers;
using UnityLibrary.Network;

namespace BelnoRix.Gui
{
	public class AWRaceView : ReplacableRaceView, IAWRaceView
	{
		[Header("AW aditional time labels")]
		[Space(5)]
		[SerializeField] private GameObject finishedLable;
		[SerializeField] private GameObject canceledLable;
		
		protected override void Awake()
		{
			base.Awake();
			// The info button is subscribed once and starts hidden.
			if ( infoButton != null )
			{
				infoButton.Clicked += OnInfoButtonClicked;
				GameObjectHelper.SetActive( infoButton, false );
			}
		}

		public override void UpdateViewState(IRaceInfo raceInfo, RaceViewState newViewState)
		{
			base.UpdateViewState(raceInfo, newViewState);
			// Each case turns the other three markers off before turning its own on; any status
			// besides Finished, Cancelled or Live shows the timeout view.
			switch (raceInfo.RaceStatus)
			{
				case RaceStatus.Finished:
					GameObjectHelper.SetActive(timeoutView, false);
					GameObjectHelper.SetActive(canceledLable, false);
					GameObjectHelper.SetActive(raceLiveView, false);
					GameObjectHelper.SetActive(finishedLable, true);
					break;

				case RaceStatus.Cancelled:
					GameObjectHelper.SetActive(timeoutView, false);
					GameObjectHelper.SetActive(finishedLable, false);
					GameObjectHelper.SetActive(raceLiveView, false);
					GameObjectHelper.SetActive(canceledLable, true);
					break;

				case RaceStatus.Live:
					GameObjectHelper.SetActive(timeoutView, false);
					GameObjectHelper.SetActive(finishedLable, false);
					GameObjectHelper.SetActive(canceledLable, false);
					GameObjectHelper.SetActive(raceLiveView, true);
					break;

				default:
					GameObjectHelper.SetActive(finishedLable, false);
					GameObjectHelper.SetActive(canceledLable, false);
					GameObjectHelper.SetActive(raceLiveView, false);
					GameObjectHelper.SetActive(timeoutView, true);
					break;

			}
			UpdateEstimatedWinView(newViewState, BetType.AroundTheWorld);
		}

		protected override void UpdateEstimatedWinView( RaceViewState raceViewState, BetType beyType )
		{
			base.UpdateEstimatedWinView( raceViewState, beyType );

			// On top of the base handling, the estimated win is shown only in the EstWin state
			// while the stored race is live.
			if ( raceViewState == RaceViewState.EstWin
					&& raceInfo.RaceStatus == RaceStatus.Live && estimatedWinView != null )
			{
				estimatedWinView.Show( raceInfo, beyType );
			}
		}

		public void Init( IAWRaceMediator mediator, IDateTimeProvider dateTimeProvider, int aboutToStartDuration )
		{
			this.mediator = mediator;
			this.dateTimeProvider = dateTimeProvider;
			this.aboutToStartDuration = aboutToStartDuration;
			initialized = mediator != null && dateTimeProvider != null;
		}
	}
}
