/*
 * Refreshes data through UpdateAWData and passes the injected Abortable flag on to the client.
 * Completion goes to OnSuccess and failure to OnError. No request is made if the client is absent
 * or not connected. Otherwise the command stays retained until one callback releases it.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class UpdateAWDataClientCommand: ClientCommand
	{
		[Inject]
		public Action OnSuccess { get; set; }
		
		[Inject]
		public Action<IHttpError> OnError { get; set; }
		
		[Inject]
		public bool Abortable { get; set; }
		
		[Inject]
		public IDateTimeProvider DateTimeProvideret { get; set; }
		
		[Inject]
		public Constants Constants { get; set; }
		
		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}
			
			Retain();
			BelnoRixClient.UpdateAWData(
				() =>
				{
					UnityLibrary.Additions.EventSender.SendEvent(OnSuccess);
					Release();
				},
				(error) =>
				{
					UnityLibrary.Additions.EventSender.SendEvent(OnError, error);
					Release();
				}, Abortable);
			
			return true;
		}
	}
}
