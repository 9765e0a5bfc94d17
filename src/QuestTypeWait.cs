/*
 * Claims the quest once game time reaches a positive expiry time, without calling the base
 * Process.
 */
using UnityEngine;

public class QuestTypeWait : QuestType
{
    public override void Process()
    {
        if (m_ExpiresAt > 0 && PlayerProfile.Instance().GetGameTime() >= m_ExpiresAt)
        {
            m_State = QuestState.Claimed;
        }
    }

    public override string GetIcon()
    {
        return "Clock.png";
    }
}
