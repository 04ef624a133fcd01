/*
 * Asks the server to close a set of lost AW bets tied to a store purchase, then reports the
 * purchase to analytics. ExecuteCommand starts nothing unless the client is connected. On success
 * it notifies OnSuccess before tracking, and both callbacks end with Release.
 */
using System;
using System.Linq;
using UnityEngine;
using BelnoRix.Networking;
using UnityLibrary.Additions;
using UnityLibrary.Network;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public class CloseLostAWBetsClientCommand : ClientCommand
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
			BelnoRixClient.CloseLostAWBets(Data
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

		private void Track(CloseLostBetsRequestData d)
		{
			// Tracking is skipped when there is no analytics manager, no data, or no purchase ID.
			if (AnalyticsManager == null || d == null || string.IsNullOrEmpty(d.PurchaseId))
				return;

			// The purchase record whose StoreItemId equals PurchaseId supplies the price. With no
			// tables or no match, a warning is logged and nothing is sent.
			var info = Tables != null ? Tables.GetRecords<PurchaseRecord.Info>().FirstOrDefault(r => r.StoreItemId == d.PurchaseId) : null;
			if (info == null)
			{
				Debug.LogWarningFormat("Failed to track purchase with '{0}' ID", d.PurchaseId);
				return;
			}

			var currencyCode = "USD";
			AnalyticsManager.TrackCloseLostAWBetsEvent(d.SportEventKey, d.BetIds, info.Price, currencyCode, 1, d.PurchaseId, Player.Id);
		}
	}
}
