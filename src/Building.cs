/*
 * Models one placeable building as a Unity component that moves through a build-state machine:
 * placement by drag, construction, idle, upgrade and removal, where each finished phase waits for
 * a harvest before it moves on. Update drives the component every frame. It keeps an unconfirmed
 * or moving building under the touch, advances the build, upgrade, removal and repair timers
 * against the player profile's game time, rebuilds the rendered prefab when season, damage or
 * state changes, and keeps child animals and plot markers in step. Per-level settings come from a
 * JSON database object, whose lookups fall back to lower levels, and from EconomyDatabase entries
 * cached per level. SetDatabaseObject must run before SetLevel or DeSerialize so those lookups
 * have data. State changes mark save data dirty so that Serialize rebuilds its cached JSON.
 */
using UnityEngine;
using Debug = Jet.Debug;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Jet;
using Jet.SVG;

/// <summary>
/// Subclasses hook in through the virtual methods ExtractDBProperties, OnAssetsReloaded,
/// AddContextButtons, ShowWhenSelected and the protected Serialize(ref), each called by the base
/// class at a fixed point in its own flow.
/// </summary>
public class Building : MonoBehaviour
{

	// effect displayed when moving into position
	protected string m_PlacementVFX = "Prefabs/Effects/Upgrade_Dust";
	/// <summary>
	/// TriggerPlacementVFX loads this path instead of m_PlacementVFX when the weather manager
	/// reports winter.
	/// </summary>
	protected string m_PlacementVFXWinter = "Prefabs/Effects/Upgrade_Snow";

	//  Variables and accessors Start

	/// <summary>
	/// Database ID For this instance   CoffeePlot, OrangePlot
	/// </summary>
	protected string m_DatabaseID = string.Empty;
	/// <summary>
	/// Building type value from database
	/// </summary>
	protected string m_BuildingType = string.Empty;
	/// <summary>
	/// Group id (for groups of resource plots) taken from database for level 1 plots etc "CoffeePlots"
	/// </summary>
	protected string m_GroupID = string.Empty;
	/// <summary>
	/// Database definition for this instance
	/// </summary>
	protected JToken m_DatabaseObject;
	/// <summary>
	/// Current game world instance.
	/// </summary>
	protected GameWorld m_GameWorld;

	/// <summary>
	/// Size in huds this building occupies
	/// </summary>
	protected Vector2 m_GridSize = Vector2.zero;

	/// <summary>
	/// Mirrored from the current level's economy entry each time GetEconomyData refetches, and
	/// false when that entry is missing; ProcessAutoUpgrade and HasInProgressAction read it, so it
	/// is only as fresh as the last GetEconomyData call.
	/// </summary>
	private bool m_ShouldAutoUpgrade = false;

	/// <summary>
	/// Accumulates Time.deltaTime every loaded frame and feeds the sine used for the selection bob
	/// in ProcessAssetsState.
	/// </summary>
	private float m_AnimationTimer = 0;

	/// <summary>
	/// Current level of the building
	/// </summary>
	protected int m_Level = -1;

	/// <summary>
	/// 	HP/current health level of the building
	/// </summary>
	private float m_MaxHP = 0.0f;
	/// <summary>
	/// Current hit points: ApplyDamage lowers it and clamps it at 0, SetLevel and CompleteRepair
	/// reset it to m_MaxHP, and ProcessRepair interpolates it while a repair runs.
	/// </summary>
	private float m_HP = 0.0f;
	/// <summary>
	/// Set by SetLevel when the level's max HP is 0 or less; such buildings ignore damage and
	/// report full health.
	/// </summary>
	private bool m_IsInvicible = false;
	/// <summary>
	/// Recomputed at the end of every loaded Update as HP at or below zero on a building that is
	/// not invincible.
	/// </summary>
	private bool m_IsDestroyed = false;
	private bool m_IsBeingRepaired = false;
	/// <summary>
	/// Total repair duration in game seconds, fixed by StartRepair from the missing health at that
	/// moment.
	/// </summary>
	private int m_RepairTime = 0;
	/// <summary>
	/// HP when the repair began; ProcessRepair interpolates from here up to m_MaxHP.
	/// </summary>
	private float m_RepairStartHP = 0;
	/// <summary>
	/// Game seconds counted toward m_RepairTime; it only grows while repair is not paused.
	/// </summary>
	private int m_RepairTimeElapsed = 0;
	/// <summary>
	/// Read from settings as a percentage and divided by 100 in SetLevel.
	/// </summary>
	private float m_DamageBrokenBuildingThreshPercent = 0.1f;
	protected List<PeopleManager.Person> m_RepairPeople = new List<PeopleManager.Person>();
	/// <summary>
	/// Starts true so nothing waits; StartRepair clears it, and ProcessRepair then pauses the
	/// repair clock until one repairer reports being at the building.
	/// </summary>
	private bool m_SomeoneArrivedToRepair = true;
	/// <summary>
	/// -1 means no timestamp yet; ProcessRepair stamps the current game time on its first pass so
	/// no time is counted before the repair started.
	/// </summary>
	private int m_LastRepairUpdateTime = -1;
	/// <summary>
	/// Drives ProcessBuildState, the context buttons, harvesting and the save data; it is written
	/// as a string ID by Serialize.
	/// </summary>
	protected BuildState m_BuildState = BuildState.eBuildState_NotPlaced;
	/// <summary>
	/// Game time of the last build or upgrade tick; -1 makes ProcessBuildState stamp it before
	/// measuring a delta.
	/// </summary>
	private int m_LastBuildUpdateTime = -1;
	/// <summary>
	/// Seconds counted toward the build or upgrade time; the Building and Upgrading states share
	/// it, and StartBuild and StartUpgrade reset it to 0.
	/// </summary>
	private int m_BuildStateTimeElapsed = -1;
	/// <summary>
	/// Level a build or upgrade finishes at; CompleteBuild copies it into m_Level.
	/// </summary>
	private int m_BuildTargetLevel = 1;
	/// <summary>
	/// Cache key for m_EconomyLevelData: GetEconomyData refetches when it differs from m_Level, and
	/// -1 forces a refetch after a level or database change.
	/// </summary>
	private int m_LastFetchedEconomyData = -1;
	private EconomyLevelData m_EconomyLevelData;
	/// <summary>
	/// Cache key for the target-level entry, compared against m_BuildTargetLevel in the same way.
	/// </summary>
	private int m_LastFetchedTargetEconomyData = -1;
	private EconomyLevelData m_EconomyLevelDataBuildTargetLevel;

	/// <summary>
	/// Scale restored on deselection, which undoes the bob applied while selected.
	/// </summary>
	private Vector3 m_DefaultScale = new Vector3(1.0f, 1.0f, 1.0f);

	/// <summary>
	/// Idle building sounds
	/// </summary>
	protected string m_IdleAudio = string.Empty;
	/// <summary>
	/// Child object holding the idle audio source, created and replaced by SetDatabaseObject when
	/// the idle clip ID changes.
	/// </summary>
	protected GameObject m_AudioSourceGO = null;
	protected AudioSource m_AudioSource = null;

	/// <summary>
	/// Current rendered representation of the asset
	/// </summary>
	protected GameObject m_RenderAsset = null;
	/// <summary>
	/// Tracks the render asset's active state so that ShowRanderAsset can skip redundant SetActive
	/// calls.
	/// </summary>
	private bool m_RenderAssetEnabled = true;
	/// <summary>
	/// Set when RefreshAssets tints the asset for an unconfirmed building; once placement is
	/// confirmed, ProcessAssetsState sees the flag still set and forces a rebuild with normal
	/// colours.
	/// </summary>
	private bool m_UsingSilhouetteAsset = false;
	/// <summary>
	/// Records whether the current asset was built in its destroyed form, so a change in
	/// IsDestroyed triggers a rebuild.
	/// </summary>
	private bool m_UsingDamagedAsset = false;
	/// <summary>
	/// True between StartMoveDrag and the release or cancel of a move of an already placed
	/// building.
	/// </summary>
	private bool m_BeingMoved = false;
	/// <summary>
	/// Set when an unconfirmed building is released somewhere invalid; the next touch must land on
	/// the building to resume dragging, or placement is cancelled.
	/// </summary>
	private bool m_PlacedInInvalidLocation = false;
	protected bool m_PlacementConfirmed = false;
	/// <summary>
	/// True from ConfirmPlacement until a spend callback or StartBuild clears it; while set,
	/// UpdatePlacementMode returns at once so the building cannot be dragged mid-purchase.
	/// </summary>
	private bool m_AwaitingPlacementConfirmation = false;
	/// <summary>
	/// Starts true so that the first ProcessAssetsState builds the render asset.
	/// </summary>
	private bool m_AssetsInvalid = true;
	/// <summary>
	/// Filled by the tech-tree check in ConfirmPlacement and read again by OnBuildCanceled to
	/// choose its message.
	/// </summary>
	private TechTree.PreReqFailure m_PlacementFailureReason;
	private bool m_AutoSell = false;
	/// <summary>
	/// Position before the current drag: GetSavePos reports it while dragging so saves never hold a
	/// half-dragged spot, and CancelPlacement restores it.
	/// </summary>
	private Vector3 m_PreMovePosition = new Vector3();
	/// <summary>
	/// Y rotation of the render asset in degrees; the drag cycle steps it by 90 and wraps at 360.
	/// </summary>
	private float m_AssetRotationY = 180.0f;
	private bool m_CanBeMoved = true;
	private bool m_CanBeSelected = true;
	/// <summary>
	/// Placement validity, written every frame by UpdatePlacementMode while dragging and forced
	/// true once the building is settled.
	/// </summary>
	private bool m_CurrentLocationValid = false;
	/// <summary>
	/// Used unless the database supplies Height; the progress bar height is a quarter of it.
	/// </summary>
	private float m_Height = 2.5f;
	/// <summary>
	/// Number of birds spawned on a successful selection roll; 0 disables the roll.
	/// </summary>
	private int m_Birds = 0;
	/// <summary>
	/// Static, so one bias is shared by every building: each failed roll raises the next building's
	/// chance.
	/// </summary>
	private static int s_BirdsRandomBias = 0;
	/// <summary>
	/// Prefab shared by all instances, loaded once on first use.
	/// </summary>
	private static GameObject s_PlotMarkerAsset = null;
	private PlotMarker m_PlotMarker = null;
	private bool m_IsSelected = false;
	private bool m_CanBuildAnywhere = false;
	/// <summary>
	/// Removal counterparts of the build timers; -1 makes ProcessBuildState stamp the time on its
	/// first removal tick.
	/// </summary>
	private int m_LastRemoveUpdateTime = -1;
	private int m_RemoveTimeElaped = 0;
	/// <summary>
	/// People working on a build, upgrade or removal; they are released in CompleteBuild or when
	/// removal is cancelled, and saved by ID.
	/// </summary>
	protected List<PeopleManager.Person> m_Builders = new List<PeopleManager.Person>();
	/// <summary>
	/// Timers for build, upgrade and removal stay paused while this is false; an empty builder list
	/// counts as arrived.
	/// </summary>
	private bool m_ABuilderHasArrived = true;
	/// <summary>
	/// Set by GetContextButtons and cleared by the next ProcessAssetsState, so it stays true only
	/// until the next Update.
	/// </summary>
	protected bool m_IsShowingContextMenu = false;

	/// <summary>
	/// Last collision state shown on this building's marker while another building is dragged;
	/// SetPlotMarkerCollidedWithObject acts only when it changes.
	/// </summary>
	private bool m_PlotMarkerCollided = false;
	private bool m_PlotMarkerVisible = false;

	/// <summary>
	/// Current season of the asset
	/// </summary>
	private WeatherManager.Season m_AssetsSeason = WeatherManager.Season.eUnknown;

	/// <summary>
	/// AI 
	/// </summary>
	private string m_ChildAnimalID = string.Empty;
	/// <summary>
	/// Target number of AI animals, which ProcessAnimals approaches by one spawn or despawn per
	/// frame.
	/// </summary>
	private int m_DesiredChildAnimalCount = 0;
	private List<AICharacter> m_ChildAnimals = new List<AICharacter>();
	/// <summary>
	/// World positions of visit markers not yet handed out; the list is cleared whenever the asset
	/// is rebuilt or the building moves, so stale positions are not reused.
	/// </summary>
	private List<Vector3> m_AIVisitMarkersFree = new List<Vector3>();
	/// <summary>
	/// Serialized form reused by Serialize until SaveDataDirty marks it stale.
	/// </summary>
	private Newtonsoft.Json.Linq.JObject m_JSONObject = null;
	private float m_MaxHealthToOfferRepairPercent = 1f; // will set this based on a percentage in settings database once loaded
	/// <summary>
	/// Derived in GetEconomyData from whether the removal tool name contains "axe"; it picks the
	/// axe or hammer animation and icon for removers.
	/// </summary>
	private bool m_UseAxeToRemove = true;
	/// <summary>
	/// Starts true so that the first Serialize call builds the JSON.
	/// </summary>
	private bool m_SaveDataDirty = true;

	/// <summary>
	/// Captured from the prefab's own localScale when RefreshAssets instantiates it; scale-in and
	/// pop both multiply from this.
	/// </summary>
	private Vector3 m_AssetDefaultScale = new Vector3(1.0f, 1.0f, 1.0f);
	/// <summary>
	/// Decays at 2 per second, so the 0.15 set by TriggerScalePop fades in 0.075 seconds.
	/// </summary>
	private float m_ScalePopModifier = 0; // gets filled with a value when the asset pops.
	/// <summary>
	/// Gates the player feedback: the putdown sound, the placement effect, completion events, stats
	/// and the XP award.
	/// </summary>
	private bool m_WasPlacedByPlayer = true;
	/// <summary>
	/// 1 means fully grown; RefreshAssets sets it to 0 when a finished asset replaces an
	/// under-construction one, and Update grows it at 6 per second, about a sixth of a second to
	/// full size.
	/// </summary>
	private float m_ScaleInModifier = 1.0f;

	/// <summary>
	/// Shadow-plane material shared by every building and loaded on first need.
	/// </summary>
	private static Material s_ShadowMat = null;
	private bool m_UsingUnderConstructionAsset = false;
	/// <summary>
	/// Previous under-construction asset shrinking out; Update scales it down each frame and
	/// destroys it once small.
	/// </summary>
	private GameObject m_UnderConstructionAssetToRemove;
	/// <summary>
	/// Seconds until the next automatic 90 degree turn while dragging; any movement pushes it back
	/// to 1.
	/// </summary>
	private float m_RotationTimer = 0;

	/// <summary>
	/// Last snapped drag position, compared so that only real movement resets the rotation timer.
	/// </summary>
	private Vector3 m_LastDragPos = Vector3.zero;

	/// <summary>
	/// Game time seen by the previous Update, used to detect a gap of more than 30 seconds.
	/// </summary>
	private int m_LastUpdateTimeCheck = -1;
	/// <summary>
	/// When true, Update allocates a HUD label for the building and keeps it at the building's
	/// position.
	/// </summary>
	protected bool m_ShowLabel = false;
	MenuLayerHUDProgressIndicators.BuildingLabel m_Label;

	//  Variables and accessors End

	int m_LastRepairMenuTrigger = -1;

