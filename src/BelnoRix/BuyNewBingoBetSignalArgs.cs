// The game's own bingo bet renewal arguments (missing from the sources), shaped as
// NewAWBetSignalArgs.
using System;
using System.Collections.Generic;

namespace BelnoRix
{
	public class BuyNewBingoBetSignalArgs
	{
		public ISportEventKey EventKey;
		public IEnumerable<string> BetIds;
		public Action OnSuccess;
		public Action<string> OnError;

		public BuyNewBingoBetSignalArgs(ISportEventKey eventKey, IEnumerable<string> betIds, Action onSuccess, Action<string> onError)
		{
			EventKey = eventKey;
			BetIds = betIds;
			OnSuccess = onSuccess;
			OnError = onError;
		}
	}
}
