/*
 * Opens a live-odds connection through the client and hands the resulting ILiveOddsProvider to
 * OnSuccess, or the error to OnError. With no connected client it returns false without calling
 * the server. Otherwise the command stays retained until one callback releases it.
 */
using System;
using BelnoRix.Networking;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class CreateLiveOddsConnectionClientCommand: ClientCommand
	{
		[Inject]
		public Action<ILiveOddsProvider> OnSuccess { get; set; }
		
		[Inject]
		public Action<IHttpError> OnError { get; set; }
		
		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}
			
			Retain();
			BelnoRixClient.CreateLiveOddsConnection((connection) =>
			                                     {
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, connection);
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
