/*
 * Tracks whether the device's notification registration id has been sent to the game client for
 * the current player, using "-1" as the marker for nothing recorded. A new device registration
 * clears both markers. Each registrations update then sends the id through Client when the player
 * id differs from the recorded one. Success stores the id that was sent, and an error clears both
 * markers so a later update tries again.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class NotificationManager : NotificationManagerBase
	{
		[SerializeField]
		string[] senderIds;

		/// <summary>
		/// "-1" means no registration is recorded on the hub, and for the player marker no player
		/// is recorded.
		/// </summary>
		private string hubRegistrationId = "-1";
		private string hubRegistrationPlayerId = "-1";

		public NotificationManager()
		{
		}

		protected override void Awake()
		{
			base.Awake();
			// Check reports when the inspector array has no sender ids.
			this.Check("senderIds", senderIds.Length > 0);
		}

		protected override string[] GetSenderIds()
		{
			return senderIds;
		}

		protected override void OnNotificationsRegistred(string registrationId)
		{
			// Clearing both markers before the base call makes the next OnRegistrationsUpdated
			// send the new id even for the same player.
			hubRegistrationId = "-1";
			hubRegistrationPlayerId = "-1";
			base.OnNotificationsRegistred(registrationId);
		}

		protected override void OnRegistrationsUpdated()
		{
			// A player id of "-1" is treated as no player, so nothing is sent before login data
			// exists.
			if (Player != null && Player.Id != "-1")
			{
				// Example: after a successful send for player "42", hubRegistrationPlayerId is
				// "42", so further updates do nothing; if the player id becomes "57", the ids
				// differ and the token is sent again.
				if (Player.Id != hubRegistrationPlayerId ||
					(hubRegistrationPlayerId == "-1" &&
					 hubRegistrationId == "-1"))
				{
					RegisterWithHub();
				}
			}
		}

		/// <summary>
		/// The id is captured in the success lambda, so the value stored is the one that was sent,
		/// even if notificationsRegistrationId changes before the reply.
		/// </summary>
		private void RegisterWithHub(string registrationId)
		{
			Client.RegisterNotificationsToken(registrationId,
											  () => OnRegistredWithHub(registrationId),
											  OnRegistrationWithHubError);
		}

		private void OnRegistredWithHub(string registrationId)
		{
			hubRegistrationId = registrationId;
		}

		private void OnRegistrationWithHubError(IHttpError error)
		{
			hubRegistrationId = "-1";
			hubRegistrationPlayerId = "-1";
		}

		private void RegisterWithHub()
		{
			if (Client != null && Client.IsLoggedIn)
			{
				// The player id is recorded before the request finishes; a failure clears it
				// again so the next update retries.
				hubRegistrationPlayerId = Player.Id;
				RegisterWithHub(notificationsRegistrationId);
			}
			else
			{
				// Without a logged-in client, only the hub id is cleared; the player marker keeps
				// its value.
				hubRegistrationId = "-1";
			}
		}
	}
}
