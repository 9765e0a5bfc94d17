/*
 * Shows an introductory premium message once an event arrives. Init registers OnMenu for the
 * "opnmissm" event, and Process enables the speed-up context element and then idles in
 * eWaitForMenu until OnMenu moves it on. In eShowMessage it enables the premium HUD element and,
 * once the queue is empty, queues one of two phrases. The ad phrase ends the quest, while the
 * no-ads phrase is shown at most once and returns to waiting. Whether that phrase was seen is
 * saved under the "seen" key.
 */
using Newtonsoft.Json.Linq;
using Jet;

public class QuestTypeTutorialExchange : QuestTypeTutorial
{
    enum Phase
    {
        eStartup,
        eWaitForMenu,
        eShowMessage,
        eDone
    }

    Phase m_Phase;
    MenuLayerSpeedUpPopup m_Popup;
    /// <summary>
    /// Saved so the no-ads phrase is not repeated after a reload; the phase itself is not written
    /// by Serialize.
    /// </summary>
    bool m_HasSeenBasicMessage;
    
    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data,createdAtLevel);

        EventManager.Instance().RegisterForEvent(OnMenu, "opnmissm");
    }

    public override void Process()
    {
        base.Process();

        if(m_Popup == null)
        {
            m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerExchangePopup") as MenuLayerSpeedUpPopup;
        }

        switch(m_Phase)
        {
            case Phase.eStartup:
                QuestManager.Instance().SetElementVisibility(UIElement.eContext_SpeedUp, true);
                m_Phase = Phase.eWaitForMenu;
            break;
            case Phase.eWaitForMenu:

            break;
            case Phase.eShowMessage:
                QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Premium, true);

                if(MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    // The ad phrase needs an XP level of at least 3 and rewarded adverts
                    // available; e.g. at level 2 the no-ads branch runs and the quest waits for
                    // the event again.
                    if (Singleton<Economy>.Instance().XpLevelTruncated >= 3 && Singleton<AdvertisingManager>.Instance().AreRewardedAdvertsAvailable() == true)
                    {
                        MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialIAPMaterials"), MenuLayerMessage.Location.eTutorialBottom, -1);
                        m_Phase = Phase.eDone;
                    }
                    else
                    {
                        if(m_HasSeenBasicMessage == false)
                        {
                            m_HasSeenBasicMessage = true;
                            MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialIAPMaterials_NoAds"), MenuLayerMessage.Location.eTutorialBottom, -1);
                        }

                        m_Phase = Phase.eWaitForMenu;
                    }
                }
            break;
            case Phase.eDone:
                if(MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    m_State = QuestState.Claimed;
                }
            break;
        }
    }

    public override void Serialize(ref JObject data)
    {
        base.Serialize(ref data);

        data["seen"] = m_HasSeenBasicMessage;
    }

    public override void DeSerialize(JToken data)
    {
        base.DeSerialize(data);

        JToken token = data["seen"];
        
        if (token != null)
        {
            // Older saves without the "seen" key leave the flag at false.
            m_HasSeenBasicMessage = (bool)token;
        }
    }

    void OnMenu(object data)
    {
        // The phase only moves forward here; an event that arrives in eShowMessage or eDone leaves
        // it unchanged.
        if (m_Phase < Phase.eShowMessage)
        {
            m_Phase = Phase.eShowMessage;
        }
    }
}
