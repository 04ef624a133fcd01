/*
 * Refreshes the jackpot events and signals completion through OnSuccess or failure through
 * OnError. No request is made and false is returned when the client is missing or not connected.
 * Either callback releases the retained command.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class UpdateJackpotEventsClientCommand : ClientCommand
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
			BelnoRixClient.UpdateJackpotEvents(() =>
			                                 {
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess);
				Release();
			},
			                                 (error) =>
				{
					UnityLibrary.Additions.EventSender.SendEvent(OnError, error);
					Release();
				});
			
			return true;
		}
	}
}
