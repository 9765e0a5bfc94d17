/*
 * Waits until four named tutorial quests are complete, then shows a hand-over message and claims
 * itself. Init checks the conditions first. If they already hold, it goes straight to eDone
 * without registering for events and claims once the message queue is empty. Otherwise each
 * "qstComp" event rechecks the conditions and moves to eShowMessage. Process then queues the
 * message when the queue is empty and a popup is allowed, and claims after that message has left
 * the queue.
 */
using UnityEngine;

public class QuestTypeTutorialHandOver : QuestType
{
    private enum Phase
    {
        eWaiting,
        eShowMessage,
        eDone,
    }

    private Phase m_Phase = new Phase();

    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data, createdAtLevel);

        // When the conditions already hold, no callback is registered and no message is shown.
        if (HasMetConditions() == true)
        {
            m_Phase = Phase.eDone;
        }
        else
        {
            EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnQuestComplete), "qstComp");
        }
    }

    public override void Release()
    {
        base.Release();

        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnQuestComplete), "qstComp");
    }

    public override void Process()
    {
        base.Process();

        switch (m_Phase)
        {
            case Phase.eWaiting:
                break;

            case Phase.eShowMessage:
                // Both checks are repeated on every Process until they pass together, so the
                // message waits for an empty queue and a safe moment.
                if (MenuLayerMessage.GetMessageQueueCount() < 1 && PlayerProfile.Instance().IsSafeToShowPopup() == true)
                {
                    MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialHandOver"), MenuLayerMessage.Location.eTutorialBottom, -1f);
                    m_Phase = Phase.eDone;
                }
                break;

            case Phase.eDone:
                // Claiming waits for the queue to empty, so the hand-over message is shown before
                // the quest ends.
                if(MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    m_State = QuestState.Claimed;
                }
                break;

        }
    }

    private void OnQuestComplete(object data)
    {
        // Rechecks all four quests on each completion event, so an event from an unrelated quest
        // changes nothing.
        if (m_Phase == Phase.eWaiting && HasMetConditions() == true)
        {
            m_Phase = Phase.eShowMessage;
        }
    }

    private bool HasMetConditions()
    {
        // All four tutorials must be complete. The && chain stops at the first incomplete one.
        if (QuestManager.Instance().IsTutorialQuestComplete("TutorialKitchenCraftin") == true &&
            QuestManager.Instance().IsTutorialQuestComplete("TutorialBuildKitchen") == true &&
            QuestManager.Instance().IsTutorialQuestComplete("TutorialWorkshopCrafting") == true &&
            QuestManager.Instance().IsTutorialQuestComplete("TutorialBuildWorkshop") == true)
        {
            return true;
        }
        return false;
    }
}
