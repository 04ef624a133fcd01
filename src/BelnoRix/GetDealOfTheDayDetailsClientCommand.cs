/*
 * Fetches the deal-of-the-day details and passes the DealOfTheDayDetailsData to OnSuccess, or any
 * error to OnError. It only sends the request when the client is connected, and returns false
 * otherwise. Each callback releases the command retained here.
 */
using System;
using BelnoRix.Networking;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class GetDealOfTheDayDetailsClientCommand: ClientCommand
	{
		[Inject]
		public Action<DealOfTheDayDetailsData> OnSuccess { get; set; }
		
		[Inject]
		public Action<IHttpError> OnError { get; set; }
		
		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}
			
			Retain();
			BelnoRixClient.GetDealOfTheDayDetails((details) =>
			                                     {
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, details);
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
