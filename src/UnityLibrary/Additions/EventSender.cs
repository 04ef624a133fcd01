using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityLibrary.Additions
{
	/// <summary>
	/// Null-safe event raising, and main-thread events: SendMainThreadEvent queues a call (from any
	/// thread) that the hidden runner created by InitMainThreadEvents invokes in its next Update,
	/// or once the given delay (game seconds, counted from that Update) has passed.
	/// </summary>
	public static class EventSender
	{
		public const int DefaultMaxMessageLength = 2048;

		private static readonly object gate = new object();
		private static List<KeyValuePair<float, Action>> queued = new List<KeyValuePair<float, Action>>();
		private static readonly List<KeyValuePair<float, Action>> delayed = new List<KeyValuePair<float, Action>>();
		private static MainThreadEvents runner;

		public static void SendEvent(Action action)
		{
			if (action != null)
			{
				action();
			}
		}

		public static void SendEvent<T>(Action<T> action, T arg)
		{
			if (action != null)
			{
				action(arg);
			}
		}

		public static void SendEvent<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
		{
			if (action != null)
			{
				action(arg1, arg2);
			}
		}

		public static void SendEvent<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
		{
			if (action != null)
			{
				action(arg1, arg2, arg3);
			}
		}

		public static void SendEvent<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		{
			if (action != null)
			{
				action(arg1, arg2, arg3, arg4);
			}
		}

		/// <summary>
		/// Makes text safe to log or show: null becomes empty and longer text is cut to maxLength
		/// characters, ending in "...".
		/// </summary>
		public static string NormalizeMessage(this string message, int maxLength = DefaultMaxMessageLength)
		{
			if (message == null)
			{
				return string.Empty;
			}
			return message.Length <= maxLength ? message : message.Substring(0, Math.Max(0, maxLength - 3)) + "...";
		}

		/// <summary>
		/// Creates the runner once (it survives scene loads); call it from the main thread.
		/// </summary>
		public static void InitMainThreadEvents()
		{
			if (runner == null)
			{
				try
				{
					var go = new GameObject("MainThreadEvents");
					UnityEngine.Object.DontDestroyOnLoad(go);
					runner = go.AddComponent<MainThreadEvents>();
				}
				catch (UnityException)
				{
					// Off the main thread the runner can't be made: the next call from the main thread makes it.
				}
			}
		}

		public static void SendMainThreadEvent(Action action)
		{
			SendMainThreadEvent(0f, action);
		}

		public static void SendMainThreadEvent<T>(Action<T> action, T arg)
		{
			if (action != null)
			{
				SendMainThreadEvent(0f, () => action(arg));
			}
		}

		public static void SendMainThreadEvent(float delay, Action action)
		{
			if (action != null)
			{
				InitMainThreadEvents();
				lock (gate)
				{
					queued.Add(new KeyValuePair<float, Action>(delay, action));
				}
			}
		}

		private static void RunMainThreadEvents()
		{
			List<KeyValuePair<float, Action>> batch;
			lock (gate)
			{
				batch = queued;
				queued = new List<KeyValuePair<float, Action>>();
			}
			var now = Time.time;
			foreach (var e in batch)
			{
				if (e.Key > 0f)
				{
					delayed.Add(new KeyValuePair<float, Action>(now + e.Key, e.Value));
				}
				else
				{
					Run(e.Value);
				}
			}
			var due = delayed.FindAll(e => e.Key <= now);
			delayed.RemoveAll(e => e.Key <= now);
			due.ForEach(e => Run(e.Value));
		}

		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		private class MainThreadEvents : MonoBehaviour
		{
			private void Update()
			{
				RunMainThreadEvents();
			}
		}
	}

	/// <summary>
	/// The extension forms of EventSender.SendEvent: action.SendEvent(args).
	/// </summary>
	public static class EventSenderExtensions
	{
		public static void SendEvent(this Action action)
		{
			EventSender.SendEvent(action);
		}

		public static void SendEvent<T>(this Action<T> action, T arg)
		{
			EventSender.SendEvent(action, arg);
		}

		public static void SendEvent<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
		{
			EventSender.SendEvent(action, arg1, arg2);
		}

		public static void SendEvent<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
		{
			EventSender.SendEvent(action, arg1, arg2, arg3);
		}

		public static void SendEvent<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		{
			EventSender.SendEvent(action, arg1, arg2, arg3, arg4);
		}
	}
}
