/*
 * Runs the build's start-up from its first scene against the game server and checks both outcomes
 * of the expansion-file check: passing on to the lobby, or staying on the gate with its error
 * shown.
 */
using System;
using System.IO;
using BelnoRix.Gui;
using BelnoRix.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityLibrary.Obb;
using Xunit;

namespace BelnoRix.Tests
{
	// The start-up gate, the build's first scene: it checks the device's expansion (OBB) files, then loads the lobby.
	public class ObbGateTests : ServerGameTest
	{
		[Fact]
		public void WithTheExpansionFilesTheStartPassesTheGateToTheLoggedInLobby()
		{
			StartServer();
			Scenes.Start();
			EngineLoop.Step();
			// After one step the gate scene is still active and its downloader is present.
			Assert.Equal("Obb", SceneManager.GetActiveScene().name);
			Assert.NotNull(Find<ObbDownloader>());

			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Lobby" && Label(Find<TopBarView>(), "coinsLabel").text == "10000"));
			// Once the lobby is up, the downloader object is gone.
			Assert.Null(Find<ObbDownloader>());
		}

		[Fact]
		public void WithoutThemTheGateShowsItsErrorAndStays()
		{
			// An empty folder set as OBB_PATH leaves the gate no expansion files to find.
			var empty = Path.Combine(DataPath, "obb");
			Directory.CreateDirectory(empty);
			Environment.SetEnvironmentVariable("OBB_PATH", empty);
			StartServer();
			Scenes.Start();
			// Thirty steps give the gate time to fail; the scene must still be the gate's.
			EngineLoop.Step(30);

			var gate = Find<ObbDownloader>();
			Assert.Equal("Obb", SceneManager.GetActiveScene().name);
			Assert.Equal("Failed to fetch OBB. Please make sure you're connected to the internet!", gate.Error);
			var label = gate.GetComponent<ObbDownloaderView>().GetComponentInChildren<UILabel>();
			// The view's label shows the same text as the gate's Error.
			Assert.Equal(gate.Error, label.text);
			Assert.True(label.gameObject.activeInHierarchy);
			Assert.Null(Find<Lobby>());
		}
	}
}
