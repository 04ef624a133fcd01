// Stand-in for the native push-notification plug-in (P31Temp.Tbay.Common.NotificationClient): nothing reaches a device; what is shown is kept for tests to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace P31Temp.Tbay.Common
{
	public static class NotificationClient
	{
		private static readonly HashSet<bool> registered = new HashSet<bool>();
		private static bool notificationSoundEnabled = true;
		private static string deepLinkPayload;

		public sealed record Notify(string Title, string Message);

		/// <summary>
		/// The native side's callbacks; raised on the frame loop.
		/// </summary>
		public static class Receiver
		{
			public static event Action<string> onRegistered;
			public static event Action<string> onError;
			public static event Action<Dictionary<string, string>> onMessage;
			public static event Action<string> onDeepLink;
			public static event Action<string, int> onQuestionAnswer;
			public static event Action<string> onReceiveMemoryWarning;

			internal static void Clear() { onRegistered = null; onError = null; onMessage = null; onDeepLink = null; onQuestionAnswer = null; onReceiveMemoryWarning = null; }
			internal static void Registered(string id) { onRegistered?.Invoke(id); }
			internal static void Error(string error) { onError?.Invoke(error); }
			internal static void DeepLink(string payload) { onDeepLink?.Invoke(payload); }
		}

		public static bool IsInitialized { get; private set; }
		public static bool IsNotifyInitialized { get { return IsInitialized; } }
		public static bool IsQuestionInitialized { get { return IsInitialized; } }

		// The device keeps the notifications switch across launches: here in the engine stand-in's persistent data.
		static string EnabledFile { get { return Path.Combine(Application.persistentDataPath, "notifications-enabled.txt"); } }

		public static Notify LastNotify { get; private set; }
		public static string LastToast { get; private set; }

		/// <summary>
		/// A new run of the app (the engine's reset) starts with the plug-in as the device has it: nothing registered or shown.
		/// </summary>
		internal static void Reset()
		{
			Receiver.Clear();
			IsInitialized = false;
			registered.Clear();
			notificationSoundEnabled = true;
			deepLinkPayload = null;
			LastNotify = null;
			LastToast = null;
		}

		/// <summary>
		/// Starts the plug-in once a run: its callers attach their handlers when this succeeds and never detach them, so a
		/// later call (a lobby loaded again) finds it started and does not succeed.
		/// </summary>
		public static bool Initialize()
		{
			if (IsInitialized)
			{
				return false;
			}
			IsInitialized = true;
			return true;
		}

		/// <summary>
		/// Asks for a push token; onRegistered brings one derived from the device id on a later frame.
		/// </summary>
		public static bool Register(bool sandbox, string[] senderIds)
		{
			if (!IsInitialized)
			{
				return false;
			}
			if (senderIds == null || senderIds.Length == 0)
			{
				PluginFrameQueue.Post(() => Receiver.Error("No sender IDs"));
				return true;
			}
			var seed = SystemInfo.deviceUniqueIdentifier + "|" + string.Join(",", senderIds) + "|" + sandbox;
			var token = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
			PluginFrameQueue.Post(() =>
			{
				registered.Add(sandbox);
				Receiver.Registered(token);
			});
			return true;
		}

		public static bool IsRegistered(bool sandbox)
		{
			return registered.Contains(sandbox);
		}

		// On when the device keeps no switch.
		public static bool IsNotificationsEnabled()
		{
			return !File.Exists(EnabledFile) || bool.Parse(File.ReadAllText(EnabledFile));
		}

		public static void EnableNotifications(bool enabled)
		{
			File.WriteAllText(EnabledFile, enabled.ToString());
		}

		public static bool IsNotificationSoundEnabled()
		{
			return notificationSoundEnabled;
		}

		public static void EnableNotificationSound(bool enabled)
		{
			notificationSoundEnabled = enabled;
		}

		// A notification's sound plays on the device only: a mapping is accepted and kept nowhere.
		public static bool AddSoundMappingFor(string payload, string sound)
		{
			return !string.IsNullOrEmpty(payload);
		}

		public static void ClearSoundMappings()
		{
		}

		public static void ShowNotify(string title, string message)
		{
			LastNotify = new Notify(title, message);
		}

		public static void ShowToast(string message)
		{
			LastToast = message;
		}

		public static bool ShowQuestion(string id, string title, string message, string button1, string button2, string button3)
		{
			if (!IsInitialized)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// For tests: the app was opened from a notification with this payload. Once initialized, onDeepLink follows.
		/// </summary>
		public static void SetDeepLinkPayload(string payload)
		{
			deepLinkPayload = payload;
			if (IsInitialized)
			{
				PluginFrameQueue.Post(() => Receiver.DeepLink(payload));
			}
		}

		public static string GetDeepLinkPayload()
		{
			return deepLinkPayload;
		}

		public static void RemoveDeepLinkPayload()
		{
			deepLinkPayload = null;
		}

		/// <summary>
		/// Clears shown notifications, and with them the payload of the one that opened the app.
		/// </summary>
		public static void ClearAllNotifications()
		{
			LastNotify = null;
			deepLinkPayload = null;
		}

		public static void ResetNotificationCount()
		{
		}
	}
}
