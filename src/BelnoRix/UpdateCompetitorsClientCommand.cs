/*
 * Updates the competitors for the event given by SportEventKey and passes the injected BetType on
 * to the client. The flag argument before BetType is always true from this command. Completion and
 * failure are relayed to OnSuccess or OnError, and each one releases the command.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class UpdateCompetitorsClientCommand: ClientCommand
	{
		[Inject]
		public ISportEventKey SportEventKey { get; set; }

		[Inject]
		public Action OnSuccess { get; set; }

		[Inject]
		public Action<IHttpError> OnError { get; set; }

		[Inject]
		public BetType BetType { get; set; }

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}

			Retain();
			BelnoRixClient.UpdateCompetitors(SportEventKey, () =>
			                                   {
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess);
				Release();
			}, (error) =>
			                               {
				UnityLibrary.Additions.EventSender.SendEvent(OnError, error);
				Release();
			}, true, BetType);

			return true;
		}
	}
}
