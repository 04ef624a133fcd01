/*
 * Wraps the static NotificationClient for a Unity view. On Start it subscribes to client and
 * player changes, initializes the client, attaches receiver handlers, starts registration with
 * sender IDs from the subclass, and resets the badge count. A registration result stores the ID
 * and calls UpdateRegistrations, which either registers again or hands off to
 * OnRegistrationsUpdated; isNotificationsRegistration stops overlapping Register calls while one
 * is in flight. Deep-link payloads are kept in a static field, tracked and raised, and the static
 * GetDeepLink methods later parse race and bet data from that payload. Question dialogs are
 * matched to their answers through a counter-based key in a static dictionary.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using P31Temp.Tbay.Common;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Network;
using UnityLibrary.Notifications;
using UnityLibrary.Serialization;
using BelnoRix.Networking;
using UnityEngine;

namespace BelnoRix {
    public abstract class NotificationManagerBase : strange.extensions.mediation.impl.View {

        #region FIELDS

        /// <summary>
        /// Raised by OnDeepLink for each non-empty payload, after the payload has been stored and
        /// tracked.
        /// </summary>
        public static event Action<string> DeepLink;

		/// <summary>
		/// Starts as "-1" and is replaced by OnNotificationsRegistred with the ID that the receiver
		/// reports.
		/// </summary>
		protected static string notificationsRegistrationId = "-1";
		/// <summary>
		/// Holds Register's return value until onRegistered or onError clears it. While it is true,
		/// UpdateRegistrations returns early, so a second Register is not issued during a pending
		/// one.
		/// </summary>
		private bool isNotificationsRegistration;
        /// <summary>
        /// Empty means there is no deep link. OnDeepLink sets it, RemoveDeepLink clears it, and
        /// both GetDeepLink methods parse it.
        /// </summary>
        private static string deepLinkPayload = string.Empty;

		/// <summary>
		/// Pending question callbacks, keyed by the string form of questionIndex. Each entry is
		/// removed before its callback runs, so an answer reaches a callback at most once.
		/// </summary>
		private static Dictionary<string, Action<int>> questions = new Dictionary<string, Action<int>>();
		/// <summary>
		/// Incremented before each question is shown, so the first key is "1".
		/// </summary>
		private static int questionIndex;

        #endregion

        #region Injects

        [Inject]
        public IPlayer Player { get; set; }
        [Inject]
        public IBelnoRixClient Client { get; set; }
        [Inject]
        public IAnalyticsManager AnalyticsManager { get; set; }

        #endregion

        #region PROPERTIES

        public static string DeepLinkPayload { get { return deepLinkPayload; } }
        public static bool IsNotificationsInitialized { get { return NotificationClient.IsInitialized; } }
        /// <summary>
        /// Both accessors forward straight to NotificationClient, with no initialization check in
        /// between.
        /// </summary>
        public static bool IsNotificationsEnabled
		{
			get { return NotificationClient.IsNotificationsEnabled(); }
            set { NotificationClient.EnableNotifications(value); }
		}
        public static bool IsNotificationSoundEnabled
		{
			get { return NotificationClient.IsNotificationSoundEnabled(); }
			set { NotificationClient.EnableNotificationSound(value); }
		}

		#endregion

		/// <summary>
		/// Unity passes false when the app resumes, and only then is the badge count reset. Nothing
		/// happens before the client is initialized.
		/// </summary>
		private void OnApplicationPause(bool pauseStatus)
		{
			if (!NotificationClient.IsInitialized)
				return;
			if (!pauseStatus)
				ResetNotificationCount();
		}

		/// <summary>
		/// Gated on IsNotifyInitialized, a separate flag from the IsInitialized that ShowToast
		/// checks. Returns false without showing anything when that flag is not set.
		/// </summary>
		public static bool ShowNotify(string title, string message)
		{
			if (!NotificationClient.IsNotifyInitialized)
				return false;
			NotificationClient.ShowNotify(title, message);
			return true;
		}
        public static bool ShowToast(string message)
        {
            if (!IsNotificationsInitialized)
                return false;
            NotificationClient.ShowToast(message);
            return true;
        }

        protected abstract string[] GetSenderIds();
		protected abstract void OnRegistrationsUpdated();

        /// <summary>
        /// The payload is stored even when it is empty, so an empty payload clears an earlier link.
        /// Only non-empty payloads are logged, tracked and raised.
        /// </summary>
        private void OnDeepLink(string payload)
        {
            deepLinkPayload = payload;
            if (!string.IsNullOrEmpty(payload))
            {
                Debug.Log(string.Format("NotificationClient deep link: '{0}'", payload));
                TrackDeepLink(payload);
                DeepLink.SendEvent(payload);
            }
        }

        /// <summary>
        /// Tracking is skipped when no analytics manager was injected.
        /// </summary>
        private void TrackDeepLink(string payload)
        {
            if (AnalyticsManager == null)
                return;
            AnalyticsManager.TrackDeepLinkEvent(payload);
        }

        /// <summary>
        /// The stored payload is cleared first, so GetDeepLink methods return false even when the
        /// client is not initialized. In debug mode only the client's stored payload is removed;
        /// otherwise every notification is cleared.
        /// </summary>
        public static void RemoveDeepLink()
		{
            deepLinkPayload = string.Empty;
            if (!NotificationClient.IsInitialized)
                return;

            if (!DebugManager.IsDebugMode)
                NotificationClient.ClearAllNotifications();
            else NotificationClient.RemoveDeepLinkPayload();
		}
		public static void ResetNotificationCount()
        {
			if (!NotificationClient.IsInitialized)
				return;
            NotificationClient.ResetNotificationCount();
		}

		/// <summary>
		/// When Initialize reports failure, no receiver handlers are attached.
		/// </summary>
		private void InitializeNotifications()
		{
			if (!NotificationClient.Initialize())
				return;

			// Both onRegistered and onError clear the in-flight flag, so UpdateRegistrations can
			// act again afterwards.
			NotificationClient.Receiver.onRegistered += registrationId =>
			{
				Debug.Log(string.Format("NotificationClient registered with ID='{0}'", registrationId));
				isNotificationsRegistration = false;
				OnNotificationsRegistred(registrationId);
			};
			NotificationClient.Receiver.onError += error =>
			{
				Debug.LogWarning(string.Format("NotificationClient failed to register due to error: '{0}'", error));
				isNotificationsRegistration = false;
			};
			// The table is flattened only for logging. For example, {a:1, b:2} becomes "a=1; b=2;
			// ", in the dictionary's enumeration order.
			NotificationClient.Receiver.onMessage += table =>
			{
				string message = string.Empty;
				foreach (var key in table.Keys)
					message += key + "=" + table[key] + "; ";
				Debug.Log(string.Format("NotificationClient messages: '{0}'", message));
			};
			NotificationClient.Receiver.onDeepLink += OnDeepLink;
            // A payload the client already holds is processed now, not only payloads that arrive
            // later through onDeepLink.
            if (!string.IsNullOrEmpty(NotificationClient.GetDeepLinkPayload()))
                OnDeepLink(NotificationClient.GetDeepLinkPayload());
			NotificationClient.Receiver.onQuestionAnswer += OnQuestionAnswer;
			NotificationClient.Receiver.onReceiveMemoryWarning += OnReceiveMemoryWarning;

			if (DebugManager.IsDebugMode)
                Debug.Log(string.Format("NotificationManager initialized"));
		}

		/// <summary>
		/// Logs the warning, forces a full GC, then logs the elapsed seconds and the heap byte
		/// counts before and after, for example "Garbage collected (0.012 secs): 5000000/3000000".
		/// </summary>
		private void OnReceiveMemoryWarning(string message)
		{
			Debug.LogWarning("-> applicationDidReceiveMemoryWarning()" + (!string.IsNullOrEmpty(message) ? string.Format(": '{0}'", message) : string.Empty));
			var execTime = DateTime.UtcNow;
			var beforeCollectTotalMemory = GC.GetTotalMemory(false);
			GC.Collect();
			var afterCollectTotalMemory = GC.GetTotalMemory(false);
			var collectingTimeSpan = DateTime.UtcNow - execTime;
			Debug.LogFormat("Garbage collected ({0:0.000} secs): {1}/{2}", collectingTimeSpan.TotalSeconds, beforeCollectTotalMemory, afterCollectTotalMemory);
		}

		/// <summary>
		/// Unknown keys are only logged; this covers answers already delivered, replaced or never
		/// issued. The entry is removed before the callback runs, so a ShowQuestion call made
		/// inside that callback starts from a dictionary without it.
		/// </summary>
		private void OnQuestionAnswer(string key, int value)
        {
			if (!questions.ContainsKey(key))
			{
				Debug.LogWarningFormat("NotificationClient received unknown answer with '{0}' key and {1} value", key, value);
                return;
			}
			var callback = questions[key];
			questions.Remove(key);
			callback.SendEvent(value);
        }
		/// <summary>
		/// Every failure path hands onAnswer -1: an uninitialized question support, an evicted
		/// duplicate key, or ShowQuestion returning false. A key can already be present only after
		/// questionIndex has wrapped around, and then the older callback receives -1 before it is
		/// replaced.
		/// </summary>
		public static bool ShowQuestion(string title, string message, Action<int> onAnswer, string button1Name, string button2Name, string button3Name)
		{
			if(!NotificationClient.IsQuestionInitialized)
			{
				onAnswer.SendEvent(-1);
                return false;
			}
			questionIndex++;
			var questId = questionIndex.ToString();
			if (questions.ContainsKey(questId))
			{
				var callback = questions[questId];
				questions.Remove(questId);
				callback.SendEvent(-1);
			}
			questions.Add(questId, onAnswer);
			// The callback is stored before the dialog is shown so that an answer can find it by
			// key. On false it is removed and given -1.
			var result = NotificationClient.ShowQuestion(questId, title, message, button1Name, button2Name, button3Name);
			if (!result)
			{
				var callback = questions[questId];
				questions.Remove(questId);
				callback.SendEvent(-1);
			}
			return result;
		}

		/// <summary>
		/// Reads an integer value. For example, {"betType":2} yields (BetType)2 if 2 is defined. A
		/// null object, a missing key, -1 or an undefined value logs a warning and yields
		/// Undefined.
		/// </summary>
		private static BetType ParseBetType(JSONObject properties, string betTypeKey)
		{
			var betTypeValue = properties != null && properties.ContainsKey(betTypeKey) ? (int)properties.GetIntNumber(betTypeKey, -1) : -1;
            if (betTypeValue != -1 && Enum.IsDefined(typeof(BetType), betTypeValue))
				return (BetType)betTypeValue;
			Debug.LogWarningFormat("NotificationManager failed to get '{0}' in '{1}' notification", betTypeKey, properties);
			return BetType.Undefined;
		}

		/// <summary>
		/// Same as ParseBetType, but for a string value: "betType":"2" goes through int.TryParse. A
		/// value that parses to Undefined itself also logs the warning.
		/// </summary>
		private static BetType ParseStringBetType(JSONObject properties, string betTypeKey)
		{
            var betType = BetType.Undefined;
			if (properties != null && properties.ContainsKey(betTypeKey))
			{
				var betTypeValueStr = properties.GetString(betTypeKey);
				int betTypeValue;
				if (!string.IsNullOrEmpty(betTypeValueStr) && int.TryParse(betTypeValueStr, out betTypeValue) && Enum.IsDefined(typeof(BetType), betTypeValue))
					betType =  (BetType)betTypeValue;
			}
            if (betType == BetType.Undefined)
            {
                Debug.LogWarningFormat("NotificationManager failed to get '{0}' in '{1}' notification", betTypeKey, properties);
            }
            return betType;
		}

		/// <summary>
		/// Integer-valued variant. The id, the type (which must be a defined SportEventType) and
		/// the provider must each be present and not -1. Otherwise it logs the first key that
		/// failed and returns null.
		/// </summary>
		private static ISportEventKey ParseIntEventKey(JSONObject properties, string eventTypeKey, string eventIdKey, string providerIdKey)
        {
			var eventId = properties != null && properties.ContainsKey(eventIdKey) ? properties.GetIntNumber(eventIdKey, -1) : -1;
			if (eventId != -1)
			{
				if (properties.ContainsKey(eventTypeKey))
				{
					var eventTypeValue = (int)properties.GetIntNumber(eventTypeKey, -1);
					if (Enum.IsDefined(typeof(SportEventType), eventTypeValue))
					{
						var sportProviderValue = properties.ContainsKey(providerIdKey) ? properties.GetIntNumber(providerIdKey, -1) : -1;
						if (sportProviderValue != -1)
							return new SportEventKey((SportEventType)eventTypeValue, eventId, (short)sportProviderValue);
						Debug.LogWarningFormat("NotificationManager failed to get '{0}' in '{1}' notification", providerIdKey, properties);
					}
					else Debug.LogWarningFormat("NotificationManager failed to parse '{0}' in '{1}' notification", eventTypeKey, properties);
				}
				else Debug.LogWarningFormat("NotificationManager failed to get '{0}' in '{1}' notification", eventTypeKey, properties);
			}
			else Debug.LogWarningFormat("NotificationManager failed to get '{0}' in '{1}' notification", eventIdKey, properties);
			return null;
		}

        /// <summary>
        /// String-valued variant: the id is parsed as long, the type as int and the provider as
        /// short. A missing, empty or unparsable value stays at -1 and counts as absent, for
        /// example {"eventItemID":"abc"} fails on the id key.
        /// </summary>
        private static ISportEventKey ParseStringEventKey(JSONObject properties, string eventTypeKey, string eventIdKey, string providerIdKey)
        {
			long eventId = -1;
            if (properties != null && properties.ContainsKey(eventIdKey))
            {
                string rceIdString = properties.GetString(eventIdKey);
                if (!string.IsNullOrEmpty(rceIdString))
                {
                    long rId;
                    if (long.TryParse(rceIdString, out rId))
                        eventId = rId;
                }
            }
            if (eventId != -1)
            {
                if (properties.ContainsKey(eventTypeKey))
				{
					int eventType = -1;
					if (properties.ContainsKey(eventTypeKey))
					{
						var sportTypeValueString = properties.GetString(eventTypeKey);
						int value;
						if (!string.IsNullOrEmpty(sportTypeValueString) && int.TryParse(sportTypeValueString, out value))
							eventType = value;
					}
                    // The eventType != -1 test rejects the unparsed default even if -1 is a
                    // defined SportEventType.
                    if (Enum.IsDefined(typeof(SportEventType), eventType) && eventType != -1)
                    {
                        short sportProvider = -1;
						if (properties.ContainsKey(providerIdKey))
						{
							var sportProviderValueString = properties.GetString(providerIdKey);
							short value;
							if (!string.IsNullOrEmpty(sportProviderValueString) && short.TryParse(sportProviderValueString, out value))
								sportProvider = value;
						}
                        if (sportProvider != -1)
                            return new SportEventKey((SportEventType)eventType, eventId, sportProvider);
                        Debug.LogWarningFormat("NotificationManager failed to get '{0}' in '{1}' notification", providerIdKey, properties);
                    }
                    else Debug.LogWarningFormat("NotificationManager failed to parse '{0}' in '{1}' notification", eventTypeKey, properties);
                }
                else Debug.LogWarningFormat("NotificationManager failed to get '{0}' in '{1}' notification", eventTypeKey, properties);
            }
            else Debug.LogWarningFormat("NotificationManager failed to get '{0}' in '{1}' notification", eventIdKey, properties);
            return null;
        }

		private static ISportEventKey ParseEventKey(string uriLink, string raceTypeQuery, string raceIdQuery, string providerIdQuery)
        {
            if (!string.IsNullOrEmpty(uriLink) && Uri.IsWellFormedUriString(uriLink, UriKind.Absolute))
            {
                var uri = new Uri(uriLink, UriKind.Absolute);
                if (!string.IsNullOrEmpty(uri.AbsolutePath) && !string.IsNullOrEmpty(uri.Query) && uri.Query.Length > 1)
                {
					long eventId = -1;
					SportEventType eventType = SportEventType.Undefined;
					short sportProvider = -1;
                    // Drops the leading '?' and splits the rest into name=value parameters.
                    var queryParams = uri.Query.Substring(1, uri.Query.Length - 1).Split('&');
                    foreach (var queryParam in queryParams)
					{
						if (queryParam.StartsWith(raceIdQuery, StringComparison.InvariantCultureIgnoreCase) && queryParam.Length > raceIdQuery.Length)
						{
							var eventIdString = queryParam.Substring(raceIdQuery.Length, queryParam.Length - raceIdQuery.Length);
							long value;
							if (long.TryParse(eventIdString, out value))
								eventId = value;
						}
						if (queryParam.StartsWith(raceTypeQuery, StringComparison.InvariantCultureIgnoreCase) && queryParam.Length > raceTypeQuery.Length)
						{
							var eventTypeString = queryParam.Substring(raceTypeQuery.Length, queryParam.Length - raceTypeQuery.Length);
							int value;
							if (int.TryParse(eventTypeString, out value) && Enum.IsDefined(typeof(SportEventType), value))
								eventType = (SportEventType)value;
						}
						if (queryParam.StartsWith(providerIdQuery, StringComparison.InvariantCultureIgnoreCase) && queryParam.Length > providerIdQuery.Length)
						{
							var sportProviderString = queryParam.Substring(providerIdQuery.Length, queryParam.Length - providerIdQuery.Length);
							short value;
							if (short.TryParse(sportProviderString, out value))
								sportProvider = value;
						}
                    }
					// SportEventType.Undefined and -1 serve as "not found" markers, so all three
					// parts must have parsed.
					if (eventId != -1 && eventType != SportEventType.Undefined && sportProvider != -1)
                        return new SportEventKey(eventType, eventId, sportProvider);
                    Debug.LogWarningFormat("NotificationManager failed to parse race in '{0}' notification", uriLink);
                }
            }
            return null;
        }

		/// <summary>
		/// Returns the first betType parameter that parses to a defined value other than -1; later
		/// parameters are not examined. If none qualifies, it logs a warning and returns Undefined.
		/// </summary>
		private static BetType ParseBetType(string uriLink, string betTypeQuery)
        {
            if (!string.IsNullOrEmpty(uriLink) && Uri.IsWellFormedUriString(uriLink, UriKind.Absolute))
            {
                var uri = new Uri(uriLink, UriKind.Absolute);
                if (!string.IsNullOrEmpty(uri.AbsolutePath) && !string.IsNullOrEmpty(uri.Query) && uri.Query.Length > 1)
                {
                    var queryStrings = uri.Query.Substring(1, uri.Query.Length - 1).Split('&');
                    foreach (var queryParam in queryStrings)
                    {
                        if (queryParam.StartsWith(betTypeQuery, StringComparison.InvariantCultureIgnoreCase) && queryParam.Length > betTypeQuery.Length)
                        {
                            var betTypeString = queryParam.Substring(betTypeQuery.Length, queryParam.Length - betTypeQuery.Length);
                            int value;
							if (int.TryParse(betTypeString, out value) && value != -1 && Enum.IsDefined(typeof(BetType), value))
								return (BetType)value;
                        }
                    }
                    Debug.LogWarningFormat("NotificationManager failed to parse '{0}' in '{1}' notification", betTypeQuery, uriLink);
                }
            }
            return BetType.Undefined;
        }

		/// <summary>
		/// Both out values are reset first. The result is true only when an event key was parsed;
		/// betType may still be Undefined.
		/// </summary>
		public static bool GetDeepLinkRaceInfo(out ISportEventKey eventKey, out BetType betType)
		{
			eventKey = null;
            betType = BetType.Undefined;
            if (IsNotificationsInitialized && !string.IsNullOrEmpty(DeepLinkPayload))
            {
                var properties = JsonSerializer.GetProperties(DeepLinkPayload);
                if (properties == null)
                    return false;
                // When eventItemID is present but parsing fails, deepLinkUri is not tried, because
                // the branches are if/else.
                if (properties.ContainsKey("eventItemID"))
                {
					eventKey = ParseStringEventKey(properties, "eventType", "eventItemID", "eventProviderID");
					if (eventKey != null)
					{
						betType = ParseStringBetType(properties, "betType");
						return true;
					}
                }
                else if (properties.ContainsKey("deepLinkUri"))
                {
					var deepLinkUri = properties.GetString("deepLinkUri");
                    if (!string.IsNullOrEmpty(deepLinkUri))
                        deepLinkUri = deepLinkUri.Replace("\\/", "/");
					if (!string.IsNullOrEmpty(deepLinkUri))
					{
						// The snake_case parameter names are tried first, and the camelCase names
						// are tried only if no key results.
						eventKey = ParseEventKey(deepLinkUri, "event_type=", "event_id=", "event_provider=");
                        if (eventKey == null)
                            eventKey = ParseEventKey(deepLinkUri, "eventType=", "eventID=", "provider=");
                        if (eventKey != null)
                        {
							betType = ParseBetType(deepLinkUri, "betType=");
							return true;
						}
                    }
                }
                else
                {
					Debug.LogWarningFormat("NotificationManager failed to parse race in '{0}' notification", properties);
                }
            }
			return false;
		}

        /// <summary>
        /// Without a deepLinkUri key, the string "betType" property is read; with that key, only
        /// the URI query is consulted. Returns true only for a bet type other than Undefined.
        /// </summary>
        public static bool GetDeepLinkBetType(out BetType betType)
        {
			betType = BetType.Undefined;
            if (IsNotificationsInitialized && !string.IsNullOrEmpty(DeepLinkPayload))
            {
				var properties = JsonSerializer.GetProperties(DeepLinkPayload);
                if (properties == null)
                    return false;
                if (!properties.ContainsKey("deepLinkUri"))
                {
					betType = ParseStringBetType(properties, "betType");
					if (betType != BetType.Undefined)
						return true;
                }
                else
                {
					var deepLinkUri = properties.GetString("deepLinkUri");
                    if (!string.IsNullOrEmpty(deepLinkUri))
                        deepLinkUri = deepLinkUri.Replace("\\/", "/");
					if (!string.IsNullOrEmpty(deepLinkUri))
					{
						betType = ParseBetType(deepLinkUri, "betType=");
						if (betType != BetType.Undefined)
							return true;
                    }
                }
            }
			return false;
        }

		/// <summary>
		/// Null sender IDs abort with a warning. The flag takes Register's return value, so a
		/// Register call that fails at once leaves UpdateRegistrations free to try again later.
		/// </summary>
		private void RegisterNotifications()
		{
			if (!IsNotificationsInitialized)
				return;
			var senderIds = GetSenderIds();
			if (senderIds == null)
			{
				Debug.LogWarning("NotificationClient failed to get sender IDs");
				return;
			}
			Debug.Log(string.Format("NotificationManager registration started (IDs='{0}')'...", string.Join(",", senderIds)));
			isNotificationsRegistration = NotificationClient.Register(false, senderIds);
		}
#region Sound
        /// <summary>
        /// Returns false without touching any mappings before the client is initialized.
        /// </summary>
        public static bool AddSoundMappingFor(string payload, string sound)
        {
			if (!IsNotificationsInitialized)
				return false;
			return NotificationClient.AddSoundMappingFor(payload, sound);
        }
		public static void ClearSoundMappings()
        {
			if (!IsNotificationsInitialized)
				return;
			NotificationClient.ClearSoundMappings();
		}
#endregion

        #region MONOBEHAVIOUR METHODS

        /// <summary>
        /// Initialization must come before registration, because RegisterNotifications returns
        /// early unless the client reports that it is initialized.
        /// </summary>
        protected override void Start()
		{
			base.Start();

			// A missing injection only logs a warning and skips the subscription.
			if (this.Check("Client", Client != null, LogType.Warning)) {
				Client.StateChanged += OnClientStateChanged;
			}

			if (this.Check("Player", Player != null, LogType.Warning)) {
				Player.Changed += OnPlayerChanged;
			}

			InitializeNotifications();
			RegisterNotifications();
			ResetNotificationCount();
		}

        /// <summary>
        /// Detaches the injected-service handlers so they stop calling into a destroyed view.
        /// </summary>
        protected override void OnDestroy()
        {
            if (Player != null)
                Player.Changed -= OnPlayerChanged;
            if (Client != null)
                Client.StateChanged -= OnClientStateChanged;

            base.OnDestroy();
        }

        #endregion

        #region LISTENERS

        /// <summary>
        /// A player change refreshes registrations only when already registered; the unregistered
        /// case is left to the Connected handler below.
        /// </summary>
        private void OnPlayerChanged()
        {
            if (NotificationClient.IsInitialized && NotificationClient.IsRegistered(false))
                UpdateRegistrations();
        }

        /// <summary>
        /// Only Connected is acted on. It starts registration again when the client is initialized
        /// but not yet registered.
        /// </summary>
        private void OnClientStateChanged(ClientState state)
        {
            switch (state)
            {
                case ClientState.Connected:
                    if (NotificationClient.IsInitialized && !NotificationClient.IsRegistered(false))
                        UpdateRegistrations();
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Overrides that skip base lose the stored ID and the follow-up UpdateRegistrations call.
        /// </summary>
        protected virtual void OnNotificationsRegistred(string registrationId)
		{
			notificationsRegistrationId = registrationId;
			UpdateRegistrations();
		}

		/// <summary>
		/// Does nothing while a registration is in flight. When not registered it starts
		/// RegisterNotifications; when registered it calls the subclass hook
		/// OnRegistrationsUpdated.
		/// </summary>
		protected void UpdateRegistrations()
		{
			if (!NotificationClient.IsInitialized || isNotificationsRegistration)
				return;
			if (!NotificationClient.IsRegistered(false))
			{
				RegisterNotifications();
			}
			else
			{
				OnRegistrationsUpdated();
			}
        }
    }
}
