/*
 * Drives the single camp fire building: it spawns a fire effect at a database-configured offset,
 * hides that effect while the building is under construction or upgrade, and offers context
 * buttons that toggle a gather-at-fire flag or open the quest and camp status menus. The flag is
 * reachable through a static instance, and crafting buildings read it each frame to pause their
 * tasks. Start registers the instance and loads the effect, ExtractDBProperties sets its offset,
 * and SetAssetRotation keeps it aligned with the building's rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jet;
using Jet.SVG;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


public class CampFire : Building
{
	public const string GATHER_AT_FIRE_TITLE = "GatherAtFire";
	/// <summary>
	/// Spawned effect child; it stays null when the prefab fails to load, and every use checks for
	/// that.
	/// </summary>
	private GameObject m_CampFireVFX = null;
	/// <summary>
	/// Local offset of the effect, read from FirePosX and FirePosZ with a fixed height of 0.1.
	/// </summary>
	private Vector3 m_CampFirePos = new Vector3();
	/// <summary>
	/// Mirrors the effect's active state so that Update calls SetActive only when the build state
	/// changes.
	/// </summary>
	private bool m_CampFireEnabled = true;
	/// <summary>
	/// Gates the gather and return-to-work buttons; Update clears it every frame once the world is
	/// loaded.
	/// </summary>
	private bool m_GatherAtFireAllowed = false;
	/// <summary>
	/// The player's choice to gather; CraftingBuilding.Update reads it through
	/// IsGatherAtFireEnabled and pauses every crafting task while it is true.
	/// </summary>
	private bool m_GatherAtFireDesired = false;
	
	/// <summary>
	/// Most recently started camp fire. Start overwrites it, and OnDestroy clears it only when it
	/// still points at the fire being destroyed, so removing an older duplicate leaves the newer
	/// one registered.
	/// </summary>
	private static CampFire s_Instance = null;
	
	public static CampFire GetInstance()
	{
		return s_Instance;
	}
	
	public override void SetAssetRotation(float y)
	{
		base.SetAssetRotation(y);
		
		if (m_CampFireVFX != null)
		{
			// Rotates the offset by y+180 degrees about the vertical axis; for an offset of (1,
			// 0.1, 0) and y = 0 the effect lands at roughly (-1, 0.1, 0).
			m_CampFireVFX.transform.localPosition = Quaternion.Euler(0,y+180,0)*m_CampFirePos;
		}
	}
	
	public override bool RequireABuilderToArrive()
	{
		return false;
	}

	protected override void ShowWhenSelected()
	{
		base.ShowWhenSelected();
		
		// A damaged fire that is not already being repaired shows the repair menu first, and
		// selection stops here only if that menu actually opened.
		if (GetHealthBarPercent() < 1 && !IsBeingRepaired() && ShowRepairMenu(false, string.Empty))
		{
			return;
		}

		if (IsNotBeingBuilt())
		{
			// Opens the quest board unless the camp status menu is already up or the quest board
			// is hidden.
			if (MenuRoot.Instance().GetCurrentMenuName() != "CampStatus" && QuestManager.Instance().GetElementVisibility(UIElement.eHUD_QuestBoard))
			{
				MenuRoot.Instance().StartMenu("Quests", false);
			}
		}
	}
	
	protected override void AddContextButtons(ref List<ContextButton> buttons)
	{
		// Returning before the base call leaves the list with no buttons at all while a menu
		// transition runs.
		if (MenuRoot.Instance().IsChangingMenu()) {
			return;
		}
		
		base.AddContextButtons(ref buttons);
		if (IsNotBeingBuilt())
		{
			if (m_GatherAtFireAllowed)
			{
				if (m_GatherAtFireDesired == false)
				{
					buttons.Add(new ContextButton(CampFire.GATHER_AT_FIRE_TITLE,"HUDIcon_GatherAtFire.png", true, false, false));
				}
				else
				{
					buttons.Add(new ContextButton("ReturnToWork","HUDIcon_ReturnToWork.png", true, false, false));
				}
			}

			if (QuestManager.Instance().GetElementVisibility(UIElement.eContext_CampFireInfo) || QuestManager.Instance().GetElementVisibility(UIElement.eHUD_People))
			{
				string currentMenu = MenuRoot.Instance().GetCurrentMenuName();

				if (currentMenu == "Quests" || currentMenu == "Upgrade")
				{
					buttons.Add(new ContextButton("CampStatus",ContextButton.Icon.Info, true, false, false));
				}
				else if (currentMenu == "CampStatus")
				{
					buttons.Add(new ContextButton("QuestBoard",ContextButton.Icon.Quests, true, false, false));
				}
				else if (currentMenu == "Upgrade")
				{
					buttons.Add(new ContextButton("QuestBoard",ContextButton.Icon.Quests, true, false, false));
					buttons.Add(new ContextButton("CampStatus",ContextButton.Icon.Info, true, false, false));
				}
			}
		}
	}
	
	public override void Update()
	{
		if (GameWorld.GetInstance() == null) {
			return;
		}
		
		if (!GameWorld.GetInstance().IsFullyLoaded())
		{
			return;
		}
		
		base.Update();
		
		
		// toggle gather at camp off
		m_GatherAtFireAllowed = false;
		
		// the CampFire VFX to disable when not operational
		if (m_CampFireVFX != null)
		{
			if (IsInBuildOrUpgradeState() && m_CampFireEnabled)
			{
				m_CampFireVFX.SetActive(false);
				m_CampFireEnabled = false;
			}
			else if (!IsInBuildOrUpgradeState() && !m_CampFireEnabled)
			{
				m_CampFireVFX.SetActive(true);
				m_CampFireEnabled = true;
			}
		}
	}

	public override void OnContextButton(ContextButton button)
	{		
		base.OnContextButton(button);

		if (button.m_ID == GATHER_AT_FIRE_TITLE)
		{
			m_GatherAtFireDesired = true;
			
			AnalyticsEvent event_db = new AnalyticsEvent("gatherCamp");
			event_db.SetParameter("weatherCondition", Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather().m_ID);
			Jet.Singleton<Analytics>.Instance().RecordEvent(event_db);		
		}
		else if (button.m_ID.Contains("ReturnToWork"))
		{
			m_GatherAtFireDesired = false;
			
			AnalyticsEvent event_db = new AnalyticsEvent("disperseCamp");
			event_db.SetParameter("weatherCondition", Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather().m_ID);
			Jet.Singleton<Analytics>.Instance().RecordEvent(event_db);	
		}
		else if (button.m_ID == "CampStatus")
		{
			MenuLayerHUDCampStatus.OpenMenu(MenuLayerHUDCampStatus.Tab.eCamp);
		}
		else if (button.m_ID == "QuestBoard")
		{
			MenuRoot.Instance().StartMenu("Quests", false);
		}

	}
	
	public bool IsGatherAtFireEnabled()
	{
		return m_GatherAtFireDesired;
	}
	
	public void SetGatherAtFire(bool shouldGather)
	{
		m_GatherAtFireDesired = shouldGather;
	}
	
	public override void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
		
		base.OnDestroy();
	}
	
	public override void Start()
	{
		if (s_Instance != null)
		{
			UnityEngine.Debug.LogWarning("There are multiple camp fires, the most recent one will be used");
		}
		s_Instance = this;
		
		base.Start();
		
		GameObject campFire = Resources.Load("Prefabs/Effects/CampFire/CampFireVFX") as GameObject;
		if (campFire != null)
		{
			m_CampFireVFX = GameObject.Instantiate(campFire) as GameObject;
			m_CampFireVFX.transform.parent = transform;
			m_CampFireVFX.transform.localPosition = m_CampFirePos;
		}
	}
	
	protected override void ExtractDBProperties()
	{
		base.ExtractDBProperties();
		
		var posX = 0.0f;
		var posZ = 0.0f;
		
		{
			JToken tmp = GetDatabaseObjectProperty("FirePosX");
			if (tmp != null)
			{
				posX = (float)tmp;
			}
		}
		
		{
			JToken tmp = GetDatabaseObjectProperty("FirePosZ");
			if (tmp != null)
			{
				posZ = (float)tmp;
			}
		}
		
		m_CampFirePos = new Vector3(posX, 0.1f, posZ);
		
		// Repositions the effect when it already exists; when it does not, Start places it at
		// m_CampFirePos on spawning.
		if (m_CampFireVFX != null)
		{
			m_CampFireVFX.transform.localPosition = m_CampFirePos;
		}
		
		Jet.Singleton<StatsManager>.Instance().SetStat("BuildCampFire", m_Level);
	}

	public override bool Harvest()
	{
		if (!base.Harvest())
		{
		}
		
		// Reports success whatever base.Harvest returns.
		return true;
	}

	public override void OnBuildingMoved()
	{
		base.OnBuildingMoved();
		// Raises the cfmove event with no payload after the base move handling.
		EventManager.Instance().TriggerEvent("cfmove", null);
	}
}
