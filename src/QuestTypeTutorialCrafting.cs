/*
 * Walks the player through crafting one recipe at one building, both parsed from the quest data.
 * Process does nothing unless the selected building has that database ID. It caches the crafting
 * menu, the tutorial layer and the first building with that ID. The phase machine whitelists only
 * the recipe and waits for the "Crafting" menu to open fully with a free person. It then tops up
 * the recipe's resources and spotlights the recipe icon and the queue alongside messages. Next it
 * plays a drag hint and waits for crafting to start. Message keys differ for the "Workshop" ID,
 * and the end clears both whitelists and the block.
 */
using UnityEngine;
using Jet.SVG;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class QuestTypeTutorialCrafting : QuestType
{
    enum Phase
    {
        eStartUp,
        eWaitForMenu,
        eHighlightRecipe,
        eHighlightMaterials,
        eHighlightDragItem,
        eWaitForCrafting,
        eDone
    }

    Phase m_Phase;
    MenuLayerHUDCrafting m_CraftingMenu;
    CraftingBuilding m_Workshop;
    MenuLayerTutorial m_TutorialLayer;
    SVGEntity m_RecipeCard;
    bool m_IsWorkshop;

    string m_BuildingId = string.Empty;
    string m_RecipeId = string.Empty;

    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data,createdAtLevel);

        // The data must split into exactly two parts, e.g. "Workshop:Bread" gives building
        // "Workshop" and recipe "Bread"; empty pieces are dropped before counting.
        string[] split = m_Data.m_Data.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        Jet.Debug.Assert(split.Length == 2, "Incorrect data for TutorialCrafting quest");
        
        m_BuildingId = split[0];
        m_RecipeId = split[1];

        // Only chooses which message phrases are queued; both kinds of building go through the
        // same phases.
        m_IsWorkshop = (m_BuildingId == "Workshop");
    }
    
    public override void Process()
    {
        base.Process();

		Building selectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();
		// The tutorial pauses while another building, or none, is selected; the phase is kept
		// until the right building is selected again.
		if(selectedBuilding == null || selectedBuilding.GetDatabaseID() != m_BuildingId)
		{
			return;
		}

        if(m_CraftingMenu == null)
        {
            m_CraftingMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDCrafting") as MenuLayerHUDCrafting;
        }

        if(m_TutorialLayer == null)
        {
            m_TutorialLayer = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerTutorial") as MenuLayerTutorial;
        }

        int availablePeople = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();

        // Takes the first building whose database ID matches and casts it to CraftingBuilding.
        if(m_Workshop == null)
        {
            List<Building> listBuildings = GameWorld.GetInstance().GetAllBuildings();
            
            for (int i = 0; i < listBuildings.Count; ++i)
            {
                if(listBuildings[i].GetDatabaseID() == m_BuildingId)
                {
                    m_Workshop = listBuildings[i] as CraftingBuilding;
                    break;
                }
            }
        }

        // Re-evaluated on every call, so the menu is blocked whenever no people are free and
        // unblocked once someone is available; eDone clears it.
        m_CraftingMenu.SetTutorialBlocked(availablePeople <= 0);

		if (m_Phase > Phase.eWaitForMenu)
        {
            //This will allow the user to continue manually if something goes wrong
            CameraController.GetInstance().SetMenusHasTouch();
        }

        switch(m_Phase)
        {
            case Phase.eStartUp:
                // Whitelisting waits until the building is not being built or upgraded; clearing
                // first leaves m_RecipeId as the only allowed recipe.
                if(m_Workshop.IsInBuildOrUpgradeState() == false)
                {
                    m_CraftingMenu.ClearRecipeWhitelist();
                    m_CraftingMenu.WhitelistRecipe(m_RecipeId);
                    m_Phase = Phase.eWaitForMenu;
                }
            break;
            case Phase.eWaitForMenu:
            {
                if(GameWorld.GetInstance().GetSelectedBuilding() == m_Workshop)
                {
                    // While this building is selected, the recipe card hint ID is reset to empty
                    // on each call in this phase.
                    MenuOptionRecipeCard.s_HintMenuItemID = string.Empty;
                }
            
                if(MenuRoot.Instance().GetCurrentMenuName() == "Crafting" && 
                    availablePeople > 0 && 
                    m_CraftingMenu.IsFullyOpen() == true)
                {
                    // Once the menu is usable, the economy is topped up with this recipe's data
                    // and menu actions are limited to the first recipe slot.
                    CraftingData data = CraftingDatabase.Instance().GetRecipeById(m_RecipeId);
                    Jet.Singleton<Economy>.Instance().TopUpResources(data);
                    
                    m_CraftingMenu.ClearMenuActionWhitelist();
                    m_CraftingMenu.WhitelistMenuAction(MenuLayerHUDCrafting.MenuAction.eRecipe0);
                    
                    if(m_IsWorkshop == true)
                    {
            		    MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialCraftingWorkshop1"),MenuLayerMessage.Location.eTutorialLeft,-1);
                    }
                    else
                    {
                        MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialCraftingKitchen1"),MenuLayerMessage.Location.eTutorialLeft,-1);
                    }

                    MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();

                    // The recipe icon position is read only here, after the menu is fully open.
                    m_RecipeCard = m_CraftingMenu.GetSVGResource().Find("RecipeIcon");
            		MenuLayer2DSpotlight.GetInstance().ShowSpot2D(m_RecipeCard.GetWorldPosition(), 600.0f, false);
            
                    m_Phase = Phase.eHighlightRecipe;
                }
            }
            break;
            case Phase.eHighlightRecipe:
                // Each later step waits for the spotlight to arrive and the previous message to be
                // dismissed; this one also needs the tray to be showing.
                if(MenuLayer2DSpotlight.GetInstance().IsInPosition() && 
        			MenuLayerMessage.GetMessageQueueCount() < 1 &&
        			m_CraftingMenu.IsShowingTray() == true)
                {
                    if(m_IsWorkshop == true)
                    {
            		    MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialCraftingWorkshop2"),MenuLayerMessage.Location.eTutorialLeft,-1);
                    }
                    else
                    {
                        MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialCraftingKitchen2"),MenuLayerMessage.Location.eTutorialLeft,-1);
                    }

                    SVGEntity queueEntity = m_CraftingMenu.GetSVGResource().Find("Queue");
                    MenuLayer2DSpotlight.GetInstance().ShowSpot2D(queueEntity.GetWorldPosition(), 1100.0f, false);

                    m_Phase = Phase.eHighlightMaterials;
                }
            break;
            case Phase.eHighlightMaterials:
                if(MenuLayer2DSpotlight.GetInstance().IsInPosition() && 
                   MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    // The spotlight is hidden before the drag hint, which still waits for the
                    // message queue to be empty.
                    MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
                    m_Phase = Phase.eHighlightDragItem;
                }
            break;
            case Phase.eHighlightDragItem:
                if(MenuLayer2DSpotlight.GetInstance().IsInPosition() && 
                   MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    m_CraftingMenu.ClearMenuActionWhitelist();
                    m_CraftingMenu.WhitelistMenuAction(MenuLayerHUDCrafting.MenuAction.eRecipe0);
                
                    m_TutorialLayer.GetSubAnimationPlayer().PlaySequence("CraftRecipe_In",0,1.0f,false);
                    m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("CraftRecipe_Idle",-1,1.0f,false);
                    m_Phase = Phase.eWaitForCrafting;
                }
            break;
            case Phase.eWaitForCrafting:
                // Crafting counts as started when the building reports an action in progress after
                // messages clear, or at once if the menu recorded a crafting request during this
                // visit.
                if ((MenuLayerMessage.GetMessageQueueCount() < 1 &&
                     m_Workshop.HasInProgressAction() == true) ||
                    m_CraftingMenu.CraftingWasRequestedThisVisit() == true)
                {
                    m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
                    m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("CraftRecipe_Out",0,1.0f,false);

                    MenuRoot.Instance().StartMenu("HUD",false);
                    MenuLayerMessage.ClearAllMessages();

                    // This closing message is queued with a 6.0 time value, whereas the earlier
                    // messages pass -1.
                    MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialCraftingWorkshop3"),MenuLayerMessage.Location.eTutorialRight, 6.0f);

                    m_Phase = Phase.eDone;
                }
            break;
            case Phase.eDone:
                // Both whitelists and the tutorial block are lifted, so the crafting menu no
                // longer depends on free people.
                m_CraftingMenu.ClearMenuActionWhitelist();
                m_CraftingMenu.ClearRecipeWhitelist();
                m_State = QuestState.Claimed;

                m_CraftingMenu.SetTutorialBlocked(false);
            break;
        }
    }
}
