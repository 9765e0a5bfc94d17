/*
 * Base for the harvest tutorials, run as a phase machine over a building whose ID comes from the
 * quest's data column. Process looks up the harvest menu layer, the building and the quest board
 * lazily on each call until found. It drives eInit to eHighlightBuilding to eWaitForMenu: it waits
 * for the quest board to close, shows the subclass's intro message, then spotlights the building.
 * The "opnhvst" callback moves eWaitForMenu to eHighlightPeople. Phases after that are empty here
 * and are driven by subclasses after they call base.Process. Protected helpers spotlight parts of
 * the harvest menu and restrict its actions.
 */
using UnityEngine;
using Jet.SVG;

public class QuestTypeTutorialHarvest : QuestTypeTutorial {
    protected enum Phase {
        eInit,
        eHighlightBuilding,
        eWaitForMenu,
        eHighlightPeople,
        eWaitForPeople,
        eHighlightResources,
        eHighlightTool,
        eHighlightConsumable,
        eHighlightSend,
        eWaitForSend,
        eDone,
    }

    private const bool ON_RAILS = true;

    protected Phase m_Phase = new Phase();
    protected MenuLayerHUDHarvest m_HarvestLayer;
    protected MenuLayerHUDQuestBoard m_QuestBoard;
    protected Building m_Building;
    /// <summary>
    /// Set in Init from m_Data.m_Data. If that column is empty, an error is logged and the ID stays
    /// empty.
    /// </summary>
    protected string m_BuildingId = string.Empty;
    
