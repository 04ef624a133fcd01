/*
 * Bingo counterpart of the lost-bets close. It sends Data through CloseLostBingoBets, notifies
 * OnSuccess or OnError, and on success reports the purchase price to analytics. Nothing is sent
 * unless the client is connected.
 */
using BelnoRix.Networking;
using System;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Network;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public class CloseLostBingoBetsClientCommand : ClientCommand
	{
		[Inject]
		public CloseLostBetsRequestData Data { get; set; }

		[Inject]
		public Action OnSuccess { get; set; }

		[Inject]
		public Action<IHttpError> OnError { get; set; }

		[Inject]
		public IPlayer Player { get; set; }

		[Inject]
		public IAnalyticsManager AnalyticsManager { get; set; }
		
		[Inject]
		public IHPTablesManager Tables { get; set; }

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
				return false;

			Retain();
			BelnoRixClient.CloseLostBingoBets(Data
				, () =>
				{
					EventSender.SendEvent(OnSuccess);
					Track(Data);
					Release();
				}
				, (error) =>
				{
					EventSender.SendEvent(OnError, error);
					Release();
				}
				);
			return true;
		}

		private void Track(CloseLostBetsRequestData data)
		{
			// Unlike the AW command, this method does not filter out an empty PurchaseId; it goes
			// on to the lookup below.
			if (AnalyticsManager == null || data == null)
				return;

			// The price comes from the purchase record whose StoreItemId equals PurchaseId. With
			// no match, a warning is logged and tracking stops.
			var info = Tables != null ? Tables.GetRecords<PurchaseRecord.Info>().FirstOrDefault(r => r.StoreItemId == data.PurchaseId) : null;
			if (info == null)
			{
				Debug.LogWarningFormat("Failed to track purchase with '{0}' ID", data.PurchaseId);
				return;
			}

			var currencyCode = "USD";
			AnalyticsManager.TrackCloseLostBingoBetsEvent(data.SportEventKey, data.BetIds, info.Price, currencyCode, 1, data.PurchaseId, Player.Id);
		}

	}
}
