/*
 * Runs a short tutorial step as a per-frame state machine. Process moves from startup to waiting
 * until the menu named "GetPeople" has finished opening. It then queues two tutorial phrases once
 * the message queue is empty, and marks the quest Claimed after those messages have drained.
 * During the first two phases it raises a static flag that HUD code can poll through
 * ShouldPulseOnHUD.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Jet;

public class QuestTypeTutorialBuyPeople : QuestTypeTutorial
{
    enum Phase
    {
        eStartup,
        eWaitForMenu,
        eShowMessage,
        eDone
    }

    Phase m_Phase;
    /// <summary>
    /// Static, so it is shared by every instance and can be read without a quest reference; Process
    /// clears it on each call and sets it again only in eStartup and eWaitForMenu.
    /// </summary>
    static bool s_ShouldPulse = false;

    public QuestTypeTutorialBuyPeople()
    {
    }

    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data,createdAtLevel);
    }

    public static bool ShouldPulseOnHUD()
    {
        return (s_ShouldPulse);
    }

    public override void Process()
    {
        base.Process();

        s_ShouldPulse = false;

        switch(m_Phase)
        {
            case Phase.eStartup:
                s_ShouldPulse = true;
                m_Phase = Phase.eWaitForMenu;
            break;
            case Phase.eWaitForMenu:
                s_ShouldPulse = true;
                // Both conditions must hold in the same call, so while a menu change is in
                // progress the phase keeps waiting even if the name already reads "GetPeople".
                if ((MenuRoot.Instance().IsChangingMenu() == false) &&
                    (MenuRoot.Instance().GetCurrentMenuName() == "GetPeople"))
                {
                    m_Phase = Phase.eShowMessage;
                }
            break;
            case Phase.eShowMessage:
                // Waiting for an empty queue keeps these two phrases from landing behind other
                // messages; both are queued in the same call, so they appear in this order.
                if (MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialBuyPeople"),MenuLayerMessage.Location.eTutorialBottom,-1);
                    MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialBuyPeople1"),MenuLayerMessage.Location.eTutorialBottom,-1);
                    m_Phase = Phase.eDone;
                }
            break;
            case Phase.eDone:
                if (MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    m_State = QuestState.Claimed;
                }
            break;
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
