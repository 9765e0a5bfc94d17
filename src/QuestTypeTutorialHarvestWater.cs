/*
 * Drives the water harvest tutorial through the phases the base class leaves empty, running after
 * base.Process on each call. Once the spotlight reaches the people buttons, it whitelists the
 * people action and prompts the player. It waits for at least one selected person, then allows
 * only the harvest action. It treats leaving the Harvest menu as sending. On eDone it reveals five
 * HUD elements and claims the quest.
 */
using UnityEngine;

public class QuestTypeTutorialHarvestWater : QuestTypeTutorialHarvest {

    public override void Process() {
        base.Process();

        switch (m_Phase) {
            case Phase.eWaitForMenu:
                break;

            case Phase.eHighlightPeople:
                // Waits for the spotlight that SpotlightPeople started in the base callback to
                // finish moving before the prompt is shown.
                if(MenuLayer2DSpotlight.GetInstance().IsInPosition()) {
                    WhitelistPeopleAction();

                    MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialHarvestWater1"), MenuLayerMessage.Location.eTutorialBottom, -1f);
                    
                    m_Phase = Phase.eWaitForPeople;
                }
                break;
                
            case Phase.eWaitForPeople:
                // Any selection above zero ends the step and clears the people prompt.
                if(m_HarvestLayer.GetPeopleSelected() > 0) {
					MenuLayerMessage.ClearAllMessages();

                    m_Phase = Phase.eHighlightSend;
                }
                break;

            case Phase.eHighlightSend:
				if(MenuLayerMessage.GetMessageQueueCount() < 1) {
					// From here only the harvest action is whitelisted. The people action allowed
					// earlier is removed.
					m_HarvestLayer.ClearMenuActionWhitelist();
					m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eHarvest);
					
					MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialHarvestWater3"), MenuLayerMessage.Location.eTutorialBottom, 3.0f);

                    m_Phase = Phase.eWaitForSend;
				}
	            break;

            case Phase.eWaitForSend:
                // Any current menu other than "Harvest" ends the step, and the whitelist is
                // cleared so the menu is left unrestricted.
                if(MenuRoot.Instance().GetCurrentMenuName() != "Harvest") {
                    m_HarvestLayer.ClearMenuActionWhitelist();
                    m_Phase = Phase.eDone;
                }
                break;

            case Phase.eDone:

                // Runs after the base eDone, which has already cleared messages and set the quest
                // to Claimed on the same call.
                QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Alert, true);
                QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Settings, true);
                QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Inbox, true);
                QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Achievements, true);
                QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Notifications, true);
                m_State = QuestState.Claimed;
                break;

        }
    }

    protected override void ShowMessage() {
        MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialHarvestWater"), MenuLayerMessage.Location.eTutorialRight, -1f);
    }
}
