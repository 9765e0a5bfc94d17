/*
 * Runs the slide-out camp status panel. It has a camp tab, showing a wellbeing percentage and a
 * scrolling list of stat counters, and a people tab, showing a scrolling list of everyone, some
 * with a random quoted message. OpenMenu stores the wanted tab in a static field that EnterPage
 * and the delayed refresh in Process read and ExitPage resets. Instance caches the SVG nodes once.
 * SetTab then toggles their visibility and rebuilds the active tab's scroller, and Process steers
 * the camera and turns menu events into tab switches, follow targets and name popups.
 */
using System.Collections.Generic;

using Jet.Menus;
using Jet.SVG;

public class MenuLayerHUDCampStatus : MenuLayerSlideOutMenu
{
	public enum Tab
	{
		eCamp,
		ePeople,
	};

	private Tab m_Tab = Tab.eCamp;

	private SVGText m_WellBeingNumber = null;
	private SVGImage m_WellBeingImage = null;

	private SVGEntity m_CampTabButton = null;
	private SVGEntity m_PeopleTabButton = null;

	private SVGEntity m_CampStatsRoot = null;
	private SVGEntity m_PeopleStatusRoot = null;

	private SVGEntity m_PeopleScrollRoot = null;
	private SVGEntity m_StatsScrollRoot = null;
	private MenuScrollPanel m_PeopleScrollPanel = null;
	private MenuScrollPanel m_StatsScrollPanel = null;

	private List<MenuOptionPeopleStatusRow.RowData> m_PeopleScrollData = new List<MenuOptionPeopleStatusRow.RowData>();
	private List<MenuOptionCampStatRow.RowData> m_StatsScrollData = new List<MenuOptionCampStatRow.RowData>();

	/// <summary>
	/// Static so OpenMenu can set it before the layer is entered; ExitPage puts it back to eCamp.
	/// </summary>
	private static Tab s_DefaultTab = Tab.eCamp;

	/// <summary>
	/// Character the camera tracks on the people tab; set from a row tap, cleared on entry and
	/// whenever the camp tab is active.
	/// </summary>
	private AICharacter m_FollowPerson = null;

	/// <summary>
	/// Stat keys shown on the camp tab, in this order; each key gives both the dictionary title
	/// ("StatName_" + key) and the StatsManager lookup.
	/// </summary>
	private List<string> m_StatsToDisplay = new List<string>();

	SVGEntity m_PeopleMenuBottom = null;

	/// <summary>
	/// Countdown in seconds; when Process takes it from above zero to zero or below, it forces one
	/// more SetTab.
	/// </summary>
	private float m_ForceRefresh = 0.0f;

	private enum MenuAction
	{
		eExit = 1601,
		ePeopleTab = 1602,
		eCampTab = 1603,
		eAddSettler = 1630,
	}


	public override bool Instance()
	{
		bool returnVal = base.Instance();

		m_StatsToDisplay.Add("SeasonComplete");
		m_StatsToDisplay.Add("ItemHarvest");
		m_StatsToDisplay.Add("ScavengeHarvest");
		m_StatsToDisplay.Add("CraftComplete");
		m_StatsToDisplay.Add("ProductionCancelled");
		m_StatsToDisplay.Add("BuildingPurchased");
		m_StatsToDisplay.Add("UpgradeComplete");
		m_StatsToDisplay.Add("StartRepair");
		m_StatsToDisplay.Add("RepairComplete");
		m_StatsToDisplay.Add("QuestComplete");
		m_StatsToDisplay.Add("QuestCanceled");
		m_StatsToDisplay.Add("AchivementClaimed");
		m_StatsToDisplay.Add("PopulationIncrease");
		m_StatsToDisplay.Add("PopulationDecrease");
		m_StatsToDisplay.Add("ObstacleRemoved");
		m_StatsToDisplay.Add("SpaceCleared");
		m_StatsToDisplay.Add("WeatherEventComplete");

		m_CampTabButton = GetSVGResource().Find("CampTab");
		m_PeopleTabButton = GetSVGResource().Find("PeopleTab");
		m_CampStatsRoot = GetSVGResource().Find("CampStats_Root");
		m_PeopleStatusRoot = GetSVGResource().Find("People_Root");
		m_PeopleScrollPanel = FindScrollPanel("People_Scroll_NULL");
		m_StatsScrollPanel = FindScrollPanel("Stats_Scroll_NULL");
		m_PeopleScrollRoot = GetSVGResource().Find("People_ScrollArea");
		m_StatsScrollRoot = GetSVGResource().Find("Stats_ScrollArea");

		m_WellBeingNumber = GetSVGResource().FindText("VAR_Wellbeing");
		m_WellBeingImage = GetSVGResource().FindImage("Fire_WellbeingImage");

		m_PeopleMenuBottom = GetSVGResource().Find("AddPeopleArea");

		// On the iPad aspect the scroll areas are made taller by dividing their height, e.g. a
		// 100-unit people area becomes about 129.9 and a 100-unit stats area about 144.9, while
		// three right-side groups are scaled to 0.8.
		if (MenuRoot.Instance().IsIPadAspect())
		{
			UnityEngine.Vector2 size = m_PeopleScrollRoot.GetSize();
			size.y /= 0.77f;
			m_PeopleScrollRoot.SetSize(size);
			size = m_StatsScrollRoot.GetSize();
			size.y /= 0.69f;
			m_StatsScrollRoot.SetSize(size);

			((GeNode)GetSVGResource().Find("Right:aligntop")).SetScale(0.8f);
			((GeNode)GetSVGResource().Find("Right:alignbottom")).SetScale(0.8f);
			((GeNode)GetSVGResource().Find("Right:AlignBottom_001")).SetScale(0.8f);
		}
		m_PeopleScrollRoot.SetClipBox(true, true);
		m_StatsScrollRoot.SetClipBox(true, true);

		return returnVal;
	}


