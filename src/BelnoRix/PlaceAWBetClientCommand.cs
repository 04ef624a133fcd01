/*
 * Places an around-the-world bet. The base class does the connection check, level-up and tracking,
 * and this class only routes the bet to PlaceAroundTheWorldBet.
 */
using System;
using BelnoRix.Networking;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class PlaceAWBetClientCommand : PlaceBetClientCommandBase<BetRequestData>
	{
		protected override void PlaceBetCommand (BetRequestData bet, Action<PlaceBetResult> onResult, Action<IHttpError> onError)
		{
			BelnoRixClient.PlaceAroundTheWorldBet(bet, onResult, onError);
		}
	}
}
