/*
 * Requests the like bonus and passes the outcome to OnSuccess or OnError, with no player update or
 * tracking. When the client is missing or not connected it returns false and sends nothing.
 * Otherwise each callback releases the command retained before the request.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class CollectLikeBonusCommand: ClientCommand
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
			BelnoRixClient.CollectLikeBonus(() =>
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
