/*
 * Refreshes the constants from the server and passes the long version returned by the client to
 * OnSuccess, or the error to OnError. With no connected client it returns false and sends nothing.
 * Each callback releases the command.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class UpdateConstantsClientCommand : ClientCommand
	{
		[Inject]
		public Action<long> OnSuccess { get; set; }

		[Inject]
		public Action<IHttpError> OnError { get; set; }

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}

			Retain();
			BelnoRixClient.UpdateConstants((version) =>
			                                 {
				                                 UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, version);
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
