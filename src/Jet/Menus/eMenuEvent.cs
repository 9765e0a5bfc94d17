namespace Jet.Menus
{
	/// <summary>
	/// The "no event" value of MenuVars.MenuEvent, as the popup templates compare it.
	/// </summary>
	public enum eMenuEvent
	{
		eEvent_None = 0,
	}
}
