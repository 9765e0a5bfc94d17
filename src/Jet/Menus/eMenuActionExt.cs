namespace Jet.Menus
{
	/// <summary>
	/// Menu event ids of the daily rewards and exchange popups. The two Null values are 0, the "no
	/// event" value of MenuVars.MenuEvent; the others are the popups' option actions (10000 and up).
	/// </summary>
	public enum eMenuActionExt
	{
		eDRNull = 0,
		eEXPopupNull = 0,

		eDRExit = 10000,
		eHitClaimButton = 10001,
		eAdvertPopUp = 10002,
		eAdvertShow = 10003,
	}
}
