using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GameTests
{
	/// <summary>
	/// Starts the game as the host does (a GameObject with Game, frames stepped) in a persistent
	/// data folder of its own, and keeps the errors and exceptions the game logs.
	/// </summary>
	public static class GameRunner
	{
		public static readonly List<string> Errors = new List<string>();

		static GameRunner()
		{
			// The cloud database's host is pointed at a closed port on this machine, so its download
			// fails at once, as it does with no network.
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:9");
			Application.logMessageReceived += (message, stack, type) =>
			{
				if (type == LogType.Exception)
				{
					Errors.Add(message);
				}
			};
		}

		public static string NewDataFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
			return folder;
		}

		/// <summary>
		/// Starts the game afresh in the current data folder and steps until the world has loaded.
		/// </summary>
		public static void Start()
		{
			Frame.Reset();
			Errors.Clear();
			new GameObject("Game").AddComponent<Game>();
			Assert(StepUntil(() => GameWorld.GetInstance() != null && GameWorld.GetInstance().IsFullyLoaded() && MenuRoot.Instance().GetCurrentMenuName() == "HUD", 900), "the world did not load");
		}

		/// <summary>
		/// Starts the game in a new data folder unless a started world is still up.
		/// </summary>
		public static void EnsureStarted()
		{
			if (GameWorld.GetInstance() == null || !GameWorld.GetInstance().IsFullyLoaded())
			{
				NewDataFolder();
				Start();
			}
		}

		/// <summary>
		/// Steps frames until the condition holds; the short sleeps give the background download at
		/// the start the real time it needs to fail.
		/// </summary>
		public static bool StepUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
				{
					return true;
				}
				Frame.Step(1f / 30f);
				if (GameWorld.GetInstance() == null)
				{
					System.Threading.Thread.Sleep(5);
				}
			}
			return condition();
		}

		public static void Step(int frames)
		{
			StepUntil(() => false, frames);
		}

		/// <summary>
		/// A tap at a point in screen pixels, (0,0) bottom left: pressed for a frame, released the next.
		/// </summary>
		public static void Tap(float x, float y)
		{
			Input.SetMouse(new Vector3(x, y, 0f), true);
			Frame.Step(1f / 30f);
			Input.SetMouse(new Vector3(x, y, 0f), false);
			Frame.Step(1f / 30f);
		}

		static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				throw new Exception(message + "; logged: " + string.Join(" | ", Errors));
			}
		}
	}
}
