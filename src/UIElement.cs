/// <summary>
/// Parts of the UI that the tutorial reveals one by one. QuestManager keeps one visibility flag per
/// value, indexed by the value, and saves the indices of the visible ones; so values must keep
/// their order, new ones go before Num.
/// </summary>
public enum UIElement
{
	eHUD_Coins,
	eHUD_Premium,
	eHUD_XP,
	eHUD_People,
	eHUD_Settings,
	eHUD_Inbox,
	eHUD_Achievements,
	eHUD_QuestBoard,
	eHUD_Notifications,
	eHUD_Alert,
	eHUD_SeasonPips,
	eHUDCampFire_Notification,
	eBuild_OpenClose,
	eContext_Harvest,
	eContext_Remove,
	eContext_SpeedUp,
	eContext_CampFireInfo,
	eAction_HarvestEntryPoint,
	eIndicators_CharacterMessages,
	eMenu_StoreHouse,
	eMenu_ToolShed,
	eSalmonicles,

	Num
}
