/*
 * Guides the player through claiming one specific quest, whose ID comes from the quest data.
 * Process first caches the quest board layer, the blurb of its "Quest0" entry and the matching
 * active quest. The phase machine then waits for the quest to finish and spotlights the camp fire
 * while forcing the HUD. Next it waits for the "Quests" menu to open fully and spotlights the
 * first entry. It detects the claim by comparing the "QuestComplete" stat with the count captured
 * in Init. Closing the menu before claiming loops back to the camp-fire highlight. Finally it
 * enables notification UI, waits for messages to clear, and marks itself Claimed.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Jet.SVG;
using Newtonsoft.Json.Linq;

public class QuestTypeTutorialCompleteQuest : QuestTypeTutorial
{
    enum Phase
    {
        eCheckQuest,
        eHighlightCamp,
        eClaimQuest,
        eShowMessage,
        eWaitForMessage,
        eDone
    }

    enum ClaimPhase
    {
        eWaitForMenu,
        eShowXp,
        eWaitForClaim
    }

    Phase m_Phase;
    ClaimPhase m_ClaimPhase;
    /// <summary>
    /// Baseline of the "QuestComplete" stat taken in Init; any later rise counts as the claim, e.g.
    /// a baseline of 2 and a current stat of 3 ends the claim phase.
    /// </summary>
    int m_QuestsCompleted;
    string m_QuestID;
    QuestType m_Quest;
    MenuLayerHUDQuestBoard m_QuestMenu;
    SVGEntity m_QuestEntry;

    public QuestTypeTutorialCompleteQuest()
    {

    }

    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data,createdAtLevel);
        m_QuestID = data.m_Data;
        m_QuestsCompleted = (int)Singleton<StatsManager>.Instance().GetStat("QuestComplete");
    }

    public override void Process()
    {
        base.Process();

        // Looked up once and then reused; m_QuestEntry is the element spotlighted when the quest
        // menu is fully open.
        if(m_QuestMenu == null)
        {
            m_QuestMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDQuestBoard") as MenuLayerHUDQuestBoard;
            m_QuestEntry = m_QuestMenu.GetSVGResource().Find("Quest0").Find<SVGEntity>("VAR:QuestBlurb");
        }

        // The quest may not be active on early calls, so the search repeats every call until an
        // active quest whose data ID equals m_QuestID is found.
        if(m_Quest == null)
        {
            List<QuestType> listQuests = QuestManager.Instance().GetActiveQuests();
            
            for (int i = 0; i < listQuests.Count; ++i)
            {
                if(listQuests[i].Data != null && listQuests[i].Data.m_Id == m_QuestID)
                {
                    m_Quest = listQuests[i];
                    break;
                }
            }
        }

        // State machine to help player claim quest
        if (m_Phase == Phase.eCheckQuest)
        {
            // If the quest manager already reports this ID complete, the guided claim is skipped
            // and the phase jumps straight to eDone.
            if(QuestManager.Instance().IsQuestComplete(m_QuestID))
            {
                Jet.Debug.LogWarning("QuestTypeTutorialCompleteQuest: Quest already complete. Skipping " + m_QuestID);

                m_Phase = Phase.eDone;
            }
            else if(m_Quest != null && m_Quest.IsComplete() == true)
            {
                m_Phase = Phase.eHighlightCamp;
            }
        }
        else if(m_Phase == Phase.eHighlightCamp)
        {
            // These run on every call in this phase, even before the camp fire exists or the
            // messages clear, so the HUD is held open until the highlight is placed.
            QuestManager.Instance().SetElementVisibility(UIElement.eHUD_QuestBoard, true);

            MenuRoot.Instance().StartMenu("HUD",false);

            // The highlight waits for a camp fire instance and an empty message queue; only the
            // first claim action is whitelisted, matching the spotlighted "Quest0" entry.
            if (CampFire.GetInstance() != null &&
                MenuLayerMessage.GetMessageQueueCount() < 1)
            {
                m_QuestMenu.WhitelistMenuAction(MenuLayerHUDQuestBoard.MenuAction.eClaim0);

                // Tap icon and spotlight
                MenuLayer2DSpotlight.GetInstance().ShowTapIcon(true);
                MenuLayer2DSpotlight.GetInstance().SetLayerBehindMenus();
                MenuLayer2DSpotlight.GetInstance().ShowSpot3D(CampFire.GetInstance().transform.position, 10.0f, false);
                CameraController.GetInstance().SetFocusOnLocation(true, CampFire.GetInstance().transform.position);
                QuestManager.Instance().SetElementVisibility(UIElement.eHUDCampFire_Notification, true);

                // InjectQuest is only called with a non-empty ID.
                if(string.IsNullOrEmpty(m_QuestID) == false)
                {
                    QuestManager.Instance().InjectQuest(m_QuestID);
                }

                // Analytics step completed
                SendStepCompleteAnalytic("HighlightCamp");

                m_Phase = Phase.eClaimQuest;
            }
        }
        else if(m_Phase == Phase.eClaimQuest)
        {
            // Camera focus on the camp fire is released as soon as the camp fire becomes the
            // selected building, in any claim sub-phase.
            if (GameWorld.GetInstance().GetSelectedBuilding() != null &&
                GameWorld.GetInstance().GetSelectedBuilding() == CampFire.GetInstance())
            {
                CameraController.GetInstance().SetFocusOnLocation(false);
            }

            switch(m_ClaimPhase)
            {
                case ClaimPhase.eWaitForMenu:
                    if (MenuRoot.Instance().GetCurrentMenuName() == "Quests" &&
                        m_QuestMenu.IsFullyOpen() == true)
                    {
                        CameraController.GetInstance().SetFocusOnLocation(false);
                        MenuLayer2DSpotlight.GetInstance().ShowTapIcon(false);
                        MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
                        MenuLayer2DSpotlight.GetInstance().ShowSpot2D(m_QuestEntry.GetWorldPosition(), 1750.0f, 500.0f, false);

                        // Analytics step completed
                        SendStepCompleteAnalytic("WaitForMenu");

                        m_ClaimPhase = ClaimPhase.eShowXp;
                    }
                break;
                case ClaimPhase.eShowXp:
                    // The extra phrase is queued only for the "CampFire001" quest, while the XP
                    // HUD element is enabled for every quest; this sub-phase lasts a single call.
                    if (m_QuestID == "CampFire001")
                    {
                        MenuLayerMessage.QueueMessage(DictionaryManager.GetPhraseFromDefultDictionary("TutorialQuestsMessage2"), MenuLayerMessage.Location.eTutorialRight, -1.0f);
                    }

                    QuestManager.Instance().SetElementVisibility(UIElement.eHUD_XP, true);
                    m_ClaimPhase = ClaimPhase.eWaitForClaim;
                    break;
                case ClaimPhase.eWaitForClaim:
                    // Leaving the "Quests" menu without claiming resets both phase values, so the
                    // camp fire is highlighted again and the menu must be reopened.
                    if (MenuRoot.Instance().GetCurrentMenuName() != "Quests")
                    {
                        m_Phase = Phase.eHighlightCamp;
                        m_ClaimPhase = ClaimPhase.eWaitForMenu;
                    }
                    else if ((int)Singleton<StatsManager>.Instance().GetStat("QuestComplete") > m_QuestsCompleted)
                    {
                        // On the claim the spotlight is hidden, an auto-save is requested and the
                        // current selection is cancelled before the closing phases.
                        MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
                        m_Phase = Phase.eShowMessage;

                        // Analytics step completed
                        SendStepCompleteAnalytic("Claim");

                        GameWorld.GetInstance().RequestAutoSave();
                        GameWorld.GetInstance().CancelCurrentSelection();
                    }
                break;
            }
        }
        else if(m_Phase == Phase.eShowMessage)
        {
            // Runs for one call: it drops the claim whitelist and turns on notifications and
            // character message indicators before waiting for queued messages.
            m_QuestMenu.ClearMenuActionWhitelist();
            QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Notifications, true);
            QuestManager.Instance().SetElementVisibility(UIElement.eIndicators_CharacterMessages, true);

            m_Phase = Phase.eWaitForMessage;
        }
        else if(m_Phase == Phase.eWaitForMessage)
        {
            if (MenuLayerMessage.GetMessageQueueCount() < 1)
            {
                m_Phase = Phase.eDone;
            }
        }
        else if(m_Phase == Phase.eDone)
        {
            // Pending messages are cleared before the claim; eDone can also be reached directly
            // from eCheckQuest.
            MenuLayerMessage.ClearAllMessages();

            m_State = QuestState.Claimed;
        }
    }

    public override void Serialize(ref JObject data)
    {
        base.Serialize(ref data);
    }

    public override void DeSerialize(JToken data)
    {
        base.DeSerialize(data);
    }
}
