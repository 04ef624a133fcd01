/*
 * Loads info for every competitor of the race given by SportEventKey in one request. The result is
 * a dictionary from each competitor's ISportEventItemKey to its text, and it is handed to
 * OnSuccess as is. Failures go to OnError. No request is made unless the client is connected, and
 * each callback releases the retained command.
 */
using System;
using System.Collections.Generic;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class LoadRaceCompetitorsInfoCommand : ClientCommand
	{
		[Inject]
		public ISportEventKey SportEventKey { get; set; }

		[Inject]
		public Action<IDictionary<ISportEventItemKey, string>> OnSuccess { get; set; }
		
		[Inject]
		public Action<IHttpError> OnError { get; set; }

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}

			Retain();
			BelnoRixClient.LoadRaceCompetitorsInfo(SportEventKey,
			                                         (d) =>
				                                         {
					UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, d);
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
