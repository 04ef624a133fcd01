using System;
using System.IO;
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
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			Directory.Delete(DataPath, true);
		}

		protected static T Find<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}
	}
}
