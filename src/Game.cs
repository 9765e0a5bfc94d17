using UnityEngine;
using Jet;
using Jet.SVG;

/// <summary>
/// The start of the game, the object the Unity scene holds. It creates the scene's objects, runs
/// the boot (dictionary and fonts, the cloud database, analytics, the databases, the menus), then
/// pumps the managers and the active scene's controller every frame. It knows the sub-scenes and
/// their controllers, and loads them under the sub-scene root.
/// </summary>
public class Game : MonoBehaviour
{
	private const string SUB_SCENE_ROOT_NAME = "SubSceneRoot";

	/// <summary>
	/// The build's version, as the scene's BuildVersionMarker holds it: the cloud config's
	/// appVersion is compared with it, and analytics reports it.
	/// </summary>
	private const string BUILD_VERSION = "1.4.0";

	// The push notification service's ids, set in the scene's inspector.
	private const string ONESIGNAL_APP_ID = "YOUR_ONESIGNAL_APP_ID";
	private const string GCM_SENDER_ID = "YOUR_GCM_SENDER_ID";

	private static Game s_Instance = null;

	/// <summary>
	/// Edit mode (placing the world for a level file) turns the tutorial off. It is off in the game.
	/// </summary>
	private static bool s_EditModeActive = false;

	private static SceneInfo[] s_Scenes = null;

	/// <summary>
	/// The databases are the process's own: a database drops its raw rows once parsed, so it loads
	/// once, however often a Game starts.
	/// </summary>
	private static bool s_DatabasesLoaded = false;

	private bool m_Booted = false;
	private GameObject m_AppRoot = null;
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
		m_AppRoot = gameObject;

		new DictionaryManager().LoadDictionary("Localization.xml");
		new FontManager();

		// The scene's markers start before the boot: the build version and the push notifications.
		BuildVersionMarker version = gameObject.AddComponent<BuildVersionMarker>();
		version.m_BuildVersion = BUILD_VERSION;
		version.m_BuildTime = System.IO.File.GetLastWriteTimeUtc(typeof(Game).Assembly.Location).ToString("yyyy-MM-dd HH:mm");
		CrossPlatformPushNotificationController push = gameObject.AddComponent<CrossPlatformPushNotificationController>();
		push._IOSOneSignalId = ONESIGNAL_APP_ID;
		push._androidOneSignalId = ONESIGNAL_APP_ID;
		push._gmsAppId = GCM_SENDER_ID;

