/*
 * Removes the notifications token registration on the server. No token argument is passed.
 * Completion goes to OnSuccess and failure to OnError. A missing or disconnected client means no
 * request is sent and the method returns false.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class UnregisterNotificationsTokenClientCommand: ClientCommand
	{
		[Inject]
		public Action OnSuccess { get; set; }
		
		[Inject]
		public Action<IHttpError> OnError { get; set; }
		
		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}
			
			Retain();
			BelnoRixClient.UnregisterNotificationsToken(() =>
			                                       {
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess);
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
