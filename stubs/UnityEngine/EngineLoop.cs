// Stand-in for the Unity player's frame loop (engine internals, headless): the host and the tests step it.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Each Step runs FixedUpdate exactly once per frame, unlike Unity, where fixed updates run
	/// zero or more times a frame on their own timestep.
	/// </summary>
	public static class EngineLoop
	{
		public const float FrameTime = 1f / 30f;
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static event Action FrameStarted;
		internal static int mainThread = Thread.CurrentThread.ManagedThreadId;

		public static bool QuitRequested { get; internal set; }
		public static int Frame { get; private set; }

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		public static void Reset()
		{
			mainThread = Thread.CurrentThread.ManagedThreadId;
			Lifecycle.DestroyAll();
			strange.extensions.context.impl.Context.ResetAll();
			SceneManager.Reset();
			Resources.Reset();
			Frame = 0;
			Time.Reset();
			QuitRequested = false;
			Application.ResetEvents();
			PlayerPrefs.Reload();
			P31Temp.Tbay.Common.NotificationClient.Reset();
		}

		public static void Step(int frames = 1)
		{
			mainThread = Thread.CurrentThread.ManagedThreadId;
			for (int i = 0; i < frames; i++)
			{
				Frame++;
				Time.Advance(Frame);
				FrameStarted?.Invoke();
				Lifecycle.RunStarts();
				Coroutines.Run(Phase.Fixed);
				Lifecycle.RunUpdates("FixedUpdate");
				Physics.RunTriggers();
				Lifecycle.RunUpdates("Update");
				Coroutines.Run(Phase.Update);
				Lifecycle.RunUpdates("LateUpdate");
				// Each camera renders (nothing is drawn), then its scripts get OnPostRender.
				foreach (var camera in Camera.allCameras)
					camera.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
				Coroutines.Run(Phase.EndOfFrame);
				Lifecycle.RunDestroys();
				SceneManager.RunPendingLoad();
			}
		}
	}
}
