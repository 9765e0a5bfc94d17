/*
 * Introduces a newly built field. Init subscribes to the building-complete and harvest-menu
 * events, and Release unsubscribes them. A completed building whose ID contains "Field" arriving
 * during eWaitForBuild makes the handler look up that building and move to eMoveToBuilding.
 * Process then letterboxes, focuses the camera on the field and queues a message. It removes the
 * letterbox once the queue empties, then releases camera focus and marks the quest Claimed.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet.SVG;

public class QuestTypeTutorialFields : QuestType
{
    enum Phase
    {
        eWaitForBuild,
        eMoveToBuilding,
        eHighlightBuilding,
        eWaitForMenu,
        eHighlightPeople,
        eWaitForPeople,
        eHighlightWater,
        eHighlightReward,
        eHighlightSend,
        eWaitForSend,
        eDone
    }

    Phase m_Phase;
    MenuLayerHUDHarvest m_HarvestLayer;
    Building m_Field;
    
    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data, createdAtLevel);

        EventManager.Instance().RegisterForEvent(OnHarvestMenuOpened, "opnhvst");
        EventManager.Instance().RegisterForEvent(OnBuildingComplete, "bldcmplt");
    }

    /// <summary>
    /// Removes both handlers registered in Init, using the same event names.
    /// </summary>
    public override void Release()
    {
        base.Release();

        EventManager.Instance().DeRegisterForEvent(OnHarvestMenuOpened, "opnhvst");
        EventManager.Instance().DeRegisterForEvent(OnBuildingComplete, "bldcmplt");
    }

    public override void Process()
    {
        base.Process();

        if(m_HarvestLayer == null)
        {
            m_HarvestLayer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDHarvest") as MenuLayerHUDHarvest;
        }

        if (m_Phase > Phase.eWaitForBuild)
        {
            CameraController.GetInstance().SetMenusHasTouch();
        }

        switch(m_Phase)
        {
            case Phase.eWaitForBuild:
            // Nothing happens here; OnBuildingComplete moves the phase forward.
            break;
            case Phase.eMoveToBuilding:
                MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
                MenuLayer2DSpotlight.GetInstance().SetLetterBox(true);
                // m_Field is set by OnBuildingComplete in the same handler call that entered this
                // phase.
                CameraController.GetInstance().SetFocusOnLocation(true, m_Field.transform.position);

                MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialFields1"), MenuLayerMessage.Location.eTutorialBottom, -1);

                m_Phase = Phase.eHighlightBuilding;
            break;
            case Phase.eHighlightBuilding:
                if(MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
                    // After the message is dismissed, eDone releases camera focus on the next
                    // call.
                    m_Phase = Phase.eDone;
                }
            break;
            case Phase.eDone:
                CameraController.GetInstance().SetFocusOnLocation(false);
                m_State = QuestState.Claimed;
            break;
        }
    }

    void OnHarvestMenuOpened(object data)
    {
        if(data != null)
        {
            if(m_Phase == Phase.eWaitForMenu)
            {
                // Only acts when the harvest menu opens with non-null data during eWaitForMenu: it
                // tops up 15 Water and spotlights the "People4" element.
                Jet.Singleton<Economy>.Instance().TopUpResource("Water",15);

                SVGEntity item = m_HarvestLayer.GetSVGResource().Find("People4");

                MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
                MenuLayer2DSpotlight.GetInstance().ShowSpot2D(item, false);

                m_Phase = Phase.eHighlightPeople;
            }
        }
    }

    void OnBuildingComplete(object data)
    {
        if(data != null)
        {
            // The event data is cast to a string building ID; the first ID containing "Field" seen
            // in eWaitForBuild advances the phase, and m_Field becomes the first building whose
            // database ID equals it.
            string id = (string)data;

            if(id.Contains("Field") == true && m_Phase == Phase.eWaitForBuild)
            {
                m_Phase = Phase.eMoveToBuilding;

                List<Building> listBuildings = GameWorld.GetInstance().GetAllBuildings();

                // Look up which building that is
                for(int i = 0;i < listBuildings.Count; ++i)
                {
                    if(listBuildings[i].GetDatabaseID() == id)
                    {
                        m_Field = listBuildings[i];
                        break;
                    }
                }
            }
        }
    }
}
