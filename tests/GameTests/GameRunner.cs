using System;
using System.Collections.Generic;
using System.IO;
using Jet.Menus;
using Jet.SVG;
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
			// As the host does: the game runs as on an Android phone.
			Application.platform = RuntimePlatform.Android;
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
			// The world a test leaves is unloaded as the game unloads one, so the process-wide
			// managers start the next world clean.
			if (GameWorld.GetInstance() != null && GameWorld.GetInstance().IsFullyLoaded())
			{
				GameWorld.GetInstance().UnloadWorld();
			}
			// Unloading leaves each building id at a count of 0, which still meets a camp fire cap of
			// 0; the tech tree starts empty, as in a new process.
			typeof(TechTree).GetField("s_Instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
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

		/// <summary>
		/// Steps until the named page is the current one and no page change is under way.
		/// </summary>
		public static bool StepUntilPage(string name, int maxFrames)
		{
			return StepUntil(() => MenuRoot.Instance().GetCurrentMenuName() == name && !MenuRoot.Instance().IsChangingMenu(), maxFrames);
		}

		public static void Step(int frames)
		{
			StepUntil(() => false, frames);
		}

		/// <summary>
		/// Starts a new camp with the tutorial skipped (the debug menu's item), so the HUD and the
		/// world take taps.
		/// </summary>
		public static void StartPastTutorial()
		{
			NewDataFolder();
			Start();
			QuestManager.Instance().SkipTutorial();
			Step(30);
		}

		/// <summary>
		/// A tap at a point in screen pixels, (0,0) bottom left: a touch that begins in one frame and
		/// ends in the next, as on a device.
		/// </summary>
		public static void Tap(float x, float y)
		{
			Drag(new Vector2(x, y), new Vector2(x, y), 0);
		}

		/// <summary>
		/// A finger put down at one point, moved to the other over the given frames, then lifted.
		/// </summary>
		public static void Drag(Vector2 from, Vector2 to, int frames)
		{
			Touch(from, TouchPhase.Began);
			for (int i = 1; i <= frames; i++)
			{
				Touch(Vector2.Lerp(from, to, i / (float)frames), TouchPhase.Moved);
			}
			Touch(to, TouchPhase.Ended);
		}

		static void Touch(Vector2 position, TouchPhase phase)
		{
			Input.SetTouches(new Touch(0, position, phase));
			Frame.Step(1f / 30f);
		}

		/// <summary>
		/// Where a point of the world shows on the screen, in pixels.
		/// </summary>
		public static Vector2 ScreenOf(Vector3 world)
		{
			return Camera.main.WorldToScreenPoint(world);
		}

		/// <summary>
		/// The centre of a view's element on the screen, in pixels.
		/// </summary>
		public static Vector2 ScreenOf(MenuLayer layer, SVGEntity entity)
		{
			entity.GetBounds(out Vector2 tl, out Vector2 br);
			Vector3 screen = layer.SVGSpaceToScreenSpace((tl + br) * 0.5f);
			return new Vector2(screen.x * Screen.width, screen.y * Screen.height);
		}

		/// <summary>
		/// Taps the centre of the named element of a layer's view.
		/// </summary>
		public static void TapOn(string layerName, string entityName)
		{
			MenuLayer layer = MenuRoot.Instance().GetMenuLayer(layerName);
			Vector2 point = ScreenOf(layer, layer.GetSVGResource().Find(entityName));
			Tap(point.x, point.y);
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
