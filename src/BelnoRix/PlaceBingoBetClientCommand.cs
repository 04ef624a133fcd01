/*
 * Places a bingo bet with BingoBetRequestData. All result handling, level-up detection and
 * tracking come from the base class, and this override only calls PlaceBingoBet.
 */
using System;
using BelnoRix.Networking;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class PlaceBingoBetClientCommand : PlaceBetClientCommandBase<BingoBetRequestData>
	{
		protected override void PlaceBetCommand (BingoBetRequestData bet, Action<PlaceBetResult> onResult, Action<IHttpError> onError)
		{
			BelnoRixClient.PlaceBingoBet(bet, onResult, onError);
		}
	}
}
