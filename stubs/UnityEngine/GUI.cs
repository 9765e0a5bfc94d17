// Stand-in for the Unity engine's immediate-mode GUI: styles keep their state; nothing is drawn.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum TextClipping { Overflow, Clip }

	public class GUIStyleState
	{
		public Color textColor = Color.white;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public TextClipping clipping = TextClipping.Clip;
		public int fontSize = 0;
	}

	public class GUISkin
	{
		public GUIStyle label = new GUIStyle();
	}

	public static class GUI
	{
		/// <summary>
		/// Readable anywhere here; Unity's GUI.skin may be read only inside OnGUI.
		/// </summary>
		public static GUISkin skin = new GUISkin();
		public static int depth = 0;

		public static void Label(Rect position, string text)
		{
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}
	}
}
