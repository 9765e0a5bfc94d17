/*
 * Holds one crafting recipe read from a CSV row: the product and reward amount, four resource and
 * quantity slots, building, tool and XP-level gates, and a base duration. The constructor turns
 * the row's minute duration into whole seconds and its seasonal percentages into fractions.
 * TimeInSeconds later cuts the duration by the current season's fraction, but only once the
 * weather manager reports at least one season change.
 */
using UnityEngine;
using Jet.SVG;


public class CraftingData
{
    public string m_Id                      = string.Empty;
    public string m_ProductId               = string.Empty;

    public int m_RewardAmount               = 0;

    public string m_ResourceA               = string.Empty;
    public int m_QtyA                       = 0;

    public string m_ResourceB               = string.Empty;
    public int m_QtyB                       = 0;

    public string m_ResourceC               = string.Empty;
    public int m_QtyC                       = 0;

    public string m_ResourceD               = string.Empty;
    public int m_QtyD                       = 0;

    public string m_PreReqBuilding          = string.Empty;
    public int m_PreReqBuildingLevel        = 0;
    public string m_BuildingId              = string.Empty;
    public int m_BuildingLevel              = 0;
    public string m_ToolId                  = string.Empty;
    public int m_ShowAtXpLevel              = 0;
    public int m_UnlocksAtXpLevel           = 0;

    /// <summary>
    /// No column in the constructor sets this, so it keeps -1 unless other code assigns it.
    /// </summary>
    public int m_HUDDefaultIndex            = -1;

    /// <summary>
    /// Stored in whole seconds and kept private, so callers read the season-adjusted TimeInSeconds
    /// instead.
    /// </summary>
    private int m_TimeInSec                 = 0;        
    /// <summary>
    /// Seasonal fractions, not percents: a column value of 25 is stored as 0.25.
    /// </summary>
    private float m_SpringTimeBonusPercent  = 0;
    private float m_SummerTimeBonusPercent  = 0;
    private float m_AutumnTimeBonusPercent  = 0;
    private float m_WinterTimeBonusPercent  = 0;

    public int TimeInSeconds
    {
        get
        {
            float bonusPer = 0;
            // No bonus applies before the first season change, whatever the current season.
            // eUnknown also leaves the bonus at zero.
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
                       
            float timeInSeconds = (float)this.m_TimeInSec;
            // Worked example: 10 minutes is 600 s, and a 0.25 bonus gives 600 - 150 = 450 s. A
            // negative percentage lengthens the time instead.
            timeInSeconds -= (timeInSeconds * bonusPer);

            // The cast truncates toward zero, so 450.9 becomes 450.
            return (int)timeInSeconds;
        }
    }

    public CraftingData(CSVDatabase.CSVRow entry)
    {
        this.m_Id                       = entry.GetString("ID");
        this.m_ProductId                = entry.GetString("ProductID");

        this.m_RewardAmount             = (int)entry.GetNumber("Amount"         , 0);        
        // Minutes may be fractional, so 1.5 becomes 90 seconds; the int cast drops any sub-second
        // remainder.
        this.m_TimeInSec                = (int)(entry.GetNumber("TimeInMins"    , 0) * 60.0f);

        this.m_ResourceA                = entry.GetString("ResourceA");
        this.m_QtyA                     = (int)entry.GetNumber("QtyA"           , 0);
        
        this.m_ResourceB                = entry.GetString("ResourceB");
        this.m_QtyB                     = (int)entry.GetNumber("QtyB"           , 0);
        
        this.m_ResourceC                = entry.GetString("ResourceC");
        this.m_QtyC                     = (int)entry.GetNumber("QtyC"           , 0);
        
        this.m_ResourceD                = entry.GetString("ResourceD");
        this.m_QtyD                     = (int)entry.GetNumber("QtyD"           , 0);
        
        // The "ReqBuilding" columns fill m_BuildingId and m_BuildingLevel, while the
        // "PreReqBuilding" columns fill the separate m_PreReqBuilding pair further down.
        this.m_BuildingId               = entry.GetString("ReqBuilding");
        this.m_BuildingLevel            = (int)entry.GetNumber("ReqBuildingLevel", 0);
        this.m_ToolId                   = entry.GetString("Tool");
        
        this.m_ShowAtXpLevel            = entry.GetInteger("ShowAtXPLevel", 0);
        this.m_UnlocksAtXpLevel         = entry.GetInteger("UnlocksAtXPLevel", 0);

        this.m_PreReqBuilding           = entry.GetString("PreReqBuilding");
        this.m_PreReqBuildingLevel      = entry.GetInteger("PreReqBuildingLevel", 0);

        // Dividing by 100 turns each column's percent into the fraction that TimeInSeconds
        // multiplies by.
        this.m_SpringTimeBonusPercent   = entry.GetNumber("SpringTimeBonusPercent") / 100.0f;
        this.m_SummerTimeBonusPercent   = entry.GetNumber("SummerTimeBonusPercent") / 100.0f;
        this.m_AutumnTimeBonusPercent   = entry.GetNumber("AutumnTimeBonusPercent") / 100.0f;
        this.m_WinterTimeBonusPercent   = entry.GetNumber("WinterTimeBonusPercent") / 100.0f;
    }
}
