using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Linq;
using System.Reflection;
using BelnoRix.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelnoRix.Tests
{
	// Each test gets a fresh engine and its own persistent data folder (PlayerPrefs, caches, OBB files).
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "belnorix-tests", Guid.NewGuid().ToString("N"));

		protected GameTest()
		{
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
			EngineLoop.Reset();
			FreshStatics();
			Scenes.Register();
		}

		// As in a new process: the game's constants, tables and image downloads start afresh, not with the last test's.
		private static void FreshStatics()
		{
			var statics = BindingFlags.NonPublic | BindingFlags.Static;
			typeof(UnityLibrary.Additions.Singletone<Constants>).GetField("instance", statics).SetValue(null, null);
			typeof(UnityLibrary.Tables.TablesManagerBase<TablesManager>).GetField("instance", statics).SetValue(null, null);
			typeof(UnityLibrary.Tables.TablesManagerBase<TablesManager>).GetField("isInitialized", statics).SetValue(null, false);
			var images = typeof(UnityLibrary.Network.WWWLoader<Texture2D>);
			images.GetField("httpLoader", statics).SetValue(null, null);
			// The last engine's downloads never finish: they leave the running and waiting lists (their transactions
			// stay referenced, so no finalizer runs their callbacks).
			var downloads = images.GetField("stackedDownloader", statics).GetValue(null);
			foreach (var list in new[] { "stack", "queue", "loadDataList" })
			{
				var value = downloads.GetType().GetField(list, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(downloads);
				(value as IList)?.Clear();
				(value as IDictionary)?.Clear();
			}
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			Directory.Delete(DataPath, true);
		}

		// Steps frames until the condition holds, giving the network a moment between frames; false after the time limit.
		protected static bool Run(Func<bool> until, double seconds = 10)
		{
			var clock = Stopwatch.StartNew();
			while (!until())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
				{
					return false;
				}
				EngineLoop.Step();
				Thread.Sleep(1);
			}
			return true;
		}

		// The label of that name under the object (a serialized field's object is named after the field).
		protected static UILabel Label(Component root, string name)
		{
			return root.GetComponentsInChildren<UILabel>(true).FirstOrDefault(l => l.name == name);
		}

		protected static GameObject Child(Component root, string name)
		{
			foreach (Transform child in root.transform)
			{
				var found = child.name == name ? child.gameObject : Child(child, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		protected static T Find<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}
	}
}
