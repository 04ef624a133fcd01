// Stand-in for UnityEngine.SceneManagement (engine API, headless): scenes are the build actions registered with EngineLoop.
using System;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Only one load can wait at a time here. A second LoadScene or LoadSceneAsync before the frame
	/// loop runs the first replaces it, and the first operation never finishes, whereas Unity
	/// queues both loads.
	/// </summary>
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		internal string sceneName;

		public string name { get { return sceneName; } }
	}

	public static class SceneManager
	{
		static string active;
		static string pendingName;
		static LoadSceneMode pendingMode;
		static AsyncOperation pendingOp;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;


		public static Scene GetActiveScene()
		{
			return new Scene { sceneName = active };
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			LoadSceneAsync(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			if (sceneName == null || !EngineLoop.scenes.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			pendingName = sceneName;
			pendingMode = mode;
			pendingOp = new AsyncOperation { progress = 0.9f };
			return pendingOp;
		}

		internal static void RunPendingLoad()
		{
			if (pendingName == null || !pendingOp.allowSceneActivation)
				return;
			string name = pendingName;
			var mode = pendingMode;
			var op = pendingOp;
			pendingName = null;
			if (mode == LoadSceneMode.Single)
			{
				Lifecycle.DestroyScene();
				active = name;
				Time.LevelLoaded();
			}
			try
			{
				EngineLoop.scenes[name]();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			op.Finish();
			sceneLoaded?.Invoke(new Scene { sceneName = name }, mode);
		}

		internal static void Reset()
		{
			active = pendingName = null;
			sceneLoaded = null;
		}
	}
}
