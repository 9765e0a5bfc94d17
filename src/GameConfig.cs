using UnityEngine;

/// <summary>
/// Build-wide switches and constants. TUTORIAL_ENABLED is a field, not a constant, because the
/// debug menu toggles it at run time.
/// </summary>
public class GameConfig
{
	public static bool TUTORIAL_ENABLED = true;

	// Must stay true: with it off, the IAP page grants premium after a fake confirm, with no store
	// call at all.
	public static readonly bool IAP_ENABLED = true;

	// Shows the Facebook login, share and gift controls.
	public static readonly bool FB_ENABLED = true;

	// Quest board slots; cooldown quests fill slots too.
	public const int MAX_ACTIVE_QUESTS = 5;

	// Text and tint colours: warning for a shortfall, ok for the plain state, confirm for a valid
	// placement or a cost that is met.
	public static readonly Color COLOR_WARNING = new Color(1.0f, 0.3f, 0.25f, 1.0f);
	public static readonly Color COLOR_OK = Color.white;
	public static readonly Color COLOR_CONFIRM = new Color(0.35f, 0.85f, 0.3f, 1.0f);

	// Opacity change per second of the auto-fading HUD menus, so a full fade takes 0.25 s.
	public const float HUD_MENU_FADE_SPEED = 4.0f;

	// ---------------------------------------------------------------------------------------------
	// Load-screen progress. GameWorld completes these as it passes each load stage; the load screen
	// counts them against their total. Buildings count one BUILDING each, budgeted for
	// MAX_BUILDINGS, and the budget left over is completed when streaming ends.
	public const int LOADING_NUM_TASKS_GAMEWORLD_LOADDATA = 10;
	public const int LOADING_NUM_TASKS_GAMEWORLD_ECONOMY = 5;
	public const int LOADING_NUM_TASKS_GAMEWORLD_PEOPLE_MANAGER = 5;
	public const int LOADING_NUM_TASKS_GAMEWORLD_OBSTACLE_MANAGER = 5;
	public const int LOADING_NUM_TASKS_GAMEWORLD_BUILDING = 1;
	public const int LOADING_NUM_TASKS_GAMEWORLD_MAX_BUILDINGS = 50;
	public const int LOADING_NUM_TASKS_GAMEWORLD_WEATHER_MANAGER = 5;
	public const int LOADING_NUM_TASKS_GAMEWORLD_STATS_MANAGER = 5;
	public const int LOADING_NUM_TASKS_GAMEWORLD_SCAVENGE_MANAGER = 5;
	public const int LOADING_NUM_TASKS_GAMEWORLD_QUESTS_MANAGER = 5;
	public const int LOADING_NUM_TASKS_GAMEWORLD_POST_PROCESS = 5;

	// Building ids switched off in this build: stripped from loaded saves, hidden from the build
	// menu and from quests.
	private static readonly string[] DISABLED_BUILDINGS = new string[] { };

	public static bool IsBuildingDisabled(string id)
	{
		return System.Array.IndexOf(DISABLED_BUILDINGS, id) >= 0;
	}
}
