/*
 * Fills the parade info panel with the details of whichever runner the parade camera turns to.
 * Init stores the race runners and dispatches a signal to load commentary for each competitor; the
 * callback keeps the dictionary and passes it to the view. On each ChangeTargetOnAction, the
 * runner is matched by horse number and its competitor record is read from the tables. A
 * StubRightParadRunnerInfoData is then built with place odds, bet winnings and commentary, and
 * shown. Nothing is shown until Init has supplied a non-empty runner list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using UnityEngine;
using strange.extensions.context.api;
using UnityLibrary.Extensions;
using UnityLibrary.Network;

public class ParadeRunnerInfoController : strange.extensions.mediation.impl.View
{
	[SerializeField] ParadeRunnerInfoView view;

	[SerializeField] ParadeCameraController paradeCameraController;

	IEnumerable<BelnoRix.RunnerDetails> runnersDetailses;

	BelnoRix.Gui.IParadRunnerInfoData runnerInfoData;

	private IDictionary<BelnoRix.ISportEventItemKey, string> commentaryDictionary;

	/// <summary>
	/// Format for a multiplied bet win: argument 0 is the plain estimated win and argument 1 the
	/// multiplied one. The two-character backslash-n sequence becomes a real newline in Awake.
	/// </summary>
	private string winMultiplyTemplate = "[s]-{0}-[/s]\\n[FFDB17]{1}[-] ";

	[Inject] public BelnoRix.IHPTablesManager Tables { get; set; }

	[Inject] public BelnoRix.Constants Constants { get; set; }

	[Inject] public BelnoRix.GameSettings GameSettings { get; set; }

	[Inject] public BelnoRix.LoadRaceCompetitorsInfoSignal LoadRaceCompetitorsInfoSignal { get; set; }
	
	protected override void Awake()
	{
		base.Awake();
		// A template without {1} is set to null, so GetRunnerInfo falls back to the plain win
		// text.
		if (this.Check("winMultiplyTemplate", !string.IsNullOrEmpty(winMultiplyTemplate)))
		{
			if (winMultiplyTemplate.Contains("{1}"))
			{
				winMultiplyTemplate = winMultiplyTemplate.Replace("\\n", System.Environment.NewLine);
			}
			else
			{
				winMultiplyTemplate = null;
			}
		}
	}
	
	public void Init(IEnumerable<BelnoRix.RunnerDetails> runnersDetailes, BelnoRix.ISportEventKey eventKey)
	{
		this.runnersDetailses = runnersDetailes;
		if (this.LoadRaceCompetitorsInfoSignal != null)
		{
			// The error callback is empty, so when loading fails the commentary stays null and
			// RunnerInfo is never set.
			this.LoadRaceCompetitorsInfoSignal
				.Dispatch(eventKey, OnCompetitorsCommentsLoaded, e => {});
		}
	}

	private void OnEnable()
	{
		if (this.paradeCameraController != null)
		{
			this.paradeCameraController.ChangeTargetOnAction += this.ChangeTargetOnAction;
		}
	}
	
	protected override void OnDestroy()
	{
		if (this.paradeCameraController != null)
		{
			this.paradeCameraController.ChangeTargetOnAction -= this.ChangeTargetOnAction;
		}

		base.OnDestroy();
	}

	private void ChangeTargetOnAction(BelnoRix.RunnerDetails runnerDetails)
	{
		if (this.runnersDetailses != null && runnersDetailses.Any() && this.Tables != null)
		{
			// Takes the first stored runner with the same horse number as the camera's target.
			var dRunner = runnersDetailses.FirstOrDefault(i => i.HorseNumber == runnerDetails.HorseNumber); 
			if (dRunner != null)
			{
				StubRightParadRunnerInfoData info;
				BelnoRix.ICompetitorInfo competitor = this.Tables.GetRecord<BelnoRix.ICompetitorInfo>(dRunner.CompetitorId);
				if (competitor != null)
				{
					info = GetRunnerInfo((competitor as BelnoRix.HorseCompetitorRecord.Info), runnerDetails.BetType);
					if (commentaryDictionary != null && commentaryDictionary.Count > 0)
					{
						string commentary =
							commentaryDictionary.FirstOrDefault(i => i.Key.Equals(dRunner.CompetitorId)).Value;
						info.RunnerInfo = commentary;
					}
				}
				else
				{
					// With no competitor record, the panel shows a stub with its default values.
					info = new StubRightParadRunnerInfoData();
				}

				this.view.Show(info);
			}
		}
	}

	StubRightParadRunnerInfoData GetRunnerInfo(BelnoRix.HorseCompetitorRecord.Info competitor, BelnoRix.BetType betType)
	{
		// Uses fractional odds when GameSettings is not injected; the runner count is the number
		// of runner details passed to Init.
		string odds = BelnoRix.OddsHelper.GetPlaceOdds(
			competitor.WinNumerator, competitor.WinDenominator, competitor.PlaceNumerator, competitor.PlaceDenominator,
			GameSettings != null ? GameSettings.GameOddsType : BelnoRix.GameSettings.OddsType.Fractional, this.runnersDetailses.Count());
		
			var result = new StubRightParadRunnerInfoData(
				competitor.ColorationId,
				competitor.Name,
				competitor.Number,
				odds,
				competitor.JockeyName,
				competitor.Key,
				betType);
			// Uses the first bet record with the same bet type and competitor key; without one,
			// BetWin stays null and the competitor odds remain.
			var betRecord = this.Tables.GetRecords<BelnoRix.BetRecord.Info>().FirstOrDefault(b => b.BetType == betType && b.CompetitorKey.Equals(competitor.Key)); 
			if (betRecord != null && betRecord.EventKey != null)
			{
				var estimatedWin = BelnoRix.OddsHelper.GetEstimatedPlaceWin(
					betRecord.WinNumerator, betRecord.WinDenominator, betRecord.PlaceNumerator, betRecord.PlaceDenominator,
					(float)betRecord.Amount, Tables.GetRecord<BelnoRix.IRaceInfo>(betRecord.EventKey).RunnerCount);
				// With an estimated win of 200 and a multiplier of 2, the template gets
				// CoinsToString(200) and CoinsToString(400). A multiplier of 1, a win of 0 or a
				// null template gives just the plain amount.
				if (betRecord.WinMultiplier != 1 && estimatedWin > 0 && !string.IsNullOrEmpty(winMultiplyTemplate))
				{
					result.BetWin = string.Format(winMultiplyTemplate, BelnoRix.OddsHelper.CoinsToString(estimatedWin), BelnoRix.OddsHelper.CoinsToString(estimatedWin * betRecord.WinMultiplier)); 
				}
				else
				{
					result.BetWin = BelnoRix.OddsHelper.CoinsToString(estimatedWin);
				}
				
				// Replaces the competitor odds, so the panel shows the odds taken from the bet
				// record.
				string betOdds = BelnoRix.OddsHelper.GetPlaceOdds(
						betRecord.WinNumerator, betRecord.WinDenominator, betRecord.PlaceNumerator, betRecord.PlaceDenominator,
						GameSettings != null ? GameSettings.GameOddsType : BelnoRix.GameSettings.OddsType.Fractional, this.runnersDetailses.Count());
							
				result.Odds = betOdds;
			}
			
			return result;
	}
	
	void OnCompetitorsCommentsLoaded(IDictionary<BelnoRix.ISportEventItemKey, string> dictionary)
	{
		// A null or empty result is ignored, which keeps any earlier dictionary and skips the view
		// update.
		if (dictionary != null && dictionary.Any())
		{
			commentaryDictionary = dictionary;
			view.InfoAction(commentaryDictionary);
		}
	}
}
