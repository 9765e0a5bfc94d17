/*
 * Loads character chatter rows from CSV and files each row into buckets by the context it depends
 * on: idle, building, harvest, weather and story. One row can sit in several buckets. GetMessage
 * chooses a line in strict priority: an intro for a person not yet revealed, the first unseen
 * story line, the current quest chatter, a random weather match, a random building or harvest
 * match, and finally a random idle line. Every random pick must match the campfire mood and the XP
 * range. Story lines are recorded as seen through QuestManager, so each shows only once; the other
 * lines may repeat. The result is a localized phrase, or an empty string when nothing fits.
 */
using System.Collections.Generic;
using UnityEngine;
using Jet.SVG;

public class CharacterMessageDatabase : CSVDatabase
{
    private List<CharacterMessageData> m_AllMessages = new List<CharacterMessageData>();
    private List<CharacterMessageData> m_IdleMessages = new List<CharacterMessageData>();
    private List<CharacterMessageData> m_BuildingMessages = new List<CharacterMessageData>();
    private List<CharacterMessageData> m_HarvestMessages = new List<CharacterMessageData>();
    private List<CharacterMessageData> m_WeatherMessages = new List<CharacterMessageData>();
    private List<CharacterMessageData> m_StoryMessage = new List<CharacterMessageData>();

    /// <summary>
    /// Created on the first Instance() call.
    /// </summary>
    private static CharacterMessageDatabase s_Instance = null;

    public class CharacterMessageData
    {
        public string m_TextTag = string.Empty;
        /// <summary>
        /// Compared for exact equality with the mood of the current campfire level.
        /// </summary>
        public int m_CharacterMood = 0;
        public string m_BuildingID = string.Empty;
        public string m_HarvestActionID = string.Empty;
        public string m_WeatherID = string.Empty;
        /// <summary>
        /// Together with m_XPLevelMax, this bounds an inclusive XP range.
        /// </summary>
        public int m_XPLevelMin = 0;
        /// <summary>
        /// ParseRow reads XP_LEVEL_MAX with this value as its default, so a blank cell leaves a
        /// row without an upper level limit.
        /// </summary>
        public int m_XPLevelMax = 99999;
        public bool m_IsStory = false;
        public string m_ExcludeBuildingID = string.Empty;
        public string m_PreRequisiteBuildingID = string.Empty;
        public string m_SkipIfQuestIDComplete = string.Empty;
        public string m_RequireQuestComplete = string.Empty;
    }

    private CharacterMessageDatabase()
    {

    }


