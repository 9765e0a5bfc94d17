namespace Jet.Menus
{
	/// <summary>
	/// Named menu event ids, compared with and assigned to the int MenuVars.MenuEvent directly (so
	/// they are int constants, not an enum). The camp name popup's options send 10000 to 10002.
	/// </summary>
	public static class MenuEvents
	{
		public const int eEvent_None = 0;

		public const int eEvent_CampNamePopupClose = 10000;
		public const int eEvent_CampNamePopupConfirm = 10001;
		public const int eEvent_CampNamePopupOpenKeyboard = 10002;
	}
}
