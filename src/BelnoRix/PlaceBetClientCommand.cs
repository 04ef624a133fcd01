/*
 * Places a standard bet. It inherits the full result handling from the base class and only
 * forwards the bet to the client's PlaceBet.
 */
using System;
using BelnoRix.Networking;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class PlaceBetClientCommand : PlaceBetClientCommandBase<BetRequestData>
	{
		protected override void PlaceBetCommand (BetRequestData bet, Action<PlaceBetResult> onResult, Action<IHttpError> onError)
		{
			BelnoRixClient.PlaceBet(bet, onResult, onError);
		}
	}
}
