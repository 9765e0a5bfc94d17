/*
 * Holds scavenge prize rows from "Economy.Scavengables", indexed by prize id and grouped by
 * building id. A random pick keeps the building's prizes whose inclusive m_MinXp..m_MaxXp range
 * covers the level, then chooses among them by weight. A prize uses its bias weight instead when
 * Economy shows none of its reward resource held. GetAllRewards returns the dictionary itself.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

public class ScavengeDatabase : CSVDatabase
{
    private static ScavengeDatabase s_Instance;

	private Dictionary<string,ScavengeRewardData> m_ScavangeDataById = new Dictionary<string, ScavengeRewardData>();
	private Dictionary<string,List<ScavengeRewardData>> m_ScavengeDataByBuilding = new Dictionary<string, List<ScavengeRewardData>>();

    private ScavengeDatabase()
    {
    }

    public static ScavengeDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new ScavengeDatabase();
        }
        return s_Instance;
    }

	public void LoadDatabase()
    {
		string json = CloudDatabaseManager.Instance().GetDatabase("Economy.Scavengables");
		LoadFromData(json, true, false);
		UnloadCSVData();
	}

	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		ScavengeRewardData data = new ScavengeRewardData(entry);

		if (!m_ScavengeDataByBuilding.ContainsKey(data.m_BuildingId))
        {
			m_ScavengeDataByBuilding[data.m_BuildingId] = new List<ScavengeRewardData>();
        }

		// Add throws ArgumentException on a repeated prize id.
		m_ScavangeDataById.Add(data.m_PrizeId, data);
        m_ScavengeDataByBuilding[data.m_BuildingId].Add(data);
	}

    public ScavengeRewardData GetRewardData(string prizeId)
    {
        ScavengeRewardData data = null;
		m_ScavangeDataById.TryGetValue(prizeId, out data);
        return data;
    }

	// Get a random reward for the specified building id and level
	public ScavengeRewardData GetRandomRewardForLevel(string buildingId, int level)
	{
		// An unknown building id throws KeyNotFoundException here.
		List<ScavengeRewardData> rewards = m_ScavengeDataByBuilding[buildingId];
		List<ScavengeRewardData> matched = new List<ScavengeRewardData>();

		List<bool> isBias = new List<bool>();

		float totalWeighting = 0f;
		for(int i = 0; i < rewards.Count; i ++)
		{
			ScavengeRewardData data = rewards[i];

			if (data.m_MinXp <= level && level <= data.m_MaxXp)
			{			
				matched.Add(data);

				int resourceAmount = Economy.Instance().GetResourceAmount(
				                                                          data.m_Reward);
				// The bias weight applies only when less than one of the reward is held and the
				// bias is positive. isBias records this choice so that the second loop subtracts
				// the same weight.
				if (resourceAmount < 1 && data.m_BiasWeighting > 0f)
				{
					totalWeighting += data.m_BiasWeighting;
					isBias.Add(true);
				}
				else
				{
					totalWeighting += data.m_Weighting;
					isBias.Add(false);
				}
			}
		}

		// For example, weights of 2, 3 and 5 total 10. A roll of 4.0 leaves 2 after the first
		// prize and -1 after the second, so the second prize wins. With no matches the total is 0
		// and null is returned.
		float weightChoice = UnityEngine.Random.Range(0f, totalWeighting);

		for (int i = 0; i < matched.Count; i ++)
		{
			ScavengeRewardData data = matched[i];
		
			weightChoice -= (!isBias[i] ? data.m_Weighting : data.m_BiasWeighting);
			if (weightChoice <= 0f)
			{
				return data;
			}
		}
		return null;
    }

	public ScavengeRewardData GetRandomRewardForLevel(int level)
	{
		List<string> keys = new List<string>(m_ScavengeDataByBuilding.Keys);
		// Picks a building uniformly, since the integer Range excludes its upper bound, and then a
		// weighted prize within that building. With no buildings, keys is empty and the indexing
		// throws.
		string buildingId = keys[UnityEngine.Random.Range(0,keys.Count)];
		return GetRandomRewardForLevel(buildingId, level);
    }

	public Dictionary<string,ScavengeRewardData> GetAllRewards()
	{
		return m_ScavangeDataById;
	}

	public List<ScavengeRewardData> GetAllRewardsForLevel(int level)
	{
		List<ScavengeRewardData> participants = new List<ScavengeRewardData>();
		foreach (KeyValuePair<string, ScavengeRewardData> iter in m_ScavangeDataById)
		{
			if (iter.Value.m_MinXp <= level && iter.Value.m_MaxXp >= level)
			{
				participants.Add(iter.Value);
			}
		}
		return participants;
	}
}
