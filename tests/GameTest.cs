using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Linq;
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
			Scenes.Register();
			// A new run of the app: no tutorial is running (a test that stopped inside one leaves it set).
			BelnoRix.Tutorial.SimpleTutorialController.isStarted = false;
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
