// The host: does Unity's part and no more. It runs the game as on an Android phone, sets the
// screen, creates the object that holds the game's start (Game), steps frames at 30 a second and
// applies the input read from standard input (or the file named as the first argument), one
// command a line, between frames:
//   frames N | tap X Y | drag X1 Y1 X2 Y2 N | hold X Y N | twist X Y DEGREES N | key NAME | text STRING | quit
// (twist: two fingers 100 pixels either side of X Y turn by DEGREES over N frames, as a rotate gesture)
// Screen pixels, (0,0) bottom left. At the end of the input, or on quit, the application quits.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	const float c_FrameTime = 1f / 30f;
	static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
	static long s_Frames = 0;
	// The finger: the game reads touches, as on a device. Each frame gets its touch from this state.
	static bool s_FingerDown = false, s_FingerWasDown = false;
	static Vector2 s_FingerPos, s_FingerLastPos;

	// Frames keep to real time, as on a device, so downloads and other outside work get the time
	// they would have.
	static void Step(int frames = 1)
	{
		for (int i = 0; i < frames; i++)
		{
			if (s_FingerDown || s_FingerWasDown)
			{
				TouchPhase phase = !s_FingerWasDown ? TouchPhase.Began : !s_FingerDown ? TouchPhase.Ended : !s_FingerPos.Equals(s_FingerLastPos) ? TouchPhase.Moved : TouchPhase.Stationary;
				Input.SetTouches(new Touch(0, s_FingerPos, phase, s_FingerPos - s_FingerLastPos));
				s_FingerWasDown = s_FingerDown;
				s_FingerLastPos = s_FingerPos;
			}
			Frame.Step(c_FrameTime);
			int ahead = (int)(++s_Frames * c_FrameTime * 1000 - s_Clock.ElapsedMilliseconds);
			if (ahead > 0)
			{
				System.Threading.Thread.Sleep(ahead);
			}
		}
	}

	static void Press(float x, float y, bool down)
	{
		s_FingerDown = down;
		s_FingerPos = new Vector2(x, y);
	}

	public static int Main(string[] args)
	{
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		// The device the game is made for: an Android phone, so the store, cross-promotion and
		// achievement paths are those of Google Play.
		Application.platform = RuntimePlatform.Android;
		Screen.SetResolution(1024, 768, false);
		new GameObject("Game").AddComponent<Game>();

		string line;
		while ((line = input.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				continue;
			}
			float[] n = Array.ConvertAll(words, w => float.TryParse(w, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : 0f);
			switch (words[0])
			{
				case "frames":
					Step((int)n[1]);
					break;
				case "tap":
					Press(n[1], n[2], true);
					Step();
					Press(n[1], n[2], false);
					Step();
					break;
				case "hold":
					Press(n[1], n[2], true);
					Step(Math.Max(1, (int)n[3]));
					Press(n[1], n[2], false);
					Step();
					break;
				case "drag":
					int steps = Math.Max(1, (int)n[5]);
					for (int i = 0; i <= steps; i++)
					{
						Press(Mathf.Lerp(n[1], n[3], i / (float)steps), Mathf.Lerp(n[2], n[4], i / (float)steps), true);
						Step();
					}
					Press(n[3], n[4], false);
					Step();
					break;
				case "twist":
					int turns = Math.Max(1, (int)n[4]);
					for (int i = 0; i <= turns + 1; i++)
					{
						float angle = n[3] * Mathf.Deg2Rad * Math.Min(i, turns) / turns;
						Vector2 arm = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 100f;
						TouchPhase phase = i == 0 ? TouchPhase.Began : i > turns ? TouchPhase.Ended : TouchPhase.Moved;
						Input.SetTouches(new Touch(0, new Vector2(n[1], n[2]) + arm, phase), new Touch(1, new Vector2(n[1], n[2]) - arm, phase));
						Step();
					}
					break;
				case "key":
					Input.PressKey(words[1]);
					Step(2);
					break;
				case "text":
					TouchScreenKeyboard.SetHostText(line.Trim().Substring(4).Trim());
					Step();
					break;
				case "quit":
					Application.Quit();
					return 0;
				default:
					Console.Error.WriteLine("Host: unknown command: " + line);
					break;
			}
		}
		Application.Quit();
		return 0;
	}
}
