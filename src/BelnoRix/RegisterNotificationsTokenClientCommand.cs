/*
 * Registers the injected notifications Token with the server and reports the outcome to OnSuccess
 * or OnError. It returns false without sending when the client is not connected. Otherwise each
 * callback releases the command retained before the request.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class RegisterNotificationsTokenClientCommand: ClientCommand
	{
		[Inject]
		public string Token { get; set; }
		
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
			BelnoRixClient.RegisterNotificationsToken(Token, () =>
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
