using UnityEngine;


/// <summary>
/// Static switches read by gameplay code; defaults give normal play. Flipping any of them changes
/// rules for every player session, so only test builds should set them.
/// </summary>
public class GameCheats {
	public static bool OBEY_SOFT_CAP = true;				// false to allow incompleted quests to be started
	public static bool BYPASS_BUILD_TIMES = false;			// true to fast-track build time
	public static bool BUILD_MENU_IS_FREE = false;			// true to make resources=0 when building from build menu
	public static bool SKIP_HARVEST_TIME = false;			// true to skip resource gathering time in HUD
	public static bool SKIP_CRAFTING_TIME = false;			// true to skip crafting time in WORK
	public static bool CRAFTING_IS_FREE = false;			// true to remove resource cost for crafting in WORK
	public static bool IGNORE_STORE_LIMIT = false;			// true to disable store item limit

	/// <summary>
	/// Editing permissions: true lifts the matching restriction on moving, selecting, removing,
	/// building or placing objects.
	/// </summary>
	public static bool CAN_MOVE_ANYTHING = false;
	public static bool CAN_SELECT_ANYTHING = false;
	public static bool CAN_REMOVE_ANYTHING = false;
	public static bool CAN_BUILD_ANYTHING = false;
	public static bool CAN_BUILD_ANYWHERE = false;
	public static bool LAYOUT_SCAVEGABLES = false;			// PLAY mode - true to allow scavengable layout
	
	/// <summary>
	/// Soak test runs the game unattended for long sessions; leave false for normal play.
	/// </summary>
	public static bool SOAK_TEST = false;					// true for soak test; else false for normal play
	public static bool SHOW_ALL_QUESTS_AT_BOARD = false;	// true to show all quests at board	
}
