/*
 * Holds achievement definitions parsed from the "Quests.Achievements" CSV and moves their
 * per-achievement state in and out of save JSON. LoadDatabase fetches the text, LoadFromData feeds
 * each row to ParseRow, and the raw CSV is then released. ParseRow fills both a list that keeps
 * file order and a lookup by ID. Serialize and DeSerialize walk only that lookup, so only
 * achievements present in the CSV are saved or restored.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class AchievementsDatabase : CSVDatabase
{
	private static AchievementsDatabase s_Instance;

	private List<AchievementData> m_Achievments = new List<AchievementData>();
	private Dictionary<string, AchievementData> m_AchievementsById = new Dictionary<string, AchievementData>();

	private AchievementsDatabase() { }

	public static AchievementsDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new AchievementsDatabase();
		}

		return s_Instance;
	}

	public void LoadDatabase()
	{
		string data = CloudDatabaseManager.Instance().GetDatabase("Quests.Achievements");
		LoadFromData(data,true,false);
		UnloadCSVData();
	}
	
	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		AchievementData achievement = new AchievementData(entry);
		m_Achievments.Add(achievement);
		// Dictionary.Add throws on a repeated key, so each achievement ID must be unique in the
		// CSV.
		m_AchievementsById.Add(achievement.m_ID, achievement);
	}

	//
	// Save/Load API
	//
	public virtual void Serialize(ref JObject saveData)
	{
		JObject achievementsJSON = new JObject();
		foreach (KeyValuePair<string, AchievementData> achievement in m_AchievementsById)
		{
			JObject achievementJSON = new JObject();
			achievement.Value.Serialize(ref achievementJSON);

			achievementsJSON[achievement.Key] = achievementJSON;
		}

		saveData[SaveGameFormat.GetOptimisedID("aData")] = achievementsJSON;
	}

	/// <summary>
	/// LoadDatabase must run first; this only restores achievements that are already parsed.
	/// </summary>
	public virtual void DeSerialize(JToken saveData)
	{
		JObject achievementsJSON = SaveGameFormat.GetProperty(saveData, "aData") as JObject;

		if( achievementsJSON != null )
		{
			foreach (KeyValuePair<string, AchievementData> achievement in m_AchievementsById)
			{
				// Achievements absent from the save keep their loaded state, and saved IDs the CSV
				// no longer has are ignored.
				if (achievementsJSON[achievement.Key] != null)
				{
					achievement.Value.DeSerialize(achievementsJSON[achievement.Key]);
				}
			}
		}
		// Raised even when no "aData" object was found, so listeners run after every load attempt.
		EventManager.Instance().TriggerEvent("achvload", null);
	}

	//
	// Service API
	//

	public Dictionary<string, AchievementData> GetAchievementsById()
	{
		return m_AchievementsById;
	}

	public ReadOnlyCollection<AchievementData> GetAchievements()
	{
		return m_Achievments.AsReadOnly();
	}

}
