using System;
using System.Net;
using System.Net.Sockets;
using BelnoRix.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace BelnoRix.Tests
{
	// A game started by the host's start against the game server stand-in on a free loopback port.
	public abstract class ServerGameTest : GameTest
	{
		protected readonly int Port = FreePort();
		protected GameServer.Server Server;

		protected ServerGameTest()
		{
			Environment.SetEnvironmentVariable("BELNORIX_SERVER_URL", "http://127.0.0.1:" + Port + "/rest");
		}

		protected void StartServer()
		{
			Server = GameServer.Server.Start(Port);
		}

		protected void StartGame()
		{
			Scenes.Start();
			// The start-up gate finds the expansion files and loads the lobby.
			Assert.True(Run(() => SceneManager.GetActiveScene().name == Scenes.Main));
		}

		public override void Dispose()
		{
			base.Dispose();
			Server?.Stop();
		}

		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
