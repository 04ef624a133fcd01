namespace UnityLibrary.Debugging
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using UnityLibrary.Additions;
	
	/// <exclude />
	public abstract class SceneLoaderBase : MonoBehaviour
	{
		/// <summary>
		/// Called on scene loading begin.
		/// </summary>
		public System.Action<string> SceneLoading;
		
		/// <summary>
		/// If true, you may not to specify the LoadLevel method.
		/// </summary>
		[SerializeField]
		private bool loadOnAwake = false;
		
		/// <summary>
		/// If true, you may not to specify the LoadLevel method.
		/// <para>Acitivates only if 'LoadOnAwake' option is disabled</para>
		/// </summary>
		[SerializeField]
		private bool loadOnStart = false;
		
		/// <summary>
		/// Scene name to load if 'loadOnAwake' == true.
		/// </summary>
		[SerializeField]
		private string loadOnAwakeSceneName = string.Empty;
		
		/// <summary>
		/// Default scene name to load if 'loadOnAwake' == true and failed to load defined scene.
		/// </summary>
		[SerializeField]
		protected string defaultSceneName = "Lobby";
		
		/// <summary>
		/// Intermidiate scene name to use for all scenes loading. The scene is loaded first and then loaded defined scene.
		/// <para>If not defined, each scene loads as usual.</para>
		/// </summary>
		[SerializeField]
		private string intermidiateSceneName = string.Empty;
		
		/// <summary>
		/// Unloads unused assets before instantiate new scene objects (may impact on performance).
		/// </summary>
		[SerializeField]
		protected bool unloadUnusedAssets = false;
		
		/// <summary>
		/// Gets loading progress (0-1.0f).
		/// </summary>
		protected float progress = 0f;
		
		/// <summary>
		/// Gets value indicating whether loading is active.
		/// </summary>
		protected bool loading = false;
		
		/// <summary>
		/// Saves defined scene name for later use (e.g. after loading intermidiate scene).
		/// </summary>
		protected static string sceneName = string.Empty;
		
		/// <summary>
		/// Gets value indicating whether loading is active.
		/// </summary>
		public bool IsLoading
		{
			get
			{
				return this.loading;
			}
		}
		
		/// <summary>
		/// Awake is called when the script instance is being loaded (or instantiated).
		/// </summary>
		protected virtual void Awake()
		{
			if (this.loadOnAwake)
			{
				if (!string.IsNullOrEmpty(this.loadOnAwakeSceneName))
				{
					this.LoadLevelAsync(this.loadOnAwakeSceneName);
				}
				else
				{
					Debug.LogWarning(string.Format("'{0}' SceneLoader failed to load scene on awake due to empty loadOnAwakeSceneName value", this.name));
				}
			}
		}
		
		/// <summary>
		/// Start is called just before any of the Update methods is called the first time.
		/// </summary>
		protected virtual void Start()
		{
			// Start loading reuses loadOnAwakeSceneName and runs only when Awake loading is off,
			// so one scene is never requested twice.
			if (this.loadOnStart && !this.loadOnAwake)
			{
				if (!string.IsNullOrEmpty(this.loadOnAwakeSceneName))
				{
					this.LoadLevelAsync(this.loadOnAwakeSceneName);
				}
				else
				{
					Debug.LogWarning(string.Format("'{0}' SceneLoader failed to load scene on start due to empty loadOnAwakeSceneName value", this.name), this);
				}
			}
			
			// A scene name left in the static field by an earlier loader means this instance sits
			// in the intermediate scene, so it goes on to load the real target. The field is
			// cleared before loading so the next Start does not loop back into it. A loader that has
			// just started its own load above leaves the name to the intermediate scene's loader.
			if (!this.loading && !string.IsNullOrEmpty(sceneName))
			{
				this.UnloadAssets();
				string sceneToLoad = sceneName;
				sceneName = string.Empty;
				
				this.LoadByName(sceneToLoad, true);
			}
		}
		
		/// <summary>
		/// Unloads assets if needed.
		/// </summary>
		protected virtual void UnloadAssets()
		{
		}
		
		/// <summary>
		/// Starts new scene loading.
		/// <para>If you don't set intermidiateSceneName to load (e.g. load scene first), it will just loads your scene.</para>
		/// </summary>
		/// <param name="levelName">Scene name to load.</param>
		/// <returns>Whether scene will be loaded.</returns>
		public bool LoadLevel(string levelName)
		{
			return this.LoadLevel(levelName, true);
		}
		
		/// <summary>
		/// Starts new scene loading.
		/// <para>If you don't set intermidiateSceneName to load (e.g. load scene first), it will just loads your scene.</para>
		/// </summary>
		/// <param name="levelName">Scene name to load.</param>
		/// <param name="ifCanStreamedLevelBeLoaded">If true - checks presence of explicitly 
		/// loaded scene or scene not added to the build settings (play. This is default behaviour).</param>
		/// <returns>Whether scene will be loaded.</returns>
		protected virtual bool LoadLevel(string levelName, bool ifCanStreamedLevelBeLoaded)
		{
			// The check runs first, so a missing scene returns false before any state, event or
			// Draw call changes.
			if (ifCanStreamedLevelBeLoaded && !Application.CanStreamedLevelBeLoaded(levelName))
			{
				Debug.LogWarningFormat("AssetBundleSceneLoader failed to load '{0}' scene because it has not been added to the build settings or the AssetBundle has not been loaded", levelName);
				return false;
			}

			// With no intermediate scene the static target is cleared, so a later Start does not
			// pick up an old name.
			if (string.IsNullOrEmpty(this.intermidiateSceneName))
			{
				sceneName = string.Empty;
				Debug.Log(string.Format("Loading '{0}' scene...", levelName));

				this.loading = true;
				this.Draw();

				this.OnSceneLoading(levelName);
				this.SceneLoading.SendEvent(levelName);

				// LoadScene is synchronous here, so loading is set only for the Draw calls around
				// it and is false again once it returns.
				SceneManager.LoadScene(levelName);
				
				this.loading = false;
				this.Draw();
			}
			else
			{
				// The real target is kept in the static field because this instance is destroyed
				// with the scene; the loader in the intermediate scene reads it in Start.
				sceneName = levelName;
				Debug.Log(string.Format("Loading '{0}' scene for '{1}' scene...", this.intermidiateSceneName, levelName));

				this.loading = true;
				this.Draw();

				this.OnSceneLoading(this.intermidiateSceneName);
				this.SceneLoading.SendEvent(this.intermidiateSceneName);

				SceneManager.LoadScene(this.intermidiateSceneName);

				this.loading = false;
				this.Draw();
			}

			return true;
		}
		
		/// <summary>
		/// Draws loading process.
		/// </summary>
		protected virtual void Draw()
		{
		}
		
		/// <summary>
		/// Occurs on scene loading process start.
		/// </summary>
		/// <param name="levelName">Scene name which is loads.</param>
		protected virtual void OnSceneLoading(string levelName)
		{
		}
		
		/// <summary>
		/// Starts new scene asyn loading.
		/// <para>If you don't set intermidiateSceneName to load (e.g. load scene first), it will just loads your scene.</para>
		/// </summary>
		/// <param name="levelName">Scene name to load.</param>
		/// <returns>Whether scene will be loaded.</returns>
		private bool LoadLevelAsync(string levelName)
		{
			if (string.IsNullOrEmpty(this.intermidiateSceneName))
			{
				sceneName = string.Empty;
				return this.LoadByName(levelName, true);
			}
			else
			{
				sceneName = levelName;
				return this.LoadByName(this.intermidiateSceneName, true);
			}
		}
		
		/// <summary>
		/// Begins to load specified scene by name.
		/// <para>Uses streamed loading if some levels are not streamed yet.</para>
		/// </summary>
		/// <param name="levelName">Scene name to load.</param>
		/// <param name="ifCanStreamedLevelBeLoaded">If true - checks whether the scene can be loaded.</param>
		/// <returns>Whether scene will be loaded.</returns>
		protected bool LoadByName(string levelName, bool ifCanStreamedLevelBeLoaded)
		{
			// Loading is set before the check so Draw shows progress at once; every early return
			// resets it to false.
			this.loading = true;
			
			if (ifCanStreamedLevelBeLoaded && !Application.CanStreamedLevelBeLoaded(levelName))
			{
				Debug.LogWarningFormat("AssetBundleSceneLoader failed to load '{0}' scene because it has not been added to the build settings or the AssetBundle has not been loaded", levelName);
				this.loading = false;
				return false;
			}
			
			// GetUnstreamedLevels always returns an empty list, so this branch is never taken and
			// loading always goes through Load.
			if (this.GetUnstreamedLevels(levelName).Any())
			{
				if (Application.platform == RuntimePlatform.WebGLPlayer)
				{
					// The object is activated first because coroutines cannot start on an inactive
					// GameObject.
					this.gameObject.SetActive(true);
					Debug.Log(string.Format("Loading '{0}' scene...", levelName));
					this.StartCoroutine(this.StreamedLoadingProgress(levelName));
					return true;
				}
				
				Debug.LogWarning(string.Format("'{0}' SceneLoader failed to load '{1}' scene", this.name, levelName));
				this.loading = false;
				return false;
			}
			
			this.gameObject.SetActive(true);
			this.StartCoroutine(this.Load(levelName));
			return true;
		}
		
		/// <summary>
		/// Occurs when Unity loads assets.
		/// </summary>
		protected virtual IEnumerator OnUnloadUnusedAssets()
		{
			yield return null;
		}
		
		/// <summary>
		/// Begins to load specified scene (in-game).
		/// <para>Supports 'Level loading progress' mechanism.</para>
		/// </summary>
		/// <param name="levelName">Scene name to load.</param>
		/// <returns>IEnumerator instance.</returns>
		private IEnumerator Load(string levelName)
		{
			this.loading = true;
			
			if (this.unloadUnusedAssets)
			{
				yield return this.OnUnloadUnusedAssets();
			}

			Debug.Log(string.Format("Loading '{0}' scene...", levelName));

			this.OnSceneLoading(levelName);
			this.SceneLoading.SendEvent(levelName);
			AsyncOperation ao = SceneManager.LoadSceneAsync(levelName);
			
			// A null operation means the scene could not be started; the default scene is then
			// tried once, and if it is empty nothing is loaded and loading stays true.
			if (ao == null)
			{
				if (!string.IsNullOrEmpty(this.defaultSceneName))
				{
					this.LoadByName(this.defaultSceneName, true);
				}
			}
			else
			{
				this.StartCoroutine(this.LoadingProgress(ao, 0f, DateTime.UtcNow));
			}
		}
		
		/// <summary>
		/// Gets levels which are not streamed (e.g. not a part of loaded asset bundle).
		/// </summary>
		/// <param name="levelName">Scene name to load.</param>
		/// <returns>Non-streamed levels.</returns>
		private IEnumerable<string> GetUnstreamedLevels(string levelName)
		{
			List<string> levels = new List<string>();

			return levels;
		}
		
		/// <summary>
		/// Occurs when Unity loads assets.
		/// </summary>
		protected virtual IEnumerator OnStreamedUnloadUnusedAssets()
		{
			yield return null;
		}
		
		/// <summary>
		/// Begins to load specified scene.
		/// <para>Supports 'Level loading progress' and streaming mechanisms.</para>
		/// </summary>
		/// <param name="levelName">Scene name to load.</param>
		/// <returns>IEnumerator instance.</returns>
		private IEnumerator StreamedLoadingProgress(string levelName)
		{
			this.loading = true;
			DateTime time = DateTime.UtcNow;
			
			if (this.unloadUnusedAssets)
			{
				yield return this.OnStreamedUnloadUnusedAssets();
			}
			
			IEnumerable<string> unstreamedLevels = this.GetUnstreamedLevels(levelName);
			for (int i = 0; i < unstreamedLevels.Count(); ++i)
			{
				while (Application.GetStreamProgressForLevel(unstreamedLevels.ElementAt(i)) < 1f)
				{
					// Streaming fills the first half of the bar. For example, with 2 levels, i = 1
					// and stream progress 0.5 give 1.5 / 4 = 0.375.
					this.progress = (i + Application.GetStreamProgressForLevel(levelName)) / (unstreamedLevels.Count() * 2f);
					yield return new WaitForEndOfFrame();
				}
			}
			
			Debug.Log(string.Format("Loading '{0}' scene...", levelName));

			this.OnSceneLoading(levelName);
			this.SceneLoading.SendEvent(levelName);
			AsyncOperation ao = SceneManager.LoadSceneAsync(levelName);
			
			if (ao == null)
			{
				if (!string.IsNullOrEmpty(this.defaultSceneName))
				{
					this.LoadByName(this.defaultSceneName, true);
				}
			}
			else
			{
				// Passing 0.5 makes the scene load fill the upper half of the bar, after
				// streaming.
				this.StartCoroutine(this.LoadingProgress(ao, 0.5f, time));
			}
		}

		/// <summary>
		/// Loading progress listener.
		/// </summary>
		/// <param name="async">AsyncOperation object.</param>
		/// <param name="currentProgress">Current scene progress (0-1.0f).</param>
		/// <param name="time">Scene load begin time.</param>
		/// <returns>IEnumerator instance.</returns>
		private IEnumerator LoadingProgress(AsyncOperation async, float currentProgress, DateTime time)
		{
			this.loading = true;

			while (!async.isDone)
			{
				// Progress is mapped from the start offset up to 1. For example, offset 0.5 and
				// async progress 0.4 give 0.7.
				this.progress = currentProgress + ((1f - currentProgress) * async.progress);
				yield return new WaitForEndOfFrame(); // must be 'WaitForEndOfFrame' due to slow loading after 90%
			}
			
			// The active scene is read after isDone, so the log shows the newly loaded scene.
			Debug.Log(string.Format("'{0}' scene loaded ({1:0.000} secs)", SceneManager.GetActiveScene().name, (DateTime.UtcNow - time).TotalSeconds));
			this.loading = false;
		}
	}    
}
