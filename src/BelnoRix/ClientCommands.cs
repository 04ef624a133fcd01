/*
 * Runs client commands through the strange command framework. ClientCommand checks that a client
 * was injected before calling the subclass's ExecuteCommand, and logs a warning when that step
 * returns false. InitClientCommand stays retained while its login is in flight. It keeps the last
 * successful login's device id, access token, server url and time in static fields shared by every
 * instance. A later run with the same values within 20 minutes reports success without calling the
 * server.
 */
using System;
using BelnoRix.Networking;
using UnityEngine;
using UnityLibrary.Network;
using UnityLibrary.Additions;
using UnityLibrary.SocialService;
using BelnoRix.Tutorial;

namespace BelnoRix
{
    public abstract class ClientCommand : strange.extensions.command.impl.Command
    {
        protected ClientCommand() {}

        [Inject]
        public IBelnoRixClient BelnoRixClient { get; set; }

        public override void Execute()
        {
            // Without an injected client, ExecuteCommand never runs and no callback fires.
            if (BelnoRixClient == null)
            {
                Debug.LogWarning(string.Format("{0} execution failed due to Client is null", GetType().Name));
                return;
            }

            if (!ExecuteCommand())
            {
                Debug.LogWarning(string.Format("{0} execution failed", GetType().Name));
            }
        }

        protected abstract bool ExecuteCommand();
    }

    public class InitClientCommand : ClientCommand
    {
        private static string lastDeviceUniqueIdentifier = null;
        private static string lastSocialServiceAccessToken = null;
        private static string lastServerUrl = null;
        private static DateTime lastTime = DateTime.MinValue;

        [Inject]
        public Action OnSuccess { get; set; }
        [Inject]
        public Action<IHttpError> OnError { get; set; }

		[Inject]
		public IGuiSocialService SocialService { get; set; }
		[Inject]
		public GameSettings GameSettings { get; set; }

        protected override bool ExecuteCommand()
        {
            // Every path below releases the command exactly once: the early return, the login
            // success callback, or RaiseError.
            Retain();

            // Only one social-service action runs: an expired token triggers Login, otherwise a
            // logged-in service just refreshes its profile.
            if (SocialService.IsAccessTokenExpired)
            {
                SocialService.Login();
            }
            else if (SocialService.IsLoggedIn)
            {
                SocialService.UpdateProfile();
            }

            // Example: the same device id, token and url as a login 12 minutes ago reuses it; 25
            // minutes ago, a changed token, or a started tutorial goes on to a full login.
            if (BelnoRixClient.IsLoggedIn && 
                lastDeviceUniqueIdentifier == Constants.DeviceUniqueIdentifier &&
                lastSocialServiceAccessToken == SocialService.AccessToken &&
                lastServerUrl ==BelnoRixClient.CurrentServerInfo.Url &&
                (DateTime.UtcNow - lastTime).TotalMinutes < 20 &&
                !SimpleTutorialController.isStarted)
            {
                // This early return releases the command retained above.
                EventSender.SendEvent(OnSuccess);
                Release();
                return true;
            }

			// The cache is cleared before the new login, so a failed or unfinished attempt can
			// never satisfy the check above.
			lastDeviceUniqueIdentifier = null;
			lastSocialServiceAccessToken = null;
            lastServerUrl = null;
			lastTime = DateTime.MinValue;

            BelnoRixClient.Login(Constants.DeviceUniqueIdentifier, SocialService.AccessToken, 
                (l) =>
                    {
						// The cache is refilled only once the server accepts the login, and is
						// stamped with UTC time to match the comparison above.
						lastDeviceUniqueIdentifier = Constants.DeviceUniqueIdentifier;
						lastSocialServiceAccessToken = SocialService.AccessToken;
                        lastServerUrl = BelnoRixClient.CurrentServerInfo.Url;
						lastTime = DateTime.UtcNow;
                        EventSender.SendEvent(OnSuccess);
                        Release();
                    }, RaiseError);
            return true;
        }

        /// <summary>
        /// Clearing the cache forces the next run to log in again; the error goes to OnError before
        /// the command is released.
        /// </summary>
        private void RaiseError(IHttpError error)
        {
            lastDeviceUniqueIdentifier = null;
            lastSocialServiceAccessToken = null;
            lastServerUrl = null;
            lastTime = DateTime.MinValue;

            EventSender.SendEvent(OnError, error);
            Release();
        }
    }
}