	/// <summary>
	/// If the status menu is already current, the live layer switches tab directly; otherwise the
	/// menu is started and EnterPage later reads s_DefaultTab.
	/// </summary>
	public static void OpenMenu(Tab defaultTab)
	{
		s_DefaultTab = defaultTab;

		if (MenuRoot.Instance().GetCurrentMenuName() == "CampStatus")
		{
			MenuLayerHUDCampStatus currentCampStatus = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDCampStatus") as MenuLayerHUDCampStatus;
			if (currentCampStatus != null)
			{
				currentCampStatus.SetTab(defaultTab);
			}
		}
		else
		{
			MenuRoot.Instance().StartMenu("CampStatus", false);
		}
	}

	/// <summary>
	/// Returns the tab asked for by the last OpenMenu, or eCamp after an exit, which need not be
	/// the tab showing now; GetCurrentTab gives that.
	/// </summary>
	public static Tab GetOpenedTab()
	{
		return s_DefaultTab;
	}

	public override void EnterPage()
	{
		// The building to select and frame is the camp fire, or on the people tab the building
		// with ID "Shelter1" when one exists.
		m_InstigatingBuilding = CampFire.GetInstance();
		if (s_DefaultTab == Tab.ePeople)
		{
			Building shelter1 = GameWorld.GetInstance().FindBuildingByID("Shelter1");
			if (shelter1 != null)
				m_InstigatingBuilding = shelter1;
		}

		GameWorld.GetInstance().SelectBuilding(m_InstigatingBuilding, true);

		// Emptying and resetting both panels clears rows from the previous visit; SetTab then
		// fills only the active tab's panel.
		m_PeopleScrollPanel.SetVirtualSize(0);
		m_StatsScrollPanel.SetVirtualSize(0);
		m_PeopleScrollPanel.Reset();
		m_StatsScrollPanel.Reset();

		// The forced SetTab below runs now and again about 0.1 s later from Process, so the list
		// is rebuilt twice on entry.
		m_ForceRefresh = 0.1f;

		SetTab(s_DefaultTab, true);

		m_FollowPerson = null;

		base.EnterPage();
	}

	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if (!base.ExitPage(action))
		{
			return false;
		}

		CameraController.GetInstance().SuppressAutoScroll(false);
		// Makes an entry that doesn't come through OpenMenu start on the camp tab; auto-scroll is
		// re-enabled above, undoing the suppression used while following a person.
		s_DefaultTab = Tab.eCamp;

