// The start: what Unity does at launch, headless. Registers the scenes the game loads by name,
// loads the first one and steps frames until the game quits or the frame limit (--frames N) is reached.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BelnoRix.Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int maxFrames = -1;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--frames")
				{
					maxFrames = int.Parse(args[i + 1]);
				}
			}
			Scenes.Start();
			// Frames are paced to real time, as the player would run them.
			var clock = Stopwatch.StartNew();
			while (!EngineLoop.QuitRequested && (maxFrames < 0 || EngineLoop.Frame < maxFrames))
			{
				EngineLoop.Step();
				var wait = (int)(EngineLoop.Frame * EngineLoop.FrameTime * 1000 - clock.ElapsedMilliseconds);
				if (wait > 0)
				{
					Thread.Sleep(wait);
				}
			}
			Console.WriteLine("Stopped at frame {0}", EngineLoop.Frame);
			return 0;
		}
	}
}
