// Stand-in for UnityEngine's Application and its enums (engine API, headless): settings from environment variables.
using System;
using System.IO;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		static string persistent;

		public static RuntimePlatform platform
		{
			get
			{
				// Read from the UNITY_PLATFORM variable, parsed by name ignoring case, and Android
				// when unset or unknown, where Unity reports the platform actually running.
				var v = Environment.GetEnvironmentVariable("UNITY_PLATFORM");
				return !string.IsNullOrEmpty(v) && Enum.TryParse(v, true, out RuntimePlatform p) ? p : RuntimePlatform.Android;
			}
		}

		public static string version { get { return Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0.0"; } }
		public static string productName { get; set; } = "BelnoRix";
		const string companyName = "BelnoRix";
		public static string identifier { get { return "com.belnorix.game"; } }
		public static bool isPlaying { get { return true; } }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static string LastOpenedUrl { get; private set; }

		public static string persistentDataPath
		{
			get
			{
				var env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				var path = !string.IsNullOrEmpty(env) ? env
					: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), companyName, productName);
				if (path != persistent)
				{
					Directory.CreateDirectory(path);
					persistent = path;
				}
				return path;
			}
		}

		/// <summary>
		/// Only records the address in LastOpenedUrl, where Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			LastOpenedUrl = url;
		}

		/// <summary>
		/// Only sets a flag for the loop to read, where Unity quits the player.
		/// </summary>
		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}

		public static bool CanStreamedLevelBeLoaded(string levelName)
		{
			return levelName != null && EngineLoop.scenes.ContainsKey(levelName);
		}

		public static float GetStreamProgressForLevel(string levelName)
		{
			return CanStreamedLevelBeLoaded(levelName) ? 1f : 0f;
		}

		public static void LoadLevel(string name)
		{
			SceneManager.LoadScene(name);
		}

		internal static void RaiseLog(string message, string stackTrace, LogType type)
		{
			Raise(logMessageReceivedThreaded, message, stackTrace, type);
			if (Thread.CurrentThread.ManagedThreadId == EngineLoop.mainThread)
				Raise(logMessageReceived, message, stackTrace, type);
		}

		static void Raise(LogCallback handlers, string message, string stackTrace, LogType type)
		{
			if (handlers == null)
				return;
			foreach (LogCallback h in handlers.GetInvocationList())
			{
				try
				{
					h(message, stackTrace, type);
				}
				catch (Exception e)
				{
					Console.WriteLine("[Exception] " + e.Message);
				}
			}
		}

		internal static void ResetEvents()
		{
			logMessageReceived = null;
			logMessageReceivedThreaded = null;
			LastOpenedUrl = null;
		}
	}
}
