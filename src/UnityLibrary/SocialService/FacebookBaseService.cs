/*
 * Wraps the Facebook Unity SDK for one player. Init and Login end in OnInitialized and OnLoggedIn,
 * which raise their events and request the profile through the Graph API. The profile callback
 * parses the id, name and picture URL, caches the name and picture, calls the virtual hook, and
 * then raises Changed. The cached values are shown only while the SDK reports a login, and Logout
 * clears them.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Facebook.Unity;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Serialization;

namespace UnityLibrary.SocialService
{
    /// <summary>
    /// The Facebook account: initialization, sign-in and the player's profile (id, name,
    /// picture). A loaded profile raises Changed; subclasses read more of it in
    /// UpdateProfile(result, properties).
    /// </summary>
    public class FacebookBaseService : ISocialBaseService
    {
        /// <summary>
        /// Graph query for the signed-in user. picture.fields(url) makes the picture arrive as
        /// picture.data.url, the path ParseProfile reads.
        /// </summary>
        private const string ProfileQuery = "me?fields=id,name,picture.fields(url),permissions";
        private static readonly List<string> LoginReadPermissions = new List<string> { "public_profile", "user_friends" };

        private string name = string.Empty;
        private string iconUrl = string.Empty;

        public event Action<bool> FocuseChanged;
        public event Action LoggedIn;
        public event Action LoggedOut;
        public event Action Changed;
        public event Action Initialized;

        public bool IsLoggedIn
        {
            get { return FB.IsLoggedIn; }
        }

        public bool IsInitialized
        {
            get { return FB.IsInitialized; }
        }

        public string Name
        {
            // The cached name is hidden, not cleared, when the SDK login ends outside Logout.
            get { return IsLoggedIn ? name : string.Empty; }
        }

        public string IconUrl
        {
            get { return IsLoggedIn ? iconUrl : string.Empty; }
        }

        public string UserId
        {
            get { return IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.UserId : string.Empty; }
        }

        public string AccessToken
        {
            get { return IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.TokenString : string.Empty; }
        }

        public bool IsAccessTokenExpired
        {
            get
            {
                var token = Facebook.Unity.AccessToken.CurrentAccessToken;
                // With no token at all this reports false, so callers also need IsLoggedIn.
                return token != null && token.ExpirationTime <= DateTime.UtcNow;
            }
        }

        public void Init()
        {
            if (IsInitialized)
            {
                // When already initialized, the same completion path runs at once, so Initialized
                // still fires and a stored login still leads to OnLoggedIn.
                OnInitialized();
                return;
            }
            // The second callback forwards the SDK's visibility flag for the game to
            // FocuseChanged.
            FB.Init(OnInitialized, isUnityShown => FocuseChanged.SendEvent(isUnityShown));
        }

        public void Login()
        {
            FB.LogInWithReadPermissions(LoginReadPermissions, result =>
            {
                // An error, a cancel, or a result without an SDK login all count as failure.
                // Changed still fires so views can refresh, but LoggedIn does not.
                if (!string.IsNullOrEmpty(result.Error) || result.Cancelled || !IsLoggedIn)
                {
                    Debug.LogWarningFormat("FacebookBaseService failed to login due to error: '{0}' - '{1}'", result.Error, result.RawResult);
                    EmitChanged();
                    return;
                }
                OnLoggedIn();
            });
        }

        public void Logout()
        {
            // Read before FB.LogOut ends the login, so LoggedOut fires only when a login really
            // ended, while Changed fires every time.
            var wasLoggedIn = IsLoggedIn;
            FB.LogOut();
            name = iconUrl = string.Empty;
            if (wasLoggedIn)
            {
                LoggedOut.SendEvent();
            }
            EmitChanged();
        }

        /// <summary>
        /// Reloads the profile; Changed follows once it is loaded.
        /// </summary>
        public void UpdateProfile()
        {
            UpdateProfile(result =>
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarningFormat("FacebookBaseService failed to load profile due to error: '{0}' - '{1}'", result.Error, result.RawResult);
                    // A failed request leaves the cached profile unchanged and raises no Changed.
                    return;
                }
                var properties = JsonSerializer.GetProperties(result.RawResult);
                string userId, userName, userIconUrl;
                // A reply without an id is ignored entirely; a missing name or picture becomes an
                // empty string.
                if (ParseProfile(properties, out userId, out userName, out userIconUrl))
                {
                    name = userName ?? string.Empty;
                    iconUrl = userIconUrl ?? string.Empty;
                    UpdateProfile(result, properties);
                    EmitChanged();
                }
            });
        }

        /// <summary>
        /// The graph path of a user's picture of the given size in pixels.
        /// </summary>
        public static string GetApiPictureURL(string userId, int width, int height)
        {
            // Example: ("42", 50, 50) gives "42/picture?width=50&height=50", a path relative to
            // the Graph API and not a full URL.
            return string.Format("{0}/picture?width={1}&height={2}", userId, width, height);
        }

        protected void EmitChanged()
        {
            Changed.SendEvent();
        }

        /// <summary>
        /// Loads the player's profile (id, name, picture, permissions).
        /// </summary>
        protected void UpdateProfile(FacebookDelegate<IGraphResult> onLoaded)
        {
            FB.API(ProfileQuery, HttpMethod.GET, onLoaded);
        }

        /// <summary>
        /// Called with each loaded profile, before Changed.
        /// </summary>
        protected virtual void UpdateProfile(IResult result, JSONObject properties)
        {
        }

        /// <summary>
        /// Reads "id", "name" and "picture.data.url"; false without an id.
        /// </summary>
        protected bool ParseProfile(JSONObject obj, out string userId, out string userName, out string userIconUrl)
        {
            userId = obj != null ? obj.GetString("id") : null;
            userName = obj != null ? obj.GetString("name") : null;
            var picture = obj != null ? obj.GetObject("picture") : null;
            var data = picture != null ? picture.GetObject("data") : null;
            userIconUrl = data != null ? data.GetString("url") : null;
            return !string.IsNullOrEmpty(userId);
        }

        /// <summary>
        /// Resolves a picture path from GetApiPictureURL to the image's own URL (null on failure).
        /// </summary>
        protected void GetSocialImageURL(string pictureUrl, Action<string> onFinish)
        {
            var query = pictureUrl ?? string.Empty;
            // redirect=false makes the Graph API return JSON with data.url instead of the image.
            // The separator depends on whether a query already exists, so the example above
            // becomes "42/picture?width=50&height=50&redirect=false".
            FB.API(query + (query.Contains("?") ? "&" : "?") + "redirect=false", HttpMethod.GET, result =>
            {
                // An error, a reply that is no JSON object, or a missing data.url all reach
                // onFinish as null.
                var properties = string.IsNullOrEmpty(result.Error) ? JsonSerializer.GetProperties(result.RawResult) : null;
                var data = properties != null ? properties.GetObject("data") : null;
                onFinish.SendEvent(data != null ? data.GetString("url") : null);
            });
        }

        private void OnInitialized()
        {
            Initialized.SendEvent();
            if (IsLoggedIn)
            {
                OnLoggedIn();
            }
        }

        private void OnLoggedIn()
        {
            // Order: LoggedIn, then Changed with what is already known, then a profile request
            // whose success raises Changed a second time.
            LoggedIn.SendEvent();
            EmitChanged();
            UpdateProfile();
        }
    }
}
