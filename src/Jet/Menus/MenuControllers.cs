using UnityEngine;

namespace Jet.Menus
{
	/// <summary>
	/// The menus' view of the touch screen: one TouchData per finger, polled once a frame (by
	/// Menus.Process) from Input's touches, with the left mouse button standing in for finger 0 when
	/// no finger touches. Positions are screen pixels, (0,0) bottom left.
	/// </summary>
	public static class MenuControllers
	{
		private const int c_MaxTouches = 4;

		private static TouchData[] s_TouchData = NewTouchData();

		private static TouchData[] NewTouchData()
		{
			TouchData[] data = new TouchData[c_MaxTouches];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = new TouchData();
			}
			return data;
		}

		public static void UpdateInput()
		{
			InputUtils.PollTouchData(s_TouchData);

			if (Input.touchCount > 0 || IsMenuInputBlocked())
			{
				return;
			}

			// Mouse as finger 0: down on the frame the button goes down, released on the frame it
			// comes up, with the position followed while held and on release.
			TouchData touch = s_TouchData[0];
			if (Input.GetMouseButtonDown(0))
			{
				touch.touchDown = true;
				touch.touchThisFrame = true;
			}
			else if (Input.GetMouseButtonUp(0) && touch.touchDown)
			{
				touch.touchDown = false;
				touch.releaseThisFrame = true;
			}

			if (touch.touchDown || touch.releaseThisFrame)
			{
				touch.position = Input.mousePosition;
			}
		}

		public static TouchData GetTouchData(int index = 0)
		{
			return s_TouchData[index];
		}

		public static void ResetTouchData()
		{
			s_TouchData = NewTouchData();
		}

		/// <summary>
		/// Menu buttons ignore touches while the debug menu is open or holds the input.
		/// </summary>
		public static bool IsMenuInputBlocked()
		{
			return Singleton<DebugMenu>.IsInstanced() && (Singleton<DebugMenu>.Instance().IsOpen() || Singleton<DebugMenu>.Instance().ShouldBlockInput());
		}
	}
}
