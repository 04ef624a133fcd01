// Support for the plug-in stand-ins (BestHTTP, Facebook, OpenIAB, NotificationClient): their callbacks run on the game's frame loop, as the plug-ins' do.
using System;
using System.Collections.Concurrent;
using UnityEngine;

internal static class PluginFrameQueue
{
	private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

	static PluginFrameQueue()
	{
		EngineLoop.FrameStarted += Drain;
	}

	/// <summary>
	/// From any thread: the action runs at the start of the next frame, on the frame-loop thread.
	/// </summary>
	public static void Post(Action action)
	{
		queue.Enqueue(action);
	}

	private static void Drain()
	{
		// Only what was queued before this frame runs now; what the callbacks queue waits for the next one.
		for (var count = queue.Count; count > 0 && queue.TryDequeue(out var action); count--)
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
	}
}
