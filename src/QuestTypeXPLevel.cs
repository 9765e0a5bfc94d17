/*
 * Claims the quest once the player's truncated XP level reaches the level parsed from the quest's
 * data string.
 */
using UnityEngine;

public class QuestTypeXPLevel : QuestType
{
    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data, createdAtLevel);

        m_Level = int.Parse(m_Data.m_Data);
    }

    public override void Process()
    {
        base.Process();

        if (Jet.Singleton<Economy>.Instance().XpLevelTruncated >= m_Level)
        {
            m_State = QuestState.Claimed;
        }
    }

    private int m_Level;
}
