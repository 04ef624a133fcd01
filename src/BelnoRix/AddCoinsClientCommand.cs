/*
 * Buys coins from the server, then credits the player, records the purchase for analytics and
 * passes the amount to OnSuccess. The abstract base holds the injected player, callbacks,
 * analytics and tables that this command shares with the money-box command. ExecuteCommand checks
 * the request data and the connection, then retains the command until one of the two callbacks
 * releases it.
 */
using System;
using System.Linq;
using BelnoRix.Networking;
using UnityLibrary.Network;

namespace BelnoRix
{
	public abstract class AddCoinsClientCommandBase  : ClientCommand
	{
		[Inject]
		public IPlayer Player { get; set; }

		[Inject]
		public Action<long> OnSuccess { get; set; }

		[Inject]
		public Action<IHttpError> OnError { get; set; }

		[Inject]
		public IAnalyticsManager AnalyticsManager {get; set;} 

		[Inject]
		public IHPTablesManager Tables {get; set;} 

		/// <summary>
		/// Finds the first PurchaseRecord.Info whose StoreItemId matches PurchaseId and reports its
		/// price in USD with quantity 1. A missing dependency skips tracking silently, and an
		/// unknown ID logs a warning.
		/// </summary>
		protected void Track(PurchaseRequestData data)
		{
			if (AnalyticsManager == null || Player == null || data == null || Tables == null) return;
			var item = Tables != null ? Tables.GetRecords<PurchaseRecord.Info>().FirstOrDefault(r => r.StoreItemId == data.PurchaseId) : null;
			if (item == null)
			{
				UnityEngine.Debug.LogWarningFormat("Failed to track purchase with '{0}' ID", data.PurchaseId);
				return;
			}
			const string currency = "USD";
			AnalyticsManager.TrackPurchaseEvent(item.Price, currency, 1, data.CoinAmount, data.PurchaseId, Player.Id);
		}
	}

	public class AddCoinsClientCommand : AddCoinsClientCommandBase
	{
		[Inject]
		public AddCoinsRequestData AddCoinsRequestData { get; set; }

		protected override bool ExecuteCommand()
		{
			if (AddCoinsRequestData == null || BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}
			
			Retain();
			BelnoRixClient.AddCoins(AddCoinsRequestData, (coinAmount) =>
			                                     {
	                        Track(AddCoinsRequestData);
				// Only a positive amount is added to the player, but OnSuccess still gets the
				// value as returned, even zero.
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
