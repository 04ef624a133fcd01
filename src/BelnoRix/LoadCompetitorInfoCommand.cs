/*
 * Loads the info text for one competitor, identified by the injected CompetitorId, and passes the
 * string to OnSuccess. Errors go to OnError. It returns false without a request unless the client
 * is connected, and both callbacks release the command retained before the call.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class LoadCompetitorInfoCommand : ClientCommand
	{
		[Inject]
		public ISportEventItemKey CompetitorId { get; set; }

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
			BelnoRixClient.LoadCompetitorInfo(CompetitorId,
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
