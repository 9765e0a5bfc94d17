/*
 * Describes one harvest action from a CSV row: amounts, durations and water costs for each crew
 * size, a resource and tool for each season, and seasonal time bonuses. Parse reads the numbered
 * column sets Q1/Mins1/WaterQ1, Q2/Mins2/WaterQ2 and so on until a set lacks an amount or a time,
 * so list index k holds the values for k + 1 people. The per-crew getters take a people count and
 * index those lists. The seasonal getters turn eUnknown into the weather manager's current season
 * before indexing the four-slot arrays.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HarvestAction	
{
    private string m_ActionId               = string.Empty;
    private float  m_SpringTimeBonusPercent = 0;
    private float  m_SummerTimeBonusPercent = 0;
    private float  m_AutumnTimeBonusPercent = 0;
    private float  m_WinterTimeBonusPercent = 0;

    private int m_ConsumableAmount          = 0;
    private int m_ShowAtXpLevel             = 0;
    private int m_UnlocksAtXpLevel          = 0;

    private List<float> m_Amounts           = new List<float>();
    private List<float> m_Time              = new List<float>();
    private List<int> m_WaterCost           = new List<int>();

    private string m_StatGroup              = string.Empty;
    private string m_ConsumableId           = string.Empty;

    /// <summary>
    /// Parse fills slots 0 to 3 as spring, summer, autumn and winter, and the getters index them by
    /// (int)season.
    /// </summary>
    private string[] m_SeasonalTools        = new string[4];
    private string[] m_SeasonalResources    = new string[4];
	
	public HarvestAction( CSVDatabase.CSVRow entry )
	{
        this.Parse(entry);       
    }

    public void Parse( CSVDatabase.CSVRow entry )
    {
        // Scanning starts at suffix 1 and stops at the first set whose amount or time is zero, so
        // sets after a gap are never read. For example, Q1 and Q2 filled with Q3 empty gives two
        // entries. A zero water cost does not stop the scan.
        int i = 1;
        while (true)
        {
            float nextAmount = entry.GetNumber("Q" + i, 0);
            // Minutes to seconds, kept as a float so fractions survive.
            float nextTime = entry.GetNumber("Mins" + i, 0) * 60;
            int nextCost = entry.GetInteger("WaterQ" + i, 0);

            if ((nextTime == 0) || (nextAmount == 0))
            {
                break;
            }

            m_Amounts.Add(nextAmount);
            m_Time.Add(nextTime);
            m_WaterCost.Add(nextCost);

            ++i;
        }

        m_SeasonalResources[0] = entry.GetString("SpringResource");
        m_SeasonalResources[1] = entry.GetString("SummerResource");
        m_SeasonalResources[2] = entry.GetString("AutumnResource");
        m_SeasonalResources[3] = entry.GetString("WinterResource");

        m_SeasonalTools[0] = entry.GetString("SpringTool");
        m_SeasonalTools[1] = entry.GetString("SummerTool");
        m_SeasonalTools[2] = entry.GetString("AutumnTool");
        m_SeasonalTools[3] = entry.GetString("WinterTool");

        this.ActionId = entry.GetString("Action");
        this.StatGroup = entry.GetString("StatGroup");
        this.ConsumableId = entry.GetString("Consumable");

        this.ConsumableAmount = entry.GetInteger("ConsumableAmount");
        this.ShowAtXpLevel = entry.GetInteger("ShowAtXPLevel");
        this.UnlocksAtXpLevel = entry.GetInteger("UnlocksAtXPLevel");
        this.m_SpringTimeBonusPercent = entry.GetNumber("SpringTimeBonusPercent") / 100.0f;
        this.m_SummerTimeBonusPercent = entry.GetNumber("SummerTimeBonusPercent") / 100.0f;
        this.m_AutumnTimeBonusPercent = entry.GetNumber("AutumnTimeBonusPercent") / 100.0f;
        this.m_WinterTimeBonusPercent = entry.GetNumber("WinterTimeBonusPercent") / 100.0f;
    }

    public float GetSecondsToComplete( int numberOfPeople ) 
    {
        // While the tutorial harvest quest is active the timings are fixed and no seasonal bonus
        // applies. One person takes 30 s, each extra person removes 5 s, and 5 people or any count
        // outside 1 to 4, including 0, gives 10 s.
        if (QuestManager.Instance().IsTutorialHarvestQuestActive())
        {
            switch (numberOfPeople)
            {
                case 1: { return 30.0f; }
                case 2: { return 25.0f; }
                case 3: { return 20.0f; }
                case 4: { return 15.0f; }
                case 5: 
                default: { return 10.0f; }
            }
        }

        float bonusPer = 0;
        // The bonus applies only after at least one season change, the same rule
        // CraftingData.TimeInSeconds uses.
        if (Jet.Singleton<WeatherManager>.Instance().GetNumSeasonChanges() > 0)
        {
            switch (Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())
            {
                case WeatherManager.Season.eSpring: { bonusPer = this.m_SpringTimeBonusPercent; } break;
                case WeatherManager.Season.eSummer: { bonusPer = this.m_SummerTimeBonusPercent; } break;
                case WeatherManager.Season.eAutumn: { bonusPer = this.m_AutumnTimeBonusPercent; } break;
                case WeatherManager.Season.eWinter: { bonusPer = this.m_WinterTimeBonusPercent; } break;
                case WeatherManager.Season.eUnknown:
                    break;
            }
        }

        // numberOfPeople must be between 1 and the number of parsed sets, since the list is
        // indexed directly. Example: Mins2 = 10 gives 600 s, and a 0.2 bonus brings it to 480 s.
        float timeInSeconds = m_Time[numberOfPeople - 1];
        timeInSeconds -= (timeInSeconds * bonusPer);
        return timeInSeconds;
    }

    public float GetAmountOnComplete( int numberOfPeople ) 
    {
        // With no sets parsed the amount defaults to 1. Otherwise the people count is clamped:
        // more people than sets use the last set, and zero or fewer use the first.
        if (this.m_Amounts.Count <= 0)
        {
            return 1;
        }
        else
        {
            if (numberOfPeople > m_Amounts.Count)
            {
                numberOfPeople = m_Amounts.Count;
            }

            if (numberOfPeople <= 0)
            {
                return m_Amounts[0];
            }

            return m_Amounts[numberOfPeople - 1];
        }
    }

    /// <summary>
    /// Indexed like the time list without clamping, so the count must be between 1 and the number
    /// of parsed sets.
    /// </summary>
    public int GetWaterRequired( int numberOfPeople ) 
    {
        return m_WaterCost[numberOfPeople - 1];
    }

    public bool IsAvailableInSeason( WeatherManager.Season season = WeatherManager.Season.eUnknown )
    {
        if (season == WeatherManager.Season.eUnknown)
        {
            season = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
        }

        // The action counts as available in a season when that season's resource slot is
        // non-empty.
        return (!string.IsNullOrEmpty(this.m_SeasonalResources[(int)season]));
    }

    public string GetResourceId( WeatherManager.Season season ) 
    {
        if (season == WeatherManager.Season.eUnknown)
        {
            season = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
        }

        return this.m_SeasonalResources[(int) season];
    }

    public string GetToolId( WeatherManager.Season season )
    {
        if (season == WeatherManager.Season.eUnknown)
        {
            season = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
        }

        return this.m_SeasonalTools[(int)season];
    }

    public string ActionId
    {
        get { return this.m_ActionId; }
        set { this.m_ActionId = value; }
    }

    public string ConsumableId
    {
        get { return this.m_ConsumableId; }
        set { this.m_ConsumableId = value; }
    }

    public int ConsumableAmount
    {
        get { return this.m_ConsumableAmount; }
        set { this.m_ConsumableAmount = value; }
    }

    public int ShowAtXpLevel
    {
        get { return this.m_ShowAtXpLevel; }
        set { this.m_ShowAtXpLevel = value; }
    }

    public int UnlocksAtXpLevel
    {
        get { return this.m_UnlocksAtXpLevel; }
        set { this.m_UnlocksAtXpLevel = value; }
    }

    /// <summary>
    /// Returns the array itself, so writing to its elements changes this action's seasonal
    /// resources.
    /// </summary>
    public string[] SeasonalResources
    {
        get { return this.m_SeasonalResources; }
        set { this.m_SeasonalResources = value; }
    }

    public string StatGroup
    {
        get { return this.m_StatGroup; }
        set { this.m_StatGroup = value; }
    }
}
