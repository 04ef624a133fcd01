/*
 * Shows the end-of-stage or end-of-game summary with stage, winnings and score, and remembers in
 * static fields which summary the player last closed so it is not shown again. That memory is
 * keyed by player ID, summary state and the game or stage start time: Close sets the flag, Show
 * returns early while all of them match, and Hide with otherGameActivated clears it. CloseStage
 * dispatches the close-stage signal and hides the view at once, turning the loading indicator off
 * when the signal succeeds or fails.
 */
using System;
using BelnoRix.AroundTheWorld;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;

namespace BelnoRix.AroundTheWorld
{
	public class AWSessionCompleteView : View
	{
		[Inject]
		public CloseAWStageSignal CloseAwStageSignal {get;set;}
		[Inject]
		public IAWData AWData {get;set;}
		[Inject]
		public IPlayer Player{get;set;}
		
		/// <summary>
		/// Static, so the record of a closed summary outlives this view instance.
		/// </summary>
		private static DateTime closedDateTimeOfEnd = DateTime.MinValue;
		private static string closedPlayerId = "-1";
		private static bool closed = false;
		private static SessionCompleteViewState closedState;

		[SerializeField] private UILabel stageLabel;
		[SerializeField] private UILabel totalWinLabel;
		[SerializeField] private UILabel totalScoreLabel;

		[SerializeField] private string stageDefaultText = "Stage: ";
		[SerializeField] private string scoreDefaultText = "Score: ";
		[SerializeField] private string winingsDefaultText = "Winings: ";

		[SerializeField] private string finishGameButtonText = "FINISH GAME";
		[SerializeField] private string finishStageButtonText = "FINISH STAGE";
				
		[SerializeField] private GameObject loadingIndicator;

		protected override void Awake()
		{
			base.Awake();
			this.Check( "stageLabel", stageLabel != null );
			this.Check( "totalWinLabel", totalWinLabel != null );
			this.Check( "totalScoreLabel", totalScoreLabel != null );
			this.Check( "loadingIndicator", loadingIndicator != null );
			this.Check( "stageFinishedCaption", stageFinishedCaption != null );
			this.Check( "gameFinishedCamption", gameFinishedCamption != null );
			this.Check( "buttonLabel", buttonLabel != null );
		}
		
		[SerializeField] private GameObject stageFinishedCaption;
		[SerializeField] private GameObject gameFinishedCamption;
		[SerializeField] private UILabel buttonLabel;
		
		
		
		public void Show(SessionCompleteViewState state)
		{
			// Example: a StageFinished summary closed for a stage that started at time T stays
			// hidden for that player until StageStartTime changes.
			if (closed && Player.Id == closedPlayerId && state == closedState)
			{
				if ((state == SessionCompleteViewState.GameFinished && AWData.GameStartTime == closedDateTimeOfEnd)
				    || (state == SessionCompleteViewState.StageFinished && AWData.StageStartTime == closedDateTimeOfEnd))
				{
					return;
				}
			}
			
			NGUIHelper.SetLabel(stageLabel, stageDefaultText + AWData.CurrentStage);
			NGUIHelper.SetLabel(totalWinLabel, winingsDefaultText + AWData.TotalWinnig);
			NGUIHelper.SetLabel(totalScoreLabel, scoreDefaultText + AWData.TotalScore);
			
			if(state == SessionCompleteViewState.GameFinished)
			{
				GameObjectHelper.SetActive(gameFinishedCamption, true);
				GameObjectHelper.SetActive(stageFinishedCaption, false);
				NGUIHelper.SetLabel(buttonLabel, finishGameButtonText);
			}
			else
			{
				GameObjectHelper.SetActive(gameFinishedCamption, false);
				GameObjectHelper.SetActive(stageFinishedCaption, true);
				NGUIHelper.SetLabel(buttonLabel, finishStageButtonText);
			}
			
			closedDateTimeOfEnd = state == SessionCompleteViewState.GameFinished ? AWData.GameStartTime : AWData.StageStartTime;
			closedState = state;
			closedPlayerId = Player.Id;
			
			// Showing clears the closed flag, so the summary is suppressed again only after
			// another Close.
			closed = false;
			gameObject.SetActive(true);
		}

		public void Hide(bool otherGameActivated)
		{
			gameObject.SetActive(false);
			if (otherGameActivated)
			{
				closedDateTimeOfEnd = DateTime.MinValue;
				closedPlayerId = "-1";
				closed = false;
			}
		}

		public void Close()
		{
			gameObject.SetActive(false);
			closed = true;
		}
		
		public void CloseStage()
		{
			CloseAwStageSignal.Dispatch(() => {GameObjectHelper.SetActive(loadingIndicator, false);}, 
			                            (e) => {
				GameObjectHelper.SetActive(loadingIndicator, false);
				Debug.LogWarningFormat("AWSessionCompleteView failed to close stage due to error: '{0}'", e.Message);
			});
			
			// The view hides without waiting for the signal's result.
			gameObject.SetActive(false);
		}
	}
}
