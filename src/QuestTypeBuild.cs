/*
 * Completes a build quest once the tech tree counts at least one target building and the world
 * holds a building with that ID that is out of its build or upgrade state. Init takes the target
 * and level-scaled quantity from the quest data.
 */
using UnityEngine;

public class QuestTypeBuild : QuestType
{
	public string m_TargetBuilding = string.Empty;
	public int m_TargetQuantity;
	
	public override void Process()
	{
		base.Process();
		
		if( m_State == QuestState.Active )
		{
			int numberOfTargetsBuilt = TechTree.Instance().GetBuildingCount( m_TargetBuilding );
			
			// A count above zero is not enough on its own; the building found by ID must also have
			// left its build or upgrade state before the quest completes.
			if( numberOfTargetsBuilt > 0 )
			{
                Building building = GameWorld.GetInstance().FindBuildingByID(m_TargetBuilding);
                if( building && building.IsInBuildOrUpgradeState() == false )
				    m_State = QuestState.Complete;
			}
		}
	}
	
	public override void Init(QuestData data, int createdAtLevel )
	{
		base.Init(data, createdAtLevel);
		m_TargetBuilding = data.m_ItemNeeded;
		m_TargetQuantity = data.CalculateQuantityNeeded(m_CreatedAtLevel);
	}
	
    public override string GetIconPath()
    {
        return "SVG/PNG/BuildingRenders/" + m_Data.m_ItemNeeded;
    }
}