    static CharacterMessageDatabase() { }
    public static CharacterMessageDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new CharacterMessageDatabase();
        }

        return s_Instance;
    }

    public void LoadDatabase()
    {
        string data = CloudDatabaseManager.Instance().GetDatabase("Quests.CharacterMessages");
        LoadFromData(data);
        // Once parsing ends, the rows live only in the bucket lists.
        UnloadCSVData();
    }

    protected override void ParseRow(CSVRow entry)
    {
        CharacterMessageData newData = new CharacterMessageData();

        string tag = entry.GetString("TEXTTAG");
        int mood = entry.GetInteger("CHARACTER_MOOD", 0);
        string buildingid = entry.GetString("BUILDING_ID");
        string harvestActionID = entry.GetString("HARVEST_ACTION_ID");
        string weatherID = entry.GetString("WEATHER_ID");
        int xplevelmin = entry.GetInteger("XP_LEVEL_MIN", 0);
        int xplevelmax = entry.GetInteger("XP_LEVEL_MAX", newData.m_XPLevelMax);
        bool isStory = entry.GetBool("STORY_CHATTER");
        string excludeBuilding = entry.GetString("EXCLUDE_BUILDING");
        string prereqbuilding = entry.GetString("PRE_REQUISITE_BUILDING");
        string skipIfQuestComplete = entry.GetString("SKIP_QUEST_ID");
        string requireQuestComplete = entry.GetString("PRE_REQUISITE_QUEST");

        newData.m_TextTag = tag;
        newData.m_CharacterMood = mood;
        newData.m_BuildingID = buildingid;
        newData.m_HarvestActionID = harvestActionID;
        newData.m_WeatherID = weatherID;
        newData.m_XPLevelMin = xplevelmin;
        newData.m_XPLevelMax = xplevelmax;
        newData.m_IsStory = isStory;
        newData.m_ExcludeBuildingID = excludeBuilding;
        newData.m_PreRequisiteBuildingID = prereqbuilding;
        newData.m_SkipIfQuestIDComplete = skipIfQuestComplete;
        newData.m_RequireQuestComplete = requireQuestComplete;

        m_AllMessages.Add(newData);

        // A row is idle only when all three context IDs are empty. The story flag does not take a
        // row out of the idle bucket.
        if(newData.m_BuildingID.Length <= 0 && newData.m_HarvestActionID.Length <= 0 && newData.m_WeatherID.Length <= 0)
        {
            m_IdleMessages.Add(newData);
        }

        if(newData.m_BuildingID.Length > 0)
        {
            m_BuildingMessages.Add(newData);
        }

        if(newData.m_HarvestActionID.Length > 0)
        {
            m_HarvestMessages.Add(newData);
        }

        if(newData.m_WeatherID.Length > 0)
        {
            m_WeatherMessages.Add(newData);
        }

        if(newData.m_IsStory)
        {
            m_StoryMessage.Add(newData);
        }
    }

    /// <summary>
    /// Scans the story rows in CSV order and returns the first one that passes every check. That
    /// row is marked seen before its phrase is returned, so it is never chosen again.
    /// </summary>
    public string GetStoryMessage(PeopleManager.Person person)
    {
        int xplevel = Economy.Instance().XpLevelTruncated;
        Building allocatedBuilding = person.GetAllocatedBuilding();
        string harvestAction = string.Empty;
        if(allocatedBuilding != null)
        {
            harvestAction = allocatedBuilding.GetHarvestAction();
        }

        for(int i = 0; i < m_StoryMessage.Count; ++i)
        {
            if(QuestManager.Instance().HasMessageBeenSeen(m_StoryMessage[i].m_TextTag))
            {
                continue;
            }

            // Both ends of the range are inclusive. With min 3 and max 5, XP levels 3, 4 and 5
            // pass.
            if(m_StoryMessage[i].m_XPLevelMin > xplevel || m_StoryMessage[i].m_XPLevelMax < xplevel)
            {
                continue;
            }

            // A story row tied to a building needs the person's allocated building to have that
            // database ID. A person with no building fails this check.
            if(m_StoryMessage[i].m_BuildingID.Length > 0 && (allocatedBuilding == null || m_StoryMessage[i].m_BuildingID != allocatedBuilding.GetDatabaseID()))
            {
                continue;
            }

            if(m_StoryMessage[i].m_HarvestActionID.Length > 0 && m_StoryMessage[i].m_HarvestActionID != harvestAction)
            {
                continue;
            }

            if(m_StoryMessage[i].m_ExcludeBuildingID.Length > 0 && TechTree.Instance().GetBuildingCount(m_StoryMessage[i].m_ExcludeBuildingID) > 0)
            {
                continue;
            }

            // The harvest action ID is also counted as a building ID in TechTree. The row is
            // skipped if any building with that ID exists.
            if(m_StoryMessage[i].m_HarvestActionID.Length > 0 && TechTree.Instance().GetBuildingCount(m_StoryMessage[i].m_HarvestActionID) > 0)
            {
                continue;
            }

            // The row is skipped once the named quest is complete.
            if (m_StoryMessage[i].m_SkipIfQuestIDComplete.Length > 0 && QuestManager.Instance().IsQuestComplete(m_StoryMessage[i].m_SkipIfQuestIDComplete))
            {
                continue;
            }

            // The row is held back until the named quest is complete.
            if (m_StoryMessage[i].m_RequireQuestComplete.Length > 0 && !QuestManager.Instance().IsQuestComplete(m_StoryMessage[i].m_RequireQuestComplete))
            {
                continue;
            }
            
            QuestManager.Instance().TagMessageSeen(m_StoryMessage[i].m_TextTag);
            return DictionaryManager.Instance().GetDictionary().GetPhrase(m_StoryMessage[i].m_TextTag);
        }

        return string.Empty;
    }

    public string GetMessage(PeopleManager.Person person)
    {
        // An unrevealed person always gets the intro with their name filled in, and no other
        // source is considered.
        if(!person.m_RevealedInGame)
        {
            return string.Format( DictionaryManager.Instance().GetDictionary().GetPhrase("NewPersonIntro"), person.Name );
        }

        string storyMessage = GetStoryMessage(person);
        if(!string.IsNullOrEmpty(storyMessage))
        {
            return storyMessage;
        }

        string questChat = QuestManager.Instance().GetQuestChatterTag();
        // A null or empty quest tag falls through to the mood-based buckets.
        if(questChat != null && questChat.Length > 0)
        {
            return DictionaryManager.Instance().GetDictionary().GetPhrase(questChat);
        }
        
        List<CharacterMessageData> possibleMessages = new List<CharacterMessageData>();

        float wellBeing = StatsManager.Instance().GetWellBeing();
        // Mood comes from the campfire level for the current well-being. Every bucket below
        // filters on it.
        CampFireDatabase.CampFireLevel level = CampFireDatabase.Instance().GetLevelData(wellBeing); 
        int mood = level.m_CharacterMood;

        int xplevel = Economy.Instance().XpLevelTruncated;
        string weather = WeatherManager.Instance().GetCurrentWeather().m_ID;
        for(int i = 0; i < m_WeatherMessages.Count; ++i)
        {
            if(m_WeatherMessages[i].m_CharacterMood != mood)
            {
               continue;
            }

            if(m_WeatherMessages[i].m_XPLevelMin > xplevel || m_WeatherMessages[i].m_XPLevelMax < xplevel)
            {
                continue;
            }

            if(m_WeatherMessages[i].m_WeatherID == weather)
            {
                possibleMessages.Add(m_WeatherMessages[i]);
            }
        }

        if(possibleMessages.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so the index is always
            // valid.
            int rand = Random.Range(0, possibleMessages.Count);
            return DictionaryManager.Instance().GetDictionary().GetPhrase(possibleMessages[rand].m_TextTag);
        }

        // The list is still empty at this point. Building and harvest matches are pooled together
        // and picked from uniformly. A person without a building skips straight to the idle lines.
        if(person.GetAllocatedBuilding() != null)
        {
            string buildingID = person.GetAllocatedBuilding().GetDatabaseID();

            int i = 0;
            for(i = 0; i < m_BuildingMessages.Count; ++i)
            {
                if(m_BuildingMessages[i].m_CharacterMood != mood)
                {
                    continue;
                }

                if(m_BuildingMessages[i].m_XPLevelMin > xplevel || m_BuildingMessages[i].m_XPLevelMax < xplevel)
                {
                    continue;
                }

                if(m_BuildingMessages[i].m_BuildingID == buildingID)
                {
                    possibleMessages.Add(m_BuildingMessages[i]);
                }
            }

            string harvestAction = person.GetAllocatedBuilding().GetHarvestAction();
            for(i = 0; i < m_HarvestMessages.Count; ++i)
            {
                if(m_HarvestMessages[i].m_CharacterMood != mood)
                {
                    continue;
                }

                if(m_HarvestMessages[i].m_XPLevelMin > xplevel || m_HarvestMessages[i].m_XPLevelMax < xplevel)
                {
                    continue;
                }

                if(m_HarvestMessages[i].m_HarvestActionID == harvestAction)
                {
                    possibleMessages.Add(m_HarvestMessages[i]);
                }
            }
        }

        if(possibleMessages.Count > 0)
        {
            int rand = Random.Range(0, possibleMessages.Count);
            return DictionaryManager.Instance().GetDictionary().GetPhrase(possibleMessages[rand].m_TextTag);
        }

        // Idle candidates fill the same list, which is empty again here, because any earlier match
        // has already returned.
        for(int i = 0; i < m_IdleMessages.Count; ++i)
        {
            if(m_IdleMessages[i].m_CharacterMood != mood)
            {
               continue;
            }

            if(m_IdleMessages[i].m_XPLevelMin > xplevel || m_IdleMessages[i].m_XPLevelMax < xplevel)
            {
                continue;
            }

            possibleMessages.Add(m_IdleMessages[i]);
        }

        if(possibleMessages.Count > 0)
        {
            int rand = Random.Range(0, possibleMessages.Count);
            return DictionaryManager.Instance().GetDictionary().GetPhrase(possibleMessages[rand].m_TextTag);
        }

        // This is reached only when no idle row fits the mood and the XP level.
        return string.Empty;
    }
}
