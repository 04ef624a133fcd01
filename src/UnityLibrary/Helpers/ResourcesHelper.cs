/*
 * Coalesces requests to unload unused assets: the first call sets a pending flag and hands
 * DoUnload to EventSender, and later calls are ignored until it runs.
 */
using UnityEngine;

namespace UnityLibrary.Helpers
{
	public static class ResourcesHelper
	{
		private const string ResourcesDir = "Assets/Resources/";


		static bool isUnloadingUnusedAssets = false;

		public static void UnloadUnusedAssets()
		{
			if (!isUnloadingUnusedAssets)
			{
				isUnloadingUnusedAssets = true;

				UnityLibrary.Additions.EventSender.InitMainThreadEvents();
				UnityLibrary.Additions.EventSender.SendMainThreadEvent(DoUnload);
			}
		}

		static void DoUnload()
		{
			isUnloadingUnusedAssets = false;
			Resources.UnloadUnusedAssets();
		}
	}
}
