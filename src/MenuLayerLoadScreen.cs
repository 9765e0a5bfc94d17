using UnityEngine;
using Jet.Menus;
using Jet.SVG;

/// <summary>
/// The load screen, shown by MenuRoot over everything. It fades in whenever the scene has loading
/// to do (and when TextureLoadTransition asks for it), and fades out once the loading is done and
/// it has been fully visible. GameWorld waits for IsFullyVisible before it unloads or loads
/// anything, and reports each loading stage through CompleteTasks, which fills the progress bar.
/// Nothing takes input while it is not fully hidden.
/// </summary>
public class MenuLayerLoadScreen : MenuLayer
{
	/// <summary>
	/// Opacity per second: a fade takes a quarter of a second.
	/// </summary>
	private const float c_FadeSpeed = 4f;

	private static MenuLayerLoadScreen s_Instance = null;

	private bool m_Showing = false;
	private float m_Opacity = 0f;

	private int m_TasksComplete = 0;
	private int m_TotalTasks = 1;

	private SVGEntity m_Root;
	private SVGEntity m_ProgressBar;
	private SVGText m_LoadingText;

	public MenuLayerLoadScreen()
	{
		s_Instance = this;
	}

	public static MenuLayerLoadScreen GetInstance()
	{
		return s_Instance;
	}

	public override bool Instance()
	{
		bool result = base.Instance();

		m_Root = GetSVGResource().Find("Root");
		m_ProgressBar = GetSVGResource().Find("ProgressBar");
		m_LoadingText = GetSVGResource().FindText("LoadingText");

		return result;
	}

	/// <summary>
	/// Brings the load screen up (with the given phrase, if any) and starts the progress afresh.
	/// </summary>
	public void Show(string textTag = "")
	{
		m_Showing = true;
		m_TasksComplete = 0;
		m_TotalTasks = GameConfig.LOADING_NUM_TASKS_GAMEWORLD_LOADDATA
			+ GameConfig.LOADING_NUM_TASKS_GAMEWORLD_ECONOMY
			+ GameConfig.LOADING_NUM_TASKS_GAMEWORLD_PEOPLE_MANAGER
			+ GameConfig.LOADING_NUM_TASKS_GAMEWORLD_OBSTACLE_MANAGER
			+ GameConfig.LOADING_NUM_TASKS_GAMEWORLD_BUILDING * GameConfig.LOADING_NUM_TASKS_GAMEWORLD_MAX_BUILDINGS
			+ GameConfig.LOADING_NUM_TASKS_GAMEWORLD_WEATHER_MANAGER
			+ GameConfig.LOADING_NUM_TASKS_GAMEWORLD_STATS_MANAGER
			+ GameConfig.LOADING_NUM_TASKS_GAMEWORLD_SCAVENGE_MANAGER
			+ GameConfig.LOADING_NUM_TASKS_GAMEWORLD_QUESTS_MANAGER
			+ GameConfig.LOADING_NUM_TASKS_GAMEWORLD_POST_PROCESS;

		if (m_LoadingText != null && !string.IsNullOrEmpty(textTag))
		{
			m_LoadingText.SetTextTag(textTag);
		}
	}

	/// <summary>
	/// A loading stage has done this many of the load's tasks.
	/// </summary>
	public void CompleteTasks(int numTasks)
	{
		m_TasksComplete += numTasks;
	}

	public float GetProgress()
	{
		return m_TotalTasks > 0 ? Mathf.Clamp01((float)m_TasksComplete / m_TotalTasks) : 0f;
	}

	public bool IsFullyVisible()
	{
		return m_Opacity >= 1f;
	}

	public bool IsFullyHidden()
	{
		return m_Opacity <= 0f && !m_Showing;
	}

	/// <summary>
	/// The active scene controller's answer, or the world's when there is no scene controller.
	/// </summary>
	private static bool IsSceneLoading()
	{
		SceneControllerInGame scene = SceneControllerInGame.Instance();
		if (scene != null)
		{
			return scene.ShouldShowLoading();
		}
		return GameWorld.GetInstance() != null && GameWorld.GetInstance().ShouldShowLoading();
	}

	public override void Process()
	{
		base.Process();

		if (IsSceneLoading())
		{
			if (!m_Showing)
			{
				Show();
			}
		}
		else if (m_Showing && IsFullyVisible())
		{
			m_Showing = false;
		}

		float target = m_Showing ? 1f : 0f;
		m_Opacity = Mathf.MoveTowards(m_Opacity, target, c_FadeSpeed * Time.deltaTime);

		SetViewOpacity(m_Opacity);
		if (m_Root != null)
		{
			m_Root.SetVisible(m_Opacity > 0f);
		}
		if (m_ProgressBar != null)
		{
			m_ProgressBar.SetScale(new Vector2(GetProgress(), 1f));
		}
	}
}