		return true;
	}

	public override bool Animate()
	{
		bool returnVal = base.Animate();
		return returnVal;
	}

	public override void Process()
	{
		base.Process();
		// While another layer has focus, camera steering and event handling pause.
		if (!this.HasFocus()) return;

		if (m_ForceRefresh > 0.0f)
		{
			m_ForceRefresh -= UnityEngine.Time.deltaTime;
			if (m_ForceRefresh <= 0.0f)
				SetTab(s_DefaultTab, true);
		}

		// Camera target by priority: the camp fire on the camp tab, else the followed person, else
		// the instigating building. The offset is a quarter of the camera's pixel width in
		// negative x, e.g. -256 for a 1024-pixel camera.
		if (m_Tab == Tab.eCamp)
		{
			m_FollowPerson = null;
			CameraController.GetInstance().SuppressAutoScroll(false);
			if (CampFire.GetInstance() != null)
			{
				CameraController.GetInstance().ScrollTowardsWorldPoint(CampFire.GetInstance().transform.position, new UnityEngine.Vector3(CameraController.GetInstance().GetCamera().pixelWidth * -0.25f, 0, 0));
			}	
		}
		else if (m_FollowPerson != null)
		{
			CameraController.GetInstance().SuppressAutoScroll(true);
			CameraController.GetInstance().ScrollTowardsWorldPoint(m_FollowPerson.transform.position, new UnityEngine.Vector3(CameraController.GetInstance().GetCamera().pixelWidth * -0.25f, 0, 0));
		}
		else if (m_InstigatingBuilding != null)
		{
			CameraController.GetInstance().ScrollTowardsWorldPoint(m_InstigatingBuilding.transform.position, new UnityEngine.Vector3(CameraController.GetInstance().GetCamera().pixelWidth * -0.25f , 0, 0 ));
		}
		//Handle menu events
		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if (menuEvent != (int)MenuInputHandler.eMenuEvents.eNothing)
		{
			MenuAction action = (MenuAction)menuEvent;
			switch (action)
			{
			case MenuAction.eExit:
				CloseMenu("HUD");
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuInputHandler.eMenuEvents.eNothing;
				break;

			case MenuAction.eCampTab:
				SetTab(Tab.eCamp);
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuInputHandler.eMenuEvents.eNothing;
				break;
			case MenuAction.ePeopleTab:
				SetTab(Tab.ePeople);
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuInputHandler.eMenuEvents.eNothing;
				break;

			case MenuAction.eAddSettler:
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuInputHandler.eMenuEvents.eNothing;
				MenuRoot.Instance().StartMenu("GetPeople", false);
				break;

			}

			//Handle selecting people to follow
			if (menuEvent >= 1610 && menuEvent <= 1615)
			{
				int index = menuEvent - 1610;
				if(m_Tab == Tab.ePeople)
				{
					index = m_PeopleScrollPanel.GetVirtualIndex(index);
					if(index >= 0 && index < m_PeopleScrollData.Count)
					{
						m_FollowPerson = m_PeopleScrollData[index].m_Person.m_AICharacter;
					}
				}

				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuInputHandler.eMenuEvents.eNothing;
			}

			//Handle opening the name popup
			if (menuEvent >= 1620 && menuEvent <= 1625)
			{
				int index = menuEvent - 1620;
				if (m_Tab == Tab.ePeople)
				{
					index = m_PeopleScrollPanel.GetVirtualIndex(index);
					if (index >= 0 && index < m_PeopleScrollData.Count)
					{
						PeopleManager.Person person = m_PeopleScrollData[index].m_Person;
						MenuLayerCharacterNamePopup.ShowPopup(person);
					}
				}

				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuInputHandler.eMenuEvents.eNothing;
			}
		}
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}

	public void SetTab(Tab tab, bool forceRefresh = false)
	{
		// Returns early only when the tab is unchanged and not forced; a forced call on the same
		// tab skips the transition animation but still rebuilds the list.
		if (tab == m_Tab && !forceRefresh) return;

		if(m_Tab != tab)
		{
			if (tab == Tab.eCamp)
			{
				GetSubAnimationPlayer(0).PlaySequence("Tab2-1");
			}
			else if (tab == Tab.ePeople)
			{
				GetSubAnimationPlayer(0).PlaySequence("Tab1-2");
			}
		}
		m_PeopleMenuBottom.SetVisible(tab == Tab.ePeople);
		m_Tab = tab;

		switch(m_Tab)
		{
		case Tab.eCamp:
			m_CampStatsRoot.SetVisible(true);
			m_PeopleStatusRoot.SetVisible(false);
			m_PeopleScrollRoot.SetVisible(false);
			m_StatsScrollRoot.SetVisible(true);
			// The level lookup uses the raw value; only the shown number is clamped to 0–100 and
			// rounded, e.g. 104.6 shows "100%", -3 shows "0%", and 57.5 rounds to even as "58%".
			float wellBeing = Jet.Singleton<StatsManager>.Instance().GetWellBeing();
			CampFireDatabase.CampFireLevel wellbeingLevel = CampFireDatabase.Instance().GetLevelData(wellBeing);
			//Clamp
			if (wellBeing < 0)
				wellBeing = 0;
			if (wellBeing > 100)
				wellBeing = 100;
			m_WellBeingNumber.SetText(((int)System.Math.Round(wellBeing)).ToString() + "%");
			m_WellBeingImage.SetTextureFromPath(wellbeingLevel.m_UIImage);

			PopulateStatsScroller();
			break;

		case Tab.ePeople:
			m_CampStatsRoot.SetVisible(false);
			m_PeopleStatusRoot.SetVisible(true);
			m_PeopleScrollRoot.SetVisible(true);
			m_StatsScrollRoot.SetVisible(false);

			PopulatePeopleScroller();
			break;
		}
	}

	private void PopulatePeopleScroller()
	{
		m_PeopleScrollData.Clear();
		List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();

		MenuOptionPeopleStatusRow.RowData data = new MenuOptionPeopleStatusRow.RowData();
		
		for (int i = 0; i < people.Count; i++)
		{
			data = new MenuOptionPeopleStatusRow.RowData();
			data.m_Person = people[i];
			data.m_PeopleStatusMessage = string.Empty;
			m_PeopleScrollData.Add(data);
		}

		// Integer Random.Range excludes the max, so with 8 people 2 or 3 messages are tried; with
		// fewer than 4 people the result is 0 and none are.
		int numMessages = UnityEngine.Random.Range(m_PeopleScrollData.Count/4, m_PeopleScrollData.Count/2);

		for(int i = 0; i < numMessages; i++)
		{
			int index = UnityEngine.Random.Range(0, m_PeopleScrollData.Count);
			
			// From a random start, rows that already have a message are skipped forward, wrapping
			// to 0, for at most one pass over everyone; a row whose lookup returns no message
			// stays empty but still ends the search.
			int attempts = people.Count;
			while(attempts > 0)
			{
				if (index < 0 || index >= people.Count) index = 0;
				if(m_PeopleScrollData[index].m_PeopleStatusMessage.Length > 0)
				{
					index += 1;
					attempts -= 1;
				}
				else
				{
					string message = CharacterMessageDatabase.Instance().GetMessage(m_PeopleScrollData[index].m_Person);
					if(string.IsNullOrEmpty(message) == false)
					{
						m_PeopleScrollData[index].m_PeopleStatusMessage = "\"" + message + "\"" ;
					}
					break;
				}
			}
		}

		MenuOptionPeopleStatusRow.SetData(m_PeopleScrollData);
		
		m_PeopleScrollPanel.SetVirtualSize(m_PeopleScrollData.Count);
		m_PeopleScrollPanel.Reset();

		m_PeopleScrollPanel.RefreshItems();

	}

	/// <summary>
	/// One row per key in m_StatsToDisplay, titled from the dictionary and valued from the stat's
	/// ToString; the panel is then sized, reset to the top and refreshed.
	/// </summary>
	private void PopulateStatsScroller()
	{
		m_StatsScrollData.Clear();

		MenuOptionCampStatRow.RowData data = null;
		int count = m_StatsToDisplay.Count;
		for (int i = 0; i < count; i++)
		{
			data = new MenuOptionCampStatRow.RowData();
			data.m_Title0 = DictionaryManager.Instance().GetDictionary().GetPhrase("StatName_" + m_StatsToDisplay[i]);
			data.m_Value0 = Jet.Singleton<StatsManager>.Instance().GetStat(m_StatsToDisplay[i]).ToString();
			m_StatsScrollData.Add(data);
		}
		MenuOptionCampStatRow.SetData(m_StatsScrollData);

		m_StatsScrollPanel.SetVirtualSize(m_StatsScrollData.Count);
		m_StatsScrollPanel.Reset();

		m_StatsScrollPanel.RefreshItems();
	}

	public Tab GetCurrentTab()
	{
		return m_Tab;
	}

	public AICharacter GetCurrentFollowCharacter()
	{
		return m_FollowPerson;
	}
}
