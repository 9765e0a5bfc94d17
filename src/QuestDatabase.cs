/*
 * Loads three quest tables through one ParseRow, which m_ParseMode switches between campfire
 * quests, tutorial quests and quest text grouped by name. Campfire and tutorial quests are kept
 * both in order and by id. Rows that name a disabled building are skipped, and a row can take the
 * previous row's id as its prerequisite. Campfire level ranges are raised to when the needed item
 * becomes available, which reads Economy and EconomyDatabase, so both must be loaded first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Jet;

public class QuestDatabase : CSVDatabase
{
    private enum ParsingMode
    {
        eCampfire,
        eTutorial,
        eQuestText
    }

    /// <summary>
    /// This is static and never reset, so if the first tutorial row uses "^", it gets the id of the
    /// last campfire quest.
    /// </summary>
    private static string m_PreviousQuestID = string.Empty;

    private static QuestDatabase s_Instance;

    private ParsingMode m_ParseMode;

    private List<QuestData> m_CampfireQuests = new List<QuestData>();
    
    private Dictionary<string,QuestData> m_CampfireQuestsById = new Dictionary<string,QuestData>();

    private List<QuestData> m_TutorialQuests = new List<QuestData>();

    private Dictionary<string,QuestData> m_TutorialQuestsById = new Dictionary<string,QuestData>();

    private Dictionary<string,List<QuestText>> m_QuestTextByGroup = new Dictionary<string, List<QuestText>>();

    private QuestDatabase()
    {
    }

    public static QuestDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new QuestDatabase();
        }
        return s_Instance;
    }

    public void LoadDatabase()
    {
        // The mode must be set before each LoadFromData call, because ParseRow reads it to decide
        // how to parse each row.
        m_ParseMode = ParsingMode.eCampfire;
        string json = CloudDatabaseManager.Instance().GetDatabase("Quests.Campfire");
        LoadFromData(json, true, false);


        m_ParseMode = ParsingMode.eTutorial;
        json = CloudDatabaseManager.Instance().GetDatabase("Quests.Tutorial");
        LoadFromData(json, true, false);


        m_ParseMode = ParsingMode.eQuestText;
		json = CloudDatabaseManager.Instance().GetDatabase("Quests.QuestTextGroups");
        LoadFromData(json, true, false);

        UnloadCSVData();
    }

    protected override void ParseRow(CSVDatabase.CSVRow entry)
    {
        switch(m_ParseMode)
        {
            case ParsingMode.eCampfire:
            {
                QuestData data = new QuestData(entry);
                // Rows with a disabled building focus or needed item are dropped first, before
                // they can become the previous id for a later "^".
                if (GameConfig.IsBuildingDisabled(data.m_BuildingFocus) || GameConfig.IsBuildingDisabled(data.m_ItemNeeded))
                {
                    return;
                }

				if (!string.IsNullOrEmpty(data.m_ItemNeeded))
				{
					if (data.m_QuestType == "Gather")
					{
						int gatherLevel = Economy.Instance().GetResourceIntroducedAtLevel(data.m_ItemNeeded);
						// Only a positive introduction level counts. For example, with an item
						// introduced at level 5, a range of 2..3 becomes 5..6, and a range of 2..8
						// becomes 5..8.
						if (gatherLevel > 0)
						{
							if (data.m_MinLevel < gatherLevel)
							{
								data.m_MinLevel = gatherLevel;
							}
							
							if (data.m_MaxLevel < data.m_MinLevel)
							{
								data.m_MaxLevel = data.m_MinLevel + 1;
							}
						}
					}
					else if (data.m_QuestType == "Build")
					{
					    // Build quests take the level-1 economy entry's m_PreReqLevel as their
					    // earliest level. An unknown building gives null and leaves the range
					    // unchanged.
					    EconomyLevelData economy = EconomyDatabase.Instance().GetEntry(data.m_ItemNeeded, 1);
					    if (economy != null)
					    {
					        if (data.m_MinLevel < economy.m_PreReqLevel)
					        {
					            data.m_MinLevel = economy.m_PreReqLevel; 
						    }

						    if (data.m_MaxLevel < data.m_MinLevel)
						    {
						        data.m_MaxLevel = data.m_MinLevel + 1;
						    }
					    }
					}
					else if (data.m_QuestType == "Upgrade")
					{
						// Upgrade items are written as a building and a level separated by a
						// semicolon, so "Hut;3" looks up level 3 of Hut. A value with no
						// semicolon, or a level that is not a number, throws here.
						string[] split = data.m_ItemNeeded.Split(';');
						string buildingType = split[0];
						int level = int.Parse(split[1]);
					    EconomyLevelData economy = EconomyDatabase.Instance().GetEntry(buildingType, level);
					    if (economy != null)
					    {
					        if (data.m_MinLevel < economy.m_PreReqLevel)
					        {
					            data.m_MinLevel = economy.m_PreReqLevel; 
						    }

						    if (data.m_MaxLevel < data.m_MinLevel)
						    {
						        data.m_MaxLevel = data.m_MinLevel + 1;
						    }
					    }
					}
				}

                // A prerequisite of "^" means the quest just before this one, so a row following
                // quest A that uses "^" gets A as its prerequisite.
                if (data.m_PreReq == "^")
                {
                    data.m_PreReq = m_PreviousQuestID;
                }

                // The list Add runs before the dictionary Add, so a duplicate id stays in
                // m_CampfireQuests and is still listed by level. Lookup by id returns the first
                // row with that id, and the duplicate still becomes the previous id.
                try
                {
                    m_CampfireQuests.Add(data);
                    m_CampfireQuestsById.Add(data.m_Id, data);
                }
                catch (ArgumentException)
                {
                    Jet.Debug.LogError("Duplicate Quest ID: " + data.m_Id);
                }

                m_PreviousQuestID = data.m_Id;
                break;
            }
            case ParsingMode.eTutorial:
            {
			    
                QuestData data = new QuestData(entry);
                if (GameConfig.IsBuildingDisabled(data.m_BuildingFocus) || GameConfig.IsBuildingDisabled(data.m_ItemNeeded))
                {
                    return;
                }
                if (data.m_PreReq == "^")
                {
                    data.m_PreReq = m_PreviousQuestID;
                }

                // Tutorial rows get no level adjustment. A duplicate id is logged and kept in the
                // list, but only the first row with that id can be found by id.
                m_TutorialQuests.Add(data);
	            if (m_TutorialQuestsById.ContainsKey(data.m_Id))
	            {
					UnityEngine.Debug.LogError("Tutorial: m_TutorialQuestsById already contains :" + data.m_Id);
	            }
	            else
	            {
	                m_TutorialQuestsById.Add(data.m_Id, data);
	            }

                m_PreviousQuestID = data.m_Id;
                break;
            }
            case ParsingMode.eQuestText:
            {
                QuestText questText = new QuestText(entry);
                if (!m_QuestTextByGroup.ContainsKey(questText.m_Group))
                {
                    m_QuestTextByGroup.Add(questText.m_Group, new List<QuestText>());
                }
                m_QuestTextByGroup[questText.m_Group].Add(questText);
                break;
            }
        }
    }

	public List<QuestData> GetAllCampfireQuests()
	{
        return m_CampfireQuests;
	}
	
    public List<QuestData> GetCampfireQuestsForLevel(int level)
    {
        List<QuestData> questsForLevel = new List<QuestData>();
		
		for (int i = 0; i < m_CampfireQuests.Count; ++i)
		{
			QuestData quest = m_CampfireQuests[i];
            // Both bounds are inclusive, so a quest with a range of 5..6 is returned for levels 5
            // and 6.
            if(quest.m_MinLevel <= level && quest.m_MaxLevel >= level)
            {
                questsForLevel.Add(quest);
            }
        }
        return questsForLevel;
    }

	public QuestData GetCampfireQuestById(string id)
	{
		if (m_CampfireQuestsById.ContainsKey(id))
		{
			return m_CampfireQuestsById[id];
		}
		return null;
	}

    public System.Collections.ObjectModel.ReadOnlyCollection<QuestData> GetTutorialQuests()
    {
        return m_TutorialQuests.AsReadOnly();
    } 
	
	public QuestData GetTutorialQuestById(string id)
	{
		if (m_TutorialQuestsById.ContainsKey(id))
		{
			return m_TutorialQuestsById[id];
		}					 
		return null;
	}

    /// <summary>
    /// An unknown group throws KeyNotFoundException from the indexer instead of returning an empty
    /// list.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<QuestText> GetQuestTextByGroup(string group)
    {
        return m_QuestTextByGroup[group].AsReadOnly();
    }
}
