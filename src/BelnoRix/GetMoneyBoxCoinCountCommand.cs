/*
 * Reads the money box's current coin count and passes it to OnSuccess. The player's coins are not
 * changed. A missing or disconnected client makes it return false without a request, and either
 * callback releases the retained command.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class GetMoneyBoxCoinCountCommand: ClientCommand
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
			BelnoRixClient.GetMoneyBoxCoinCount((coins) =>
			                                     {
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, coins);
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
