/*
 * Lists every in-progress task from the game world's buildings with its remaining time and premium
 * cost, and lets the player pay to finish one task or all of them. Entering the page fills the
 * static task list through each building's AddToTaskMenu. RecalculatePrices then refreshes times,
 * drops finished tasks, sorts by time left and prices the discounted all-tasks option. Process
 * re-runs that recalculation when game time differs from the last fetch and maps button events
 * onto list entries through the scroll panel. An empty list sends the menu back to the HUD.
 */
using UnityEngine;
using Jet;
using System.Collections.Generic;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerTaskMenu : MenuLayerYZMenu
{
	/// <summary>
	/// Eight task buttons, 1510 to 1517, correspond to the visible scroll slots; 1501 closes the
	/// menu and 1502 buys all.
	/// </summary>
	private enum MenuAction
	{
		eExit = 1501,
		eAll,
		eTask0 = 1510,
		eTask1,
		eTask2,
		eTask3,
		eTask4,
		eTask5,
		eTask6,
		eTask7
	};

    public class TaskData
    {
        public TaskData() { }
        /// <summary>
        /// Snapshots time left and cost at construction. A task with no building keeps the given
        /// icon. For a task with a building and no icon, the icon path is the building's render
        /// image, built from its database ID.
        /// </summary>
        public TaskData(Building building, MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate callback, MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate timeLeftUpdate, string icon, string taskName, int duration) 
        {
            m_BuildingHandle = building;
            m_Callback = callback;
            m_TimeLeftCallback = timeLeftUpdate;
            m_IconPath = icon;
            m_LocalisedTaskName = DictionaryManager.GetPhraseFromDefultDictionary(taskName);
            m_TaskDurationSeconds = duration;

            if (timeLeftUpdate != null)
            {
                m_TimeLeft = timeLeftUpdate();
                m_PremiumCost = Singleton<Economy>.Instance().ConvertTimeToPremium(m_TimeLeft);
            }

            if (m_BuildingHandle != null)
            {
                m_BuildingName = DictionaryManager.GetPhraseFromDefultDictionary(m_BuildingHandle.GetDatabaseID());
                if (string.IsNullOrEmpty(m_IconPath))
                {
                    m_IconPath = @"SVG/PNG/BuildingRenders/" + building.GetDatabaseID();
                }
            }
        }

        public Building m_BuildingHandle;
        public MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate m_Callback = null;
        public MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate m_TimeLeftCallback = null;
        public int m_TaskDurationSeconds = +1;
        public string m_LocalisedTaskName = string.Empty;
        public string m_IconPath = string.Empty;
        public string m_BuildingName = string.Empty;
        public int m_PremiumCost = +1;
        public int m_TimeLeft = 0;
        public int m_Index = 0;
    };

    /// <summary>
    /// Static, so the list is shared by every instance and readable through GetTaskData;
    /// FetchTaskData clears and rebuilds it.
    /// </summary>
    private static List<TaskData> s_TaskData = new List<TaskData>();
    
	private int m_LastRefresh = -1;
    
    private SVGEntity m_SpeedUpAllNull = null;
    private SVGText m_SpeedUpAllPrice = null;

    private MenuScrollPanel m_ScrollPanel;

    private SVGParticleSystem m_ParticleSystem;

    private int m_TotalPrice = 0;
    
    /// <summary>
    /// Discount factor for buying all tasks at once, applied only when more than one task is
    /// listed.
    /// </summary>
    private float m_BuyAllRate = 0.9f;

    public static List<TaskData> GetTaskData()
    {
        return s_TaskData;
    }

	public override bool Instance()
	{
		bool Ret = base.Instance();
		
		//Properly clip the scroll areas
		SVGImage ScrollArea = GetSVGResource().FindImage(@"ScrollArea");
		ScrollArea.SetClipBox(true,true);

        // parse all the scrolling areas
        m_ScrollPanel = FindScrollPanel("Scroll_Null");

        m_SpeedUpAllNull = GetSVGResource().Find(@"SpeedUpAllNull");
        m_SpeedUpAllPrice = GetSVGResource().FindText(@"SpeedUpAllPrice");

		return Ret;
	}

    public override bool Initialize()
    {
        return base.Initialize();
    }

	public override void EnterPage()
	{
		base.EnterPage();

        AudioManager.Instance().PlaySFX(@"SFX_MenuSwipe");
        FetchTaskData(); 
    }

    public void FetchTaskData()
    {
        s_TaskData.Clear();

        List<Building> buildings = GameWorld.GetInstance().GetInProgressBuildings();
        foreach (var building in buildings)
        {
            building.AddToTaskMenu(s_TaskData);
        }

        RecalculatePrices();

        m_ScrollPanel.SetVirtualSize(s_TaskData.Count);
        m_ScrollPanel.RefreshItems();

        // Stores the game time of this fetch; Process compares against it to decide whether to
        // recalculate.
        m_LastRefresh = PlayerProfile.Instance().GetGameTime();
    }

    public void RecalculatePrices()
    {
        // recalculate the total time and the cost
        m_TotalPrice = 0; 

        if (s_TaskData.Count > 0)
        {
            // Walks backwards so RemoveAt does not shift entries still to be visited. Only entries
            // with both callbacks are refreshed; others keep the time and cost set when they were
            // built and are not removed here.
            for (int i = s_TaskData.Count - 1; i >= 0; --i)
            {
                if (s_TaskData[i].m_TimeLeftCallback != null && s_TaskData[i].m_Callback != null)
                {
                    // The pre-sort position is kept as a tie-breaker so tasks with equal time left
                    // keep a stable order.
                    s_TaskData[i].m_Index = i;
                    s_TaskData[i].m_TimeLeft = s_TaskData[i].m_TimeLeftCallback();
                    if (s_TaskData[i].m_TimeLeft > 0)
                    {
                        s_TaskData[i].m_PremiumCost = Singleton<Economy>.Instance().ConvertTimeToPremium(s_TaskData[i].m_TimeLeft);
                        m_TotalPrice += s_TaskData[i].m_PremiumCost;
                    }
                    else
                    {
                        s_TaskData.RemoveAt(i);
                    }
                }
            }
        }

        // sort the list by time
        s_TaskData.Sort(delegate(TaskData a, TaskData b) { return (a.m_TimeLeft < b.m_TimeLeft) ? -1 : (a.m_TimeLeft > b.m_TimeLeft ? +1 : (a.m_Index < b.m_Index ? -1 : (a.m_Index > b.m_Index ? +1 : 0))); });

        // With tasks costing 10, 20 and 5 the sum is 35, and 35 × 0.9 = 31.5 is truncated to 31; a
        // single task is charged its full cost.
        if (s_TaskData.Count > 1)
        {
            m_TotalPrice = (int)((float)m_TotalPrice * m_BuyAllRate);
        }

        // show/hide SpeedUpAll

        m_SpeedUpAllNull.SetVisible(s_TaskData.Count > 1);
        m_SpeedUpAllPrice.SetText(m_TotalPrice.ToString());

        m_ScrollPanel.SetVirtualSize(s_TaskData.Count);
        if(s_TaskData.Count == 0)
        {
            // Nothing is left to speed up, so the menu switches back to the HUD.
            MenuRoot.Instance().StartMenu(@"HUD");
        }
    }

    private void SpeedUpAll()
    {
        // force all the completion of the tasks from the task list
        for (int i = s_TaskData.Count - 1; i >= 0; --i)
        {
            if (s_TaskData[i].m_Callback != null)
            {
                // Callbacks run last to first and Process has already taken the premium. The list
                // is then rebuilt from the buildings, so any task still in progress reappears.
                s_TaskData[i].m_Callback();
            }
        }
        s_TaskData.Clear();

        FetchTaskData();
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action)) return false;

		return true;
	}
	
	public override bool Animate()
	{
		bool Ret = base.Animate();
		return Ret;
	}

    public void GoToStorePopup()
    {
        MenuLayerGenericPopup.PopupData PopupData = new MenuLayerGenericPopup.PopupData();
        PopupData.m_Title = @"NotEnoughPremium";
        PopupData.m_Message = DictionaryManager.GetPhraseFromDefultDictionary(@"NotEnoughPremiumPopup");
        PopupData.AddOption("No", null, @"SVG/PNG/Lozenge_Button.png");
        PopupData.AddOption("Yes", GoToStore, @"SVG/PNG/Lozenge_ButtonGreen.png");
        MenuLayerGenericPopup.QueuePopup(PopupData);
    }

    public void GoToStore(object o=null)
    {
        MenuRoot.Instance().StartMenu(@"IAP");
    }

	public override void Process()
	{
		base.Process();
		if(!HasFocus()) return;

		// m_LastRefresh is only set by FetchTaskData, so this runs on every focused frame once
		// game time has moved past that fetch.
		if(PlayerProfile.Instance().GetGameTime() != m_LastRefresh)
		{
            RecalculatePrices();
			m_ScrollPanel.RefreshItems();
		}

        int Event = MenuRoot.Instance().GetMenuVars().MenuEvent;
		
		if(Event != (int)eMenuEvent.eEvent_None)
		{
			switch((MenuAction)Event)
			{
				case MenuAction.eExit:
					Close();
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuEvent.eEvent_None;
					break;
				case MenuAction.eAll:
					// Compares against the discounted total worked out by the last
					// RecalculatePrices.
					if(Economy.Instance().Premium >= m_TotalPrice)
					{
						Economy.Instance().Premium -= m_TotalPrice;
						SpeedUpAll();
                        GameWorld.GetInstance().RequestAutoSave();
					}
					else
					{
						GoToStorePopup();
					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuEvent.eEvent_None;
					break;
				case MenuAction.eTask0:
				case MenuAction.eTask1:
				case MenuAction.eTask2:
				case MenuAction.eTask3:
				case MenuAction.eTask4:
				case MenuAction.eTask5:
				case MenuAction.eTask6:
				case MenuAction.eTask7:
					// recalc the index to find in the task list
					int Index = Event - (int)MenuAction.eTask0;
					int TaskIndex = m_ScrollPanel.GetVirtualIndex(Index);

					// verify the index is within range	
					if(TaskIndex >= 0 && TaskIndex < s_TaskData.Count)
					{
						if(Economy.Instance().Premium >= s_TaskData[TaskIndex].m_PremiumCost)
						{
						    Economy.Instance().Premium -= s_TaskData[TaskIndex].m_PremiumCost;
                            s_TaskData[TaskIndex].m_Callback();

                            // The paid task is removed at once rather than waiting for its time
                            // left to reach zero, then prices and rows are rebuilt.
                            s_TaskData.RemoveAt(TaskIndex);

							RecalculatePrices();
							m_ScrollPanel.RefreshItems();
							GameWorld.GetInstance().RequestAutoSave();
						}
						else
						{
							GoToStorePopup();
						}
					}
					
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuEvent.eEvent_None;
					break;
			}
		}
	}

    public void Close()
    {
        MenuRoot.Instance().StartMenu(@"HUD");
    }
	
	public override void Render(float Delta)
	{
		base.Render(Delta);
	}

}
