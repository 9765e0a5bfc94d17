/*
 * Runs the fishing tutorial as a state machine that Process advances once per call. Init registers
 * two callbacks, and either a selected building whose ID contains "FishingSpot" or a "jtyclik"
 * event moves the phase out of waiting. Process then focuses the camera on the jetty and queues a
 * message. Once the queue is empty, it spotlights the enabled fishing spot nearest the jetty. It
 * claims the quest when the current menu is "Harvest". The pier and spot are looked up lazily and
 * kept in fields across calls, and Release removes both registrations.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestTypeTutorialFishing : QuestType {
    private enum Phase {
        eWaitForTrigger,
        eHighlightJetty,
        eHighlightSpot,
        eDone,
    }

    /// <summary>
    /// new Phase() is the enum's zero value, so the quest starts in eWaitForTrigger.
    /// </summary>
    private Phase m_Phase = new Phase();

    private GameObject m_Pier;
    private FishingSpot m_FishingSpot;

    public override void Init(QuestData data, int createdAtLevel) {
        base.Init(data, createdAtLevel);

        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnSelectedBuilding), "bsel");
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnSelectedSpot), "jtyclik");
    }

    public override void Release() {
        base.Release();

        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnSelectedBuilding), "bsel");
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnSelectedSpot), "jtyclik");

    }

    public override void Process() {
        base.Process();

        if(m_Pier == null) {
            m_Pier = GameObject.Find("FishingJetty");
        }

        // Find the nearest fishing spot
        if( m_FishingSpot == null ) {
            List<FishingSpot> spots = FishingSpot.GetAllFishingSpots();
            m_FishingSpot = spots[0];
            // Starts from index 0 as the candidate. Later spots replace it only if they are
            // enabled and strictly closer by squared distance. For example, squared distances 25,
            // 9 and 16 with all enabled pick index 1.
            float distance = (m_Pier.transform.position - m_FishingSpot.transform.position).sqrMagnitude;

            for(int i=1; i<spots.Count; i++) {
                if( spots[i].IsSpotEnabled() ) {
                    float dist = (m_Pier.transform.position - spots[i].transform.position).sqrMagnitude;

                    if(dist < distance) {
                        distance = dist;
                        m_FishingSpot = spots[i];
                    }
                }
            }
        }

        // Runs only during eHighlightJetty and eHighlightSpot, on every Process call in those
        // phases.
        if(m_Phase > Phase.eWaitForTrigger && m_Phase != Phase.eDone) {
            CameraController.GetInstance().SetMenusHasTouch();
        }

        switch(m_Phase) {
        case Phase.eWaitForTrigger:
            break;

        case Phase.eHighlightJetty:
            MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
            MenuLayer2DSpotlight.GetInstance().SetLetterBox(true);
            CameraController.GetInstance().SetFocusOnLocation(true, m_Pier.transform.position, false);
            MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialFishing"), MenuLayerMessage.Location.eTutorialBottom, -1f);

            // eHighlightJetty does its setup in a single call and moves on at once.
            m_Phase = Phase.eHighlightSpot;
            break;

        case Phase.eHighlightSpot:

            if(MenuLayerMessage.GetMessageQueueCount() < 1) {
                CameraController.GetInstance().SetFocusOnLocation(true, m_FishingSpot.transform.position, false);
                MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
                // The phase advances only on a call where SetLetterBox(false) returns true.
                // Otherwise the focus and spotlight setup repeat on the next Process.
                if(MenuLayer2DSpotlight.GetInstance().SetLetterBox(false)) {
                    MenuLayer2DSpotlight.GetInstance().ShowSpot3D(m_FishingSpot.transform.position, 12.0f, false);

                    m_Phase = Phase.eDone;
                }
            }
            break;

        case Phase.eDone:
            // The spotlight stays until the Harvest menu is current. Then the spotlight and camera
            // focus are released and the quest is claimed.
            if(MenuRoot.Instance().GetCurrentMenuName() == "Harvest") {
                MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
                CameraController.GetInstance().SetFocusOnLocation(false);
                m_State = QuestState.Claimed;
            }
            break;

        }
    }

    private void OnSelectedBuilding(object data) {
        string id = (string)data;
        // Only the first matching selection counts, because the phase check fails once the phase
        // has left eWaitForTrigger. The selection is then cancelled.
        if(id.Contains("FishingSpot") && m_Phase == Phase.eWaitForTrigger) {
            m_Phase = Phase.eHighlightJetty;
            GameWorld.GetInstance().CancelCurrentSelection();
        }
    }

    private void OnSelectedSpot(object data) {
        // The event payload is ignored, and any "jtyclik" event while waiting starts the
        // highlight.
        if(m_Phase == Phase.eWaitForTrigger) {
            m_Phase = Phase.eHighlightJetty;
        }
    }
}
