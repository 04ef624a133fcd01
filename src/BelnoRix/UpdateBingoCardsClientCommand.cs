/*
 * Refreshes the bingo cards on the server side and passes the injected Abortable flag to the
 * client. The outcome is relayed to OnSuccess or OnError. It returns false without a request
 * unless the client is connected.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class UpdateBingoCardsClientCommand: ClientCommand
	{
		[Inject]
		public Action OnSuccess { get; set; }

		[Inject]
		public Action<IHttpError> OnError { get; set; }

		[Inject]
		public bool Abortable { get; set; }

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}
			
			Retain();
			BelnoRixClient.UpdateBingoCards(() =>
			{
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess);
				Release();
			}, (error) =>
			{
				UnityLibrary.Additions.EventSender.SendEvent(OnError, error);
				Release();
			}, Abortable);
			
			return true;
		}
	}
}
