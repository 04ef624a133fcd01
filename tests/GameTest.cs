using System;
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
	// Each test gets a fresh engine and its own persistent data folder (PlayerPrefs, caches); the expansion (OBB) files are the shipped ones.
	public abstract class GameTest : IDisposable
	{
		// Kept: their finalizers would call back into an earlier game.
		private static readonly System.Collections.Generic.List<object> earlierDownloads = new System.Collections.Generic.List<object>();

		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "belnorix-tests", Guid.NewGuid().ToString("N"));

		protected GameTest()
		{
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
			// The device's expansion files, as an app installed from the store has them; the Facebook stand-in's own data file.
			Environment.SetEnvironmentVariable("OBB_PATH", Path.Combine(AppContext.BaseDirectory, "GooglePlayDownloader"));
			Environment.SetEnvironmentVariable("FACEBOOK_USERS_PATH", null);
			NewLaunch();
		}

		// A new launch of the app on this device: a fresh engine and fresh statics; PlayerPrefs and caches stay.
		protected static void NewLaunch()
		{
			EngineLoop.Reset();
			// One process runs many games here (Unity: one): the statics that outlive an engine start anew: the lobby's chosen game
			// and Bingo card, the tables, the constants and the image downloads of the destroyed loader.
			BelnoRix.Gui.Lobby.betType = BelnoRix.BetType.Undefined;
			Static(typeof(BelnoRix.Gui.BingoGameView), "selectedBingoCardId").SetValue(null, -1L);
			var tables = typeof(UnityLibrary.Tables.TablesManagerBase<BelnoRix.TablesManager>);
			Static(tables, "instance").SetValue(null, null);
			Static(tables, "isInitialized").SetValue(null, false);
			Static(typeof(UnityLibrary.Additions.Singletone<BelnoRix.Constants>), "instance").SetValue(null, null);
			var loader = typeof(UnityLibrary.Network.WWWLoader<Texture2D>);
			Static(loader, "httpLoader").SetValue(null, null);
			var downloader = Static(loader, "stackedDownloader");
			earlierDownloads.Add(downloader.GetValue(null));
			var create = downloader.FieldType.GetConstructors()[0];
			downloader.SetValue(null, create.Invoke(create.GetParameters().Zip(new[] { "Download", "CreateTransaction", "SetDownloadTransaction" },
				(p, method) => (object)Delegate.CreateDelegate(p.ParameterType, loader, method)).ToArray()));
			// The asset bundles' manager and its cache as a new launch finds them: only the cache's files and index are kept.
			var bundles = typeof(UnityLibrary.AssetBundles.AssetBundlesManager);
			earlierDownloads.Add(Static(bundles, "instance").GetValue(null));
			Static(bundles, "instance").SetValue(null, null);
			Static(bundles, "downloader").SetValue(null, new UnityLibrary.AssetBundles.CachedHttpDownloader<AssetBundle>());
			// The one-time hints' controller: its seen uids are read from PlayerPrefs anew, with no hint current.
			var hints = typeof(BelnoRix.Hint.HintController);
			Static(hints, "showenId").SetValue(null, null);
			Static(hints, "currentHint").SetValue(null, null);
			Static(hints, "canBeEnabled").SetValue(null, true);
			BelnoRix.Hint.HintController.WasTutorialSkiped = false;
			BelnoRix.Hint.HintController.LobbyIsActive = true;
			BelnoRix.Hint.HintController.BingoIsActive = false;
			Scenes.Register();
			// A new run of the app: no tutorial is running (a test that stopped inside one leaves it set).
			BelnoRix.Tutorial.SimpleTutorialController.isStarted = false;
		}

		private static FieldInfo Static(Type type, string name)
		{
			return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			Directory.Delete(DataPath, true);
		}

		// Steps frames until the condition holds, giving the network a moment between frames; false after the time limit.
		protected static bool Run(Func<bool> until, double seconds = 30)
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

		// A press on a scroll bar's background at that share of its length from the left, as a touch there.
		protected static bool PressBar(GameObject bar, float along)
		{
			var background = Child(bar.transform, "background");
			var corners = background.GetComponent<UIWidget>().worldCorners;
			return UICamera.Press(background, Vector3.Lerp(corners[0], corners[2], along));
		}

		protected static T Find<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}
	}
}
