/*
 * Completes the quest once the world population reaches the quantity held in the quest data.
 */
using UnityEngine;

public class QuestTypePopulation : QuestType
{
	public int m_TargetQuantity;
	
	public override void Process()
	{
		base.Process();
		
		if( m_State == QuestState.Active )
		{
            int populationCount = GameWorld.GetInstance().GetPeopleManager().GetPopulationCount();
            // Compares against the raw quantity from the data, not a level-scaled one; a raw need
            // of 10 completes at 10 people.
            if (populationCount >= m_Data.GetRawQtyNeeded())
				m_State = QuestState.Complete;
		}
	}
	
	public override void Init(QuestData data, int createdAtLevel )
	{
		base.Init(data, createdAtLevel);
	}
	
    public override string GetIconPath()
    {
        return "SVG/PNG/ResourceIcon_People";
    }
}
