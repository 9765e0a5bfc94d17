/*
 * Groups the per-level economy rows of one item, keyed by level. A row with a positive tier is
 * attached as tier data to the row already stored for its level. If it is the first row for that
 * level, it is attached to itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class EconomyItem 
{
    private Dictionary<int, EconomyLevelData> m_Rows = new Dictionary<int,EconomyLevelData>();

	public EconomyItem()
	{
	}

	public bool HasLevelData( int level )
	{
		return this.m_Rows.ContainsKey(level);	
	}
	
	public EconomyLevelData GetLevelData( int level )
	{
		if (this.HasLevelData(level))
		{
			return this.m_Rows[level];
		}
		return null;
	}
	
	public void AddLevelData(EconomyLevelData data)
	{
        // Only the first row seen for a level becomes that level's entry. Later rows with the same
        // level are reachable only as tiers.
        if (!this.m_Rows.ContainsKey(data.m_Level))
		{
            this.m_Rows.Add(data.m_Level, data);
		}

        if (data.m_Tier > 0)
        {
            this.m_Rows[data.m_Level].AddTierData(data);
        }
	}
}
