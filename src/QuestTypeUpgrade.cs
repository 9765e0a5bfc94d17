/*
 * Tracks a quest that completes once a named building's highest reached level meets a target level
 * parsed from the quest data.
 */
using UnityEngine;

public class QuestTypeUpgrade : QuestType
{
    public string m_TargetBuilding = string.Empty;
    public int m_TargtLevel = 1;
    public int m_TargetQuantity = 1;

    public override void Process()
    {
        base.Process();

        if (m_State == QuestState.InProgress)
        {
            // The peak level is used, not the current one, so a building that has reached the
            // target level once satisfies the quest.
            int level = TechTree.Instance().GetBuildingPeakLevel(m_TargetBuilding);
            if (level >= m_TargtLevel)
            {
                m_State = QuestState.Complete;
            }
        }
    }

    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data, createdAtLevel);
        try
        {
            // The expected format is "name;level". For example, "Sawmill;3" targets Sawmill at
            // level 3. If parsing fails, the error is logged and any field not yet assigned keeps
            // its default.
            string[] items = data.m_ItemNeeded.Split(new char[]{';'});
            m_TargetBuilding = items[0];
            m_TargtLevel = int.Parse(items[1]);
        }
        catch
        {
            Jet.Debug.LogError("Error parsing ITEM_NEEDED for " + data.m_Id);
        }
        
        m_TargetQuantity = data.CalculateQuantityNeeded(m_CreatedAtLevel);
    }

    public override string GetIconPath()
    {
        return "SVG/PNG/BuildingRenders/" + m_TargetBuilding;
    }
}
