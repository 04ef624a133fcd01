/*
 * Collects the winnings of one bingo card by closing its closable bets through CloseBetsSignal,
 * then records the closure in analytics. Execute rejects a null card, or one whose summary says it
 * cannot be collected, with a warning. Otherwise the command is retained until the close request
 * reports back, and tracking happens only on success.
 */
namespace BelnoRix
{
	using System.Linq;
	
	using strange.extensions.command.impl;
	
	public class CollectBingoCardCommand : Command
	{
		[Inject]
        public IBingoCard BingoCard
        {
            get; private set;
        }

        [Inject]
        public CloseBetsSignal CloseBetsSignal
        {
            get; private set;
        }
        
		[Inject]
        public IAnalyticsManager AnalyticsManager
        {
            get; set;
        }

		public override void Execute()
		{
			if (this.BingoCard == null || !this.BingoCard.Summary.CanBeCollected)
			{
				UnityEngine.Debug.LogWarningFormat("CollectBingoCardCommand : Cannot collect winnings for current bingo-card (id = {0})",
					this.BingoCard != null ? this.BingoCard.Id.ToString() : "null");
					
				return;
			}

			this.Retain();

			this.CloseBetsSignal.Dispatch(global::BelnoRix.BetType.Bingo,
				this.BingoCard.Bets.Where(b => b.IsClosable),
				HandleSuccess,
				HandleError);
		}
		
		private void Track(IBingoCard bingoCard)
		{
			// Analytics is optional here; without a manager or a card nothing is tracked.
			if (this.AnalyticsManager == null || bingoCard == null)
			{
				return;
			}
			
			this.AnalyticsManager.TrackCloseBingoCardEvent(bingoCard.Id,
				bingoCard.Summary.IsWinning,
				bingoCard.RaceCount,
				bingoCard.WinningRaceCount,
				bingoCard.LostRaceCount,
				bingoCard.CancelledRaceCount,
				bingoCard.Winning);
		}
		
		private void HandleSuccess()
		{
			this.Track(this.BingoCard);
			this.Release();
		}
		
		private void HandleError(UnityLibrary.Network.IHttpError e)
		{
			this.Release();
		}
	}
}
