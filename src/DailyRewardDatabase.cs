/*
 * Loads daily rewards from "Economy.DailyRewards" and splits the rows by their Type column into
 * three ordered lists: days, small crates and large crates. Once the day list runs out, day
 * rewards repeat in cycles. Each full cycle adds a configured multiplier step, up to a configured
 * cap. The multiplier is stored on the shared row object, and GetCoins and GetPremium apply it,
 * rounding up to a multiple of 5. Crates are chosen by how many have been given so far, wrapping
 * around their list.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyRewardDatabase : CSVDatabase
{
    private List<DailyRewardData> m_Days = new List<DailyRewardData>();
    private List<DailyRewardData> m_SmallCrates = new List<DailyRewardData>();
    private List<DailyRewardData> m_LargeCrates = new List<DailyRewardData>();

    private static DailyRewardDatabase s_Instance = null;
    
    public enum DailyRewardDataType
    {
        eDayData,
        eSmallCrate,
        eLargeCrate,
        eNone,
    }

    public class DailyRewardData
    {
        public DailyRewardDataType m_Type = DailyRewardDataType.eNone;
        /// <summary>
        /// Only day rows use this field, to say which crate that day grants. Crate rows keep eNone.
        /// </summary>
        public DailyRewardDataType m_Crate = DailyRewardDataType.eNone;
        public int m_Coins = 0;
        public int m_Premium = 0;
        public string m_Item1 = string.Empty;
        public int m_Item1Amount = 0;
        public int m_People = 0;

        /// <summary>
        /// GetDataForDay overwrites this on the shared row object each time it is called, so it
        /// holds the multiplier from the most recent lookup.
        /// </summary>
        public float m_Multiplier = 1f;

        public int GetCoins()
        {
            // For example, 110 coins × 1.1 = 121, and 121 / 5 = 24.2 rounds up to 25, giving 125.
            return Mathf.CeilToInt((m_Coins * m_Multiplier) / 5f) * 5;
        }

        public int GetPremium()
        {
            return Mathf.CeilToInt((m_Premium * m_Multiplier) / 5f) * 5;
        }
    }

    private DailyRewardDatabase()
    {

    }

    static DailyRewardDatabase() { }
    public static DailyRewardDatabase Instance()
    {
        if(s_Instance == null)
        {
            s_Instance = new DailyRewardDatabase();
        }

        return s_Instance;
    }

    public void LoadDatabase()
    {
        string data = CloudDatabaseManager.Instance().GetDatabase("Economy.DailyRewards");
        LoadFromData(data);
        UnloadCSVData();
    }

    protected override void ParseRow(CSVRow entry)
    {
        DailyRewardData newData = new DailyRewardData();

        string id = entry.GetString("ID");
        string type = entry.GetString("Type");
        string crate = entry.GetString("Crate");

        int coins = entry.GetInteger("Coins", 0);
        int premium = entry.GetInteger("Premium", 0);
        string item1 = entry.GetString("Item1");
        int amt1 = entry.GetInteger("Item1Amount", 0);
        int people = entry.GetInteger("People", 0);

        // A row with no ID is dropped before the type is checked, so blank rows log no error.
        if(id.Length <= 0)
        {
            return;
        }

        newData.m_Coins = coins;
        newData.m_Premium = premium;
        newData.m_Item1 = item1;
        newData.m_Item1Amount = amt1;
        newData.m_People = people;
        
        if(type == "day")
        {
            newData.m_Type = DailyRewardDataType.eDayData;

            if(crate == "smallCrate")
            {
                newData.m_Crate = DailyRewardDataType.eSmallCrate;
            }
            else if(crate == "largeCrate")
            {
                newData.m_Crate = DailyRewardDataType.eLargeCrate;
            }
            else
            {
                newData.m_Crate = DailyRewardDataType.eNone;
            }

            m_Days.Add(newData);
        }
        else if(type == "smallCrate")
        {
            newData.m_Type = DailyRewardDataType.eSmallCrate;
            newData.m_Crate = DailyRewardDataType.eNone;
            m_SmallCrates.Add(newData);
        }
        else if(type == "largeCrate")
        {
            newData.m_Type = DailyRewardDataType.eLargeCrate;
            newData.m_Crate = DailyRewardDataType.eNone;
            m_LargeCrates.Add(newData);
        }
        else
        {
            // A row with an unrecognised type is logged and not stored.
            Debug.LogError("Invalid daily reward data type:" + type);
        }
    }

    public DailyRewardData GetDataForDay(int day)
    {
        // The day argument is 1-based, so day 1 maps to index 0.
        day--;
        DailyRewardData data = null;
        if(m_Days.Count > day)
        {
            data = m_Days[day];
            // Resets the multiplier, because an earlier call may have raised it on this same
            // object.
            data.m_Multiplier = 1f;
        }
        else
        {
            float multiplier = 1f;
            float step = SettingsDatabase.Instance().GetFloatSetting("DAILY_REWARD_MULTIPLIER_STEP");
            
            // Each pass removes one full cycle and adds one step. With 7 days and a step of 0.25,
            // day 16 gives index 15, then 8, then 1, with a multiplier of 1.5 before the cap.
            while(m_Days.Count <= day)
            {
                day -= m_Days.Count;
                multiplier += step;
            }

            data = m_Days[day];
            data.m_Multiplier = Mathf.Min( multiplier, SettingsDatabase.Instance().GetFloatSetting("DAILY_REWARD_MAX_MULTIPLIER")); 
        }



        return data;
    }

    /// <summary>
    /// The loop only reduces numSofar while it exceeds the count, and an index equal to the count
    /// falls back to 0. With 3 crates: 2 gives index 2, 3 gives index 0, 4 gives index 1, and 6
    /// gives index 0. A negative value clamps to 0. Returns null when there are no small crates.
    /// </summary>
    public DailyRewardData GetSmallCrate(int numSofar)
    {
        while(m_SmallCrates.Count > 0 && numSofar > m_SmallCrates.Count)
        {
            numSofar -= m_SmallCrates.Count;
        }

        if(numSofar < 0)
        {
            numSofar = 0;
        }

        if(m_SmallCrates.Count > numSofar)
        {
            return m_SmallCrates[numSofar];
        }
        else if(m_SmallCrates.Count > 0)
        {
            return m_SmallCrates[0];
        }
        return null;
    }

    /// <summary>
    /// Uses the same wrap-around and fallback rules as GetSmallCrate, applied to the large crate
    /// list.
    /// </summary>
    public DailyRewardData GetLargeCrate(int numSofar)
    {
        while(m_LargeCrates.Count > 0 && numSofar > m_LargeCrates.Count)
        {
            numSofar -= m_LargeCrates.Count;
        }

        if(numSofar < 0)
        {
            numSofar = 0;
        }

        if(m_LargeCrates.Count > numSofar)
        {
            return m_LargeCrates[numSofar];
        }
        else if(m_LargeCrates.Count > 0)
        {
            return m_LargeCrates[0];
        }
        return null;
    }
}
