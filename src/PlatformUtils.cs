using UnityEngine;

/// <summary>
/// Loads assets from the Resources folder and reads the clock used for debug timings.
/// </summary>
public class PlatformUtils
{
	public static Object LoadResource(string path, System.Type type)
	{
		return Resources.Load(path, type);
	}

	public static Texture2D LoadTexture(string path, bool stripExtension)
	{
		int extension = path.LastIndexOf('.');
		if (stripExtension && extension > path.LastIndexOf('/'))
		{
			path = path.Substring(0, extension);
		}
		return Resources.Load(path, typeof(Texture2D)) as Texture2D;
	}

	/// <summary>
	/// Seconds since the program started.
	/// </summary>
	public static double GetDebugTime()
	{
		return System.Diagnostics.Stopwatch.GetTimestamp() / (double)System.Diagnostics.Stopwatch.Frequency;
	}
}
