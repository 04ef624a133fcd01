/*
 * Credits coins from the money box through AddMoneyBoxCoins, reusing the base class's tracking and
 * its player update for positive amounts. It returns false without sending anything when the data
 * is null or the client is not connected. Otherwise one of the two callbacks releases the command.
 */
using BelnoRix.Networking;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class AddMoneyBoxCoinsCommand : AddCoinsClientCommandBase
	{
		[Inject]
		public PurchaseRequestData PurchaseRequestData { get; set; }

		protected override bool ExecuteCommand()
		{
			if (PurchaseRequestData == null || BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}
			
			Retain();
			BelnoRixClient.AddMoneyBoxCoins(PurchaseRequestData, (coinAmount) =>
			                                     {
				Track(PurchaseRequestData);
				if (coinAmount > 0)
				{
					Player.AddCoins(coinAmount);
				}
				
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, coinAmount);
				Release();
			}, (error) =>
			                                     {
				UnityLibrary.Additions.EventSender.SendEvent(OnError, error);
				Release();
			});
			
			return true;
		}
	}
}
