using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityLibrary.Obb;
using Xunit;

namespace BelnoRix.Tests
{
	public class ObbGateTests : GameTest
	{
		[Fact]
		public void WithTheExpansionFilesTheMainSceneLoads()
		{
			var obb = Path.Combine(DataPath, "obb");
			Directory.CreateDirectory(obb);
			File.WriteAllText(Path.Combine(obb, "main.1." + Application.identifier + ".obb"), "main");
			File.WriteAllText(Path.Combine(obb, "patch.1." + Application.identifier + ".obb"), "patch");

			SceneManager.LoadScene("Obb");
			EngineLoop.Step(3);

			Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
			Assert.Null(Find<ObbDownloader>());
		}

		[Fact]
		public void WithoutThemTheViewShowsTheError()
		{
			SceneManager.LoadScene("Obb");
			EngineLoop.Step(3);

			var gate = Find<ObbDownloader>();
			Assert.Equal("Failed to fetch OBB. Please make sure you're connected to the internet!", gate.Error);
			Assert.Equal(gate.Error, gate.GetComponent<ObbDownloaderView>().GetComponentInChildren<UILabel>().text);
		}
	}
}
