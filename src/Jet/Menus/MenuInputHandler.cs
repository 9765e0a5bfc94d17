namespace Jet.Menus
{
	/// <summary>
	/// Holder of the generic menu event values that the HUD side menus compare MenuVars.MenuEvent
	/// with.
	/// </summary>
	public class MenuInputHandler
	{
		public enum eMenuEvents
		{
			eNothing = 0,
		}
	}
}
