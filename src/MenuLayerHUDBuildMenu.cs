/*
 * Runs the HUD build menu: a panel that slides open with category tabs over a scrolling list of
 * buildings, where the player presses an item and drags it out onto the terrain to place it.
 * EnterPage loads each category's item IDs from the build menu data, and RefreshItems filters and
 * sorts one category into a shared static list that the scroll panel items read back through
 * GetCurrentCategoryData and GetItemHideRatio. Process runs every frame: it attaches or detaches
 * the content, counts down the badge refresh timer, handles touches and drags, and dispatches menu
 * events through HandleMenuEvents. Static state shared between instances and callers includes the
 * open flag, the category data, the building whitelist and the quest-requested items. Initialize
 * must run before EnterPage and Process, because both use the SVG elements it caches.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet.Menus;
using Jet.SVG;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Jet;
using System;

public class MenuLayerHUDBuildMenu : MenuLayerHUDBase
{
	/// <summary>
	/// Index of each sub-animation player passed to GetSubAnimationPlayer: the panel slide, the tab
	/// switch, and one exposed to other code through the parameterless GetSubAnimationPlayer.
	/// </summary>
	private enum AnimPlayer
	{
		eOpenClose,
		eTabs,
		eExternal
	};

	/// <summary>
	/// Values read from the shared MenuEvent menu variable. Implicit numbering makes eClose 202,
	/// eBackground 214 and eUpdateItem1 to eUpdateItem7 221 to 227; HandleMenuEvents subtracts
	/// eUpdateItem0 to get a slot index.
	/// </summary>
	public enum MenuAction
	{
		eOpen = 201,
		eClose,

		eTabBG1 = 210,
		eTabBG2 = 213,
		eBackground,
		eUpdateItem0 = 220,
		eUpdateItem1,
		eUpdateItem2,
		eUpdateItem3,
		eUpdateItem4,
		eUpdateItem5,
		eUpdateItem6,
		eUpdateItem7
	}

	/// <summary>
	/// The hint message is queued once the touch count exceeds this value, so on the fourth item
	/// press that did not become a drag.
	/// </summary>
	private const int m_ItemTouchedBeforeHint = 3;

	//ui elements
	private MenuScrollPanel		            m_ScrollPanel;
	/// <summary>
	/// Pooled option objects owned by the scroll panel; an index here is a visual slot, which
	/// GetVirtualIndex maps to a position in m_CurrentCategoryData.
	/// </summary>
	private List<MenuOptionBuildMenuItem>	m_Items = new List<MenuOptionBuildMenuItem>();
	private List<SVGEntity>		            m_Tabs = new List<SVGEntity>();
	private List<SVGText>		            m_TabNumbers = new List<SVGText>();
    private List<SVGEntity>                 m_TabNumberCircles = new List<SVGEntity>();
	private SVGEntity 		                m_RootParent;
	private SVGEntity 		                m_Root;
	private SVGEntity 		                m_BuildMenuInputMarker;
	private SVGEntity 		                m_OpenCloseButton;
	/// <summary>
	/// Set once a held item has been dragged far enough at a locking angle. While set, the scroll
	/// panel stops processing and a touch outside the menu root places the building.
	/// </summary>
	private bool				            m_LockScroller = false;
	/// <summary>
	/// Building picked through an upgrade event; it is held until the close animation finishes, and
	/// then the Upgrade menu opens for it.
	/// </summary>
	private Building			            m_SelectedForUpgrade = null;

	//data/info categories
	private List<string>	                m_CategoryIDs	= new List<string>();
    /// <summary>
    /// Reusable static buffers. GetFilteredBuildingData returns m_TempStringList_CategoryData
    /// itself, so each call refills the same list that an earlier caller may still hold.
    /// </summary>
    public static List<string>              m_TempStringList_RefreshCanBeBuiltItemsData = new List<string>();
    public static List<string>              m_TempStringList_CategoryData = new List<string>();
    /// <summary>
    /// IDs needed by incomplete build or upgrade quests; only the keys are read.
    /// </summary>
    private static Dictionary<string, bool> m_RequestedItems = new Dictionary<string, bool>();

	//tabs
	private int	 		                    m_SelectedTabIndex = -1;	

	//item detail popup
	private List<MenuAction>			    m_MenuActionWhitelist = new List<MenuAction>();
	private static bool					    m_OpenOnEnter = false;
	/// <summary>
	/// Visual slot of the pressed item, or -1 when none is held.
	/// </summary>
	private int					            m_SelectedItem = -1;
	private int					            m_TouchedItemCount = 0;
	private ItemDetails			            m_SelectItemDetails = new ItemDetails();
	/// <summary>
	/// SVG position where the press began; the drag distance and angle are measured from here.
	/// </summary>
	private Vector2				            m_SelectedFromPosition = Vector3.zero;
	/// <summary>
	/// Same list object as m_TempStringList_CategoryData after RefreshItems, in display order.
	/// </summary>
	private static List<string>	            m_CurrentCategoryData = null;
	private static JToken		            m_JData = null;
	private static Dictionary< string, List<string> > m_CategoryData = new Dictionary< string, List<string> >();
	private SVGEntity 		                m_HUDNotificationRoot;
	private SVGText 		                m_HUDNotificationText;
	
	private int			                    m_TotalCanBeBuiltItems = 0;
	private Dictionary<string, bool>	    m_CanBeBuiltItems = new Dictionary<string, bool>();
	private List<string>			        m_AllItems = new List<string>();
	/// <summary>
	/// Notification totals per category, in the same order as m_CategoryIDs.
	/// </summary>
	private List<int>				        m_TotalCanBeBuildItemsByTab = new List<int>();

	/// <summary>
	/// Tab hit areas; a touch landing on one of them stops an item from being picked up in the same
	/// frame.
	/// </summary>
	public List<SVGEntity>			        m_TabBGSs = new List<SVGEntity>();
	static bool							    m_IsOpen = false;
	public static string REFRESH_CAN_BUILD_EVENT_ID = "REFRESH_CAN_BUILD_EVENT_ID"; 
	/// <summary>
	/// When non-empty, only the listed IDs survive FilterOutIneligibleItems. SetItemWhitelist
	/// stores the caller's list by reference, so ClearItemWhitelist empties that same list.
	/// </summary>
	private static List<string>			    m_BuildingWhiteList = new List<string>();
	/// <summary>
	/// Seconds until the next badge refresh; Process counts it down, and Show, Hide and
	/// RequestRefreshCanBeBuiltNotifications change it.
	/// </summary>
	private float						    m_CanBeBuildRefreshTimer = 10;
	/// <summary>
	/// Hide ratio per displayed item, 1 fully hidden and 0 fully shown, reset by RefreshItems and
	/// lowered by Process.
	/// </summary>
	private static List<float>			    m_ItemOffsets = new List<float>();
	private static MenuLayerHUDBuildMenu	s_Instance = null;

	public override bool Instance()
	{
		bool bret = base.Instance();
		return bret;
	}

	public static MenuLayerHUDBuildMenu GetInstance()
	{ 
		return s_Instance;
	}

	/// <summary>
	/// Caches the named SVG elements and registers the instance returned by GetInstance. The item
	/// detail popup gets four slots of icon, count, title and frame, matched by index.
	/// </summary>
	public override bool Initialize()
	{
		m_Root = GetSVGResource().Find( "BuildMenuContent" );
		s_Instance = this;

		// Store the root so we can re-add the content when we want to show the menu.
		m_RootParent = m_Root.Parent();

		m_Tabs.Add(GetSVGResource().Find( "Tab0" ));
		m_Tabs.Add(GetSVGResource().Find( "Tab1" ));
		m_Tabs.Add(GetSVGResource().Find( "Tab2" ));

        m_TabNumberCircles.Add(GetSVGResource().Find("Tab0Circle"));
        m_TabNumberCircles.Add(GetSVGResource().Find("Tab1Circle"));
        m_TabNumberCircles.Add(GetSVGResource().Find("Tab2Circle"));

		m_TabNumbers.Add(GetSVGResource().FindText("Tab0Number"));
		m_TabNumbers.Add(GetSVGResource().FindText("Tab1Number"));
		m_TabNumbers.Add(GetSVGResource().FindText("Tab2Number"));

		m_HUDNotificationRoot = GetSVGResource().Find( "HUDNotifications" );
		m_HUDNotificationText = GetSVGResource().FindText( "HUDNotificationsText" );
		m_HUDNotificationText.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
		m_HUDNotificationRoot.SetVisible(false);

		m_BuildMenuInputMarker = GetSVGResource().Find( "BuildMenuInputMarker" );

		m_ScrollPanel =  FindScrollPanel( "Objects_Scroll_NULL" );
		// Taken from the scroll panel, so the list holds its pooled options rather than one entry
		// per building.
		m_Items = m_ScrollPanel.GetMenuOptions<MenuOptionBuildMenuItem>();

		GetSVGResource().Find( "Tabs" ).SetShouldFlushText(true);

		m_SelectItemDetails.m_BG = GetSVGResource().Find( "HUD_MaterialsReqBG" );
		m_SelectItemDetails.m_Root = GetSVGResource().Find( "ItemSelect_NULL" );
		m_SelectItemDetails.m_Details = GetSVGResource().Find( "Details_NULL" );
		m_SelectItemDetails.m_Thumbnail = GetSVGResource().FindImage( "ItemThumbnail" );

		m_SelectItemDetails.m_Icons.Add(GetSVGResource().FindImage( "MatsReqIcon01" ));
		m_SelectItemDetails.m_Icons.Add(GetSVGResource().FindImage( "MatsReqIcon02" ));
		m_SelectItemDetails.m_Icons.Add(GetSVGResource().FindImage( "MatsReqIcon03" ));
		m_SelectItemDetails.m_Icons.Add(GetSVGResource().FindImage( "MatsReqIcon04" ));

		m_SelectItemDetails.m_Counts.Add(GetSVGResource().FindText( "VAR:MatsReq01" ));
		m_SelectItemDetails.m_Counts.Add(GetSVGResource().FindText( "VAR:MatsReq02" ));
		m_SelectItemDetails.m_Counts.Add(GetSVGResource().FindText( "VAR:MatsReq03" ));
		m_SelectItemDetails.m_Counts.Add(GetSVGResource().FindText( "VAR:MatsReq04" ));

		m_SelectItemDetails.m_Titles.Add(GetSVGResource().FindText( "Item01_Title" ));
		m_SelectItemDetails.m_Titles.Add(GetSVGResource().FindText( "Item02_Title" ));
		m_SelectItemDetails.m_Titles.Add(GetSVGResource().FindText( "Item03_Title" ));
		m_SelectItemDetails.m_Titles.Add(GetSVGResource().FindText( "Item04_Title" ));

		m_SelectItemDetails.m_Frames.Add(GetSVGResource().Find( "HUD_MedMeterFrame_001" ));
		m_SelectItemDetails.m_Frames.Add(GetSVGResource().Find( "HUD_MedMeterFrame_001_Copy" ));
		m_SelectItemDetails.m_Frames.Add(GetSVGResource().Find( "HUD_MedMeterFrame_001_Copy_Copy" ));
		m_SelectItemDetails.m_Frames.Add(GetSVGResource().Find( "HUD_MedMeterFrame_001_Copy_Copy_Copy" ));

		for( int i = 0; i < m_SelectItemDetails.m_Titles.Count; i++ )
		{
			m_SelectItemDetails.m_Titles[i].SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
		}

		m_TabBGSs.Add(GetSVGResource().Find( "CategoryBG01" ));
		m_TabBGSs.Add(GetSVGResource().Find( "CategoryBG04" ));

		m_OpenCloseButton = GetSVGResource().Find( "OpenCloseButton" );

		//force menu to re-render on load 
		SVGEntity menuBG = GetSVGResource().Find( "BuildMenuBackground" );
		menuBG.SetShouldFlushText(true);

		return base.Initialize();
	}

	public override void EnterPage()
	{
		m_IsOpen = false;

		m_SelectItemDetails.SetFade(0.0f);
		SetShouldFlushText(false);

		GetSVGResource().Find( "CloseButton_NULL" ).SetOpacity(0.0f);

		// Category IDs come from the "Categories" array, and each ID is also the key of that
		// category's array of item IDs.
		m_JData = Singleton<ObjectDatabase>.Instance().BuildMenuData();

		//store category ID's
		m_CategoryIDs.Clear();
		JArray categoryIDs = (m_JData[ "Categories" ] as JArray);
		// Only the first m_Tabs.Count category IDs are kept; extra entries are ignored, and fewer
		// entries leave fewer categories than tabs.
		for(int i = 0; i < m_Tabs.Count; ++i)
		{
			if(categoryIDs.Count <= i)
			{
				continue;
			}

			m_CategoryIDs.Add(categoryIDs[i].ToString());
		}

		//store each list of items for each category
		m_CategoryData.Clear();
		for(int i = 0; i < m_CategoryIDs.Count; ++i)
		{
			List<string> data = new List<string>();
			JArray jcatData = (m_JData[ m_CategoryIDs[i] ] as JArray);
			// A category with no array in the data gets an empty list, so lookups by its ID find
			// no items.
			if( jcatData != null )
			{
				for(int j = 0; j < jcatData.Count; ++j)
				{
					data.Add(jcatData[j].ToString());
				}
			}

			m_CategoryData[m_CategoryIDs[i]] = data;
		}

		// On a first entry m_SelectedTabIndex is -1, which SelectTab turns into tab 0; on later
		// entries the previous tab is kept and its list scrolls back to the start.
		SelectTab( m_SelectedTabIndex, true );

		EventManager.Instance().RegisterForEvent(OnBuildingSelected, "SelectBuilding");

        EventManager.Instance().RegisterForEvent(OnBuildingComplete, "bldcmplt");

		base.EnterPage();

		// Scale down the left-aligned elements on iPad aspect ratios
		if (MenuRoot.Instance().IsIPadAspect())
		{
			((GeNode)(GetSVGResource().Find( "Left:Align" ))).SetScale(0.8f);
			((GeNode)(GetSVGResource().Find( "Left:AlignBottom" ))).SetScale(0.8f);
		}

		m_SelectItemDetails.m_Root.SetVisible(false);
		// Run last so the badge counts use the category data just loaded.
		RefreshCanBeBuiltItems();
	}

	public void RequestRefreshCanBeBuiltNotifications() 
	{
		// Only ever shortens the wait, to at most half a second; a timer already below 0.5 is left
		// as it is.
		if(m_CanBeBuildRefreshTimer>0.5f)
			m_CanBeBuildRefreshTimer = 0.5f;
	}

    private void OnBuildingComplete(object data)
    {
        if (data != null)
        {
            string id = (string) data;
            // Any completed building whose ID contains "path", in any letter case, makes the shown
            // items refresh.
            if (string.IsNullOrEmpty(id) == false && id.ToLowerInvariant().Contains("path"))
            {
                m_ScrollPanel.RefreshItems();
            }
        }
    }

    public void OnBuildingSelected(object o)
	{
		// Selecting a building in the world closes the menu and drops any item being held.
		Hide(); 
		ReleaseSelectedItem();
	}

	public void SelectTab(int tabIndex, bool resetPosition)
	{
		// A negative index falls back to tab 0, so SetHintMenuItem with an ID found in no category
		// (FindTab gives -1) shows the first tab.
		if(tabIndex < 0 || tabIndex > m_CategoryIDs.Count)
			tabIndex = 0;

		if( m_SelectedTabIndex != tabIndex )
		{
			// The tab animation plays only when the tab changes: "Tab3-1" for tab 0 and "Tab1-3"
			// for any other tab.
			if( tabIndex == 0 )
			{
				GetSubAnimationPlayer((int)AnimPlayer.eTabs).PlaySequence("Tab3-1");
			}
			else
			{
				GetSubAnimationPlayer((int)AnimPlayer.eTabs).PlaySequence("Tab1-3");
			}

			m_SelectedTabIndex = tabIndex;
		}

		if( m_CategoryIDs.Count > m_SelectedTabIndex && m_SelectedTabIndex >= 0 )
		{
			RefreshItems(m_CategoryIDs[m_SelectedTabIndex], resetPosition);
		}
		else
		{
			RefreshItems(string.Empty, resetPosition);
		}
	}

	public bool IsItemOnCanBuildList(string id)
	{
		if(string.IsNullOrEmpty(id) == true)
			return false;
		
		// Missing IDs and IDs stored with false both give false.
		return m_CanBeBuiltItems.ContainsKey(id) && m_CanBeBuiltItems[id];
	}

	public int FindTab(string item)
	{
		for( int i = 0; i < m_CategoryIDs.Count; i++ )
		{
			// Searches the unfiltered category data in tab order and returns the first match, so
			// an item that filtering hides still maps to its tab.
			List<string> buildingData =  m_CategoryData[m_CategoryIDs[i]];
			if( buildingData.Contains(item) )
			{
				return i;
			}
		}

		return -1;
	}
    
	private void RefreshCanBeBuiltItems()
	{
		// Rebuilds all badge counts from scratch: each eligible item adds its tech tree
		// notification count to its category total and to the grand total.
		m_TotalCanBeBuildItemsByTab.Clear();
		m_CanBeBuiltItems.Clear();
		m_AllItems.Clear();
		m_TotalCanBeBuiltItems = 0;

		for(int c = 0; c < m_CategoryIDs.Count; c++)
		{
			m_TotalCanBeBuildItemsByTab.Add(0);
            
			List<string> buildingData = m_CategoryData[m_CategoryIDs[c]];

			if(buildingData != null)
			{
                // copy the category data list rather than run a filtering - which will change the original list
			    m_TempStringList_RefreshCanBeBuiltItemsData.Clear();
                for (int i = 0; i < buildingData.Count; i++)
                {
                    m_TempStringList_RefreshCanBeBuiltItemsData.Add(buildingData[i]);
                }
				FilterOutIneligibleItems(m_TempStringList_RefreshCanBeBuiltItemsData);

				for(int b = 0; b < m_TempStringList_RefreshCanBeBuiltItemsData.Count; b++)
				{
					string buildingId = m_TempStringList_RefreshCanBeBuiltItemsData[b];
					// m_AllItems collects every eligible ID across all categories, which
					// DoesItemExist then searches.
					m_AllItems.Add(buildingId);

					int numberOfNotifications = TechTree.Instance().GetBuildMenuNotificationCount(buildingId);
					m_TotalCanBeBuildItemsByTab[c] += numberOfNotifications;
					m_TotalCanBeBuiltItems += numberOfNotifications;

					var upgradeAvailability = TechTree.Instance().GetUpgradeAvailability(buildingId);
				}
			}
		}

		// The HUD badge is hidden when the grand total is zero.
		m_HUDNotificationRoot.SetVisible( m_TotalCanBeBuiltItems > 0 );
		m_HUDNotificationText.SetText( m_TotalCanBeBuiltItems.ToString() );
		m_TabNumbers[0].SetTextBoxType( SVGTextBoxType.SVGTextBox_Fit );
		m_TabNumbers[2].SetTextBoxType( SVGTextBoxType.SVGTextBox_Fit );
		
		// The first category's total is shown on tab badge 0 and the second category's total on
		// tab badge 2; tab badge 1 is not set here.
		m_TabNumberCircles[0].SetVisible(m_TotalCanBeBuildItemsByTab[0]>0);
		m_TabNumbers[0].SetText( m_TotalCanBeBuildItemsByTab[0].ToString() );
		
		m_TabNumberCircles[2].SetVisible( m_TotalCanBeBuildItemsByTab[1] > 0 );
		m_TabNumbers[2].SetText( m_TotalCanBeBuildItemsByTab[1].ToString() );
		
		// Raised after every refresh so listeners can update their own can-build state.
		EventManager.Instance().TriggerEvent(REFRESH_CAN_BUILD_EVENT_ID, null);
	}

	public static void FilterOutIneligibleItems(List<string> categoryData)
	{
		// With the cheat flag set, every item in the list is kept.
		if (!GameCheats.CAN_BUILD_ANYTHING)
		{
			// clean up the list to perform operation on 
			for (int i = categoryData.Count - 1; i >= 0; --i)
			{
				// Eligibility uses economy data at the building's peak level, so a building's
				// later levels decide whether it stays listed.
				var peakLevel = TechTree.Instance().GetBuildingPeakLevel(categoryData[i].ToString());
				EconomyLevelData eld = EconomyDatabase.Instance().GetEntry(categoryData[i].ToString(), peakLevel);
				// Removed when it has no economy entry, the player's truncated XP level is below
				// its show level, the player cannot place it, or it is date restricted.
				if (eld == null || Singleton<Economy>.Instance().XpLevelTruncated < eld.m_ShowAtLevel || eld.m_CanBePlacedByPlayer == false || eld.IsDateRestricted())
				{
					categoryData.RemoveAt(i);
				}
				else if(GameConfig.IsBuildingDisabled(categoryData[i].ToString()))
				{
					categoryData.RemoveAt(i);
				}
				else
				{
                    // An empty whitelist applies no restriction; a non-empty one removes every ID
                    // not on it, and continue skips the remaining checks for a removed entry.
                    if (m_BuildingWhiteList.Count > 0)
					{
						bool bFoundOnWhiteList = false;
						for(var whiteListIndex = 0;  whiteListIndex < m_BuildingWhiteList.Count; whiteListIndex++)
						{
							if(m_BuildingWhiteList[whiteListIndex] == categoryData[i].ToString())
							{
								bFoundOnWhiteList = true;
							}
						}

						if(bFoundOnWhiteList == false)
						{
							categoryData.RemoveAt(i);
							continue;
						}
					}

					// Entries left at this point are removed if their prerequisite level is tech
					// soft capped, or if their ID is "ToolShed".
					if (TechTree.Instance().IsTechSoftCapped(eld.m_PreReqLevel))
						categoryData.RemoveAt(i);
					else if(eld.m_Id == "ToolShed") 
						categoryData.RemoveAt(i);

				}
			}
		}
	}

	public static int GetBuildMenuOrder(string buildingID)
	{
        // Quest-requested items are shifted down by 10 so they sort ahead of all others; for
        // example, a requested item that is in progress gets 1 - 10 = -9, which is below the 0 an
        // unrequested buildable item gets.
        int orderModifier = 0;
        if (IsItemRequested(buildingID))
        {
            orderModifier = -10;
        }
		switch (TechTree.Instance().GetUpgradeAvailability(buildingID))
		{
			case TechTree.UpgradePotential.Availability.eAvailableToBuild:
				return 0 + orderModifier;
			case TechTree.UpgradePotential.Availability.eInProgress:
				return 1 + orderModifier;
			case TechTree.UpgradePotential.Availability.eBuiltAndCanUpgrade:
				return 2 + orderModifier;
			case TechTree.UpgradePotential.Availability.eBuildAndUpgradeBuildingLocked:
				return 3 + orderModifier;
			case TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked:
				return 4 + orderModifier;
			case TechTree.UpgradePotential.Availability.eCannotBuildYet:
				return 5 + orderModifier;
			case TechTree.UpgradePotential.Availability.eFullyUpgraded:
				return 6 + orderModifier;
			default:
				return 7 + orderModifier;
		}
	}

	public static List<string> GetFilteredBuildingData(string categoryID, bool sortedForBuildMenu)
	{
		// Filters a copy so the cached category list keeps every item for later refreshes and for
		// FindTab.
		List<string> data = m_CategoryData[categoryID];

        m_TempStringList_CategoryData.Clear();
		for( int i = 0, count = data.Count; i < count; i++ )
		{
		    m_TempStringList_CategoryData.Add(data[i]);
		}
		FilterOutIneligibleItems(m_TempStringList_CategoryData);

		// order for build menu
		if(sortedForBuildMenu)
        {
            // Ascending by availability rank; equal ranks are ordered by the XP level of the next
            // upgrade, lowest first. For example, two buildable items needing levels 4 and 7 come
            // out 4 then 7.
            m_TempStringList_CategoryData.Sort(
                (x, y) =>
                {
                    var xIndex = GetBuildMenuOrder(x);
                    var yIndex = GetBuildMenuOrder(y);
                    if (xIndex == yIndex)
                    {
                        var xLevel = TechTree.Instance().GetXPLevelOfNextUpgrade(x);
                        var yLevel = TechTree.Instance().GetXPLevelOfNextUpgrade(y);
                        return xLevel - yLevel;
                    }
                    return xIndex - yIndex;
                });
        }

		return m_TempStringList_CategoryData;
	}

	public void RefreshItems(string categoryID, bool resetPosition) 
	{
        // need to know what quests are active
        UpdateRequestedItems();
		
	    m_CurrentCategoryData = GetFilteredBuildingData(categoryID, true);

		// Sets how many entries the panel scrolls over; the pooled slots are reused across them.
		m_ScrollPanel.SetVirtualSize(m_CurrentCategoryData.Count);

		// Every entry starts fully hidden (1.0) so the list animates in again after each refresh.
		m_ItemOffsets.Clear();
		for(int i=0;i<m_CurrentCategoryData.Count;i++)
		{
			m_ItemOffsets.Add(1.0f);
		}

		if( resetPosition )
			m_ScrollPanel.Reset();

		m_ScrollPanel.RefreshItems();
	}

	public bool DoesItemExist( string buildingID )
	{
		// Rebuilds m_AllItems first, so the answer reflects current filtering and XP level.
		RefreshCanBeBuiltItems();

		return m_AllItems.Contains(buildingID);
	}

	public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
	{
		if ( base.ExitPage( action ) == false )
			return false;
		
		// Releases the screen area the open menu had reserved from camera input.
		CameraController.GetInstance().SetOpenMenuArea(0.0f, 0.0f, false);

		EventManager.Instance().DeRegisterForEvent(OnBuildingSelected, "SelectBuilding");

		MenuOptionBuildMenuItem.s_HintMenuItemID = string.Empty;

		return true;
	}

	public override bool Animate()
	{
		bool bret = base.Animate();

		return bret;
	}

	public override void Process()
	{
		// Touches are consumed by this layer only while the panel is open.
		m_AutoConsumeTouch = m_IsOpen;

		base.Process();

		TouchData[] touches = CameraController.GetInstance().GetTouchData();
		int numTouches = CameraController.GetInstance().GetNumTouches();

		// Content stays visible while the slide animation is still playing, so closing can be seen
		// to the end.
		m_Root.SetVisible(m_IsOpen || GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished() ==false );

		SetShouldFlushText( m_IsOpen );

		// Make sure we remove the content when the build menu isn't visible to avoid the player from accidentally selecting anything in the content behind it.
		if( m_IsOpen == false && GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished() )
		{
			if( m_Root.Parent() != null )
			{
				m_Root.Parent().RemoveChild( m_Root );
			}
		}
		// Add the content if we are opening the menu.
		else if( m_IsOpen && m_Root.Parent() == null )
		{
			m_RootParent.AddChild( m_Root );
		}

		if( HasFocus() == false )
		{
			return;
		}

		if(m_CanBeBuildRefreshTimer > 0.0f)
		{
			// Example: from 10 the timer reaches zero ten seconds later; if the camera is being
			// dragged or zoomed the refresh is put off by 1 second, otherwise it runs and the next
			// one is due 5 seconds later.
			m_CanBeBuildRefreshTimer -= Time.deltaTime;
			if(m_CanBeBuildRefreshTimer <= 0.0f)
			{
				if(CameraController.GetInstance().IsDraggingOrZooming())
				{
					m_CanBeBuildRefreshTimer = 1.0f;
				}
				else
				{
					RefreshCanBeBuiltItems();
					m_CanBeBuildRefreshTimer = 5.0f;
				}
			}
		}


		// open animation
		if( m_IsOpen )
		{
			// Items start sliding in once the open animation is finished or more than 70% through.
			if( GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished() || GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).GetNormalizedAnimFrame()>0.7f )
			{
				for(int i=0;i<m_ItemOffsets.Count;i++)
				{
					// First item is fully visible, last item is partially visible
					// switching tabs makes the list scroll up so a fully visible first item will always be visible
					if(i == 0 || m_ItemOffsets[i-1] < 0.8f)
					{				
						// Each ratio drops by 5 per second, so an item takes 0.2 s to appear
						// fully, and the next item starts once this one is below 0.8, about 0.04 s
						// later, which makes the list cascade in.
						if(m_ItemOffsets[i] > 0.0f)
						{
							m_ItemOffsets[i] -= Time.deltaTime * 5.0f;
							if(m_ItemOffsets[i] < 0.0f)
								m_ItemOffsets[i] = 0.0f;
						}
					}
				}
			}
		}

		//open build menu and select the correct tab for the item if needed
		if(m_OpenOnEnter)
		{
			// Set by ShowOnEnter; handled once on the next frame with focus, after which the flag
			// is cleared.
			Show();
			RefreshItems(m_CategoryIDs[m_SelectedTabIndex], true);
			m_OpenOnEnter = false;

			if(!string.IsNullOrEmpty(MenuOptionBuildMenuItem.s_HintMenuItemID))
			{
				for(int i=0;i<m_CurrentCategoryData.Count;i++)
				{
					if(m_CurrentCategoryData[i] == MenuOptionBuildMenuItem.s_HintMenuItemID)
					{
						// Scrolls the hinted item into view with an offset of -0.5 when it is in
						// the current tab.
						m_ScrollPanel.ScrollToIndex(i, -0.5f);
						break;
					}
				}
			}	
		}

		if(m_SelectedForUpgrade != null)
		{
			// Waits for the close animation before switching menus, and returns early every frame
			// until then, so menu events and touches are not handled meanwhile.
			if(GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished() )
			{
				MenuRoot.Instance().StartMenu("Upgrade");
				GameWorld.GetInstance().SelectBuilding(m_SelectedForUpgrade, false );
				m_SelectedForUpgrade = null;
			}

			return;
		}

		if(m_IsOpen)
		{
			MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20.0f);
			Vector2 markerPos = SVGSpaceToScreenSpace((Vector2)m_BuildMenuInputMarker.GetWorldPosition());

			float left = 0;
			// The marker's screen position is multiplied by the screen width, so it is a fraction
			// of the width; the area from the left edge to the marker is reserved for the menu.
			float right = markerPos.x*Screen.width;
			CameraController.GetInstance().SetOpenMenuArea(left, right, true);
			
			for(int i=0; i<m_MenuOptions.Count; i++)
			{
				m_MenuOptions[i].SetActive(true);
			}
		}
		else
		{
			if(GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished())
			{
				// Once closed and settled, only the open/close button stays active, and it claims
				// the touch when it has focus.
				for(int i=0; i<m_MenuOptions.Count; i++)
				{
					if(m_MenuOptions[i].GetName() == "OpenCloseButton")
					{
						m_MenuOptions[i].SetActive(true);
						if(m_MenuOptions[i].m_HasFocus)
						{
							CameraController.GetInstance().SetMenusHasTouch();
						}
					}
					else
					{
						m_MenuOptions[i].SetActive(false);
					}
				}
				CameraController.GetInstance().SetOpenMenuArea(0.0f, 0.0f, false);
			}
		}
		
		HandleMenuEvents();

		if( m_IsOpen && GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished() )
		{
			//find item info based on tab and item index
			if(IsItemSelected() == false && numTouches == 1 && touches[0].touchThisFrame )
			{
				// Are we touching a tab?
				bool touchedTab = false;
				for(int i=0; i<m_TabBGSs.Count(); i++)
				{
					if(m_TabBGSs[i].HitTest( GetSVGPos(0) ))
					{
						touchedTab = true;
					}
				}

				for( int i = 0; i < m_Items.Count; i++ )
				{
					if((m_Items[i].m_Root.IsVisible() == true)
						&& (m_Items[i].m_IsLocked == false) 
						&& m_Items[i].m_Image.HitTest( GetSVGPos(0) ) && touchedTab == false)
					{
						m_SelectedItem = i;

						m_TouchedItemCount++;

						// Converts the visual slot into the data index so the popup and any later
						// spawn use the right building ID.
						int virtualIndex = m_ScrollPanel.GetVirtualIndex(m_SelectedItem);

						m_SelectItemDetails.SetItem(m_CurrentCategoryData[virtualIndex]);

						m_SelectedFromPosition = GetSVGPos(0);
						PlayTouchAudio();
					}
				}
			}
			else if( IsItemSelected() == true && numTouches == 1 )
			{
				Vector2 currentTouch = GetSVGPos(0);
				// After the drag has locked, moving the touch outside the menu root places the
				// building on the terrain under the touch, then closes the menu and releases the
				// item.
				if( m_Root.HitTest(currentTouch) == false && m_LockScroller == true )
				{
					int virtualIndex = m_ScrollPanel.GetVirtualIndex(m_SelectedItem);

					GameWorld.GetInstance().SpawnBuilding(m_CurrentCategoryData[virtualIndex], GameWorld.GetInstance().GetTerrainPosUnderTouch(currentTouch));

					m_SelectItemDetails.Hide();
					Hide();
					ReleaseSelectedItem();
				}
			}
			else if(IsItemSelected() == true)
			{
				// Any touch count other than one, including lifting the finger, releases the held
				// item and hides its popup.
				ReleaseSelectedItem();
				m_SelectItemDetails.Hide();
			}
		}


		if( IsItemSelected() )
		{
			m_SelectItemDetails.m_Root.SetPosition(GetSVGPos(0));	
			m_ScrollPanel.SetVelocity( Vector3.zero ); 

			if(m_LockScroller == false)
			{
				// A squared distance of 5000 is about 70.7 SVG units. A bearing strictly between
				// 40 and 150 degrees locks the item for dragging and resets the hint count; any
				// other direction treats the gesture as a scroll and releases the item.
				Vector2 diffVector = GetSVGPos(0) - m_SelectedFromPosition;
				float diff = diffVector.sqrMagnitude;
				if(diff >= 5000.0f)
				{
					float angle = MathUtils.GetBearing(diffVector)*Mathf.Rad2Deg;
					if(angle < 150.0f && angle > 40.0f)
					{
						m_LockScroller = true;
						m_TouchedItemCount = 0;
					}
					else
					{
						ReleaseSelectedItem();
					}
				}
			}
		
		}

		m_SelectItemDetails.Update(IsItemSelected());
			
		// The scroll panel is frozen while an item is locked for dragging.
		m_ScrollPanel.SetProcessEnabled(m_LockScroller==false);

		m_OpenCloseButton.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eBuild_OpenClose));

		// Counts presses that never became drags; the hint is queued only when no other message is
		// waiting.
		if(m_TouchedItemCount > m_ItemTouchedBeforeHint) // item touch before hint
		{
			m_TouchedItemCount = 0;

			if(MenuLayerMessage.GetMessageQueueCount()<1)
			{		
				MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("BuildMenuHint"), MenuLayerMessage.Location.eTutorialBottom, 3.0f);										  
			}
		}
	}

	public bool IsItemSelected()
	{
		return m_SelectedItem >= 0;
	}

	private void ReleaseSelectedItem()
	{
		m_SelectedItem = -1;
		m_LockScroller = false;
	}

	public void Hide()
	{
		// Refreshes the badges and restarts the 10 second timer before playing the close
		// animation; it does nothing if the menu is already closed.
		if(m_IsOpen == true)
		{
			RefreshCanBeBuiltItems();
			m_CanBeBuildRefreshTimer = 10;

			m_IsOpen = false;
			AudioManager.Instance().PlaySFX("SFX_MenuSwipe",1.0f,false);
			GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).PlaySequence("HideBuildMenu");
		}
	}

	public void Show()
	{
		if(m_IsOpen == false)
		{
			// Opening refreshes badges and the current tab's items without resetting the scroll
			// position; an out-of-range tab index shows an empty category instead.
			RefreshCanBeBuiltItems();
			m_CanBeBuildRefreshTimer = 10;
						
			AudioManager.Instance().PlaySFX("SFX_MenuSwipe",1.0f,false);
			m_IsOpen = true;
			GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).PlaySequence("ShowBuildMenu");

			if( m_CategoryIDs.Count > m_SelectedTabIndex && m_SelectedTabIndex >= 0 )
			{
				RefreshItems(m_CategoryIDs[m_SelectedTabIndex], false);
			}
			else
			{
				RefreshItems(string.Empty, false);
			}
		}
	}

	public int GetCurrentCategory()
	{
		return m_SelectedTabIndex;
	}

	public static void ShowOnEnter()
	{
		m_OpenOnEnter = true;
	}

	public bool HitTest(Vector2 svgWorldPos)
	{
		if(m_Root.HitTest(svgWorldPos) == true 
		|| m_OpenCloseButton.HitTest( GetSVGPos(0) ) == true)
		{
			return true;
		}
		return false;
	}
	

	private void HandleMenuEvents()
	{
		// Each handled event is cleared to 0 so it is acted on only once; events that are not
		// handled are left in place.
		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if(menuEvent != 0)
		{
			MenuAction ma = (MenuAction)menuEvent;
	
			if(m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(ma))
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				return;
			}
	
			switch(ma)
			{
				case MenuAction.eOpen:
					// Open and close events are ignored while the slide animation is still running
					// or the menu is already in the requested state.
					if(GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished() == true && m_IsOpen == false)
					{
						Show(); 
						SelectTab( m_SelectedTabIndex, false );
						m_ScrollPanel.SetVelocity( Vector3.zero );
						GameWorld.GetInstance().CancelCurrentSelection();
					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				case MenuAction.eClose:
					if(GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished() == true && m_IsOpen == true)
					{
						Hide();
					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				case MenuAction.eTabBG1:
				case MenuAction.eTabBG2:
					{
						int selectedTab = -1;
						// eTabBG1 switches to tab 0 only when tab 1 or 2 is selected, and eTabBG2
						// to tab 1 only when tab 0 or 1 is selected; otherwise the event is
						// consumed with no change.
						switch(ma)
						{
							case MenuAction.eTabBG1:
								if(m_SelectedTabIndex == 1 || m_SelectedTabIndex == 2)
									selectedTab = 0;
								break;
							case MenuAction.eTabBG2:
								if(m_SelectedTabIndex == 0 || m_SelectedTabIndex == 1)
									selectedTab = 1;
								break;
							default:
								break;
						}
						
						if(selectedTab > -1)
						{
							SelectTab(selectedTab, true);
						}
	
						MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					}
					break;
				case MenuAction.eBackground:
					CameraController.GetInstance().SetMenusHasTouch();
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				case MenuAction.eUpdateItem0:
				case MenuAction.eUpdateItem1:
				case MenuAction.eUpdateItem2:
				case MenuAction.eUpdateItem3:
				case MenuAction.eUpdateItem4:
				case MenuAction.eUpdateItem5:
				case MenuAction.eUpdateItem6:
				case MenuAction.eUpdateItem7:
				{
					//open upgrade menu for the buiding that was touched
					int itemIndex = menuEvent - (int)MenuAction.eUpdateItem0;
					
					MenuScrollPanel scrollPanel = m_ScrollPanel;
					List<MenuOptionBuildMenuItem> menuItems = scrollPanel.GetMenuOptions<MenuOptionBuildMenuItem>();
					MenuOptionBuildMenuItem menuItem = menuItems[itemIndex];
					
					// Get the selected building
					MenuLayerHUDUpgrade upgradeMenu = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDUpgrade") as MenuLayerHUDUpgrade;
					if (upgradeMenu != null)
					{
						Building selectedBuilding = null;
						List<Building> allBuildings = GameWorld.GetInstance().GetAllBuildings();
						// Takes the first world building whose database ID matches; if none
						// matches, nothing opens.
						for(int buildingIndex=0; buildingIndex<allBuildings.Count; buildingIndex++)
						{
							if (allBuildings[buildingIndex].GetDatabaseID() == menuItem.m_CurrentObjectID)
							{
								selectedBuilding = allBuildings[buildingIndex];
								break;
							}
						}
						
						if (selectedBuilding != null)
						{
							upgradeMenu.SetBuilding(selectedBuilding);
							Hide();
							// Stored rather than opened here so Process can open the Upgrade menu
							// after the close animation.
							m_SelectedForUpgrade = selectedBuilding;
						}
					}

					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				}
				default:
					break;
			}
		}
	}

	public SVGSubAnimationPlayer GetSubAnimationPlayer()
	{
		return GetSubAnimationPlayer((int)AnimPlayer.eExternal);
	}

	public bool IsPlayingAnimation( string name )
	{
		SVGAnimation<SVGAnimationFrame> sequence = GetSubAnimationPlayer().GetCurrentSequence();

		// True only while a sequence with this name is the current one on the external player and
		// has not finished.
		return sequence != null && sequence.GetName() == name && GetSubAnimationPlayer().Finished() == false;
	}

	public void SetItemWhitelist(List<string> whitelistedBuildings)
	{
		m_BuildingWhiteList = whitelistedBuildings;
	}

	public void ClearItemWhitelist()
	{
		m_BuildingWhiteList.Clear();
	}

	public void WhitelistMeunAction(MenuAction action)
	{
		m_MenuActionWhitelist.Add(action);
	}

	public void ClearMenuActionWhitelist()
	{
		m_MenuActionWhitelist.Clear();
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}

	public static List<string> GetCurrentCategoryData()
	{
		return m_CurrentCategoryData;
	}

	public static float GetItemHideRatio(int index)
	{
		// Out-of-range indices report 0, meaning fully shown.
		if(m_ItemOffsets.Count>index)
		{
			return m_ItemOffsets[index];
		}
		return 0.0f;
	}

	public void AddPulsingMenuItem( string buildingID )
	{
		// Adds only if the ID is not already present, so each ID appears at most once.
		if( MenuOptionBuildMenuItem.s_PulseItemIDs.Contains( buildingID ) == false )
		{
			MenuOptionBuildMenuItem.s_PulseItemIDs.Add( buildingID );
		}
	}

	public void RemovePulsingMenuItem( string buildingID )
	{
		if( MenuOptionBuildMenuItem.s_PulseItemIDs.Contains( buildingID ) == true )
		{
			MenuOptionBuildMenuItem.s_PulseItemIDs.Remove( buildingID );
		}
	}

	public void SetHintMenuItem( string buildingID )
	{
		MenuOptionBuildMenuItem.s_HintMenuItemID = buildingID;
		// Selects the tab holding the item and resets its scroll so Process or the list can bring
		// the hint into view.
		SelectTab(GetInstance().FindTab(buildingID), true);    
	}

	public static bool IsOpen() {
		return m_IsOpen;
	}

	private void UpdateRequestedItems()
	{
		m_RequestedItems.Clear();

		// The active quests are copied before the loop runs over them.
		List<QuestType> activeQuests = new List<QuestType>(QuestManager.Instance().GetActiveQuests());
		for(int i = 0; i < activeQuests.Count; i++)
		{
			QuestType quest = activeQuests[i];
			if(quest.IsComplete())
			{
				continue;
			}

			if(quest is QuestTypeBuild)
			{
				QuestTypeBuild buildQuest = (QuestTypeBuild)quest;
				// Build and upgrade quests both mark their needed item; a duplicate ID just sets
				// the same key again.
				m_RequestedItems[buildQuest.Data.m_ItemNeeded] = true;
			}
			else if(quest is QuestTypeUpgrade)
			{
				QuestTypeUpgrade upgradeQuest = (QuestTypeUpgrade)quest;
				m_RequestedItems[upgradeQuest.Data.m_ItemNeeded] = true;
			}
		}
	}

	public static bool IsItemRequested(string id)
	{
		return m_RequestedItems.ContainsKey(id);
	}

	/// <summary>
	/// Popup shown under a held item, listing up to four resource costs and a thumbnail, with fades
	/// that Process drives every frame through Update.
	/// </summary>
	private class ItemDetails
	{
		public SVGEntity	    m_BG;
		public SVGEntity	    m_Root;
		public SVGEntity	    m_Details;
		public SVGImage	        m_Thumbnail;

		public List<SVGImage>	m_Icons = new List<SVGImage>();
		public List<SVGText>	m_Counts = new List<SVGText>();
		public List<SVGText>	m_Titles = new List<SVGText>();
		public List<SVGEntity>	m_Frames = new List<SVGEntity>();
		public List<SVGEntity>	m_BGs = new List<SVGEntity>();

		private float			m_SelectedFor = 0.0f;
		private float			m_Fade = 0.0f;
		private bool			m_ShouldHide = true;
	
		/// <summary>
		/// Called every frame with the selection state; while selected it counts the time held and
		/// keeps the parts visible.
		/// </summary>
		public void Update( bool isSelected )
		{
			if( isSelected == true )
			{
				m_SelectedFor += Time.deltaTime;

				m_Root.SetVisible(true);
				m_Thumbnail.SetVisible(true);
				m_Details.SetVisible(true);

				m_ShouldHide = false;
			}
			else
			{
				m_SelectedFor = 0.0f;

				m_ShouldHide = true;
			}

			// Fades in at 4 per second and out at 3 per second, so from 0 it reaches full opacity
			// in 0.25 s and takes about 0.33 s to vanish again.
			if(m_ShouldHide)
			{
				SetFade( m_Fade - Time.deltaTime * 3.0f );
			}
			else
			{
				SetFade( m_Fade + Time.deltaTime * 4.0f );
			}
		}

		public void Hide()
		{
			m_ShouldHide = true;
		}

		public void SetFade( float fade )
		{
			// Clamped so repeated frames cannot push the opacity outside 0 to 1.
			m_Fade = Mathf.Clamp( fade, 0.0f, 1.0f );

			m_Root.SetOpacity(m_Fade);
			m_Thumbnail.SetOpacity(m_Fade);
			m_Details.SetOpacity(m_Fade);
		}

		public void SetItem(string databaseID)
		{
			int xpLevel = TechTree.Instance().GetBuildingPeakLevel(databaseID);
			EconomyLevelData eld = EconomyDatabase.Instance().GetEntry( databaseID, xpLevel );
			
			// we can reuse levels and just use a tier count
			if (eld != null)
			{
				// The cost shown depends on how many of this building already exist, through the
				// tier data for that count.
				int buildingCount = TechTree.Instance().GetBuildingCount(eld.m_Id);
				eld = eld.GetTierData (buildingCount);
				eld.LoadBuildingRender(m_Thumbnail);
				
				// Costs fill the slots in the order the dictionary yields its keys; resources
				// beyond the fourth are not shown.
				List<string> resources = new List<string>(eld.m_ResourceCosts.Keys);
				
				for( int i = 0; i < m_Icons.Count; i++ )
				{
					if( i < resources.Count )
					{
						string resourceID = resources[i];
						int requiredAmount = eld.m_ResourceCosts[resourceID];
						int currentAmount = Singleton<Economy>.Instance().GetResourceAmount(resourceID);
						
						Singleton<Economy>.Instance().SetResourceIcon(m_Icons[i], resourceID);
						// Shown as "current/required", for example 12/20, in the warning colour
						// when the player has less than required.
						m_Counts[i].SetText(currentAmount.ToString() + "/" + requiredAmount.ToString());
						m_Counts[i].SetFillColour( currentAmount < requiredAmount? GameConfig.COLOR_WARNING : GameConfig.COLOR_CONFIRM);
						m_Titles[i].SetTextTag( resourceID );
						
						m_Icons[i].SetVisible(true);
						m_Counts[i].SetVisible(true);
						m_Titles[i].SetVisible(true);
						
						m_Frames[i].SetOpacity(0.4f);
					}
					else
					{
						m_Icons[i].SetVisible(false);
						m_Counts[i].SetVisible(false);
						m_Titles[i].SetVisible(false);
						
						// Unused slots have their contents hidden and their frame dimmed to 0.2
						// instead of 0.4.
						m_Frames[i].SetOpacity(0.2f);
					}
				}
			}
			
			m_SelectedFor = 0.0f;
			// Details are hidden here, and Update shows them again on its next call while the item
			// is still selected.
			m_Details.SetVisible(false);
		}

		public float GetSelectedForTime()
		{
			return m_SelectedFor;
		}
	};
};