	// -------------------------------------------------------------------------
	// Start
	public virtual void Start()
	{
		// The marker prefab comes from the shared static cache; when it cannot load, no marker is
		// made and m_PlotMarker stays null.
		GameObject plotGO = LoadPlotMarkerAsset();
		if (plotGO != null)
		{
			GameObject newPlotMarkerGO = (GameObject)Instantiate(plotGO);
			// Parented to the building so it follows drags, and offset by the virtual hook that
			// subclasses may override.
			newPlotMarkerGO.transform.parent = transform;
			newPlotMarkerGO.transform.localPosition = GetPlotMarkerLocalOffset();
			
			m_PlotMarker = newPlotMarkerGO.GetComponent<PlotMarker>();
			m_PlotMarkerCollided = false;
			m_PlotMarkerVisible = false;
			m_PlotMarker.SetOffset(GetPlotMarkerLocalOffset());
		}
		
		// Listen for events
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnDisableAllRenderEvent), "loddisall");
		// Each handler registered here has a matching DeRegisterForEvent call in OnDestroy; a new
		// handler needs both so that destroyed buildings stop receiving broadcasts.
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnRefreshAssetsEvent), "refall");
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnBuildingMovedEvent), "bmove");
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnDamageAllBuildingsEvent), "dmgall");
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnRepairAllBuildings), "repall");
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnQueueLocalNotifications), "queLN");
		// Update also fills this lazily, because Start may run before the world instance exists.
		m_GameWorld = GameWorld.GetInstance();
	}

	// -------------------------------------------------------------------------
	// LoadPlotMarkerAsset
	public virtual GameObject LoadPlotMarkerAsset()
	{
		// The first call loads from Resources and later calls reuse the cached prefab; the result
		// is null when the resource is missing.
		if (s_PlotMarkerAsset == null)
			s_PlotMarkerAsset = Resources.Load("Prefabs/3DUI/PlotMarker") as GameObject;
		return s_PlotMarkerAsset;
	}

	// -------------------------------------------------------------------------
	// GetEntryPointPosition
	public virtual Vector3 GetEntryPointPosition()
	{
		// this is where an ai will walk to before entering which is a bit odd, but it works for now
		return transform.position;
	}

	// -------------------------------------------------------------------------
	// AddToTaskMenu
	public virtual void AddToTaskMenu(List<MenuLayerTaskMenu.TaskData> taskList)
	{
		// Each in-progress state adds one entry carrying a speed-up callback, a time-left getter,
		// an icon, a label tag and the full duration. The build time prefers the target level's
		// entry and falls back to the current level: building to level 1 with a 60 second target
		// entry gives 60.
		switch (m_BuildState)
		{
		case BuildState.eBuildState_Building:
			{
				EconomyLevelData data0 = GetEconomyData();
				EconomyLevelData data1 = GetEconomyDataBuildTargetLevel();
				int buildTime = 0;
				if (data1 != null)
				{
					buildTime = data1.m_BuildTimeSeconds;
				}
				else if (data0 != null)
				{
					buildTime = data0.m_BuildTimeSeconds;
				}
				
				taskList.Add(new MenuLayerTaskMenu.TaskData(this, ConfirmSpeedUpBuild, GetBuildTimeLeft, string.Empty, "Action_Building", buildTime));	
			}
			break;
		
		case BuildState.eBuildState_Upgrading:
			
			// Don't show when auto upgrade is on, since it will instantly go to harvest
			if (m_BuildState != Building.BuildState.eBuildState_Upgrading || GetEconomyData().m_ShouldAutoUpgrade == false)
			{
				EconomyLevelData data0 = GetEconomyData();
				EconomyLevelData data1 = GetEconomyDataBuildTargetLevel();
				int buildTime = 0;
				if (data1 != null)
				{
					buildTime = data1.m_BuildTimeSeconds;
				}
				else if (data0 != null)
				{
					buildTime = data0.m_BuildTimeSeconds;
				}
				
				taskList.Add(new MenuLayerTaskMenu.TaskData(this, ConfirmSpeedUpBuild, GetUpgradeTimeLeft, string.Empty, "Action_Upgrading", buildTime));
			}
			
			break;
		
		// For removal, the icon comes from the current level's removal tool, turned into a HUD
		// icon path by the economy, and the duration is the removal time.
		case BuildState.eBuildState_Removing:
			{			
				string resIcon = string.Empty;
				// The icon stays empty when the current level has no economy entry.
				if (m_EconomyLevelData != null) resIcon = m_EconomyLevelData.m_RemovalTool;
				EconomyLevelData temp = GetEconomyData();
				int buildTime = temp.m_RemovalTimeSecs;
				if (!string.IsNullOrEmpty("tool")) 
				{
					resIcon = Jet.Singleton<Economy>.Instance().GetHUDresourceIconPath(resIcon);
					taskList.Add(new MenuLayerTaskMenu.TaskData(this, SpeedUpRemoveBuilding, GetRemovalTimeLeft, resIcon, "Action_Removing", buildTime));	
				}
				else 
				{
					taskList.Add(new MenuLayerTaskMenu.TaskData(this, SpeedUpRemoveBuilding, GetRemovalTimeLeft, string.Empty, "Action_Removing", buildTime));	
				}
			}
			break;
		}
		
		// can be being repaired at the same time as the above
		if (IsBeingRepaired())
		{
			// The repair entry is added on its own, so a building that is both upgrading and being
			// repaired shows two tasks; its duration is the fixed total repair time.
			taskList.Add(new MenuLayerTaskMenu.TaskData(this, CompleteRepair, GetRepairTimeLeft, string.Empty, "Action_Repairing", m_RepairTime));
		}
	}

	// -------------------------------------------------------------------------
	// OnDestroy
	public virtual void OnDestroy()
	{
		// Animals are despawned through the AI manager before teardown so that no spawned
		// character outlives its building.
		DespawnAllAnimals();

		if ( m_Label != null )
		{
			// Hands the label back to the HUD layer that allocated it in Update.
			MenuLayerHUDProgressIndicators.ReleaseBuildingLabel( m_Label );
		}

		// Stop listening for events
		EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnDisableAllRenderEvent), "loddisall");
		// These mirror the registrations in Start one for one.
		EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnRefreshAssetsEvent), "refall");
		EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnBuildingMovedEvent), "bmove");
		EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnDamageAllBuildingsEvent), "dmgall");
		EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnRepairAllBuildings), "repall");
		EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnQueueLocalNotifications), "queLN");
	}
	
	// -------------------------------------------------------------------------
	// OnRemove
	public virtual void OnRemove()
	{
		// Called on removal so that the building's animals go away even before the object is
		// destroyed.
		DespawnAllAnimals();
	}
	
	// -------------------------------------------------------------------------
	// SnapToGrid
	public static Vector3 SnapToGrid(Vector3 pos, Vector2 gridSize)
	{
		// A zero-size footprint returns the position unchanged, which is the case before
		// SetDatabaseObject supplies SizeX and SizeZ.
		if (gridSize.magnitude <= 0)
			return pos;
	
		// ok, lets do a bit of funky code to align it nicely in the grid starting with X
		// since the prefabs are origin on X (even number of grids) we have to snap the object corner (floor) instead of the mid point (floor + 0.5)
		// otherwise, the pivot point will be .5 out
		if ((int)gridSize.x % 2 != 0)
			pos.x = Mathf.Floor(pos.x) + 0.5f;
		else
			pos.x = Mathf.Floor(pos.x);
		
		// then Z 
		if ((int)gridSize.y % 2 != 0)
			pos.z = Mathf.Floor(pos.z) + 0.5f;
		else
			pos.z = Mathf.Floor(pos.z);
		
		
		return pos;
	}

	// -------------------------------------------------------------------------
	// IsCharacterAtBuilding
	// used for ai until they flow around
	public virtual bool IsCharacterAtBuilding(AICharacter character)
	{
		Vector2 gridSize = GetGridSize();
		// The reach radius is 0.6 times the footprint diagonal but never under 2.5: a 4x4
		// footprint gives about 3.39, while 2x2 gives 1.70 and so uses 2.5.
		float dist = Mathf.Max((gridSize.magnitude * 0.6f), 2.5f);
		Vector3 fromPlayerToRes = transform.position - character.transform.position;
		// Height is ignored so that terrain differences do not stop a character counting as
		// arrived.
		fromPlayerToRes.y = 0;
		float magToRes = fromPlayerToRes.magnitude;

		return magToRes < dist;
	}

	// -------------------------------------------------------------------------
	// GetGridSize - size in huds this building occupies
	public Vector2 GetGridSize()
	{
		return(m_GridSize);
	}
	
	// -------------------------------------------------------------------------
	// GetHeight. not great, should come from the asset itself.
	public float GetHeight()
	{
		return m_Height;
	}

	public float GetProgressBarHeight()
	{
		// With the default height of 2.5 this is 0.625.
		return m_Height * 0.25f;// fave fraction, lots of uncertainty over this atm
	}

	// -------------------------------------------------------------------------
	// SupportsAutoSell
	public bool SupportsAutoSell()
	{
		return m_AutoSell;
	}

	// -------------------------------------------------------------------------
	// CheckForGridCollision
	public bool CheckForGridCollision(Vector3 position, Vector2 gridSize, bool ignoreAutoSell = false)
	{
		// Auto-sell buildings report no collision unless ignoreAutoSell is set, so other
		// footprints never see them as blocking.
		if (m_AutoSell && !ignoreAutoSell)
		{
			return false;
		}
		
		// otherwise, do the bounding box thing which is actually fairly easy...
		
		// a) get the pos offset between the two
		Vector3 posOffset = (base.transform.position - position);
		posOffset.y = 0;
		
		// b) get the absolute offset value
		posOffset.x = Mathf.Abs(posOffset.x);
		posOffset.z = Mathf.Abs(posOffset.z);
		
		// c) get the dist at which they will collide for the case where we have the two items side by side
		Vector2 centeredDist =  (gridSize * 0.5f) + (GetGridSize() * 0.5f);
		
		// d) check for collision
		if (posOffset.x < centeredDist.x && posOffset.z < centeredDist.y)
		{
			return true;
		}
			
		return false;
	}

	// -------------------------------------------------------------------------
	// GetPopCap
	public int GetPopCap()
	{
		// A missing entry or a non-positive PopCap both give 0, so callers never see a negative
		// cap.
		if (GetEconomyData() == null)
			return 0;

		if (GetEconomyData().m_PopCap <= 0)
			return 0;

		return GetEconomyData().m_PopCap;
	}

	// -------------------------------------------------------------------------
	// GetNameTag
	public string GetNameTag()
	{
		EconomyLevelData data = GetEconomyData();
		if (data == null || string.IsNullOrEmpty(data.m_Name))
		{
			// Falls back to the raw database ID when the level has no display name.
			return m_DatabaseID;
		}

		return data.m_Name;
	}

	// -------------------------------------------------------------------------
	// GetEconomyDataForLevel
	public EconomyLevelData GetEconomyDataForLevel(int level)
	{
		// Not cached, unlike GetEconomyData, so each call goes to the database.
		return EconomyDatabase.Instance().GetEntry(m_DatabaseID, level);
	}

	// -------------------------------------------------------------------------
	// GetEconomyData
	public EconomyLevelData GetEconomyData()
	{
		// Cached per level: a lookup happens only when m_Level differs from the last fetched
		// level. While m_Level is still -1 it matches the initial key of -1, so null comes back
		// without a lookup.
		if (m_LastFetchedEconomyData != m_Level)
		{
			m_LastFetchedEconomyData = m_Level;
			m_EconomyLevelData = EconomyDatabase.Instance().GetEntry(m_DatabaseID, m_Level);
			
			if (m_EconomyLevelData != null)
			{
				// The match ignores case, so any tool name containing "axe" picks the axe
				// animation and icon.
				m_UseAxeToRemove = m_EconomyLevelData.m_RemovalTool.ToLower().Contains("axe");
				m_ShouldAutoUpgrade = m_EconomyLevelData.m_ShouldAutoUpgrade;
			}
			else
			{
				// With no entry, both derived flags fall back to false so that removal uses the
				// hammer and auto-upgrade stays off.
				m_UseAxeToRemove = false;
				m_ShouldAutoUpgrade = false;
			}
		}

		return m_EconomyLevelData;
	}
	
	// -------------------------------------------------------------------------
	// GetEconomyDataBuildTargetLevel
	public EconomyLevelData GetEconomyDataBuildTargetLevel()
	{
		// Same caching scheme keyed on the build target level, without the side effects of
		// GetEconomyData.
		if (m_LastFetchedTargetEconomyData != m_BuildTargetLevel)
		{
			m_LastFetchedTargetEconomyData = m_BuildTargetLevel;
			m_EconomyLevelDataBuildTargetLevel = EconomyDatabase.Instance().GetEntry(m_DatabaseID, m_BuildTargetLevel);
		}
		
		return m_EconomyLevelDataBuildTargetLevel;
	}

	// -------------------------------------------------------------------------
	// GetDatabaseObjectProperty
	// gets the database value for a given property at the current level
	public JToken GetDatabaseObjectProperty(string name)
	{
		return GetDatabaseObjectProperty(name, m_Level);
	}
	
	public string GetDatabaseObjectString(string name)
	{
		// Returns empty when the property is found neither at any level from the current one down
		// nor at the root.
		JToken data = GetDatabaseObjectProperty(name, m_Level);
		if (data != null)
			return data.ToString();
		
		return string.Empty;
	}

	// -------------------------------------------------------------------------
	// GetDatabaseObjectProperty
	// gets the database value for a given property at the level or lower
	public JToken GetDatabaseObjectProperty(string name, int level)
	{
		// Levels below 1 are treated as 1, and a null database object gives null.
		if (level < 1)
			level = 1;

		if (m_DatabaseObject == null)
			return null;
		
		// for each level from current decreasing, check for the property
		for (; level > 0; level--)
		{
			// get the level object
			JToken objectLevelDefinition = m_DatabaseObject["Level" + level];
			
			// does it exist? it may not :)
			if (objectLevelDefinition != null)
			{
				// does the property exist?
				if (objectLevelDefinition[name] != null)
				{
					// then pass it back
					return objectLevelDefinition[name];
				}
			}
			
			// ok, well lets check for a base value at the current level then
			// otherwise, it will proceed to the next level
		}
		
		// Last fallback is the property on the root object, which may itself be null.
		return m_DatabaseObject[name];
	}

	// -------------------------------------------------------------------------
	// GetSavePos
	public Vector3 GetSavePos()
	{
		// While dragging, the pre-move position is saved instead, so a save taken mid-drag
		// restores the building where it was.
		if (IsBeingDragged())
		{
			return m_PreMovePosition;
		}
		else {
			return transform.position;
		}
	}

	// -------------------------------------------------------------------------
	// GetDatabaseID
	public string GetDatabaseID()
	{
		return m_DatabaseID;
	}
	
	// -------------------------------------------------------------------------
	// GetGroupID
	public string GetGroupID()
	{
		return m_GroupID;
	}

	// -------------------------------------------------------------------------
	// SetDatabaseObject
	// extracts the values we need from the database instance
	public void SetDatabaseObject(JToken dbo, string databaseID)
	{
		// grab some settings we need
		m_MaxHealthToOfferRepairPercent = SettingsDatabase.Instance().GetFloatSetting("DamageBarHiddenPercent") / 100f;
		
		// set generic vars
		m_DatabaseID = databaseID;
		m_DatabaseObject = dbo;
		// Resetting the cache keys makes the next economy lookups fetch entries for the new
		// database ID even when the level is unchanged.
		m_LastFetchedEconomyData = -1;
		m_LastFetchedTargetEconomyData = -1;
		m_EconomyLevelData = null;
		m_EconomyLevelDataBuildTargetLevel = null;
		
		m_BuildingType = (string)GetDatabaseObjectProperty("BuildingType");
		// Keeps only the text after the last slash: "Types/Farm" becomes "Farm", and a value
		// without a slash gives LastIndexOf -1, so the whole string is kept.
		m_BuildingType = m_BuildingType.Substring( m_BuildingType.LastIndexOf("/") + 1 );
		
		JToken autoSell = GetDatabaseObjectProperty("AutoSell");
		if (autoSell != null)
			m_AutoSell = (bool)autoSell;
		else 
			m_AutoSell = false;
		
		JToken birds = GetDatabaseObjectProperty("Birds");
		if (birds != null)
			m_Birds = (int)birds;
		else 
			m_Birds = 0;
		
		JToken group = GetDatabaseObjectProperty("Group");
		if (group != null)
			m_GroupID = (string)group;
		else
			m_GroupID = m_DatabaseID;

		// get the size! Could be above or below the level 1 object on the database :\
		JToken sizeX = GetDatabaseObjectProperty("SizeX");
		JToken sizeZ = GetDatabaseObjectProperty("SizeZ");
		// The size changes only when both axes are present; otherwise the previous value stays,
		// and that value is zero until a size is first read.
		if (sizeX != null && sizeZ != null)
			m_GridSize = new Vector2((float)sizeX, (float)sizeZ);
		
		// get ai stuff
		m_ChildAnimalID = string.Empty;
		m_DesiredChildAnimalCount = 0;
		JToken childAnimal = GetDatabaseObjectProperty("ChildAnimal");
		JToken childAnimalCount = GetDatabaseObjectProperty("ChildAnimalCount");
		if (childAnimal != null && childAnimalCount != null)
		{
			m_ChildAnimalID = childAnimal.ToString();
			m_DesiredChildAnimalCount = (int)childAnimalCount;
		}
		
		// info
		m_CanBeMoved = true;
		JToken canBeMoved = GetDatabaseObjectProperty("CanBeMoved");
		if (canBeMoved != null)
		{
			m_CanBeMoved = (bool)canBeMoved;
		}
		
		m_CanBeSelected = true;
		JToken canBeSelected = GetDatabaseObjectProperty("CanBeSelected");
		if (canBeSelected != null)
		{
			m_CanBeSelected = (bool)canBeSelected;
		}
		
		m_CanBuildAnywhere = false;
		JToken canbuildAnywhere = GetDatabaseObjectProperty("BuildAnywhere");
		if (canbuildAnywhere != null)
		{
			m_CanBuildAnywhere = (bool)canbuildAnywhere;
		}
		
		
		
		// get the buildings height
		JToken heightJToken = GetDatabaseObjectProperty("Height");
		// Height is only overwritten when present, so it keeps its previous value or the 2.5
		// default.
		if (heightJToken != null)
		{
			m_Height = (float)heightJToken;
		}
		
		// audio
		JToken idleAudioJToken = GetDatabaseObjectProperty("IdleAudio");
		if (idleAudioJToken != null)
		{
			string audioId = (string)idleAudioJToken;
			// SetLevel calls this method on every level change, so the audio object is rebuilt
			// only when the clip ID actually changes.
			if (audioId != m_IdleAudio)
			{
				m_IdleAudio = audioId;
				if (m_AudioSourceGO != null)
				{
					Destroy(m_AudioSourceGO);
					m_AudioSourceGO = null;
					m_AudioSource = null;
				}
				
				GameObject audioGO = PlatformUtils.LoadResource("Prefabs/Audio/3DAudio", typeof(GameObject)) as GameObject;					
				AudioClip clip = PlatformUtils.LoadResource("Audio/" + m_IdleAudio, typeof(AudioClip)) as AudioClip;
				// Both the audio prefab and the clip must load; otherwise m_AudioSource stays null
				// and Update leaves audio alone.
				if (audioGO != null && clip != null)
				{
					m_AudioSourceGO = (GameObject)GameObject.Instantiate(audioGO);
					m_AudioSourceGO.transform.parent = transform;
					m_AudioSourceGO.transform.localPosition = Vector3.zero;
					AudioSource source = m_AudioSourceGO.GetComponent<AudioSource>();
					source.clip = clip;
					
					m_AudioSource = m_AudioSourceGO.GetComponent<AudioSource>();
				}
			}
		}
		
		// do any sub-class level stuff that's needed
		ExtractDBProperties();
		
		SaveDataDirty();
	}
	
	protected virtual void ExtractDBProperties()
	{
	}

	// -------------------------------------------------------------------------
	// IsRemoveable
	public bool IsRemoveable()
	{
		// The cheat makes everything removable and skips every check below.
		if (GameCheats.CAN_REMOVE_ANYTHING)
		{
			return true;
		}
		
		EconomyLevelData data = GetEconomyData();
		if (data == null)
			return false;
		
		// True when no build, upgrade, removal or repair is running and no removal is waiting to
		// be harvested.
		bool bNotRemovingOrCompletedRemovalYet = (!HasInProgressAction() && m_BuildState != BuildState.eBuildState_RemoveCompleteWaitingForHarvest);
		
		// can be removed with a tool or with conditions (requires_remove_at, requires_remove_tool)
		if (data.m_RemovalTool.Length > 0 || (data.m_RemovableAt > 0 && bNotRemovingOrCompletedRemovalYet == true))
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	// -------------------------------------------------------------------------
	// RemovalConditionsMet
	public bool RemovalConditionsMet()
	{
		if (GameCheats.CAN_REMOVE_ANYTHING)
		{
			return true;
		}
		
		EconomyLevelData data = GetEconomyData();
		if (data == null)
			return false;
		
		// can be removed with a tool or with conditions (requires_remove_at, requires_remove_tool)
		bool bNotRemovingOrCompletedRemovalYet = (!HasInProgressAction() && m_BuildState != BuildState.eBuildState_RemoveCompleteWaitingForHarvest);
		// A negative RemovableAt means no XP requirement; otherwise the player's XP level must
		// reach it, so RemovableAt 4 at XP level 3 fails.
		bool bHasMetminimumXPLevel = (data.m_RemovableAt < 0 || data.m_RemovableAt <= Jet.Singleton<Economy>.Instance().XpLevel);
		// The player must hold at least one unit of the removal tool resource.
		bool bHasResourcesToPayRemoval = (Jet.Singleton<Economy>.Instance().GetResourceAmount(data.m_RemovalTool) > 0);

		if (bNotRemovingOrCompletedRemovalYet == false || bHasMetminimumXPLevel == false || bHasResourcesToPayRemoval == false)
		{
			return false;
		}
		
		return true;
	}	
	
	// -------------------------------------------------------------------------
	// GetLevel
	// the actual level of the instance
	public int GetLevel()
	{
		return m_Level;
	}

	// -------------------------------------------------------------------------
	// SetLevel
	public virtual void SetLevel(int level)
	{
		// Setting the same level does nothing, which also skips the HP reset below.
		if (level != m_Level)
		{
			// Clearing both caches makes GetEconomyData fetch the new level's entry on the next
			// line.
			m_LastFetchedEconomyData = -1;
			m_LastFetchedTargetEconomyData = -1;
			m_EconomyLevelData = null;
			m_EconomyLevelDataBuildTargetLevel = null;
			
			m_Level = level;
			
			// need to refresh this
			m_AssetsInvalid = true;

			EconomyLevelData data = GetEconomyData();
			if (data != null)
			{
				m_MaxHP = data.m_HP;
			} 
			else 
			{
				m_MaxHP = 0;
			}
			
			// get some settings
			m_DamageBrokenBuildingThreshPercent = SettingsDatabase.Instance().GetFloatSetting("DamageBrokenBuildingThreshPercent") / 100f;
			
			// invicible building? 
			m_IsInvicible = m_MaxHP <= 0;
			
			// full repair
			m_HP = m_MaxHP;	

			// force a refresh
			SetDatabaseObject( m_DatabaseObject, m_DatabaseID );
			// Also marks save data dirty and requests an autosave.
			SaveDataDirty();
		}
	}

	// -------------------------------------------------------------------------
	// GetContextButtons.
	public List<ContextButton> GetContextButtons()
	{		
		// This flag lasts only until the next ProcessAssetsState clears it.
		m_IsShowingContextMenu = true;
		
		List<ContextButton> buttons = new List<ContextButton>();
		// Subclasses override AddContextButtons to append their own buttons to this list.
		AddContextButtons (ref buttons);
		return buttons;
	}
	
	// -------------------------------------------------------------------------
	// AddContextButtons. 
	protected virtual void AddContextButtons(ref List<ContextButton> buttons)
	{
		if(buttons == null)
			return;
			
		// The Remove button is offered only when the building is removable and no removal is
		// running or waiting for harvest.
		if (IsRemoveable() && m_BuildState != BuildState.eBuildState_Removing && m_BuildState != Building.BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
		{
			// item
			string framename = ContextButton.Icon.Axe;// default
			// The icon defaults to the axe and switches to the removal tool's resource icon when
			// the level names one.
			if (GetEconomyData() != null && string.IsNullOrEmpty(GetEconomyData().m_RemovalTool) == false)
			{
				framename = Jet.Singleton<Economy>.Instance().GetResourceIconPath(GetEconomyData().m_RemovalTool);
			}
			
			if (GameCheats.CAN_REMOVE_ANYTHING || QuestManager.Instance().GetElementVisibility(UIElement.eContext_Remove))
			{						
				// The last argument is true when removal conditions fail, so the button is still
				// listed even when removal cannot start yet.
				buttons.Add(new ContextButton("Remove", framename, true, RemovalConditionsMet() == false));
			}

		}
		
		// when the task is done
		if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
		{
			buttons.Add(new ContextButton("CompleteUpgrade", "IconBuildingComplete"));
		}
		
		if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
		{
			buttons.Add(new ContextButton("CompleteRemoval", "IconBuildingComplete"));
		}
		
		// can we be sped up?
		if (HasSpeedUpContextAction() == true)
		{
			// The repair flag is passed along so the SpeedUp button can tell a repair speed-up
			// from a build one.
			buttons.Add(new ContextButton("SpeedUp", ContextButton.Icon.SpeedUp, m_IsBeingRepaired));
		}
 
		// During initial construction, none of the buttons below are offered.
		if (IsNotBeingBuilt())
		{
			// while upgrade is done and waiting for completion
			if (HasUpgradeAction())
			{
				buttons.Add(new ContextButton("UpgradeComplete", "IconBuildingComplete"));
			}
			
			// are we being removed?
			if (m_BuildState == BuildState.eBuildState_Removing)
			{
				buttons.Add(new ContextButton("CancelRemove", ContextButton.Icon.Cross));
			}
			
			// repair?
			if(ShouldShowRepairOption())
			{
				buttons.Add(new ContextButton("Repair", "HUDIcon_DamagedBuilding.png"));
			}			
		}
	}

	// -------------------------------------------------------------------------
	// OnContextButton. passed Id parameter to define which button was pressed
	public virtual void OnContextButton(ContextButton button)
	{
		// An autosave is requested before any button is handled, whichever ID was pressed.
		m_GameWorld.RequestAutoSave();
		
		if (button.m_ID == "Repair")
		{
			AttemptRepair();
			SaveDataDirty();
		}
		
		// Matched by substring, so any button ID containing "SpeedUp" triggers a speed-up.
		if (button.m_ID.Contains("SpeedUp"))
		{
			SpeedUpCurrentTask();
			SaveDataDirty();
		}
		
		if (button.m_ID == "CompleteUpgrade" || button.m_ID == "CompleteRemoval" || button.m_ID == "UpgradeComplete")
		{
			Harvest();
			SaveDataDirty();
		}
		
		// Cancelling returns the building to Idle and releases its builders; the removal timer is
		// not cleared here, because starting a new removal resets it.
		if (button.m_ID == "CancelRemove" && m_BuildState == BuildState.eBuildState_Removing)
		{
			m_BuildState = BuildState.eBuildState_Idle;
			for (int i = 0; i < m_Builders.Count; i++)
			{
				m_Builders[i].DeAllocate();
			}
			m_Builders.Clear();
			SaveDataDirty();
		}
		
		if (IsRemoveable() && button.m_ID == "Remove")
		{
			SaveDataDirty();
			if (GameCheats.CAN_REMOVE_ANYTHING)
			{
				// With the cheat, the building leaves the world at once with no timer and no tool
				// spent.
				m_GameWorld.RemoveBuilding(this);
			}
			else if (RemovalConditionsMet())
			{
				// removing
				if (m_GameWorld.GetPeopleManager().GetAvailablePeopleCount() > 0)
				{
					EconomyLevelData data = GetEconomyData();
					
					// When the level names a replacement, one unit of the removal tool is spent
					// and one unit of the replacement is granted, so the tool is exchanged rather
					// than just used up.
					if (!string.IsNullOrEmpty(data.m_RemovalToolReplacement))
					{
						Jet.Singleton<Economy>.Instance().SpendResources(new ResourceBundle(data.m_RemovalTool, 1), null, null);
						Jet.Singleton<Economy>.Instance().ModifyResourceAmount(data.m_RemovalToolReplacement, 1);
						MenuLayerHUDProgressIndicators.ShowFloatAwayIcon(this, data.m_RemovalTool, -1);
					}
					
					SaveDataDirty();
					m_BuildState = BuildState.eBuildState_Removing;
					
					// -1 makes ProcessBuildState stamp the start time on its next tick, and the
					// elapsed count restarts at 0.
					m_LastRemoveUpdateTime = -1;
					m_RemoveTimeElaped = 0;
					// Replaces the builder list with one person allocated for removal, and the
					// timer waits for that person to arrive.
					m_Builders = m_GameWorld.GetPeopleManager().AllocatePeople(1, this, PeopleManager.Person.BuildingAllocationReason.eRemoveBuilding);
					m_ABuilderHasArrived = false;
					
					AnalyticsEvent analyticsEvent = new AnalyticsEvent("obstacleCleared");
					analyticsEvent.SetParameter("obstacleName", GetDatabaseID());
					analyticsEvent.SetParameter("xLocation", (int)transform.position.x);
					analyticsEvent.SetParameter("yLocation", (int)transform.position.y);
					// Elapsed was just reset and the state is Removing, so this reports the full
					// removal time.
					analyticsEvent.SetParameter("timeToComplete", GetRemovalTimeLeft());
					Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
				}
				else 
				{
					MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "NotEnoughPeople", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
				}
			}
			else 
			{
				// Explains why removal was refused: the XP level is checked first, and the missing
				// tool message is shown only when the level requirement is met.
				EconomyLevelData data = GetEconomyData();
				if (data != null) 
				{
					bool bHasMetminimumXPLevel = (data.m_RemovableAt < 0 || data.m_RemovableAt <= Jet.Singleton<Economy>.Instance().XpLevel);
					if (bHasMetminimumXPLevel == false)
					{
						string msg = DictionaryManager.Instance().GetDictionary().GetPhrase("CanRemoveAt");
						MenuLayerHUDProgressIndicators.ShowFloatAwayText(this, string.Format(msg, data.m_RemovableAt), MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
					}
					else 
					{
						bool bHasResourcesToPayRemoval = (Jet.Singleton<Economy>.Instance().GetResourceAmount(data.m_RemovalTool) > 0);
						if (bHasResourcesToPayRemoval == false)
						{
							string msg0 = DictionaryManager.Instance().GetDictionary().GetPhrase("NeedRemoveTool");
							string msg1 = DictionaryManager.Instance().GetDictionary().GetPhrase(data.m_RemovalTool);
							MenuLayerHUDProgressIndicators.ShowFloatAwayText(this, string.Format(msg0, msg1), MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);

						}
					}
				}
			}
		}
		
		// look up "UpgradeCompleteContextLabel" to find the context button rule if it exists
		if (button.m_ID == DictionaryManager.Instance().GetDictionary().GetPhrase("UpgradeCompleteContextLabel"))
		{
			Harvest();
		}
	}

	// -------------------------------------------------------------------------
	// ShowRepairMenu
	public bool ShowRepairMenu(bool force = false, string menuOnDismiss = "")
	{
		// can't trigger if being repaired
		if (IsBeingRepaired())
			return false;
		
		// already at full
		if (GetHealthBarPercent() >= 1.0f)
			return false;
		
		if (IsInvicible())
			return false;

		// A cooldown of 180 game seconds applies unless force is set. With the last trigger at
		// 1000, a call at 1150 is refused and one at 1181 shows the menu; the initial -1 lets the
		// first call through once game time passes 179.
		int gt = PlayerProfile.Instance().GetGameTime();
		int ago = gt - m_LastRepairMenuTrigger;
		
		if (ago > 60 * 3 || force)
		{
			m_LastRepairMenuTrigger = gt;
			
			MenuLayerHUDRepair.ShowMenu(this, menuOnDismiss);
			return true;
		}
		
		return false;
	}

	// -------------------------------------------------------------------------
	// IsShowingContextMenu
	public bool IsShowingContextMenu()
	{
		return m_IsShowingContextMenu;
	}

	// -------------------------------------------------------------------------
	// IsNotBeingBuilt
	public bool IsNotBeingBuilt()
	{
		// Only initial construction counts, so an upgrading building returns true.
		if (m_BuildState == BuildState.eBuildState_Building)
			return false;

		return true;
	}

	// -------------------------------------------------------------------------
	// IsInBuildOrUpgradeState
	public bool IsInBuildOrUpgradeState()
	{
		if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest
		    || m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest
		    || m_BuildState == BuildState.eBuildState_Building
		    || m_BuildState == BuildState.eBuildState_Upgrading)
			return true;

		return false;
	}
	
	// -------------------------------------------------------------------------
	// GetBuildTargetLevel
	public int GetBuildTargetLevel()
	{
		return m_BuildTargetLevel;
	}

	// -------------------------------------------------------------------------
	// UseOffsetCameraWhenSelected. say false to center on item
	public virtual bool UseOffsetCameraWhenSelected()
	{
		return true;
	}

	// -------------------------------------------------------------------------
	// GetAnimalAIPos - point the animals can wander around in 
	public virtual Vector3 GetAnimalAIPos()
	{
		// use grid bounds.
		Vector3 pos = transform.position;
		
		// ok, so the grid size being the actual grid size worked well in situations where 
		// animals could head out of their fence area and then panic - agressively wiggling to get to their goal.
		// so instead, 10% of gridsize either side of the center
		Vector2 gridSize = GetGridSize();
		// Animals stay within 10% of the footprint either side of the centre, so a 10x6 footprint
		// allows plus or minus 1 on x and 0.6 on z; y keeps the building's height.
		float dx = 0;
		float dy = 0;
		
		dx = (gridSize.x * 0.1f);
		dy = (GetGridSize().y * 0.1f);
		
		pos.x = pos.x + UnityEngine.Random.Range(-dx, dx);
		pos.z = pos.z + UnityEngine.Random.Range(-dy, dy);
		return pos;
	}

	// -------------------------------------------------------------------------
	// GetLocationForAIToVisit
	public virtual Vector3 GetLocationForAIToVisit()
	{
		// ok, this is pretty arbitrary using grid size as way ai shuffle around.
		// mostly for the purpose of visiting buildings, maybe some weird orientation thing for decor.
		if (m_RenderAsset != null)
		{
			// Visit markers are child components of the building, searched only when a render
			// asset exists.
			AIVisitMarker[] visitMarkers = GetComponentsInChildren<AIVisitMarker>();
			
			if (visitMarkers.Length > 0)
			{
				// so, if we don't have any free ones..
				if (m_AIVisitMarkersFree.Count <= 0)
				{
					// go through them all
					for (int i = 0; i < visitMarkers.Length; i++)
					{
						// add to free pool
						m_AIVisitMarkersFree.Add(visitMarkers[i].transform.position);
					}
					
					// then shuffle them around
					for (int i = 0; i < m_AIVisitMarkersFree.Count; i++)
					{
						Vector3 temp = m_AIVisitMarkersFree[i];
						// The integer Range excludes its maximum, so the swap partner comes from 0
						// to Count-2; with a single marker the range is (0,0), which returns 0.
						int randomIndex = UnityEngine.Random.Range(0, m_AIVisitMarkersFree.Count - 1);
						m_AIVisitMarkersFree[i] = m_AIVisitMarkersFree[randomIndex];
						m_AIVisitMarkersFree[randomIndex] = temp; 
					}
				}
				
				// ok, lets grab one
				Vector3 pos = m_AIVisitMarkersFree[0];
				
				// snap to terrain
				pos.y = m_GameWorld.GetTerrainHeight(pos.x, pos.z);
				
				// take it out
				m_AIVisitMarkersFree.RemoveAt(0);
				
				// whee
				return pos;
	
			}
		}
		
		// otherwise, use the grid method
		// pick a point along one of the edges
		Vector3 outpos = transform.position;
		
		// Without markers, the point lies on the footprint edge: the integer Range gives 1 to 4,
		// where 1 picks the +x edge, 2 the -x edge, and 3 or 4 the +z edge, each at a random
		// offset along that edge. The height is not snapped to terrain.
		Vector2 gridSize = GetGridSize();
		float xx = gridSize.x * 0.5f;
		float zz = GetGridSize().y * 0.5f;
		
		int rd = UnityEngine.Random.Range(1, 5);
		if (rd == 1)
		{
			outpos.x = outpos.x + xx;
			outpos.z = outpos.z + UnityEngine.Random.Range(-zz, zz);
		}
		else if (rd == 2)
		{
			outpos.x = outpos.x - xx;
			outpos.z = outpos.z + UnityEngine.Random.Range(-zz, zz);
		}
		else if (rd == 3)
		{
			outpos.x = outpos.x - UnityEngine.Random.Range(-xx, xx);
			outpos.z = outpos.z + zz;
		}
		else 
		{
			outpos.x = outpos.x + UnityEngine.Random.Range(-xx, xx);
			outpos.z = outpos.z + zz;
		}
		
		return outpos;
	}

	// -------------------------------------------------------------------------
	// ShouldShowRepairOption
	public bool ShouldShowRepairOption()
	{
		// damaged and not being repaired allready and it has a hp level thats breakable
		return (IsDestroyed() || GetHealthBarPercent() < 1f) && m_MaxHP > 0 && m_IsBeingRepaired == false;
	}

	// -------------------------------------------------------------------------
	// OnReturnFromIdle
	public virtual void OnReturnFromIdle()
	{
		// Clearing both waits lets timers run at once after a long gap instead of waiting for
		// workers to be seen arriving again.
		m_ABuilderHasArrived = true;
		m_SomeoneArrivedToRepair = true;
	}

	// -------------------------------------------------------------------------
	// LateUpdate
	public virtual void LateUpdate()
	{
	}

	// -------------------------------------------------------------------------
	// Update
	public virtual void Update()
	{
		// Nothing else runs on the frame the world instance is first found.
		if (m_GameWorld == null)
		{
			m_GameWorld = GameWorld.GetInstance();
			return;
		}
		
		// refresh about in the case where game world is just loading
		if (!m_GameWorld.IsFullyLoaded()) 
		{
			return;
		}

		// idle check from delta time 
		int gameTime = PlayerProfile.Instance().GetGameTime();
		// A gap of more than 30 game seconds since the last Update counts as a return from idle.
		// On the first loaded frame the previous value is -1, so the gap is game time plus 1.
		int delta = gameTime - m_LastUpdateTimeCheck;
		m_LastUpdateTimeCheck = gameTime;
		if (delta > 30) //seconds
		{
			OnReturnFromIdle();
		}
		
		// update the animation timer
		m_AnimationTimer += Time.deltaTime;

		// update the building sounds
		if (m_AudioSource != null)
		{
			// The idle sound follows the global SFX mute every frame.
			m_AudioSource.enabled = (AudioManager.Instance().IsSFXMuted() == false);
		}
		
		// update the plot markers
		UpdatePlotMarkers();		

		// check placement  
		if (!m_PlacementConfirmed || m_BeingMoved)
		{
			UpdatePlacementMode();
		}
		else
		{
			m_CurrentLocationValid = true;	// could add a collision at a later date etc.. assume it's fine..
		}
		
		// walk around baby walk around
		ProcessAnimals();

		// check repair state and update health
		ProcessRepair();
		
		// process build state
		ProcessBuildState();
		
		// do update operations that need to be done every now and again
		ProcessAssetsState();
		
		// auto upgrade changes building state to upgrading
		ProcessAutoUpgrade();	

		// check destroy state (might not have any health at all..)
		m_IsDestroyed = m_HP <= 0 && m_IsInvicible == false;
		
		// safely rm asset when under construction state changes
		if (m_UnderConstructionAssetToRemove != null)
		{
			// The old asset shrinks by 10% per frame until the magnitude of its scale drops below
			// 0.01. From a scale of 1 on each axis (magnitude about 1.73), that takes 49 frames.
			Vector3 scale = m_UnderConstructionAssetToRemove.transform.localScale;
			scale = scale * 0.9f;
			if (scale.magnitude < 0.01f)
			{
				Destroy(m_UnderConstructionAssetToRemove);
				m_UnderConstructionAssetToRemove = null;
			}
			else
			{
				m_UnderConstructionAssetToRemove.transform.localScale = scale;
			}
			
		}
		
		// prop pop
		if (m_ScaleInModifier < 1.0f)
		{
			
			// The scale-in runs first and the pop applies only after the scale-in has finished.
			m_ScaleInModifier += Time.deltaTime * 6.0f;
			Vector3 final = m_AssetDefaultScale;
			
			m_RenderAsset.transform.localScale = final * m_ScaleInModifier;
		}
		else if (m_ScalePopModifier > 0.0f)
		{
			m_ScalePopModifier -= Time.deltaTime * 2.0f;
			if (m_ScalePopModifier < 0)
				m_ScalePopModifier = 0;
			if(m_RenderAsset != null)
			{
				Vector3 final = m_AssetDefaultScale;
				// The pop stretches only height: a modifier of 0.15 makes the asset 15% taller,
				// then it settles back.
				final.y = final.y * (1.0f + m_ScalePopModifier);
				m_RenderAsset.transform.localScale = final;
			}
		}		
		
		if ( m_ShowLabel )
		{
			if( m_Label == null )
			{
				// create the label
				m_Label = MenuLayerHUDProgressIndicators.AllocateBuildingLabel();
				if (m_Label != null) 
				{
					m_Label.m_Building = this;
					m_Label.m_Label.SetTextTag(m_DatabaseID);

					MenuLayerHUDProgressIndicators.HarvestItem.RefreshBG(m_Label.m_Label, m_Label.m_BG);
				}
			}
			else
			{
				// update the label

				// Hide the label while this building is selected.
				m_Label.m_Root.SetVisible( GameWorld.GetInstance().GetSelectedBuilding() != this );
				m_Label.m_WorldPos = transform.position;
			}
		}
	}
	
	// trigger a pop which can be used when validating the placement or when harvesting completed buildings
	public void TriggerScalePop()
	{
		// Update decays this back to 0 at 2 per second.
		m_ScalePopModifier = 0.15f;
	}
	
	// -------------------------------------------------------------------------
	// ProcessAnimals - animals used in decor currently. need to go client side
	protected void ProcessAnimals()
	{
		// basically, despawn if not runnning
		if (!m_PlacementConfirmed || m_BeingMoved)
		{
			// Animals exist only for a placed building that is not being moved.
			DespawnAllAnimals();
			return;
		}
		
		// ok, if the count is differnet, then fix it
		if (m_DesiredChildAnimalCount != m_ChildAnimals.Count)
		{
			// One animal is spawned or despawned per frame, so going from 0 to a desired 3 takes
			// three frames.
			if (m_ChildAnimals.Count < m_DesiredChildAnimalCount)
			{
				// then add a couple of critters to the flood till we have the perfect amount
				AICharacter newCharacter = m_GameWorld.GetAIManager().SpawnAnimal(m_ChildAnimalID, this);
				m_ChildAnimals.Add(newCharacter);
			}
			else if (m_ChildAnimals.Count > m_DesiredChildAnimalCount)
			{
				// Extra animals are taken from the front of the list, oldest first.
				m_GameWorld.GetAIManager().DespawnCharacter(m_ChildAnimals[0]);
				m_ChildAnimals.RemoveAt(0);
			}
		}
	}

	// -------------------------------------------------------------------------
	// DespawnAllAnimals
	private void DespawnAllAnimals()
	{
		// Despawns every animal through the AI manager and empties the list.
		while (m_ChildAnimals.Count > 0)
		{
			m_GameWorld.GetAIManager().DespawnCharacter(m_ChildAnimals[0]);
			m_ChildAnimals.RemoveAt(0);
		}
	}

	// -------------------------------------------------------------------------
	// ProcessAssetsState
	protected void ProcessAssetsState()
	{
		// A season change invalidates the asset so that the seasonal prefab and material are
		// reloaded.
		if (m_AssetsSeason != Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())
		{
			m_AssetsInvalid = true;
		}
		
		// bob when selected
		if (CanBeSelected() && m_IsSelected)
		{
			// While selected, the whole building's height wobbles by plus or minus 2.5% at 5
			// radians per second; SetSelected(false) restores the default scale.
			transform.localScale = new Vector3(1.0f, 1.0f + (Mathf.Sin(m_AnimationTimer * 5) * 0.025f), 1.0f); 
		}
		
		// unplaced form changed?
		if (m_PlacementConfirmed && m_UsingSilhouetteAsset)
		{
			m_AssetsInvalid = true;
		}
		
		// damaged form changed?
		if (m_IsInvicible == false && IsDestroyed() != m_UsingDamagedAsset)
		{
			m_AssetsInvalid = true;
		}
		
		// reset
		m_IsShowingContextMenu = false;
		
		// process any refresh
		if (m_AssetsInvalid)
		{
			RefreshAssets();
		}
	}
		
	// -------------------------------------------------------------------------
	// GetContextMenuYOffset
	public virtual float GetContextMenuYOffset()
	{
		// in progress ones need to be up high
		if (HasInProgressAction())
		{
			// Buildings with work in progress get no vertical offset; the rest use 150.
			return 0f;
		}

		// otherwise, use the default for 0 sized ones
		return 150f;
	}

	// -------------------------------------------------------------------------
	// HasSpeedUpContextAction
	public virtual bool HasSpeedUpContextAction()
	{
		return HasInProgressAction();
	}
	
	// -------------------------------------------------------------------------
	// HasInProgressAction
	public virtual bool HasInProgressAction()
	{
		if (m_BuildState == BuildState.eBuildState_Building)
		{
			return true;
		}
		
		// Auto-upgrades do not count as in progress, so they get no speed-up button, progress bar
		// or task entry.
		if (m_BuildState == BuildState.eBuildState_Upgrading && m_ShouldAutoUpgrade == false)
		{
			return true;
		}
		
		if (m_BuildState == BuildState.eBuildState_Removing)
		{
			return true;
		}
		
		if (m_IsBeingRepaired)
		{
			return true;
		}
		
		return false;	
	}
	
	// -------------------------------------------------------------------------
	// HasFinishedAction
	public virtual bool HasFinishedAction()
	{
		if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
		{
			return true;
		}
		
		if (m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
		{
			return true;
		}
		
		if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
		{
			return true;
		}
		
		return false;	
	}

	// -------------------------------------------------------------------------
	// ProcessBuildState
	private void ProcessBuildState()
	{
		// check for helpers from the camp fire
		bool completionSlowed = false;
		// Covers every state with builders present, including the ones waiting for harvest.
		if (	m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || 
				m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest ||
				m_BuildState == BuildState.eBuildState_Building || 
				m_BuildState == BuildState.eBuildState_Upgrading || 
				m_BuildState == BuildState.eBuildState_Removing)
		{
			// While the camp fire gathering is on, timers pause and the arrival flag is cleared,
			// so workers must be seen arriving again after it ends.
			if (CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled())
			{
				completionSlowed = true;
				m_ABuilderHasArrived = false;
			}
			else if (m_ABuilderHasArrived == false)
			{
				// check if someone has arrived at their job yet
				for (int i = 0; i < m_Builders.Count; i++)
				{
					if (m_Builders[i].IsAtAllocatedBuilding())
					{
						m_ABuilderHasArrived = true;
						break;
					}
				}
				
				// none left
				if (m_Builders.Count < 1)
				{
					m_ABuilderHasArrived = true;
				}
				
				// not had anyone arrive yet
				if (m_ABuilderHasArrived == false)
				{
					completionSlowed = true;
				}
			}
		}
		
		// switch
		switch (m_BuildState)
		{
		case BuildState.eBuildState_NotPlaced:
			
			break;
			
		case BuildState.eBuildState_Building:
			EconomyLevelData data0 = GetEconomyData();
			EconomyLevelData data1 = GetEconomyDataBuildTargetLevel();
			
			// add the delta time for this farm
			if(m_LastBuildUpdateTime < 0)
			{
				m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
			}
			// Elapsed grows by whole game seconds. The timestamp moves even while slowed, so
			// paused time is skipped rather than saved up: with elapsed 10, last tick at 100 and
			// now 105, elapsed becomes 15, or stays 10 when slowed, and the last tick becomes 105.
			int buildDelta = PlayerProfile.Instance().GetGameTime() - m_LastBuildUpdateTime;
			if (buildDelta > 0)
			{
				if (!completionSlowed)
				{
					m_BuildStateTimeElapsed += buildDelta;
				}
				m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
			}
			
			// parts we need to know the build time for 
			int buildTime = 0;
			if (data1 != null)
			{
				buildTime = data1.m_BuildTimeSeconds;
			}
			else if (data0 != null)
			{
				buildTime = data0.m_BuildTimeSeconds;
			}
			
			// The cheat makes every build finish on this tick.
			if (GameCheats.BYPASS_BUILD_TIMES == true)
				buildTime = 0;
			
			// progress to the next stage
			if (m_BuildStateTimeElapsed >= buildTime)
			{
				// When elapsed reaches the build time, the building waits for harvest and raises
				// the build-complete alert through the virtual hook.
				m_BuildState = BuildState.eBuildState_BuildCompleteWaitingForHarvest;
				SaveDataDirty();
				AddBuildCompleteAlert();
				
				// if build time is zero (i.e. a start quest item) then harvest now
				if (buildTime <= 0)
				{
					// A build time of zero or less goes straight through harvest in the same
					// frame, so the player never sees the waiting state.
					Harvest();
				}
			}
			break;
			
		case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
			
			break;
			
		case BuildState.eBuildState_Idle:
			break;
			
		// Same timing scheme as Building, but it uses the shared elapsed counter for the upgrade
		// toward m_BuildTargetLevel.
		case BuildState.eBuildState_Upgrading:
			EconomyLevelData data2 = GetEconomyData();
			EconomyLevelData data3 = GetEconomyDataBuildTargetLevel();
			
			// add the delta time for this farm
			if(m_LastBuildUpdateTime < 0)
			{
				m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
			}
			int upDelta = PlayerProfile.Instance().GetGameTime() - m_LastBuildUpdateTime;
			if (upDelta > 0)
			{
				if (!completionSlowed)
				{
					m_BuildStateTimeElapsed += upDelta;
				}
				m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
			}
			
			// parts we need to know the build time for 
			int buildTime2 = 0;
			if (data3 != null)
			{
				buildTime2 = data3.m_BuildTimeSeconds;
			}
			else if (data2 != null)
			{
				buildTime2 = data2.m_BuildTimeSeconds;
			}
			
			if (GameCheats.BYPASS_BUILD_TIMES == true)
				buildTime2 = 0;
			
			// progress to the next stage
			if (m_BuildStateTimeElapsed >= buildTime2)
			{
				m_BuildState = BuildState.eBuildState_UpgradeCompleteWaitingForHarvest;
				SaveDataDirty();
				
				// Upgrades raise their alert directly rather than through AddBuildCompleteAlert,
				// so overriding that hook does not change this alert.
				Jet.Singleton<GameAlertManager>.Instance().AddAlert("Alert_UpgradeComplete", this);
				
				// if build time is zero (i.e. a start quest item) then harvest now
				if (buildTime2 <= 0)
				{
					Harvest();
				}
			}
			break;
			
		case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
			
			break;
			
		case BuildState.eBuildState_Removing:
			{
				EconomyLevelData data = GetEconomyData();
			
				// add the delta time for this farm
				if(m_LastRemoveUpdateTime < 0)
				{
					m_LastRemoveUpdateTime = PlayerProfile.Instance().GetGameTime();
				}
				int removeDelta = PlayerProfile.Instance().GetGameTime() - m_LastRemoveUpdateTime;
				if (removeDelta > 0)
				{
					if (!completionSlowed)
					{
						m_RemoveTimeElaped += removeDelta;
					}
					m_LastRemoveUpdateTime = PlayerProfile.Instance().GetGameTime();
				}
				
				// progress to the next stage
				if (m_RemoveTimeElaped >= data.m_RemovalTimeSecs || GameCheats.CAN_REMOVE_ANYTHING)
				{
					m_BuildState = BuildState.eBuildState_RemoveCompleteWaitingForHarvest;
					SaveDataDirty();
				}
			}
			break;
			
		case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
			break;
		
		case BuildState.eBuildState_Count:
			break;
		}
	}
	
	// -------------------------------------------------------------------------
	// SpeedUpRemoveBuilding
	public void SpeedUpRemoveBuilding()
	{
		EconomyLevelData data = GetEconomyData();
		if (data != null)
		{
			// Elapsed is set to the full removal time so the progress bar reads complete.
			m_RemoveTimeElaped = data.m_RemovalTimeSecs;
		}
		m_BuildState = BuildState.eBuildState_RemoveCompleteWaitingForHarvest;
		
		// cancel selection so that the harvest item does not get set incorrectly.
		if (m_GameWorld.GetSelectedBuilding() == this)
		{
			// Deselects the building so that the harvest item is set again for the new waiting
			// state.
			m_GameWorld.CancelCurrentSelection();
		}
		SaveDataDirty();
	}

	// -------------------------------------------------------------------------
	// AddBuildCompleteAlert
	protected virtual void AddBuildCompleteAlert()
	{  
		// Virtual so that subclasses can raise a different alert when construction finishes.
		Jet.Singleton<GameAlertManager>.Instance().AddAlert("Alert_BuildComplete", this);
	}

	// -------------------------------------------------------------------------
	// ShowPlotMarkerWhenSelected
	public virtual bool ShowPlotMarkerWhenSelected()
	{
		// if you want to show the plot marker as normal whenever it's slected, change this to return true
		return false;
	}

	// -------------------------------------------------------------------------
	// UpdatePlotMarkers
	private void UpdatePlotMarkers()
	{
		// While this building is dragged, its own marker shows the confirm colour on a valid spot
		// and red on an invalid one.
		if (IsBeingDragged())
		{
			Color plotCol = Color.white;
			if (GetCurrentLocationValid())
			{
				plotCol = GameConfig.COLOR_CONFIRM;
			}
			else
			{
				plotCol = Color.red;
			}
			m_PlotMarker.SetState(transform.position, GetGridSize(), plotCol);
			m_PlotMarker.SetVisible(true);
			m_PlotMarkerVisible = true;
		}
		else if (m_IsSelected && ShowPlotMarkerWhenSelected())
		{
			m_PlotMarker.SetState(transform.position, GetGridSize(), GameConfig.COLOR_CONFIRM);
			m_PlotMarker.SetVisible(true);
			m_PlotMarkerVisible = true;
		}
		else
		{
			// Otherwise, the marker reacts to whichever other building is being dragged.
			Building b = m_GameWorld.GetDraggingBuilding();
			if (b != null)
			{
				// Auto-sell buildings check even when the dragged building sits on a valid spot,
				// so the player sees which of them would be sold by the drop.
				if (!b.GetCurrentLocationValid() || m_AutoSell)
				{
					// get the grid collision itself
					if (b.CheckForGridCollision(transform.position, GetGridSize(), true))
					{
						SetPlotMarkerCollidedWithObject(true);
					}
					else
					{
						SetPlotMarkerCollidedWithObject(false);
					}
				}
				else
				{
					// hide it when the item being dragged is in a valid location
					SetPlotMarkerCollidedWithObject(false);
				}
				
			}
			else if (m_PlotMarkerVisible)
			{
				// Once nothing is dragged, a visible marker is hidden.
				m_PlotMarker.SetVisible(false);
				SetPlotMarkerCollidedWithObject(false);
			}
		}
	}

	// -------------------------------------------------------------------------
	// SetPlotMarkerCollidedWithObject
	public void SetPlotMarkerCollidedWithObject(bool collided)
	{
		if (m_PlotMarkerCollided != collided || (!m_PlotMarkerVisible && m_PlotMarkerVisible))
		{
			m_PlotMarkerCollided = collided;
			// The dragged building's own marker belongs to UpdatePlotMarkers, so collision colours
			// are skipped for it.
			if (!IsBeingDragged())
			{
				if (collided)
				{
					if (m_AutoSell)
					{
						// Orange marks an auto-sell building that the drop would sell, and red
						// marks a plain overlap.
						m_PlotMarker.SetState(transform.position, GetGridSize(), new Color(1.0f, 0.4f, 0.0f));
					}
					else
					{
						m_PlotMarker.SetState(transform.position, GetGridSize(), Color.red);
					}
					m_PlotMarker.SetVisible(true);
					m_PlotMarkerVisible = true;
				}
				else
				{
					m_PlotMarkerVisible = false;
					m_PlotMarker.SetVisible(false);
				}
			}
		}
	}

	// -------------------------------------------------------------------------
	// GetCurrentLocationValid
	public bool GetCurrentLocationValid()
	{
		return m_CurrentLocationValid;
	}

	// -------------------------------------------------------------------------
	// IsBeingDragged
	public bool IsBeingDragged()
	{
		// A newly bought building counts as dragged until its placement is confirmed.
		return !m_PlacementConfirmed || m_BeingMoved;
	}

	// -------------------------------------------------------------------------
	// HasBeenPlaced
	public bool HasBeenPlaced()
	{
		return m_PlacementConfirmed;
	}

	// -------------------------------------------------------------------------
	// CanBeMoved
	public bool CanBeMoved()
	{
		if (GameCheats.CAN_MOVE_ANYTHING == true)
		{
			return true;
		}
		else
		{
			return m_CanBeMoved;
		}
	}
	
	// -------------------------------------------------------------------------
	// CanBePlacedAnywhere
	public bool CanBePlacedAnywhere()
	{
		return m_CanBuildAnywhere || GameCheats.CAN_BUILD_ANYWHERE;
	}

	// -------------------------------------------------------------------------
	// IsProductionEnabled
	public virtual bool IsProductionEnabled()
	{
		// Production stops while the building is destroyed or the camp fire gathering is on.
		return !IsDestroyed() && (CampFire.GetInstance() == null || !CampFire.GetInstance().IsGatherAtFireEnabled());
	}
	
	// -------------------------------------------------------------------------
	// CanBeSelected
	public virtual bool CanBeSelected()
	{
		if (GameCheats.CAN_SELECT_ANYTHING)
		{
			return true;
		}
		else
		{
			return m_CanBeSelected;
		}
	}

	// -------------------------------------------------------------------------
	// UpdatePlacementMode
	public void UpdatePlacementMode()
	{
		// While the spend confirmation is pending, the building ignores touches.
		if (m_AwaitingPlacementConfirmation)
		{
			return;
		}
		
		TouchData[] touchData = CameraController.GetInstance().GetTouchData();
		int numTouches = CameraController.GetInstance().GetNumTouches();
		
		// first, check if we can be placed
		GameWorld.CanPlaceBuildingResult canPlaceBuildingResult = m_GameWorld.CanPlaceBuilding(this);
		bool canPlaceBuilding = (canPlaceBuildingResult == GameWorld.CanPlaceBuildingResult.eCanPlace);
		m_CurrentLocationValid = canPlaceBuilding;
		
		// released? (touches returned as num==0)
		if (numTouches <= 0)
		{
			// cancel if not valid
			if (canPlaceBuilding)
			{
				// confirm placement?
				if (!m_PlacementConfirmed)
				{
					// A new building goes through purchase, and a moved one just finishes its move
					// and announces it.
					ConfirmPlacement();
				}
				else if (m_BeingMoved)
				{
					m_BeingMoved = false;
					OnBuildingMoved();
				}
				
			}
			else
			{
				
				// fire off analytics for failing to place a building, once, on the release
				if (!m_PlacementConfirmed && touchData[0].releaseThisFrame == true)
				{
					// The failure analytics and messages fire only on the release frame, so
					// holding off-grid does not repeat them.
					AnalyticsEvent analyticsEvent = new AnalyticsEvent("purchaseBuildingFailToPlace");
					analyticsEvent.SetParameter("buildingName", GetDatabaseID());
					Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
				}
				
				// failure message
				if (touchData[0].releaseThisFrame == true)
				{
					switch (canPlaceBuildingResult)
					{
					case GameWorld.CanPlaceBuildingResult.eCanPlace:
						break;
					case GameWorld.CanPlaceBuildingResult.eGroundNotFlat:
						MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingNotFlat", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
						break;
					case GameWorld.CanPlaceBuildingResult.eOutOfBounds:
						MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingOutOfBounds", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
						break;
					case GameWorld.CanPlaceBuildingResult.eOccupiedSpace:
						MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingOccupiedSpace", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
						break;
					case GameWorld.CanPlaceBuildingResult.eUnknown:
						MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingUnknown", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
						break;
					}
				}
				
				// A moved building snaps back to where it was; a new building stays put, flagged
				// invalid, until the player touches it again.
				if (m_PlacementConfirmed)
				{
					CancelPlacement();
				}
				else
				{
					m_PlacedInInvalidLocation = true;
				}
			}
		}
		else
		{
			// placed back in a valid location
			if (m_PlacedInInvalidLocation)
			{
				// On the next touch, hitting this building resumes the drag, while touching
				// elsewhere shows the reason and cancels, which removes an unconfirmed building
				// from the world.
				Building building = CameraController.GetInstance().RayCastPick(touchData[0].position);
				if (building == this)
				{
					// we've hit ourselves, waiting for release..
					m_PlacedInInvalidLocation = false;
				}
				else
				{
					switch (canPlaceBuildingResult)
					{
					case GameWorld.CanPlaceBuildingResult.eCanPlace:
						break;
					case GameWorld.CanPlaceBuildingResult.eGroundNotFlat:
						MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingNotFlat", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
						break;
					case GameWorld.CanPlaceBuildingResult.eOutOfBounds:
						MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingOutOfBounds", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
						break;
					case GameWorld.CanPlaceBuildingResult.eOccupiedSpace:
						MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingOccupiedSpace", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
						break;
					case GameWorld.CanPlaceBuildingResult.eUnknown:
						MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "cantPlaceBuildingUnknown", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
						break;
					}

					// cancel placement
					CancelPlacement();
				}
			}
			
			// follow touch
			if (m_PlacedInInvalidLocation == false)
			{
				// The building follows the terrain under the touch, shifted by the camera's drag
				// offset and snapped to the grid.
				Vector3 pos = m_GameWorld.GetTerrainPosUnderTouch(touchData[0].position + CameraController.GetInstance().GetBuildingScreenSpaceDragOffset());
				
				pos = SnapToGrid(pos, m_GridSize);
				transform.position = pos;

				if (m_LastDragPos != pos)
				{
					// Any movement pushes the auto-rotate back to 1 second, so rotation only
					// starts after holding still.
					m_RotationTimer = 1.0f;
				}
				ProcessAssetRotationCycle();
				m_LastDragPos = pos;
			}
			
		}
	}

	// -------------------------------------------------------------------------
	// ProcessAssetRotationCycle
	private void ProcessAssetRotationCycle()
	{
		// Once the timer runs out, the asset turns 90 degrees and the timer restarts at 0.6
		// seconds, so a held building keeps turning. From 270 the next step gives 360, which wraps
		// to 0.
		m_RotationTimer -= Time.deltaTime;
		if (m_RotationTimer <= 0)
		{
			float rot = GetAssetRotation();
			rot += 90f;

			if (rot >= 360f)
			{
				rot -= 360f;
			}
			
			SetAssetRotation(rot);
			m_RotationTimer = 0.6f;
		}
	}

	// -------------------------------------------------------------------------
	// IsPlacedInInvalidLocation
	public bool IsPlacedInInvalidLocation()
	{
		return m_PlacedInInvalidLocation;
	}

	// -------------------------------------------------------------------------
	// OnBuildingMoved
	public virtual void OnBuildingMoved()
	{
		// feedback
		if (m_WasPlacedByPlayer)
			AudioManager.Instance().PlaySFX("SFX_Putdown");

		// send building move event
		EventManager.Instance().TriggerEvent("bmove", this);
		
		// shuffle nav bots that use this
		m_AIVisitMarkersFree.Clear();
		SaveDataDirty();
		
		// The analytics coordinates are truncated to integers.
		AnalyticsEvent analyticsEvent = new AnalyticsEvent("structureMoved");
		analyticsEvent.SetParameter("buildingName", GetDatabaseID());
		analyticsEvent.SetParameter("xLocation", (int)transform.position.x);
		analyticsEvent.SetParameter("yLocation", (int)transform.position.y);
		analyticsEvent.SetParameter("oldXLocation", (int)m_PreMovePosition.x);
		analyticsEvent.SetParameter("oldYLocation", (int)m_PreMovePosition.y);
		Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
	}

	// -------------------------------------------------------------------------
	// ConfirmPlacement
	public void ConfirmPlacement()
	{
		// Blocks UpdatePlacementMode until the spend callbacks settle the purchase.
		m_AwaitingPlacementConfirmation = true;
		EconomyLevelData data = EconomyDatabase.Instance().GetEntry(m_DatabaseID, m_Level);

		m_PlacementFailureReason = new TechTree.PreReqFailure();
		// Any tech-tree failure other than lacking resources cancels at once. Lacking resources
		// goes on to SpendResources, and its cancel callback handles that case.
		if (!TechTree.Instance().IsBuildingAvailbleForPurchase(data, ref m_PlacementFailureReason) && m_PlacementFailureReason.GetReason() != TechTree.PreReqFailure.Reason.eNotEnoughResource)
		{
			MenuLayerHUDProgressIndicators.ShowFloatAwayText(this, m_PlacementFailureReason.GetExplanation(), MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
			CancelPlacement();
			return;
		}
		
		ResourceBundle spendForItemRes = new ResourceBundle();
		// With the free-build cheat the bundle stays empty, so nothing is charged.
		if (!GameCheats.BUILD_MENU_IS_FREE)
		{
			spendForItemRes.PopulateFromEconomy(data, true);
		}

		// check enough resource 
		Jet.Singleton<Economy>.Instance().SpendResources(spendForItemRes, new ResourceBundle.SpendResourcesDelegate(OnBuildConfirmed), new ResourceBundle.SpendResourcesDelegate(OnBuildCanceled));
		
		AnalyticsEvent analyticsEvent = new AnalyticsEvent("buildStarted");
		analyticsEvent.AddResources(spendForItemRes);
		analyticsEvent.SetParameter("buildingLevel", 1);
		analyticsEvent.SetParameter("buildingName", GetDatabaseID());
		analyticsEvent.SetParameter("xLocation", (int)transform.position.x);
		analyticsEvent.SetParameter("yLocation", (int)transform.position.y);
		analyticsEvent.SetParameter("grindCurrencyCost", spendForItemRes.m_Coins);
		// Reports GetBuildTimeLeft in the current state, which is 0 unless the confirm callback
		// has already started the build.
		analyticsEvent.SetParameter("timeToComplete", GetBuildTimeLeft());
		Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
				
		// Announces the placement to other buildings now, whether or not the purchase has been
		// confirmed yet.
		OnBuildingMoved();
		TriggerScalePop();
		SaveDataDirty();

		MenuLayerHUDBuildMenu.GetInstance().RequestRefreshCanBeBuiltNotifications();
	}

	// -------------------------------------------------------------------------
	// OnBuildConfirmed
	public void OnBuildConfirmed()
	{		
		if (m_GameWorld == null)
		{
			m_GameWorld = GameWorld.GetInstance();
		}
		
		m_AwaitingPlacementConfirmation = false;
		// Confirms placement before StartBuild, so the asset stops being a silhouette on its next
		// refresh.
		m_PlacementConfirmed = true;
		OnBuildingMoved();
		
		// do build
		StartBuild();
		
		// allocate a person to build
		if (!GameCheats.BUILD_MENU_IS_FREE)
		{
			// The builder count always comes from the level 1 entry, since a new building starts
			// at level 1; under the free-build cheat no builders are assigned.
			EconomyLevelData ecodata = EconomyDatabase.Instance().GetEntry(m_DatabaseID, 1);
			m_Builders.AddRange(m_GameWorld.GetPeopleManager().AllocatePeople(ecodata.m_BuildCostPeople, this, PeopleManager.Person.BuildingAllocationReason.eBuildOrUpgrade));
			m_ABuilderHasArrived = false;
		}
		
		// Subclasses that return false let the build clock run without waiting for anyone to
		// arrive.
		if (RequireABuilderToArrive() == false)
		{
			m_ABuilderHasArrived = true;
		}
		
		if (ShouldReOpenBuildMenuOnPurchase())
		{
			MenuLayerHUDBuildMenu.GetInstance().Show();
		}
		
		MenuLayerHUDBuildMenu.GetInstance().RequestRefreshCanBeBuiltNotifications();
		SaveDataDirty();
	}

	// -------------------------------------------------------------------------
	// RequireABuilderToArrive
	public virtual bool RequireABuilderToArrive()
	{
		return true;
	}

	// -------------------------------------------------------------------------
	// ShouldReOpenBuildMenuOnPurchase
	public virtual bool ShouldReOpenBuildMenuOnPurchase()
	{
		return false;
	}
	
	// -------------------------------------------------------------------------
	// OnBuildCanceled
	public void OnBuildCanceled()
	{
		// A lack of resources is reported elsewhere, so the tech-tree explanation is shown only
		// for other reasons.
		if (m_PlacementFailureReason.GetReason() != TechTree.PreReqFailure.Reason.eNotEnoughResource)
		{
			MenuLayerHUDProgressIndicators.ShowFloatAwayText(this, m_PlacementFailureReason.GetExplanation(), MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
		}
		CancelPlacement();
		SaveDataDirty();
	}

	// -------------------------------------------------------------------------
	// StartBuild
	public void StartBuild()
	{
		m_AwaitingPlacementConfirmation = false;
		// The state is set before SetLevel runs below, so that call's database refresh and the
		// asset rebuild see a building under construction.
		m_BuildState = BuildState.eBuildState_Building;
		Jet.Singleton<StatsManager>.Instance().AddToStat("BuildingPurchased", 1);
		
		// Clock and elapsed restart for the new build.
		m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
		m_BuildStateTimeElapsed = 0;
		
		// building created event triggered from here.
		TechTree.Instance().OnCreateBuilding(m_DatabaseID);
		
		// Level 1 resets max and current HP and re-reads the database; the target is also 1, so
		// completion leaves the level unchanged.
		SetLevel(1);
		m_BuildTargetLevel = 1;
		m_AssetsInvalid = true;
		
		SaveDataDirty();
	}

	// -------------------------------------------------------------------------
	// StartUpgrade
	public void StartUpgrade()
	{
		// Nothing happens when the database has no entry for the next level, so the top level
		// cannot be upgraded.
		int newLevel = m_Level + 1;
		EconomyLevelData ecodataBuildTargetLevel = EconomyDatabase.Instance().GetEntry(m_DatabaseID, newLevel);

		if (ecodataBuildTargetLevel != null)
		{
			SaveDataDirty();
			m_BuildState = BuildState.eBuildState_Upgrading;
			m_LastBuildUpdateTime = PlayerProfile.Instance().GetGameTime();
			m_BuildStateTimeElapsed = 0;
			m_BuildTargetLevel = newLevel;
			m_AssetsInvalid = true;
			
			m_ABuilderHasArrived = false;
			// Builders are added, not replaced, using the people cost of the target level.
			m_Builders.AddRange(m_GameWorld.GetPeopleManager().AllocatePeople(ecodataBuildTargetLevel.m_BuildCostPeople, this, PeopleManager.Person.BuildingAllocationReason.eBuildOrUpgrade));
		}
	}

	// -------------------------------------------------------------------------
	// CancelPlacement
	public void CancelPlacement()
	{
		m_AwaitingPlacementConfirmation = false;
		
		// A building never confirmed is removed from the world; a moved one returns to its
		// pre-move spot.
		if (!m_PlacementConfirmed)
		{
		    m_GameWorld.RemoveBuilding(this);
		}
		else if (m_BeingMoved)
		{
			m_BeingMoved = false;
			transform.position = m_PreMovePosition;
		}
		
		SaveDataDirty();
	}
	
	// -------------------------------------------------------------------------
	// RefreshAssets
	public void RefreshAssets()
	{
		// shuffle nav bots that use this
		m_AIVisitMarkersFree.Clear();
		
		SaveDataDirty();
		
		// right, silhouette choice
		m_UsingSilhouetteAsset = false;
		// The asset name is chosen in priority order: the under-construction asset during build
		// phases, then the damaged prefab when destroyed, then the seasonal prefab, then plain
		// AssetPrefab.
		string assetName = string.Empty;
		
		// currently upgrading or newly built?
		if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || 
			m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest || 
			m_BuildState == BuildState.eBuildState_Building || 
			m_BuildState == BuildState.eBuildState_Upgrading)
		{
			// The under-construction asset is looked up at the target level, so an upgrade shows
			// the asset of the level being built.
			JToken underConstructionAsset = GetDatabaseObjectProperty("UnderConstructionAsset", m_BuildTargetLevel);
			assetName = underConstructionAsset != null ? underConstructionAsset.ToString() : string.Empty;
			if (assetName != null && assetName.Length > 0)
			{
				m_UsingUnderConstructionAsset = true;
				
				// A new under-construction asset cancels any shrink still running by destroying
				// the old asset at once.
				if (m_UnderConstructionAssetToRemove)
				{
					Destroy(m_UnderConstructionAssetToRemove);
					m_UnderConstructionAssetToRemove = null;
				}
			}
		}		
		else
		{
			// new entry
			if (m_UsingUnderConstructionAsset)
			{
				// destory BUT we need to scale it out safely..
				m_UnderConstructionAssetToRemove = m_RenderAsset;
				// Starting the scale-in from 0 makes the finished asset grow while the old one
				// shrinks out.
				m_ScaleInModifier = 0;
			}
			m_UsingUnderConstructionAsset = false;
		}
		
		// if its destroyed, get its destroyed asset
		if (IsDestroyed())
		{
			// decor items (those with infinite hp) wont have a damaged prefab.
			JToken damagedPrefabString = GetDatabaseObjectProperty("DamagedPrefab");
			if (damagedPrefabString != null)
			{
				string temp = damagedPrefabString.ToString();
				if (!string.IsNullOrEmpty(temp))
				{
					assetName = temp;
				}
			}
		}
		
		// clear out the current asset
		if (m_RenderAsset != null)
		{
			// The asset already handed to the shrink-out is left for Update to destroy.
			if (m_RenderAsset != m_UnderConstructionAssetToRemove)
			{
				Destroy(m_RenderAsset);
			}
			m_RenderAsset = null;
			m_RenderAssetEnabled = false;
		}
		
		// no prefab? well, go through seasons deciding which skin to use first...
		if (assetName.Length <= 0)
		{
			switch (Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())
			{
			case WeatherManager.Season.eSummer:
				assetName = GetDatabaseObjectString("AssetPrefabSummer");
				break;
			case WeatherManager.Season.eWinter:
				assetName = GetDatabaseObjectString("AssetPrefabWinter");
				break;
			case WeatherManager.Season.eSpring:
				assetName = GetDatabaseObjectString("AssetPrefabSpring");
				break;
			case WeatherManager.Season.eAutumn:
				assetName = GetDatabaseObjectString("AssetPrefabAutumn");
				break;
			}
			
			
			// not set? set from db
			if (assetName.Length <= 0)
			{
				// Falls back to the plain AssetPrefab property when no seasonal prefab is set.
				assetName = GetDatabaseObjectProperty("AssetPrefab").ToString();
			}
		}
		
		// keep season up to date
		m_AssetsSeason = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
		
		// The material follows the same pattern: the seasonal name first, then plain Material.
		string materialName = string.Empty;
		switch (Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())
		{
		case WeatherManager.Season.eSummer:
			materialName = GetDatabaseObjectString("MaterialSummer");
			break;
		case WeatherManager.Season.eWinter:
			materialName = GetDatabaseObjectString("MaterialWinter");
			break;
		case WeatherManager.Season.eSpring:
			materialName = GetDatabaseObjectString("MaterialSpring");
			break;
		case WeatherManager.Season.eAutumn:
			materialName = GetDatabaseObjectString("MaterialAutumn");
			break;
		}
		
		// not set? set from db
		if (materialName.Length <= 0)
		{
			materialName = GetDatabaseObjectString("Material");
		}
		
		//	get the material that we should apply to asset
		Material mat = null;
		if (materialName.Length > 0)
		{
			mat = Resources.Load(materialName) as Material;
		}
		
		// create the asset	
		m_UsingDamagedAsset = IsDestroyed();
		
		GameObject assetPrefab = (GameObject)PlatformUtils.LoadResource(assetName, typeof(GameObject));
		if (assetPrefab != null)
		{
			m_RenderAsset = (GameObject)Instantiate(assetPrefab, new Vector3(), Quaternion.identity);
			m_RenderAssetEnabled = true;
			// The prefab's own scale becomes the base for scale-in and pop.
			m_AssetDefaultScale = m_RenderAsset.transform.localScale;
		}
		
		if (m_RenderAsset != null)
		{
			m_RenderAsset.transform.parent = transform;
			m_RenderAsset.transform.localPosition = new Vector3();
			// The saved rotation is reapplied, since the new instance starts unrotated.
			SetAssetRotation(m_AssetRotationY);
			
			// tint the new material
			Renderer[] renderers = m_RenderAsset.GetComponentsInChildren<Renderer>();
			
			// Unconfirmed buildings get a dark silhouette tint and destroyed ones a reddish dark
			// tint, set through the _Color property. Reading Renderer.material gives each renderer
			// its own material copy, so the tint does not reach the shared asset.
			if (!m_PlacementConfirmed)
			{
				m_UsingSilhouetteAsset = true;
				
				for (int i = 0; i < renderers.Length; i++)
				{
					renderers[i].material.SetColor("_Color", new Color(0.2f, 0.1f, 0.1f));
				}
			}
			else if (m_UsingDamagedAsset)
			{
				//some destroyed assets override the material
				for (int i = 0; i < renderers.Length; i++)
				{
					renderers[i].material.SetColor("_Color", new Color(0.3f, 0.2f, 0.2f));
				}
			}
			
			// set the correct material for the season
			if (mat != null)
			{
				for (int i = 0; i < renderers.Length; i++)
				{
					// Only materials whose name starts with Mat_Build take the seasonal material;
					// other materials on the prefab keep their own.
					if (renderers[i].material.name.StartsWith("Mat_Build"))
					{
						renderers[i].material = mat;
					}
				}
			}
			
			// shadow planes
			for (int i = 0; i < renderers.Length; i++)
			{
				// Any renderer on an object whose name contains "Shadow" gets the shared
				// shadow-plane material.
				if (renderers[i].gameObject.name.Contains("Shadow"))
				{
					if (s_ShadowMat == null)
						s_ShadowMat = Resources.Load("BuildingMaterials/Mat_ShadowPlane") as Material;
					
					renderers[i].material = s_ShadowMat;
				}
			}

			// setup ai obstacles to allow for cutting through navmesh
			NavMeshObstacle[] obstacles = m_RenderAsset.GetComponentsInChildren<NavMeshObstacle>();
			foreach (NavMeshObstacle obstacle in obstacles)
			{
				// Carving lets the obstacles cut holes in the navigation mesh so that AI walks
				// around the building.
				obstacle.carving = true;
			}
		}
		
		// Cleared only after the rebuild, just before the subclass hook runs.
		m_AssetsInvalid = false;
		
		// do any operation after load
		OnAssetsReloaded();
	}

	// -------------------------------------------------------------------------
	// OnAssetsReloaded
	protected virtual void OnAssetsReloaded()
	{
	}

	// -------------------------------------------------------------------------
	// SetLayerRecursively
	private void SetLayerRecursively(GameObject obj, int newLayer)
	{
		// Sets the layer depth-first on the object and all its descendants, skipping null entries.
		if (null == obj)
		{
			return;
		}
		
		obj.layer = newLayer;
		
		foreach (Transform child in obj.transform)
		{
			if (null == child)
				continue;
			
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}
	
	// -------------------------------------------------------------------------
	// HasHarvestAction
	public virtual bool HasHarvestAction()
	{
		if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
		{
			return true;
		}
		
		if (m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
		{
			return true;
		}
		
		if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
		{
			return true;
		}
		
		return false;
	}
	
	// -------------------------------------------------------------------------
	// GetHarvestAction
	public virtual string GetHarvestAction()
	{
		return string.Empty;
	}
	
	// -------------------------------------------------------------------------
	// HasUpgradeAction
	public bool HasUpgradeAction()
	{
		return (m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest);
	}
	
	// -------------------------------------------------------------------------
	// SpeedUpCurrentTask
	public virtual bool SpeedUpCurrentTask()
	{
		SaveDataDirty();
		
		// A running repair takes priority, so a building both upgrading and repairing offers the
		// repair speed-up first.
		if (HasInProgressAction())
		{
			if (m_IsBeingRepaired)
			{
				// Economy.SpeedUpTask gets the completion callback and the time-left getter for
				// the task being rushed.
				Jet.Singleton<Economy>.Instance().SpeedUpTask(CompleteRepair, GetRepairTimeLeft, "SpeedUpRepair");
				return true;
			}
			else
			{
				switch (m_BuildState)
				{
				case BuildState.eBuildState_Building:
					Jet.Singleton<Economy>.Instance().SpeedUpTask(ConfirmSpeedUpBuild, GetBuildTimeLeft, "SpeedUpBuilding");
					return true;
					
				case BuildState.eBuildState_Upgrading:
					Jet.Singleton<Economy>.Instance().SpeedUpTask(ConfirmSpeedUpBuild, GetUpgradeTimeLeft, "SpeedUpUpgrade");
					return true;
					
				case BuildState.eBuildState_Removing:
					Jet.Singleton<Economy>.Instance().SpeedUpTask(SpeedUpRemoveBuilding, GetRemovalTimeLeft, "SpeedUpRemoval");
					return true;
					
				default:
					return false;
				}
			}
		}
		
		return false;
	}

	// -------------------------------------------------------------------------
	// RemoveBuilding
	public virtual void RemoveBuilding()
	{
		// The placement dust or snow effect plays at the spot before the building leaves the
		// world.
		TriggerPlacementVFX();
		m_GameWorld.RemoveBuilding(this);
	}

	// -------------------------------------------------------------------------
	// OnBuildingMovedEvent
	private void OnBuildingMovedEvent(object o = null)
	{
		// there might not be anything passed here (i think there's a timing issue with when you move a building too soon after harvesting) 
		if (o != null)
		{
			Building buildingMoved = o as Building;
			if (buildingMoved != null && buildingMoved != this)
			{
				// An auto-sell building sells itself when another building is moved onto its
				// footprint. The moved building's own check runs with ignoreAutoSell left false,
				// so an auto-sell building being moved never triggers this.
				if (m_AutoSell)
				{
					if (buildingMoved.CheckForGridCollision(transform.position, GetGridSize()))
					{
						SellBuilding();
					}
				}
			}
		}
	}

	// -------------------------------------------------------------------------
	// SellBuilding
	public virtual void SellBuilding()
	{
		float refundPercentageFloat = SettingsDatabase.Instance().GetFloatSetting("SELL_BUILDING_REFUND_PERCENTAGE");
		int buildCost = GetEconomyData().BuildCostCoins;
		// The refund is the level's coin cost times the refund setting, rounded up: a cost of 150
		// at 0.25 gives 37.5, so 38 coins.
		int refundAmount = Mathf.CeilToInt((float)buildCost * refundPercentageFloat);
		if (refundAmount > 0)
		{
			Jet.Singleton<Economy>.Instance().Coins += refundAmount;
			MenuLayerHUDProgressIndicators.CacheAutoSellFloatAwayText(this, refundAmount);
		}
		
		RemoveBuilding();
	}

	// -------------------------------------------------------------------------
	// ConfirmSpeedUpBuild
	public void ConfirmSpeedUpBuild()
	{
		m_BuildStateTimeElapsed += 31449600; // a year in secs..
		
		// Deselects the building so that the harvest item is set again when the state changes on
		// the next tick.
		if (m_GameWorld.GetSelectedBuilding() == this)
		{
			m_GameWorld.CancelCurrentSelection();
		}
	}
	
	// -------------------------------------------------------------------------
	// CompleteUpgrade
	public void CompleteUpgrade()
	{
		CompleteBuild();
	}

	// -------------------------------------------------------------------------
	// CompleteBuild
	public void CompleteBuild()
	{
		int xpAdd = 0;
		// XP, events, stats and effects are granted only for player-placed buildings, and xpAdd
		// stays 0 otherwise.
		if (m_WasPlacedByPlayer)
		{
			TriggerPlacementVFX();
			
			// fire events
			if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
			{
				EventManager.Instance().TriggerEvent("bldcmplt", m_DatabaseID);
			}
			
			// Upgrading is included alongside the waiting state, so an upgrade completed while
			// still running is counted too.
			if (m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest  || m_BuildState == BuildState.eBuildState_Upgrading)
			{
				Jet.Singleton<StatsManager>.Instance().AddToStat("UpgradeComplete", 1, this);
			}
			
			Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eBuildingUpgradeComplete);

			xpAdd = Jet.Singleton<Economy>.Instance().AwardXpForBuilding(this);
		}
		
		m_BuildState = BuildState.eBuildState_Idle;
		m_AssetsInvalid = true;
		// The level is assigned directly rather than through SetLevel: the economy cache refreshes
		// on the next GetEconomyData call because its key no longer matches.
		m_Level = m_BuildTargetLevel;

		// sigh, make sure the level is updated in the tech tree and place holders are reset	
		TechTree.Instance().OnBuildingSetLevel(m_DatabaseID, m_Level);
		
		// remove the people (should be one)
		for (int i = 0; i < m_Builders.Count; i++)
		{
			m_Builders[i].DeAllocate();
		}
		m_Builders.Clear();
		
		// make sure everyone who could be repairing is free etc..
		CompleteRepair();
		SaveDataDirty();
		
		AnalyticsEvent analyticsEvent = new AnalyticsEvent("buildFinished");
		analyticsEvent.SetParameter("buildingLevel", GetLevel());
		analyticsEvent.SetParameter("xpReward", xpAdd);
		analyticsEvent.SetParameter("buildingName", GetDatabaseID());
		Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
	}
	
	// -------------------------------------------------------------------------
	// SetHarvestItem
	public virtual void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
	{
		// npc icon
		if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest ||
			m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
		{
			// Finished builds and upgrades share one icon and differ only in label tag.
			item.SetIcon("SVG/PNG/IconBuildingComplete.png");
			
			if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
			{
				item.m_Label.SetTextTag("BuildCompleteContextLabel");
			} 
			else 
			{
				item.m_Label.SetTextTag("UpgradeCompleteContextLabel");
			}
			
			item.m_Icon.SetPositionY(-21f);
			item.m_Number.SetText(string.Empty);
		}
		else if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
		{
			item.SetIcon("IconBuildingComplete.png");
			item.m_Label.SetTextTag("RemovalCompleteContextLabel");
			item.m_Number.SetText(string.Empty);
			item.m_Icon.SetPositionY(-21f);
		}
		
		item.RefreshBG();
	}
	
	// -------------------------------------------------------------------------
	// SetProgressBar
	public virtual bool SetProgressBar(MenuLayerHUDProgressIndicators.ProgressBar bar)
	{
		if (m_BuildState == BuildState.eBuildState_Building || m_BuildState == BuildState.eBuildState_Upgrading)
		{
			// do not show for replanting
			if (m_BuildState == BuildState.eBuildState_Upgrading && GetEconomyData().m_ShouldAutoUpgrade)
			{
				return false;
			}

			EconomyLevelData data0 = GetEconomyData();
			EconomyLevelData data1 = GetEconomyDataBuildTargetLevel();
			
			int elapsed = m_BuildStateTimeElapsed;
			int buildTime = 0;
			if (data1 != null)
			{
				buildTime = data1.m_BuildTimeSeconds;
			}
			else if (data0 != null)
			{
				buildTime = data0.m_BuildTimeSeconds;
			}
			// The time left is clamped at 0 and the fill is 1 minus the remaining fraction: a 120
			// second build with 30 seconds elapsed has 90 left, a fill of 0.25.
			int timeLeft = buildTime - elapsed;
			
			if (timeLeft < 0)
				timeLeft = 0;
			
			float per = 1 - ((float)timeLeft / (float)buildTime);
			per = Mathf.Clamp(per, 0, 1);
			bar.m_BarAnimationScaleNull.SetScale(new Vector4(per, 1, 1, 1));
			
			// damage icon - temp - change to anim
			bar.SetIcon("SVG/PNG/HUDIcon_DamagedBuilding.png");
			
			bar.m_TimeVal.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
			
			return true;
		}
		else if (m_BuildState == Building.BuildState.eBuildState_Removing)
		{
			EconomyLevelData data = GetEconomyData();
			int elapsed = m_RemoveTimeElaped;
			// The removal bar uses the same formula, with the removal time and removal elapsed.
			int buildTime = data.m_RemovalTimeSecs;
			int timeLeft = buildTime - elapsed;
			
			float per = 1 - ((float)timeLeft / (float)buildTime);
			per = Mathf.Clamp01(per);
			bar.m_BarAnimationScaleNull.SetScale(new Vector4(per, 1, 1, 1));
			
			// The icon is reset only when the tool changes, so it is not reloaded every frame.
			if (bar.m_CurrentIcon != data.m_RemovalTool)
			{
				bar.m_CurrentIcon = data.m_RemovalTool;
				
				Jet.Singleton<Economy>.Instance().SetHUDResourceIcon(bar.m_Icon, data.m_RemovalTool);
			}
			
			bar.m_TimeVal.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
			return true;
		}
		else if (m_IsBeingRepaired)
		{
			// in seconds
			int buildTime = m_RepairTime;
			
			// seconds passed
			int elapsed = m_RepairTimeElapsed;
			
			// seconds to go
			int timeLeft = buildTime - elapsed;
			
			// apply the % done
			float per = 1 - ((float)timeLeft / (float)buildTime);
			per = Mathf.Clamp01(per);
			bar.m_BarAnimationScaleNull.SetScale(new Vector4(per, 1, 1, 1));
			
			// damage icon - temp - change to anim
			bar.SetIcon("SVG/PNG/HUDIcon_DamagedBuilding.png");
			
			bar.m_TimeVal.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
			return true;
		}
		
		return false;
	}

	// -------------------------------------------------------------------------
	// Harvest
	public virtual bool Harvest()
	{
		SaveDataDirty();
		
		// Harvesting a finished build or upgrade pops the asset and completes it; harvesting a
		// finished removal takes the building out of the world.
		if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest ||
			m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
		{
			TriggerScalePop();
			CompleteBuild();
			return true;
		}
		else if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
		{
			RemoveBuilding();
			return true;
		}
		
		return false;
	}

	// -------------------------------------------------------------------------
	// AttemptRepair
	public void AttemptRepair()
	{
		SaveDataDirty();
		
		if (IsInvicible())
		{
			return;
		}
		
		// A repair already running offers a speed-up; otherwise the repair menu opens.
		if (m_IsBeingRepaired)
		{
			Jet.Singleton<Economy>.Instance().SpeedUpTask(CompleteRepair, GetRepairTimeLeft, "SpeedUpRepair");
		}
		else
		{
			MenuLayerHUDRepair.ShowMenu(this, string.Empty);
		}
	}

	// -------------------------------------------------------------------------
	// StartMoveDrag
	public void StartMoveDrag()
	{
		// The start position is kept so that cancelling or saving mid-drag can use it.
		m_BeingMoved = true;
		m_PreMovePosition = transform.position;

		AudioManager.Instance().PlaySFX("SFX_Pickup");
	}
	
	// -------------------------------------------------------------------------
	// SaveDataDirty
	protected void SaveDataDirty()
	{
		// Marks the cached JSON stale and asks the world for an autosave when the world is known.
		if (m_GameWorld != null)
		{
			m_GameWorld.RequestAutoSave();
		}
		m_SaveDataDirty = true;
	}
	
	// -------------------------------------------------------------------------
	// Serialize
	public Newtonsoft.Json.Linq.JObject Serialize()
	{
		// cache the object unless its dirty
		if (m_JSONObject == null || m_SaveDataDirty)
		{
			// Keys go through SaveGameFormat.GetOptimisedID, and DeSerialize reads them back
			// through SaveGameFormat.GetProperty with the same names.
			m_SaveDataDirty = false;
			
			m_JSONObject = new Newtonsoft.Json.Linq.JObject();
			
			//	set the gameobject specific data
			m_JSONObject[SaveGameFormat.GetOptimisedID("DatabaseID")] = GetDatabaseID();
			
			// position can be in move dragging mode
			Vector3 savePos = GetSavePos();
			m_JSONObject[SaveGameFormat.GetOptimisedID("XPos")] = savePos.x;
			m_JSONObject[SaveGameFormat.GetOptimisedID("ZPos")] = savePos.z;
			m_JSONObject[SaveGameFormat.GetOptimisedID("level")] = m_Level;
			m_JSONObject[SaveGameFormat.GetOptimisedID("PlacementConfirmed")] = m_PlacementConfirmed;
			
			// The state is stored as its string ID from GetBuildStateID, not as the enum number.
			m_JSONObject[SaveGameFormat.GetOptimisedID("BuildState")] = GetBuildStateID(m_BuildState);
			m_JSONObject[SaveGameFormat.GetOptimisedID("BuildTargetLevel")] = m_BuildTargetLevel;
			m_JSONObject[SaveGameFormat.GetOptimisedID("AssetRotationY")] = m_AssetRotationY;
			
			//hp!
			m_JSONObject[SaveGameFormat.GetOptimisedID("hp")] = m_HP;
			
			//builders
			Newtonsoft.Json.Linq.JArray peopleBuilding = new Newtonsoft.Json.Linq.JArray();
			// People are stored by ID and looked up again by the people manager on load.
			for (int i = 0; i < m_Builders.Count; i++)
			{
				peopleBuilding.Add(m_Builders[i].Id);
			}
			m_JSONObject[SaveGameFormat.GetOptimisedID("Builders")] = peopleBuilding;
			
			// removing
			m_JSONObject[SaveGameFormat.GetOptimisedID("LastRemoveUpdateTime")] = m_LastRemoveUpdateTime;
			m_JSONObject[SaveGameFormat.GetOptimisedID("RemoveTimeElaped")] = m_RemoveTimeElaped;
			
			// save repair info
			Newtonsoft.Json.Linq.JArray peopleRepairing = new Newtonsoft.Json.Linq.JArray();
			for (int i = 0; i < m_RepairPeople.Count; i++)
			{
				peopleRepairing.Add(m_RepairPeople[i].Id);
			}
			m_JSONObject[SaveGameFormat.GetOptimisedID("RepairPeople")] = peopleRepairing;
			m_JSONObject[SaveGameFormat.GetOptimisedID("IsBeingRepaired")] = m_IsBeingRepaired;
			m_JSONObject[SaveGameFormat.GetOptimisedID("RepairTime")] = m_RepairTime;
			m_JSONObject[SaveGameFormat.GetOptimisedID("RepairStartHP")] = m_RepairStartHP;
			m_JSONObject[SaveGameFormat.GetOptimisedID("LastRepairUpdateTime")] = m_LastRepairUpdateTime;
			m_JSONObject[SaveGameFormat.GetOptimisedID("RepairTimeElapsed")] = m_RepairTimeElapsed;
			m_JSONObject[SaveGameFormat.GetOptimisedID("LastBuildUpdateTime")] = m_LastBuildUpdateTime;
			m_JSONObject[SaveGameFormat.GetOptimisedID("BuildStateTimeElapsed")] = m_BuildStateTimeElapsed;
		}
		
		// any sub class stuff
		Serialize(ref m_JSONObject);
		
		return m_JSONObject;
	}
	
	// -------------------------------------------------------------------------
	// Serialize
	protected virtual void Serialize(ref Newtonsoft.Json.Linq.JObject data)
	{
	}
	
	// -------------------------------------------------------------------------
	// DeSerialize
	public virtual void DeSerialize(Newtonsoft.Json.Linq.JToken data)
	{
		
		// game world hasn't been assigned yet on load etc..
		if (m_GameWorld == null)
		{
			m_GameWorld = GameWorld.GetInstance();
		}
		
		// Placement comes first, then SetLevel, which needs the database object already set and
		// resets HP to max; the saved HP below then overrides that reset.
		JToken jsonToken = SaveGameFormat.GetProperty(data, "PlacementConfirmed");
		if (jsonToken != null)
		{
			m_PlacementConfirmed = (bool)jsonToken;
		}
		
		// bind to database (must have db set already!)
		jsonToken = SaveGameFormat.GetProperty(data, "level");
		if (jsonToken != null)
		{
			SetLevel((int)jsonToken);
		}
		else
		{
			// Saves without a level load at level 1.
			SetLevel(1);
		}
		
		jsonToken = SaveGameFormat.GetProperty(data, "hp");
		if (jsonToken != null)
		{
			m_HP = (float)jsonToken;
		}
		else
		{
			m_HP = m_MaxHP;
		}
		
		jsonToken = SaveGameFormat.GetProperty(data, "BuildState");
		if (jsonToken != null)
		{
			// An unknown ID loads as eBuildState_Count, which ProcessBuildState ignores.
			m_BuildState = GetBuildStateFromID(jsonToken.ToString());
		}
		else
		{
			m_BuildState = BuildState.eBuildState_Idle;
		}
		
		jsonToken = SaveGameFormat.GetProperty(data, "BuildTargetLevel");
		if (jsonToken != null)
		{
			m_BuildTargetLevel = (int)jsonToken;
		}
		
		jsonToken = SaveGameFormat.GetProperty(data, "AssetRotationY");
		if (jsonToken != null)
		{
			SetAssetRotation((float)jsonToken);
		}
		
		if (SaveGameFormat.GetProperty(data, "Builders") != null)
		{
			// Saved builders are re-allocated by ID and appended to the current list; the repair
			// list below is cleared first.
			JArray pbJson = SaveGameFormat.GetProperty(data, "Builders") as JArray;
			for (int i = 0; i < pbJson.Count; i++)
			{
				PeopleManager.Person person = m_GameWorld.GetPeopleManager().GetPersonById((int)pbJson[i]);
				person.AllocateToBuilding(this, PeopleManager.Person.BuildingAllocationReason.eBuildOrUpgrade);
				m_Builders.Add(person);
			}
		}
		
		if (SaveGameFormat.GetProperty(data, "LastRemoveUpdateTime") != null)
		{
			m_LastRemoveUpdateTime = (int)SaveGameFormat.GetProperty(data, "LastRemoveUpdateTime");
		}
		
		if (SaveGameFormat.GetProperty(data, "RemoveTimeElaped") != null)
		{
			m_RemoveTimeElaped = (int)SaveGameFormat.GetProperty(data, "RemoveTimeElaped");
		}
		
		// save repair info
		if (SaveGameFormat.GetProperty(data, "RepairPeople") != null)
		{
			m_RepairPeople.Clear();
			JArray pbJson = SaveGameFormat.GetProperty(data, "RepairPeople") as JArray;
			for (int i = 0; i < pbJson.Count; i++)
			{
				PeopleManager.Person person = m_GameWorld.GetPeopleManager().GetPersonById((int)pbJson[i]);
				person.AllocateToBuilding(this, PeopleManager.Person.BuildingAllocationReason.eRepair);
				m_RepairPeople.Add(person);
			}
		}
		
		if (SaveGameFormat.GetProperty(data, "IsBeingRepaired") != null)
		{	
			m_IsBeingRepaired = (bool)SaveGameFormat.GetProperty(data, "IsBeingRepaired");
		}
		
		if (SaveGameFormat.GetProperty(data, "LastRepairUpdateTime") != null)
		{	
			m_LastRepairUpdateTime = (int)SaveGameFormat.GetProperty(data, "LastRepairUpdateTime");
		}
		
		if (SaveGameFormat.GetProperty(data, "RepairTimeElapsed") != null)
		{	
			m_RepairTimeElapsed = (int)SaveGameFormat.GetProperty(data, "RepairTimeElapsed");
		}
		
		if (SaveGameFormat.GetProperty(data, "LastBuildUpdateTime") != null)
		{	
			m_LastBuildUpdateTime = (int)SaveGameFormat.GetProperty(data, "LastBuildUpdateTime");
		}
		
		if (SaveGameFormat.GetProperty(data, "BuildStateTimeElapsed") != null)
		{	
			m_BuildStateTimeElapsed = (int)SaveGameFormat.GetProperty(data, "BuildStateTimeElapsed");
		}
		
		if (SaveGameFormat.GetProperty(data, "RepairTime") != null)
		{	
			m_RepairTime = (int)SaveGameFormat.GetProperty(data, "RepairTime");
		}
		
		if (SaveGameFormat.GetProperty(data, "RepairStartHP") != null)
		{	
			m_RepairStartHP = (float)SaveGameFormat.GetProperty(data, "RepairStartHP");
		}
		
		// trigger added
		TechTree.Instance().OnCreateBuilding(m_DatabaseID);
		TechTree.Instance().OnBuildingSetLevel(m_DatabaseID, m_Level);
		SaveDataDirty();
	}
	
	// -------------------------------------------------------------------------
	// GetStatusText
	public string GetStatusText()
	{
		switch (m_BuildState)
		{
		// Only Building and Upgrading have status text; every other state gives empty.
		case BuildState.eBuildState_NotPlaced:
			break;
			
		case BuildState.eBuildState_Building:
			return "Building";
			
		case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
			break;
			
		case BuildState.eBuildState_Idle:
			break;
			
		case BuildState.eBuildState_Upgrading:
			return "Upgrading";
			
		case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
			break;
			
		case BuildState.eBuildState_Removing:
			break;
			
		case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
			break;
			
		case BuildState.eBuildState_Count:
			break;
		}
		
		return string.Empty;
	}

	// -------------------------------------------------------------------------
	// GetBuildStateID
	public static string GetBuildStateID(BuildState bs)
	{
		// These strings are what saves store; changing one stops saves written with the old string
		// from matching on load.
		switch (bs)
		{
		case BuildState.eBuildState_NotPlaced:
			return "NP";
			
		case BuildState.eBuildState_Building:
			return "BUILDING";
			
		case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
			return "BUILDHARVEST";
			
		case BuildState.eBuildState_Idle:
			return "IDLE";
			
		case BuildState.eBuildState_Upgrading:
			return "UPG";
			
		case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
			return "UPGHARVEST";
			
		case BuildState.eBuildState_Removing:
			return "REMOVING";
			
		case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
			return "REMOVEHARVEST";
			
		case BuildState.eBuildState_Count:
		default:
			// Count and unknown values log an error and return empty.
			Debug.LogError("INVALID BUILD STATE : DOES THE ENUM MATCH THE LOOKUP FUNCTION?");
			break;
		}
		
		return string.Empty;
	}
	
	// -------------------------------------------------------------------------
	// GetBuildStateFromID
	public BuildState GetBuildStateFromID(string id)
	{
		// Scans the numeric states from 0 up to Count; the aliases after Count share earlier
		// values and are never produced. An ID that matches nothing returns Count.
		for (int i = 0; i < (int)BuildState.eBuildState_Count; i++)
		{
			string state = GetBuildStateID((BuildState)i);
			
			if (state == id)
			{
				return((BuildState)i);
			}
		}
		
		return BuildState.eBuildState_Count;
	}
	
	// -------------------------------------------------------------------------
	// GetBuildState
	public BuildState GetBuildState()
	{
		return m_BuildState;
	}
	
	// -------------------------------------------------------------------------
	// SetAssetRotation
	public virtual void SetAssetRotation(float y)
	{
		// Stored even with no render asset, so RefreshAssets applies it to the next asset.
		m_AssetRotationY = y;
		
		if (m_RenderAsset != null)
		{
			m_RenderAsset.transform.localRotation = Quaternion.Euler(0, m_AssetRotationY, 0);
		}
	}

	// -------------------------------------------------------------------------
	// GetAssetRotation
	public float GetAssetRotation()
	{
		return m_AssetRotationY;
	}

	// -------------------------------------------------------------------------
	// SetSelected.
	public void SetSelected(bool selected, bool triggerMenu = true)
	{
		m_IsSelected = selected;
		
		if (m_IsSelected)
		{
			// we have to be placed to harvest
			if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
			{
				Harvest();
			}
			
			if (triggerMenu)
			{
				ShowWhenSelected();
			}
			
			EventManager.Instance().TriggerEvent("bsel", GetDatabaseID());
			
			if (m_Birds > 0)
			{
				// The roll is 0 to 99 plus the shared bias and must exceed 90: the first chance is
				// 9%, each miss adds 10 to the bias across all buildings (19% after one miss), and
				// a hit resets the bias to 0.
				int rr = UnityEngine.Random.Range(0, 100) + s_BirdsRandomBias;
				if (rr > 90)
				{
					s_BirdsRandomBias = 0;
					for (int i = 0; i < m_Birds; i++)
					{
						m_GameWorld.GetAIManager().SpawnBird(transform.position + new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), 0.0f, UnityEngine.Random.Range(-1.0f, 1.0f)));
					}
				}
				else
				{
					s_BirdsRandomBias += 10;
				}
			}
			
		}
		else
		{
			// Deselecting restores the default scale, which undoes the bob.
			transform.localScale = m_DefaultScale;
		}
	}

	// -------------------------------------------------------------------------
	// ShowWhenSelected.
	protected virtual void ShowWhenSelected()
	{
	}

	// -------------------------------------------------------------------------
	// GetAIInteractionAnimation.
	public virtual AnimationMappings.AnimationID GetAIInteractionAnimation(PeopleManager.Person person)
	{
		// Only removers get the tool animations; everyone else uses the plain interaction.
		if (m_BuildState == BuildState.eBuildState_Removing && m_Builders.Contains(person))
		{
			if (m_UseAxeToRemove)
			{
				return AnimationMappings.AnimationID.Interact_WithAxe;
			}
			else
			{
				return AnimationMappings.AnimationID.Interact_WithHammer;
			}
		}
		
		return AnimationMappings.AnimationID.Interact;
	}
	
	// -------------------------------------------------------------------------
	// WorkersAllocated
	public virtual int WorkersAllocated
	{
		get { return m_Builders.Count; }
	}
	
	// -------------------------------------------------------------------------
	// GetHP
	public float GetHP()
	{
		return m_HP;
	}
	
	// -------------------------------------------------------------------------
	// GetMaxHP
	public float GetMaxHP()
	{
		return m_MaxHP;
	}
	
	// -------------------------------------------------------------------------
	// IsInvicible
	public bool IsInvicible()
	{
		return m_IsInvicible;
	}
	
	// -------------------------------------------------------------------------
	// GetHealthPercent
	public float GetHealthPercent()
	{
		if (m_IsInvicible)
			return 1.0f;
		
		// Invincible buildings report full health; otherwise the ratio is clamped to 0 to 1.
		return Mathf.Clamp( m_HP / m_MaxHP, 0, 1 );
	}
	
	// -------------------------------------------------------------------------
	// GetHealthBarPercent
	public float GetHealthBarPercent()
	{
		if (m_IsInvicible)
			return 1.0f;
		
		float healthPercentRaw = GetHealthPercent();
		// Health above the penalty start shows as full; below it the bar scales to that threshold:
		// with a start of 0.5, health 0.25 shows as 0.5.
		float penalityStartHealth = SettingsDatabase.Instance().GetFloatSetting("BuildingDamageHealthStartPenalty");
		if (healthPercentRaw > penalityStartHealth)
		{
			return 1.0f;
		}
		else if (healthPercentRaw < 0.0f)
		{
			return 0;
		}
		else
		{
			return healthPercentRaw / penalityStartHealth;
		}
	}	
	
	// -------------------------------------------------------------------------
	// ShouldApplyProductionPenaltyWhenDamaged
	public virtual bool ShouldApplyProductionPenaltyWhenDamaged()
	{
		return false;
	}
	
	// -------------------------------------------------------------------------
	// GetProductionTimePenaltyRatio
	public float GetProductionTimePenaltyRatio()
	{
		if (ShouldApplyProductionPenaltyWhenDamaged() == false)
		{
			return 0;
		}
		
		float healthPercentRaw = GetHealthBarPercent();
		if (healthPercentRaw >= 1f)
		{
			return 0;
		}
		
		// A destroyed building takes the full penalty; otherwise the penalty is the bar deficit
		// times the maximum: bar 0.5 with a maximum of 0.4 gives 0.2.
		float maxPenaltyAmount = SettingsDatabase.Instance().GetFloatSetting("BuildingDamagePenaltyPercentMax");
		if (IsDestroyed())
		{
			return maxPenaltyAmount;
		}
		else
		{
			return ((1f - healthPercentRaw) * maxPenaltyAmount);
		}		
	}
	
	// -------------------------------------------------------------------------
	// ApplyDamage
	public void ApplyDamage(float hp)
	{
		// Only idle buildings that are not invincible take damage, so work in progress is
		// protected; HP never goes below 0.
		if (!m_IsInvicible && m_BuildState == BuildState.eBuildState_Idle)
		{
			m_HP -= hp;
			if (m_HP < 0.0f)
			{
				m_HP = 0;
			}
			SaveDataDirty();
		}
	}	
	
	// -------------------------------------------------------------------------
	// IsBeingRepaired
	public bool IsBeingRepaired()
	{
		return m_IsBeingRepaired;
	}
	
	// -------------------------------------------------------------------------
	// ProcessRepair
	private void ProcessRepair()
	{
		if (m_IsBeingRepaired)
		{
			// check for pausage from the camp fire
			bool completionSlowed = (CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled());
			
			if (m_SomeoneArrivedToRepair == false)
			{
				// check if someone has arrived at their job yet
				for (int i = 0; i < m_RepairPeople.Count; i++)
				{
					// need only one to arrive to pass..
					if (m_RepairPeople[i].IsAtAllocatedBuilding())
					{
						m_SomeoneArrivedToRepair = true;
						break;
					}
				}
				
				// not had anyone arrive yet
				if (m_SomeoneArrivedToRepair == false)
				{
					completionSlowed = true;
				}
			}
			
			// add the delta time for process
			if(m_LastRepairUpdateTime < 0)
			{
				m_LastRepairUpdateTime = PlayerProfile.Instance().GetGameTime();
			}
			// Same tick scheme as ProcessBuildState: the timestamp moves even while paused, so
			// paused time is skipped.
			int delta = PlayerProfile.Instance().GetGameTime() - m_LastRepairUpdateTime;
			if (delta > 0)
			{
				if (!completionSlowed)
				{
					m_RepairTimeElapsed += delta;
				}
				m_LastRepairUpdateTime = PlayerProfile.Instance().GetGameTime();
			}
			
			// in seconds
			int buildTime = m_RepairTime;
			
			// seconds passed
			int elapsed = m_RepairTimeElapsed;
			
			// seconds to go
			int timeLeft = buildTime - elapsed;
			
			// apply the % done
			float per = 1 - ((float)timeLeft / (float)buildTime);
			per = Mathf.Clamp01(per);
			
			// done?
			if (timeLeft <= 0)
			{
				CompleteRepair();
				Jet.Singleton<GameAlertManager>.Instance().AddAlert("Alert_RepairComplete", this);
				
			}
			else
			{
				// set the hp value
				m_HP = Mathf.Lerp(m_RepairStartHP, m_MaxHP, per);
				
			}
		}
	}	
	
	// -------------------------------------------------------------------------
	// GetRepairTimeLeft
	public int GetRepairTimeLeft()
	{
		if (m_IsBeingRepaired)
		{
			// in seconds
			int buildTime = m_RepairTime;
			
			// seconds passed
			int elapsed = m_RepairTimeElapsed;
			
			// seconds to go
			int timeLeft = buildTime - elapsed;
			
			// Not clamped, so the value can go negative if elapsed overshoots.
			return(timeLeft);
		}
		return 0;
	}

	public int GetBuildTimeLeft()
	{
		if (m_BuildState == BuildState.eBuildState_Building)
		{
			EconomyLevelData data0 = GetEconomyData();
			EconomyLevelData data1 = GetEconomyDataBuildTargetLevel();
			
			int elapsed = m_BuildStateTimeElapsed;
			int buildTime = 0;
			if (data1 != null)
			{
				buildTime = data1.m_BuildTimeSeconds;
			}
			else if (data0 != null)
			{
				buildTime = data0.m_BuildTimeSeconds;
			}
			// Not clamped; a large speed-up makes this negative until ProcessBuildState changes
			// the state.
			int timeLeft = buildTime - elapsed;
			
			return timeLeft;
		}
		return 0;
	}

	public int GetUpgradeTimeLeft()
	{
		if (m_BuildState == BuildState.eBuildState_Upgrading)
		{
			EconomyLevelData data0 = GetEconomyData();
			EconomyLevelData data1 = GetEconomyDataBuildTargetLevel();
			
			int elapsed = m_BuildStateTimeElapsed;
			int buildTime = 0;
			if (data1 != null)
			{
				buildTime = data1.m_BuildTimeSeconds;
			}
			else if (data0 != null)
			{
				buildTime = data0.m_BuildTimeSeconds;
			}
			// Uses the same shared elapsed counter as the build timer.
			int timeLeft = buildTime - elapsed;
			
			return timeLeft;
		}
		return 0;
	}

	public int GetRemovalTimeLeft()
	{
		if (m_BuildState == BuildState.eBuildState_Removing)
		{
			EconomyLevelData data = GetEconomyData();
			int elapsed = m_RemoveTimeElaped;
			// Counts down from the current level's removal time.
			int buildTime = data.m_RemovalTimeSecs;
			int timeLeft = buildTime - elapsed;
			
			return timeLeft;
		}
		return 0;
	}	
	
	// -------------------------------------------------------------------------
	// CompleteRepair
	public void CompleteRepair()
	{
		SaveDataDirty();
		
		// Also called from CompleteBuild and the repair-all event when no repair is running; then
		// it only refills HP and clears the flag.
		m_HP = m_MaxHP;
		m_IsBeingRepaired = false;
		
		// The stat is counted and people are released only when repairers were assigned.
		if (m_RepairPeople != null && m_RepairPeople.Count > 0)
		{
			Jet.Singleton<StatsManager>.Instance().AddToStat("RepairComplete", 1);
			m_GameWorld.GetPeopleManager().DeAllocatePeople(m_RepairPeople);
			m_RepairPeople.Clear();
		}
		
	}
	
	// -------------------------------------------------------------------------
	// StartRepair
	public void StartRepair()
	{
		// A repair already running is left alone, so repeated calls never reset its timer.
		if (!m_IsBeingRepaired)
		{
			Jet.Singleton<StatsManager>.Instance().AddToStat("StartRepair", 1);
			
			// fresh start
			m_RepairPeople = m_GameWorld.GetPeopleManager().AllocatePeople( 1, this, PeopleManager.Person.BuildingAllocationReason.eRepair );
			
			// should be instant
			m_LastRepairUpdateTime = PlayerProfile.Instance().GetGameTime();
			m_RepairTimeElapsed = 0;
			m_RepairStartHP = GetHP(); // for the lerp
			// The duration is taken now from the missing health, so later damage does not lengthen
			// a running repair.
			m_RepairTime = GetSecondsRequiredForFullRepair();
			m_IsBeingRepaired = true;
			
			m_SomeoneArrivedToRepair = false;
				
			AnalyticsEvent analyticsEvent = new AnalyticsEvent("repairStarted");
			
			analyticsEvent.SetParameter("xLocation", (int)transform.position.x);
			analyticsEvent.SetParameter("yLocation", (int)transform.position.y);
			analyticsEvent.SetParameter("timeToComplete", m_RepairTime);
			analyticsEvent.SetParameter("buildingName", GetDatabaseID());
			Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
			
			SaveDataDirty();
		}
	}
	
	// -------------------------------------------------------------------------
	// GetNumPeopleRequiredForRepair
	public int GetNumPeopleRequiredForRepair()
	{
		return 1;
	}	
	
	// -------------------------------------------------------------------------
	// GetSecondsRequiredForFullRepair
	public int GetSecondsRequiredForFullRepair()
	{
		// A building at full health needs no repair time.
		if (m_HP >= m_MaxHP)
		{
			return 0;
		}
		
		// take the building's repair time is max time to take:
		float takeTime = GetEconomyData().m_RepairTimeSeconds;
		float per = 1 - GetHealthPercent();
		
		// apply the percent per second to the full repair time and return this as no of seconds to go
		int secs = (int)(takeTime * per);
		return(secs);
	}	
	
	// -------------------------------------------------------------------------
	// IsDestroyed
	public bool IsDestroyed()
	{
		return m_IsDestroyed;
	}

	// -------------------------------------------------------------------------
	// OnDisableAllRenderEvent
	public void OnDisableAllRenderEvent(object o)
	{
		if (m_RenderAsset != null)
		{
			// Hides every renderer of the current asset; the next RefreshAssets builds a fresh
			// asset with renderers enabled.
			Renderer[] renderers = m_RenderAsset.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renderers)
			{
				r.enabled = false;
			}
		}
	}
	
	// -------------------------------------------------------------------------
	// OnRefreshAssetsEvent
	public void OnRefreshAssetsEvent(object o)
	{
		// The asset rebuild happens on the next ProcessAssetsState.
		m_AssetsInvalid = true;
	}	
	
	// -------------------------------------------------------------------------
	// ApplyDailyDamage
	public void ApplyDailyDamage(float days = 1f)
	{
		float damageDecayPercentPerDay = SettingsDatabase.Instance().GetFloatSetting("DailyDamagePercent") / 100f;
		// Damage is a percentage of current HP, so decay slows over time: 10% a day takes 100 to
		// 90, then to 81.
		float hpLostPerDay = (m_HP * damageDecayPercentPerDay);
		ApplyDamage(hpLostPerDay);
	}

	// -------------------------------------------------------------------------
	// OnQueueLocalNotifications
	public virtual void OnQueueLocalNotifications(object o)
	{
		if (m_BuildState == BuildState.eBuildState_Building)
		{
			int timeLeft = GetBuildTimeLeft();
			
			// The target time is the current wall-clock time plus the build's remaining game
			// seconds.
			DateTime targetTime = DateTime.Now + new TimeSpan(0, 0, timeLeft);
			
			string alertMessage = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("LNBuild"), DictionaryManager.GetPhraseFromDefultDictionary(this.GetDatabaseID()));
			
			// The identifier includes the database ID, so buildings of different types get
			// distinct notifications.
			PlayerProfile.Instance().GameNotifications.QueueLocalNotification(GameNotifications.Category.eBuild, targetTime, alertMessage, "LNBuild_" + this.GetDatabaseID());
		}
		else if (m_BuildState == BuildState.eBuildState_Upgrading)
		{
			int timeLeft = GetUpgradeTimeLeft();
			
			DateTime targetTime = DateTime.Now + new TimeSpan(0, 0, timeLeft);
			
			string alertMessage = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("LNUpgrade"), DictionaryManager.GetPhraseFromDefultDictionary(this.GetDatabaseID()));
			
			PlayerProfile.Instance().GameNotifications.QueueLocalNotification(GameNotifications.Category.eUpgrade, targetTime, alertMessage, "LNUpgrade" + this.GetDatabaseID());
		}
	}
	
	// -------------------------------------------------------------------------
	// OnDamageAllBuildingsEvent
	public void OnDamageAllBuildingsEvent(object o)
	{
		float hp = 0;
		if (o != null)
		{
			// The payload must be a boxed float; a null payload means no damage.
			hp = (float)o;
		}
		ApplyDamage(hp);
	}
	
	// -------------------------------------------------------------------------
	// OnRepairAllBuildings
	public void OnRepairAllBuildings(object o)
	{
		CompleteRepair();
	}
	
	// -------------------------------------------------------------------------
	// DamageAllBuildings
	public static void DamageAllBuildings(float hp)
	{
		// Broadcast to every registered building, each of which runs OnDamageAllBuildingsEvent.
		EventManager.Instance().TriggerEvent("dmgall", hp);
	}
	
	// -------------------------------------------------------------------------
	// RepairAllBuildings
	public static void RepairAllBuildings()
	{
		EventManager.Instance().TriggerEvent("repall", null);
	}
	
	// -------------------------------------------------------------------------
	// ShowRanderAsset
	public void ShowRanderAsset(bool hide)
	{
		// Passing true activates the asset and false deactivates it; the state is stored even when
		// no asset exists yet.
		if (hide != m_RenderAssetEnabled)
		{
			m_RenderAssetEnabled = hide;
			if (m_RenderAsset != null)
			{
				m_RenderAsset.gameObject.SetActive(hide);
			}
		}
	}

	// -------------------------------------------------------------------------
	// GetPlotMarkerLocalOffset
	public virtual Vector3 GetPlotMarkerLocalOffset()
	{
		return Vector3.zero;
	}
	
	// -------------------------------------------------------------------------
	// TriggerPlacementVFX
	public void TriggerPlacementVFX()
	{
		GameObject leafTrailVFX = null;
		if (Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason() == WeatherManager.Season.eWinter)
		{
			leafTrailVFX = Resources.Load(m_PlacementVFXWinter) as GameObject;
		}
		else
		{
			leafTrailVFX = Resources.Load(m_PlacementVFX) as GameObject;
		}
		
		if (leafTrailVFX != null)
		{
			GameObject leafEffect = (GameObject)Instantiate(leafTrailVFX);
			leafEffect.transform.position = transform.position;
			
			// scale the effect to the building's footprint
			float divConstant = 4f;
			float gridScale = GetGridSize().x;
			float scale = gridScale / divConstant;
			leafEffect.transform.localScale = new Vector3(scale, scale, scale);			
		}
	}

	// -------------------------------------------------------------------------
	// IsBuilder.
	public bool IsBuilder(AICharacter ch)
	{
		// Compares the character's person against the builder list.
		return m_Builders.Contains(ch.GetPerson());
	}

	// -------------------------------------------------------------------------
	// SetPlacedByPlayer
	public void SetPlacedByPlayer(bool wasPlacedByPlayer)
	{
		m_WasPlacedByPlayer = wasPlacedByPlayer;
	}

	// -------------------------------------------------------------------------
	// GetCurrentActionName
	public virtual string GetCurrentActionName(PeopleManager.Person person)
	{
		// Builder roles are checked before repair roles, so a person on both lists reports the
		// build action.
		if (m_Builders.Contains(person))
		{
			switch (m_BuildState)
			{
			case BuildState.eBuildState_Building:
			case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
				return "Action_Building";
			case BuildState.eBuildState_Upgrading:
			case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
				return "Action_Upgrading";
			case BuildState.eBuildState_Removing:
			case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
				return "Action_Removing";
			}
		}
		if (m_RepairPeople.Contains(person))
		{
			return "Action_Repairing";
		}


		return string.Empty;
	}

	// -------------------------------------------------------------------------
	// GetCurrentActionIcon
	public virtual string GetCurrentActionIcon(PeopleManager.Person person)
	{
		if (m_Builders.Contains(person))
		{
			switch (m_BuildState)
			{
			case BuildState.eBuildState_Building:
			case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
				return "HUDResourceIcon_Hammer.png";
			case BuildState.eBuildState_Upgrading:
			case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
				return "HUDResourceIcon_Hammer.png";
			case BuildState.eBuildState_Removing:
			case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
				// Removal shows the axe or hammer icon according to the removal tool.
				if (m_UseAxeToRemove)
				{
					return "HUDResourceIcon_Axe.png";
				}
				else
				{
					return "HUDResourceIcon_Hammer.png";
				}
			default:
				return "HUDResourceIcon_Hammer.png";
			}
		}
		if (m_RepairPeople.Contains(person))
		{
			return "HUDResourceIcon_Hammer.png";
		}
		
		return string.Empty;
	}

	// -------------------------------------------------------------------------
	// ProcessAutoUpgrade.
	private void ProcessAutoUpgrade()
	{
		// An idle building starts the next upgrade when the database has that level, and a
		// finished upgrade is harvested in the same frame, so auto-upgrading buildings climb
		// levels unattended.
		if (ShouldAutoUpgrade())
		{
			if (m_BuildState == BuildState.eBuildState_Idle)
			{
				// attepmt to start an upgrade
				int newLevel = GetLevel() + 1;
				EconomyLevelData ecoDataTarget = EconomyDatabase.Instance().GetEntry (GetDatabaseID(), newLevel);
				
				if (ecoDataTarget != null)
				{
					StartUpgrade();
				}
			}
			else if (m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
			{
				// harvest when complete
				Harvest();
			}
		}
	}
	
	// -------------------------------------------------------------------------
	// ShouldAutoUpgrade
	public bool ShouldAutoUpgrade()
	{
		return m_ShouldAutoUpgrade;
	}
	
	// -------------------------------------------------------------------------
	// build states
	public enum BuildState
	{
		/// <summary>
		/// The numeric order matters: GetBuildStateFromID scans values 0 to Count, and saves store
		/// the string IDs mapped from these values.
		/// </summary>
		eBuildState_NotPlaced = 0,
		eBuildState_Building,
		eBuildState_BuildCompleteWaitingForHarvest,
		eBuildState_Idle,
		eBuildState_Upgrading,
		eBuildState_UpgradeCompleteWaitingForHarvest,
		eBuildState_Removing,
		eBuildState_RemoveCompleteWaitingForHarvest,
		/// <summary>
		/// Serves as the loop bound and as the marker for an unknown saved state.
		/// </summary>
		eBuildState_Count,
		/// <summary>
		/// Aliases. Default is the state a building starts in. Building is the build in progress.
		/// Dead is a building that never got placed, so the tech tree never counted it.
		/// </summary>
		eBuildState_Default = eBuildState_NotPlaced,
		eBuilding = eBuildState_Building,
		eDead = eBuildState_NotPlaced
	}
	
}
