// Stand-in for UnityEngine's AssetBundle, AssetBundleCreateRequest and Caching (engine API, headless): bundles are blank.
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		/// <summary>
		/// Ignores the bytes and always returns a bundle with no assets, where Unity returns null
		/// for data that is not a valid bundle.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			return new AssetBundle { name = "memory" };
		}

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			return new AssetBundleCreateRequest(LoadFromMemory(binary));
		}

		public static AssetBundle LoadFromFile(string path)
		{
			return new AssetBundle { name = path };
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			return new AssetBundleCreateRequest(LoadFromFile(path));
		}

		/// <summary>
		/// Always null in this stub, where Unity returns the named asset from the bundle.
		/// </summary>
		public Object LoadAsset(string name)
		{
			return null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return null;
		}


		public string[] GetAllAssetNames()
		{
			return new string[0];
		}


		public void Unload(bool unloadAllLoadedObjects)
		{
			destroyed = true;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundleCreateRequest(AssetBundle bundle)
		{
			assetBundle = bundle;
			// As the engine's, the load completes on a later frame, never inside the call that asked for it.
			Action finish = null;
			finish = () =>
			{
				EngineLoop.FrameStarted -= finish;
				Finish();
			};
			EngineLoop.FrameStarted += finish;
		}

		public AssetBundle assetBundle { get; private set; }
	}

	public static class Caching
	{
		public static bool compressionEnabled { get; set; } = true;
		public static bool enabled { get; set; } = true;
		public static bool ready { get { return true; } }
		public static int expirationDelay { get; set; } = 150 * 24 * 3600;
		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
		public static long spaceFree { get { return maximumAvailableDiskSpace; } }
		public static long spaceOccupied { get { return 0; } }

		public static bool CleanCache()
		{
			return true;
		}

		public static bool IsVersionCached(string url, int version)
		{
			return false;
		}

		public static bool MarkAsUsed(string url, int version)
		{
			return false;
		}
	}
}