    public override void Init(QuestData data, int createdAtLevel) {
        base.Init(data, createdAtLevel);

        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnHarvestMenuOpened), "opnhvst");
        
        if (string.IsNullOrEmpty(m_Data.m_Data) == false) {
            m_BuildingId = m_Data.m_Data;
        } else {
            Jet.Debug.LogError("QuestTypeTutorialHarvest: Data column must be set to the ID of the building");
        }
    }

    public override void Process() {
        base.Process();

        if (m_HarvestLayer == null) {
            m_HarvestLayer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDHarvest") as MenuLayerHUDHarvest;
        }

        // Called on each Process from eHighlightPeople onward, including eDone.
        if (m_Phase > Phase.eWaitForMenu) {
            CameraController.GetInstance().SetMenusHasTouch();
        }

        if (m_Building == null) {
            m_Building = GameWorld.GetInstance().FindBuildingByID(m_BuildingId);
        }

        if(m_QuestBoard == null) {
            m_QuestBoard = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDQuestBoard") as MenuLayerHUDQuestBoard;
        }

        switch (m_Phase) {
            case Phase.eInit:
                // The intro message is shown only when the quest board is closed and no other
                // message is queued, so it never stacks on either.
                if(m_QuestBoard.IsOpen() == false) {
                    if(MenuLayerMessage.GetMessageQueueCount() < 1) {
                        ShowMessage();

                        m_Phase = Phase.eHighlightBuilding;
                    }
                }
                break;

            case Phase.eHighlightBuilding:
                // Waits until the intro message has been dismissed, then focuses the camera on the
                // building and spotlights it with radius 10 and a tap icon.
                if(MenuLayerMessage.GetMessageQueueCount() < 1) {
                    CameraController.GetInstance().SetFocusOnLocation(true, m_Building.transform.position, false);
                    MenuLayer2DSpotlight.GetInstance().ShowTapIcon(true);
                    MenuLayer2DSpotlight.GetInstance().ShowSpot3D(m_Building.transform.position, 10.0f, false);
                    SendStepCompleteAnalytic("HighlightBuilding");

                    m_Phase = Phase.eWaitForMenu;
                }
                break;

            case Phase.eWaitForMenu:
                // Set again on every Process while waiting for the harvest menu to open.
                QuestManager.Instance().SetElementVisibility(UIElement.eContext_Harvest, true);
                break;

            // These phases do nothing here, and subclasses advance them.
            case Phase.eHighlightPeople:
                break;

            case Phase.eWaitForPeople:
                break;

            case Phase.eHighlightTool:
                break;

            case Phase.eHighlightConsumable:
                break;

            case Phase.eHighlightResources:
                break;

            case Phase.eHighlightSend:
                break;

            case Phase.eWaitForSend:
                break;

            case Phase.eDone:
                // Clears queued messages and claims. Subclasses that handle eDone after
                // base.Process run their own eDone step on the same call.
                MenuLayerMessage.ClearAllMessages();
                m_State = QuestState.Claimed;
                break;
        }
    }

    private void OnHarvestMenuOpened(object data) {
        // The event is ignored unless the payload is non-null, tutorials are enabled and at least
        // one person is available. Otherwise the phase stays in eWaitForMenu.
        if(data != null
        && GameConfig.TUTORIAL_ENABLED == true
        && GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount() > 0) {
           
            string building = (string)data;
           
            // Only the harvest menu for this quest's building counts, and only while the phase is
            // eWaitForMenu.
            if(building == m_BuildingId
            && m_Phase == Phase.eWaitForMenu) {
                HarvestAction action = m_HarvestLayer.GetHarvestAction();
                // When the action needs a consumable, that resource is topped up by the action's
                // ConsumableAmount.
                if(action.ConsumableAmount > 0) {
                    Jet.Singleton<Economy>.Instance().TopUpResource(action.ConsumableId, action.ConsumableAmount);
                }

                WhitelistPeopleAction();
                SendStepCompleteAnalytic("HarvestMenuOpened");
                CameraController.GetInstance().SetFocusOnLocation(false);
                SpotlightPeople();

                m_Phase = Phase.eHighlightPeople;
            }
        }
    }

    protected void SpotlightPeople() {
       
        // Clamped to 1–5 to match the "People1" to "People5" SVG entities. For example, 7
        // available people gives "People5", and 0 gives "People1".
        int peopleCount = Mathf.Clamp(GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount(), 1, 5);
       
        SVGEntity entity = m_HarvestLayer.GetSVGResource().Find("People" + peopleCount);

        // If no entity matches, nothing is spotlighted, and the spotlight state is left as it was.
        if (entity != null) {
            MenuLayer2DSpotlight.GetInstance().ShowTapIcon(true);
            MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
            MenuLayer2DSpotlight.GetInstance().ShowSpot2D(entity.GetWorldPosition(), 300.0f, 475.0f, false);
        }
    }
 
    protected void SpotlightTool() {
        SVGEntity entity = m_HarvestLayer.GetSVGResource().Find("Equip_Icon");
        MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
        MenuLayer2DSpotlight.GetInstance().ShowSpot2D(entity.GetWorldPosition(), 300.0f, 475.0f, false);
    }

    protected void SpotlightConsumable() {
        SVGEntity entity = m_HarvestLayer.GetSVGResource().Find("Consumable_Icon");
        MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
        MenuLayer2DSpotlight.GetInstance().ShowSpot2D(entity.GetWorldPosition(), 300.0f, 475.0f, false);
    }

    protected void SpotlightResource() {
        SVGEntity entity = m_HarvestLayer.GetSVGResource().Find("Reward");
        MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
        // Unlike the other helpers, this passes the entity itself rather than a position and
        // sizes.
        MenuLayer2DSpotlight.GetInstance().ShowSpot2D(entity, false);
    }

    protected void WhitelistPeopleAction() {
		// Clearing first means repeated calls leave exactly one people action whitelisted.
		m_HarvestLayer.ClearMenuActionWhitelist();

        int peopleCount = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
		
        // Counts 1 to 4 map to their own action. Every other count, 5 or more but also 0, falls to
        // eFive.
        switch (peopleCount) {
            case 1: m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eOne); break;
            case 2: m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eTwo); break;
            case 3: m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eThree); break;
            case 4: m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eFour); break;
            default: m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eFive); break;
        }
    }

    /// <summary>
    /// Hook called once from eInit, with an empty body here. Subclasses override it to queue their
    /// intro message.
    /// </summary>
    protected virtual void ShowMessage() {

    }
}
