using UnityEngine;
using Jet;

/// <summary>
/// The start of the game, the object the Unity scene holds. It knows the sub-scenes and their
/// controllers, loads them under the sub-scene root and runs the active scene's controller.
/// </summary>
public class Game : MonoBehaviour
{
	private const string SUB_SCENE_ROOT_NAME = "SubSceneRoot";

	private static Game s_Instance = null;

	/// <summary>
	/// Edit mode (placing the world for a level file) turns the tutorial off. It is off in the game.
	/// </summary>
	private static bool s_EditModeActive = false;

	private static SceneInfo[] s_Scenes = null;

	private SceneID m_CurrentScene = SceneID.eNone;
	private SceneController m_SceneController = null;
	private bool m_LoadingScene = false;

	public static Game Instance()
	{
		return s_Instance;
	}

	public static bool IsEditModeActive()
	{
		return s_EditModeActive;
	}

	/// <summary>
	/// Null for eNone.
	/// </summary>
	public static SceneInfo GetSceneInfo(SceneID scene)
	{
		if (s_Scenes == null)
		{
			s_Scenes = new SceneInfo[]
			{
				new SceneInfo(SceneID.eInGame, "InGame", new SceneControllerInGame()),
			};
		}

		for (int i = 0; i < s_Scenes.Length; i++)
		{
			if (s_Scenes[i].m_SceneID == scene)
			{
				return s_Scenes[i];
			}
		}
		return null;
	}

	private void Awake()
	{
		s_Instance = this;
	}

	/// <summary>
	/// True from a sub-scene load until its controller stops asking for the loading screen.
	/// </summary>
	public bool IsLoadingScene()
	{
		return m_LoadingScene;
	}

	public string GetSubSceneRootName()
	{
		return SUB_SCENE_ROOT_NAME;
	}

	/// <summary>
	/// Ends the current scene's controller and begins the new one. Loading the scene that is already
	/// active does nothing unless forced.
	/// </summary>
	public void LoadSubScene(SceneID scene, bool force)
	{
		if (scene == m_CurrentScene && force == false)
		{
			return;
		}

		if (m_SceneController != null)
		{
			m_SceneController.End();
		}

		m_CurrentScene = scene;
		SceneInfo info = GetSceneInfo(scene);
		m_SceneController = (info != null) ? info.m_Controller : null;
		m_LoadingScene = m_SceneController != null;

		if (m_SceneController != null)
		{
			m_SceneController.Begin();
		}
	}

	private void Update()
	{
		if (m_SceneController == null)
		{
			return;
		}

		m_SceneController.Process();
		if (m_LoadingScene == true && m_SceneController.ShouldShowLoading() == false)
		{
			m_LoadingScene = false;
		}
	}

	private void LateUpdate()
	{
		if (m_SceneController != null)
		{
			m_SceneController.LateProcess();
		}
	}

	public void C4MailLogon()
	{
		Singleton<WebViewManager>.Instance().ShowC4MailLogonView();
	}

	public void C4MailRegister()
	{
		Singleton<WebViewManager>.Instance().OpenC4MailRegister();
	}
}
