using System;
using System.Collections.Generic;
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

		// The game's plain statics (values, strings, nulls) as a new process starts them; each test gets them back.
		private static readonly KeyValuePair<FieldInfo, object>[] initialStatics = typeof(BelnoRix.Gui.Lobby).Assembly.GetTypes()
			.Where(t => !t.ContainsGenericParameters)
			.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Where(f => !f.IsLiteral && !f.IsInitOnly)
			.Select(f => new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)))
			.Where(p => p.Value == null || p.Value is string || p.Value.GetType().IsValueType).ToArray();

		protected GameTest()
		{
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
			EngineLoop.Reset();
			// A launch of the game a test: its statics start afresh, and the web loader the last one made is gone with its engine.
			foreach (var field in initialStatics)
			{
				field.Key.SetValue(null, field.Value);
			}
			typeof(UnityLibrary.Network.WWWLoader<Texture2D>).GetField("httpLoader", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Scenes.Register();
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
