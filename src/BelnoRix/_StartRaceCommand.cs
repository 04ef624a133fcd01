/*
 * Command that starts a race and waits for it to finish. It adds one to GameModel.Score when the
 * injected bet string equals the reported winner.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using strange.extensions.command.impl;

namespace BelnoRix
{
	public class _StartRaceCommand : Command
	{
		public _StartRaceCommand()
		{
		}

		[Inject]
		public _IRacingService RacingService { get; set; }

		[Inject]
		public _IGameModel GameModel { get; set; }
		
		[Inject]
		public string HorseBetOn { get; set; }

		public override void Execute()
		{
			Debug.Log(string.Format("StartRaceCommand.Execute() [ HorseBetOn = {0} ]", HorseBetOn));
			// Retain keeps the command alive after Execute returns, until Release runs in
			// OnRaceFinished.
			Retain();
			RacingService.FinishRaceSignal.AddListener(OnRaceFinished);
			RacingService.StartRace();
		}

		public void OnRaceFinished(string winner)
		{
			Debug.Log("StartRaceCommand.OnRaceFinished()");
			// The listener is removed first, so a later finish signal does not score this bet a
			// second time.
			RacingService.FinishRaceSignal.RemoveListener(OnRaceFinished);
			
			// Plain string equality: the bet counts only when it exactly matches the winner
			// string.
			if (HorseBetOn == winner)
			{
				GameModel.Score++;
			}

			Release();
		}
	}
}
