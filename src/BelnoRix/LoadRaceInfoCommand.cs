/*
 * Loads the info text for the race identified by SportEventKey and passes the string to OnSuccess,
 * or the error to OnError. When the client is absent or not connected it returns false and sends
 * nothing. Otherwise a callback releases the command.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class LoadRaceInfoCommand : ClientCommand
	{
		[Inject]
		public ISportEventKey SportEventKey { get; set; }

		[Inject]
		public Action<string> OnSuccess { get; set; }
		
		[Inject]
		public Action<IHttpError> OnError { get; set; }

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}

			Retain();
			BelnoRixClient.LoadRaceInfo(SportEventKey,
			                              (text) =>
				                              {
					UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, text);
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
