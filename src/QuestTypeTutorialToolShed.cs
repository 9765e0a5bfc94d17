/*
 * Shows the tool shed once it has been upgraded past level 1. While waiting, it keeps the tool
 * shed menu element visible. Once the level exceeds 1, it restricts menu actions to a dummy action
 * and focuses the camera and a 3D spotlight on the building. When the tool shed menu is current,
 * it queues a message. It then spotlights the first row's thumbnail and claims after the spot
 * settles and messages clear.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestTypeTutorialToolShed : QuestType
{
	private enum Phase
	{
		eWaitForBuilding,
		eHighlightAxe,
		eDone,
	}

	private Phase m_Phase;
	private ToolShed m_ToolShed;
	private MenuLayerHUDToolShed m_ToolsMenu;

	// Public methods

	public override void Process()
	{
		base.Process();
		
		if (m_ToolShed == null)
		{
			// The scan repeats every frame until a tool shed is found; if the first building with
			// that ID is not a ToolShed, the field stays null.
			List<Building> buildings = GameWorld.GetInstance().GetAllBuildings();
			for (int i = 0; i < buildings.Count; i ++)
			{
				if (buildings[i].GetDatabaseID() == "ToolShed")
				{
					m_ToolShed = buildings[i] as ToolShed;
					break;
				}
			}
		}
		
		if (m_ToolsMenu == null)
		{
			m_ToolsMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDToolShed") as MenuLayerHUDToolShed;
		}
		
		if (m_Phase > Phase.eWaitForBuilding)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}
		
		switch (m_Phase)
		{
		case Phase.eWaitForBuilding:
			{
				QuestManager.Instance().SetElementVisibility(UIElement.eMenu_ToolShed, true);
				
				if (m_ToolShed != null && m_ToolShed.GetLevel() > 1)
				{
					m_ToolsMenu.ClearMenuActionWhitelist();
					m_ToolsMenu.WhitelistMenuAction(MenuLayerHUDToolShed.MenuAction.eDummy);
					
					CameraController.GetInstance().SetFocusOnLocation(true, m_ToolShed.transform.position, false);
					MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
					// The spot radius comes from the building's grid width, so a larger footprint
					// gets a wider spot.
					MenuLayer2DSpotlight.GetInstance().ShowSpot3D(m_ToolShed.transform.position, m_ToolShed.GetGridSize().x, false);
					
					// The whitelist, camera focus and spot are applied again every frame until the
					// tool shed menu becomes current.
					if (MenuRoot.Instance().GetCurrentMenuName() == "ToolShed")
					{
						CameraController.GetInstance().SetFocusOnLocation(false);
						MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialToolShed"), MenuLayerMessage.Location.eTutorialBottom);
						m_Phase = Phase.eHighlightAxe;
					}
				}
			}
			break;
			
		case Phase.eHighlightAxe:
			{
				// Grab the entity for the Axe tool in the first row
				Jet.SVG.SVGEntity entity = m_ToolsMenu.GetSVGResource().Find("Row0").Find<Jet.SVG.SVGEntity>("HUD_BuildItem_ThumbFrame");
				// Use this entity to track the 2DSpotlight
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(entity);

				if (MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					m_ToolsMenu.ClearMenuActionWhitelist();
					MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
					m_Phase = Phase.eDone;
				}
			}
			break;

		case Phase.eDone:
			{
				m_State = QuestState.Claimed;
			}
			break;
		}
	}
}
