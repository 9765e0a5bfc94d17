using System;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Level table indexed from zero: list index 0 holds level 1, so every lookup subtracts one.
/// </summary>
public class ExperienceDatabase : CSVDatabase
{
    private static ExperienceDatabase s_Instance;

	// One row per level, the first row is for level 1.
	// So if you have 3 levels, this needs to list (in order precidence)
	// row1, threshold = 50 (this is for zero in >= 50 XP)
	// row2, threshold = 100 (this is for level 1 in >= 100)
	// row3, threshold = 200 (this is for level 2 in >= 200)

	List<int> m_XpLevelThreshold = new List<int>();

	List<int> m_MaxQuests = new List<int>();

	List<CSVDatabase.CSVRow> m_RawData = new List<CSVDatabase.CSVRow>();

	List<ResourceBundle> m_Rewards = new List<ResourceBundle>();

    private ExperienceDatabase()
    {
    }

    public static ExperienceDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new ExperienceDatabase();
        }
        return s_Instance;
    }

	public void LoadDatabase()
    {
		string json = CloudDatabaseManager.Instance().GetDatabase("Settings.XPTable");
		LoadFromData(json, true, false);
		UnloadCSVData();
	}

	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		int level = (int)entry.GetNumber("Level", 0);
		int threashold = (int)entry.GetNumber("Threshold", 0);
		int maxQuests = (int)entry.GetNumber("MaxQuests", 0);

		int rewardIndex = 1;

		ResourceBundle reward = new ResourceBundle();

		// Reads Reward1, Reward2, and so on until a column is absent; an empty name skips the
		// reward but keeps the loop going.
		while(entry.GetValue("Reward"+rewardIndex) != null)
		{
			string rewardName = entry.GetString("Reward"+rewardIndex);
			int rewardQty = entry.GetInteger("Qty"+rewardIndex, 0);
			if (!string.IsNullOrEmpty(rewardName))
			{
				// Coins, premium and people are matched case-insensitively and summed; any other
				// name becomes a named resource.
				if (rewardName.ToLowerInvariant() == "coins")
				{
					reward.m_Coins += rewardQty;
				}
				else if (rewardName.ToLowerInvariant() == "premium")
				{
					reward.m_Premium += rewardQty;
				}
				else if (rewardName.ToLowerInvariant() == "people")
				{
					reward.m_People += rewardQty;
				}
				else
				{
					reward.SetResource(rewardName, rewardQty);
				}
			}
			rewardIndex ++;
		}

		m_MaxQuests.Add(maxQuests);
		m_Rewards.Add(reward);
		m_XpLevelThreshold.Add(threashold);
		m_RawData.Add(entry);
	}

	/// <summary>
	/// Levels at or below zero give 5; levels past the table reuse the last row's value.
	/// </summary>
	public int GetMaxQuests(int level)
	{
		if (level <= 0)
		{
			return 5;
		}
		
		level -= 1;
		
		// Clamps to the last row, so levels beyond the table keep the highest row's value. With 3
		// rows, level 7 reads index 2.
		if (level > m_MaxQuests.Count - 1)
		{
			level = m_MaxQuests.Count - 1;
		}
		
		return m_MaxQuests[level];
	}

	// This returns the number of XP you need to start the current level
	public int GetXpThreshold(int level)
	{
		if (level <= 0)
		{
			// -1 marks a level with no threshold.
			return -1;
		}

		level -= 1;

		if (level > m_XpLevelThreshold.Count - 1)
		{
			level = m_XpLevelThreshold.Count - 1;
		}

		return m_XpLevelThreshold[level];
	}

	public int GetMaxLevelWithData()
	{
		// With rows for levels 1 to 3 this returns 2, one less than the row count.
		return m_XpLevelThreshold.Count - 1;
	}

	public CSVDatabase.CSVRow GetRawXPData(int level)
	{
		if (m_RawData.Count <= 0) return null;
		int accessIndex = level - 1;
		if (accessIndex < 0) accessIndex = 0;
		if (accessIndex > m_RawData.Count - 1) accessIndex = m_RawData.Count - 1;
		return m_RawData[accessIndex];
	}

	public ResourceBundle GetReward(int level)
	{
		if (m_Rewards.Count <= 0) return new ResourceBundle();
		// Unlike the other getters this index is not clamped; level 0 or a level past the table
		// gives an empty reward.
		int accessIndex = level - 1;
		if (accessIndex < 0 || accessIndex > m_Rewards.Count - 1) return new ResourceBundle();

		return m_Rewards[accessIndex];
	}

	public List<ResourceBundle> GetRewards()
	{
		return m_Rewards;
	}

}
