/*
 * Drives the wood harvest tutorial through the same phases the water version uses after
 * base.Process. It reuses the "TutorialHarvestWater1" and "TutorialHarvestWater3" phrases and
 * shows only its own intro phrase. It again performs the harvest-layer lookup and the touch call,
 * both of which base.Process has already done on this call. On eDone it only claims, with no HUD
 * elements revealed.
 */
using UnityEngine;

public class QuestTypeTutorialHarvestWood : QuestTypeTutorialHarvest {

    public override void Process() {
        base.Process();

        // base.Process has already tried this lookup, so it runs again only if that left the layer
        // null.
        if (m_HarvestLayer == null) {
            m_HarvestLayer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDHarvest") as MenuLayerHUDHarvest;
        }

        if (m_Phase > Phase.eWaitForMenu) {
            CameraController.GetInstance().SetMenusHasTouch();
        }

        switch (m_Phase) {
            case Phase.eWaitForMenu:
                QuestManager.Instance().SetElementVisibility(UIElement.eContext_Harvest, true);
                break;
            case Phase.eHighlightPeople:
                if(MenuLayer2DSpotlight.GetInstance().IsInPosition())
                {
                    WhitelistPeopleAction();

                    // Uses the water tutorial's phrase for the people prompt.
                    MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialHarvestWater1"), MenuLayerMessage.Location.eTutorialBottom, -1f);
                    
                    m_Phase = Phase.eWaitForPeople;
                }
                break;
                
            case Phase.eWaitForPeople:
                // Any selection above zero ends the step and clears the people prompt.
                if(m_HarvestLayer.GetPeopleSelected() > 0)
                {
                    MenuLayerMessage.ClearAllMessages();

                    m_Phase = Phase.eHighlightSend;
                }
                break;

            case Phase.eHighlightSend:
                if(MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    m_HarvestLayer.ClearMenuActionWhitelist();
                    // Leaves only the harvest action allowed in the menu.
                    m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eHarvest);
                    
                    MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
                    MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialHarvestWater3"), MenuLayerMessage.Location.eTutorialBottom, 3.0f);

                    m_Phase = Phase.eWaitForSend;
                }
                break;

            case Phase.eWaitForSend:
                // Leaving the Harvest menu by any route completes the send step.
                if(MenuRoot.Instance().GetCurrentMenuName() != "Harvest") {
                    m_HarvestLayer.ClearMenuActionWhitelist();
                    m_Phase = Phase.eDone;
                }
                break;

            case Phase.eDone:
                m_State = QuestState.Claimed;
                break;

        }
    }

    protected override void ShowMessage() {
        MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialHarvestWood"), MenuLayerMessage.Location.eTutorialRight, -1f);
    }
}
