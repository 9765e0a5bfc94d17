/*
 * Holds the data for one context-menu button: an identifier, an icon sprite name, a title and
 * flags for damaged buildings, greying out and auto-opening when it is the only choice. The nested
 * Icon class gathers sprite names as static strings that callers pass as the icon argument.
 */
using UnityEngine;

public class ContextButton
{
	public static class Icon
	{
		public static string Info       = "HUDIconContext_Info_White";
		public static string Upgrade    = "HUDIconContext_Upgrade_White";
		public static string People     = "ResourceIcon_People";
		public static string Axe        = "ResourceIcon_Axe";
		public static string Craft      = "HUDIcon_Craft";
		public static string Cross      = "Close";
		public static string Scavenge   = "ResourceIcon_Scavenge";
		public static string Quests     = "Quests";
		public static string SpeedUp    = "HUDIconContext_SpeedUp_White";
		public static string Sell       = "ResourceIcon_Coins";
		public static string Casino     = "CasinoIcon";
	}

	public string m_ID                          = string.Empty;
	public string m_Icon                        = string.Empty;
	public string m_Title                       = string.Empty;
	public bool   m_CanPerformOnDamagedBuilding = false;
	public bool   m_ForceShowGreyedOut          = false;
	public bool   m_AutoOpenIfOnlyOption        = false;
	
	/// <summary>
	/// The title is not set here and stays empty. The constructor's default of true for
	/// allowOnDamagedBuilding overrides the field's initial false, so the button is allowed on
	/// damaged buildings unless the caller passes false.
	/// </summary>
	public ContextButton(string ID, string icon, bool allowOnDamagedBuilding = true, bool greyOut = false, bool autoOpen = false)
	{
		m_AutoOpenIfOnlyOption = autoOpen;
		m_ID = ID;
		m_Icon = icon;
		m_CanPerformOnDamagedBuilding = allowOnDamagedBuilding;
		m_ForceShowGreyedOut = greyOut;
	}
}