		CloudDatabaseManager.Instance().Init();
	}

	/// <summary>
	/// Runs once the cloud database has settled, so its setting overrides are in before the
	/// databases load.
	/// </summary>
	private void Boot()
	{
		m_Booted = true;
		Singleton<Analytics>.Instance().InitDeltaDNA();
		ABTestingManager.Instance().FetchABTest();
		// The settings take this start's cloud and A/B overrides; they are read afresh each start.
		SettingsDatabase.Instance().LoadDatabase();
		if (s_DatabasesLoaded == false)
		{
			LoadDatabases();
			s_DatabasesLoaded = true;
		}
		LODManager.Instance().Init();
		// The player is back: the notifications queued on leaving are cancelled.
		PlayerProfile.Instance().GameNotifications.CancelAllLocalNotifications();

		WebViewManager.C4_LOGIN_URL = SettingsDatabase.Instance().GetStringSetting("C4LoginURL");
		WebViewManager.C4_REGISTER_URL = SettingsDatabase.Instance().GetStringSetting("C4RegisterURL");
		WebViewManager.C4_SUCCESS_URL = SettingsDatabase.Instance().GetStringSetting("C4SuccessURL");
		WebViewManager.Instance().Init(m_AppRoot);

		CreateSceneObjects();
		new MenuRoot();
		LoadSubScene(SceneID.eInGame, false);
	}

	/// <summary>
	/// Harvest actions come before the economy rows that name them, and the economy before the
	/// quests that ask for its resources.
	/// </summary>
	private void LoadDatabases()
	{
		ObjectDatabase.Instance().LoadDatabase();
		CharacterDatabase.Instance().LoadDatabase();
		HarvestDatabase.Instance().LoadDatabase();
		EconomyDatabase.Instance().LoadDatabase();
		CraftingDatabase.Instance().LoadDatabase();
		ResourceIconsDatabase.Instance().LoadDatabase();
		ResourceXPDatabase.Instance().LoadDatabase();
		ScavengeDatabase.Instance().LoadDatabase();
		DailyRewardDatabase.Instance().LoadDatabase();
		IAPDatabase.Instance().LoadDatabase();
		CoinPackDatabase.Instance().LoadDatabase();
		OffersDatabase.Instance().LoadDatabase();
		ExperienceDatabase.Instance().LoadDatabase();
		QuestDatabase.Instance().LoadDatabase();
		StoryDatabase.Instance().LoadDatabase();
		CharacterMessageDatabase.Instance().LoadDatabase();
		AchievementsDatabase.Instance().LoadDatabase();
		BoatHouseDatabase.Instance().LoadDatabase();
		CampFireDatabase.Instance().LoadDatabase();
		CropAssetsDatabase.Instance().LoadDatabase();
		DecalDatabase.Instance().LoadDatabase();
		WeatherDatabase.Instance().LoadDatabase();
	}

	/// <summary>
	/// What the scene holds: the world, the camera, the decal and billboard managers, the weather
	/// and sky, flat ground that can be built on, the sub-scene root, the fishing boat's route and
	/// the reward crates.
	/// </summary>
	private void CreateSceneObjects()
	{
		new GameObject(SUB_SCENE_ROOT_NAME, typeof(SubSceneRoot));
		new GameObject("GameWorld", typeof(GameWorld));

		// An island a metre above the sea, which lies at 0: the fishing spot and the boat's route
		// are off its southern shore.
		GameObject ground = new GameObject("Terrain", typeof(MeshRenderer), typeof(TerrainTier));
		BoxCollider groundCollider = ground.AddComponent<BoxCollider>();
		groundCollider.center = new Vector3(0f, 0.5f, -3f);
		groundCollider.size = new Vector3(80f, 1f, 66f);

		GameObject camera = new GameObject("MainCamera", typeof(Camera), typeof(CameraController));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 30f, -30f);
		camera.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
		new GameObject("AudioListener", typeof(AudioListener)).transform.parent = camera.transform;

		new GameObject("DecalManager", typeof(TexturePageLoader), typeof(DecalManager));
		new GameObject("BillboadManager", typeof(TexturePageLoader), typeof(BillboadManager));
		new GameObject("WeatherVFX", typeof(WeatherVFX));
		new GameObject("SkyLight", typeof(Light), typeof(SkyLight));
		new GameObject("WaterPlane", typeof(MeshRenderer), typeof(WaterPlane));

		GameObject boat = new GameObject("FishingBoat", typeof(FishingBoat));
		boat.transform.position = new Vector3(0f, 0f, -40f);
		BoatWaypoint shore = new GameObject("BoatWaypointShore", typeof(MeshRenderer), typeof(BoatWaypoint)).GetComponent<BoatWaypoint>();
		BoatWaypoint sea = new GameObject("BoatWaypointSea", typeof(MeshRenderer), typeof(BoatWaypoint)).GetComponent<BoatWaypoint>();
		shore.transform.position = boat.transform.position;
		// Out at sea on the way to the fishing spot, nearer to it than to the shore, so the boat
		// heads from there straight for the spot.
		sea.transform.position = new Vector3(20f, 0f, -44f);
		shore.m_IsShoreWP = true;
		shore.m_ConnectingWaypoints = new BoatWaypoint[] { sea };
		sea.m_ConnectingWaypoints = new BoatWaypoint[] { shore };
		GameObject jetty = new GameObject("FishingJetty", typeof(FishingJetty));
		jetty.transform.position = new Vector3(0f, 0f, -36f);
		jetty.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4f);

		CreateRewardCrate(RewardCrate.CrateType.eRewardSmall, new Vector3(-4f, 1f, 4f));
		CreateRewardCrate(RewardCrate.CrateType.eRewardLarge, new Vector3(4f, 1f, 4f));
	}

	private void CreateRewardCrate(RewardCrate.CrateType type, Vector3 position)
	{
		GameObject crate = new GameObject("RewardCrate" + type, typeof(MeshRenderer));
		crate.transform.position = position;
		crate.AddComponent<BoxCollider>();
		crate.AddComponent<RewardCrate>().m_CrateType = type;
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
		if (m_Booted == false)
		{
			CloudDatabaseManager.Instance().Update();
			if (CloudDatabaseManager.Instance().GetCurrentState() == CloudDatabaseManager.State.eIdle)
			{
				Boot();
			}
			return;
		}

		QuestManager.Instance().Update();
		Singleton<WeatherManager>.Instance().Update();
		Singleton<StatsManager>.Instance().Update();
		Singleton<DailyRewardsManager>.Instance().Update();
		Singleton<GameAlertManager>.Instance().Update();
		AudioManager.Instance().Update();
		LODManager.Instance().Update();
		CloudDatabaseManager.Instance().Update();
		WebViewManager.Instance().Update();
		DebugMenu.Instance().Update();
		// The menus run after the game's managers, which so see the menus' state of the frame
		// before: a tutorial step that waits for a building dragged out of the build menu sees it
		// picked up, then, once the building has started, placed.
		MenuRoot.Instance().Update();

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
		if (m_Booted)
		{
			MenuRoot.Instance().LateUpdate();
		}
		if (m_SceneController != null)
		{
			m_SceneController.LateProcess();
		}
	}

	private void OnGUI()
	{
		if (m_SceneController != null)
		{
			m_SceneController.DrawUnityOnGUI();
		}
		if (m_Booted)
		{
			WebViewManager.Instance().RenderOnGUI();
			Singleton<StatsManager>.Instance().RenderOnGUI();
			DebugMenu.Instance().RenderOnGUI();
		}
	}

	/// <summary>
	/// On the way out the buildings queue their local notifications and the world is saved.
	/// </summary>
	private void OnApplicationQuit()
	{
		if (GameWorld.GetInstance() != null && GameWorld.GetInstance().IsFullyLoaded())
		{
			EventManager.Instance().TriggerEvent("queLN", null);
			GameWorld.GetInstance().ForceSaveNow();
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
