namespace Jet.Menus
{
	/// <summary>
	/// How a page is being left or what a menu event means in general. eAction_None (0) is also the
	/// "no event" value of MenuVars.MenuEvent.
	/// </summary>
	public enum eMenuAction
	{
		eAction_None = 0,
		eAction_Select,
		eAction_Back,
	}
}
