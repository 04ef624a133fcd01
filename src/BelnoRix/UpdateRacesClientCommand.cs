/*
 * Refreshes the races for the injected SportEventTypes. The client receives the date-time provider
 * and the Abortable flag along with the callbacks. Completion goes to OnSuccess and failure to
 * OnError. It returns false without a request unless the client is connected.
 */
using System;
using System.Collections.Generic;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class UpdateRacesClientCommand: ClientCommand
	{
		[Inject]
		public IEnumerable<SportEventType> SportEventTypes { get; set; }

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
			// The event types and DateTimeProvideret are passed through unchanged, and the client
			// decides how to use them.
			BelnoRixClient.UpdateRaces(SportEventTypes, DateTimeProvideret,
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
