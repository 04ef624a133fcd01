/*
 * Releases data and memory around scene changes. Tables and asset bundles are freed at once. Two
 * coroutines wait for Resources.UnloadUnusedAssets to finish, and the fuller one also destroys the
 * lobby and client context objects and forces a logged garbage collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using UnityLibrary;
using UnityLibrary.AssetBundles;
using UnityLibrary.Debugging;
using UnityLibrary.Debuging;
using UnityLibrary.Tables;

using Facebook.Unity;

namespace BelnoRix
{
	public abstract class SceneLoader : UnityLibrary.Debugging.SceneLoaderBase
	{
		/// <summary>
		/// Tables and bundles are always released; the asset unload starts here only when
		/// unloadUnusedAssets is set, and it is not awaited.
		/// </summary>
		protected override void UnloadAssets()
		{
			TablesManager.Instance.Free();
			AssetBundlesManager.Instance.UnloadAll();

			if (unloadUnusedAssets)
			{
				Resources.UnloadUnusedAssets();
			}
		}

		protected override IEnumerator OnUnloadUnusedAssets()
		{
			DateTime startTime = DateTime.UtcNow;

			Debug.Log("Unused assets unloading...");

			yield return new WaitForEndOfFrame();

			AsyncOperation unloadAssetsOp = Resources.UnloadUnusedAssets();

			while (!unloadAssetsOp.isDone)
			{
				yield return new WaitForEndOfFrame();
			}

			// Each context object is destroyed after the unload finishes, and only if one exists.
			var context = FindObjectOfType<LobbyContextView>();

			if (context != null)
			{
				Destroy(context.gameObject);
			}

			context = null;

			var context3d = FindObjectOfType<ClientContextView>();

			if (context3d != null)
			{
				Destroy(context3d.gameObject);
			}

			context3d = null;

			// Managed heap size around a forced collection; the log shows the seconds taken and
			// both byte counts.
			long memoryBeforeUnload = GC.GetTotalMemory(false);
			GC.Collect();
			long memoryAfterUnload = GC.GetTotalMemory(false);

			Debug.LogFormat("Unused assets unloaded ({0:0.000} secs): {1}/{2}",
				(DateTime.UtcNow - startTime).TotalSeconds,
				memoryBeforeUnload,
				memoryAfterUnload);
		}

		protected override IEnumerator OnStreamedUnloadUnusedAssets()
		{
			yield return null;

			DateTime startTime = DateTime.UtcNow;

			Debug.Log("Unused assets unloading...");


			AsyncOperation unloadAssetsOp = Resources.UnloadUnusedAssets();

			while (!unloadAssetsOp.isDone)
			{
				yield return new WaitForEndOfFrame();
			}

			Debug.LogFormat("Unused assets unloaded ({0:0.000} secs)",
				(DateTime.UtcNow - startTime).TotalSeconds);
		}
	}
}
