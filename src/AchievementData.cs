/*
 * Keeps one achievement's configuration from a CSV row: the stats it sums, three star tiers (each
 * with a target and a premium reward), the per-platform IDs, and which tiers have been claimed.
 * Progress is the sum of its stats as read from StatsManager. Tiers are claimed in order, so the
 * first unclaimed tier sets the current target, the next reward and the progress ratio. Claim pays
 * the reward, marks the tier, and then requests a save, records analytics, plays a sound and fires
 * "achClaim". Only the claimed flags are serialized; targets and rewards are rebuilt from the CSV
 * on load.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public class AchievementData
{
    /// <summary>
    /// The arrays below are sized with the literal 3, not with this constant, so the two must
    /// change together.
    /// </summary>
    private const int m_MaxStars = 3;
    public string m_ID = string.Empty;
    public List<string> m_StatIDs = new List<string>();
    private string m_AppleID = string.Empty;
    private string m_GoogleID = string.Empty;
    private string m_AmazonID = string.Empty;
    /// <summary>
    /// It starts true, so a newly built achievement is flagged for reporting. OnStatUpdated sets it
    /// again, and nothing in this class sets it back to false.
    /// </summary>
    public bool m_NeedsReporting = true;

    public int[] m_Counts = new int[3];
    public int[] m_Rewards = new int[3];
    public bool[] m_Claimed = new bool[3];
    
    public AchievementData(CSVDatabase.CSVRow entry)
    {
        m_ID = entry.GetString("INTERNAL_ID");
        string statids = entry.GetString("STAT_ID");
        // STAT_ID holds stat IDs separated by ';'. RemoveEmptyEntries drops the blanks, so "a;;b;"
        // yields two IDs.
        string[] split = statids.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
        m_StatIDs = split.ToList(); 
        m_AppleID = entry.GetString("APPLE_ID");
        m_GoogleID = entry.GetString("GOOGLE_ID");
        m_AmazonID = entry.GetString("AMAZON_ID");

        for(int i = 0; i < m_MaxStars; ++i)
        {
            int level = i + 1;
            // Reads the columns "1_STAR_TARGET" to "3_STAR_TARGET" and "1_STAR_PREMIUM" to
            // "3_STAR_PREMIUM". A missing cell defaults to 0.
            m_Counts[i] = entry.GetInteger(level + "_STAR_TARGET", 0);
            m_Rewards[i] = entry.GetInteger(level + "_STAR_PREMIUM", 0);
            m_Claimed[i] = false;
        }

        // Each instance subscribes to "statup" itself, as soon as it is constructed.
        EventManager.Instance().RegisterForEvent(OnStatUpdated, "statup");

    }

    /// <summary>
    /// The event payload is taken as a stat ID string. A non-string payload is ignored, and so is a
    /// stat this achievement does not track.
    /// </summary>
    private void OnStatUpdated(object data)
    {
        string statID = data as string;
        if(statID != null)
        {
            for(int i = 0; i < m_StatIDs.Count; ++i)
            {
                if(statID == m_StatIDs[i])
                {
                    m_NeedsReporting = true;
                }
            }
        }
    }

    /// <summary>
    /// Writes the keys "1Claimed", "2Claimed" and "3Claimed" into the object it is given.
    /// </summary>
    public virtual void Serialize(ref JObject saveData)
    {
        for(int i = 0; i < m_MaxStars; ++i)
        {
            int level = i + 1;
            saveData[level + "Claimed"] = m_Claimed[i];
        }
    }
    /// <summary>
    /// A key missing from the save leaves that tier's flag as it was (false after construction).
    /// </summary>
    public virtual void DeSerialize(JToken saveData)
    {
        for(int i = 0; i < m_MaxStars; ++i)
        {
            int level = i + 1;
            JToken claimed = saveData[level + "Claimed"];
            if(claimed != null)
            {
                m_Claimed[i] = (bool)claimed;
            }
        }
    }

    public bool HasClaimedAllStars()
    {
        // Looks only at the third tier, which is enough because Claim always takes tiers in order.
        return m_Claimed[2];
    }

    /// <summary>
    /// Returns true when a tier is still unclaimed and the summed stats reach its target. For
    /// example, with targets 10/50/100, star 1 claimed and a count of 60, the target is 50, so it
    /// returns true.
    /// </summary>
    public bool IsWaitingToClaimStar()
    {
        if(HasClaimedAllStars())
        {
            return false;
        }

        if(GetCount() < GetTarget())
        {
            return false;
        }

        return true;
    }

    public string GetTitleTag()
    {
        return m_ID + "_Title";
    }

    public string GetDescriptionTag()
    {
        return m_ID + "_Description";
    }

    /// <summary>
    /// Each stat is truncated to int before it is added, so 2.7 and 3.9 sum to 5, not 6.
    /// </summary>
    public int GetCount()
    {
        int total = 0;

        for(int i = 0; i < m_StatIDs.Count; ++i)
        {
            total += (int)StatsManager.Instance().GetStat(m_StatIDs[i]);
        }

        return total;
    }
    /// <summary>
    /// Returns the target of the first unclaimed tier, or 0 when all three are claimed.
    /// </summary>
    public int GetTarget()
    {
        for(int i = 0; i < m_MaxStars; ++i)
        {
            if(!m_Claimed[i])
            {
                return m_Counts[i];
            }
        }
        return 0;
    }

    public int GetNextReward()
    {
        for(int i = 0; i < m_MaxStars; ++i)
        {
            if(!m_Claimed[i])
            {
                return m_Rewards[i];
            }
        }
        return 0;
    }

    /// <summary>
    /// Measures progress between the last claimed target and the current one. With targets
    /// 10/50/100, star 1 claimed and a count of 30, the result is (30-10)/(50-10) = 0.5, and
    /// Clamp01 keeps it within 0 to 1.
    /// </summary>
    public float GetCompletionRatio()
    {
        float count = (float)GetCount();
        int lastTarget = 0;
        int currentTarget = 0;
        
        for(int i = 0; i < m_MaxStars; ++i)
        {
            if(!m_Claimed[i])
            {
                currentTarget = m_Counts[i];
                break;
            }

            lastTarget = m_Counts[i];
        }

        float distance =  count - lastTarget;
        float totalDistance = currentTarget - lastTarget;
        
        return Mathf.Clamp01(distance / totalDistance);
    }

    /// <summary>
    /// Reports 100 as soon as the first star is claimed. Before that, it returns the first tier's
    /// ratio scaled to 0–100.
    /// </summary>
    public float GetAchievementCompitionPercentage()
    {
        if(m_Claimed[0] == true)
        {
            return 100;
        }
        
        return GetCompletionRatio() * 100f;
    }

    /// <summary>
    /// Each call claims at most one tier, the first unclaimed one. It returns that tier's 1-based
    /// star number, or -1 when nothing can be claimed yet.
    /// </summary>
    public int Claim()
    {
        if(IsWaitingToClaimStar())
        {
            for(int i = 0; i < m_MaxStars; ++i)
            {
                if(!m_Claimed[i])
                {
                    Jet.Singleton<Economy>.Instance().Premium += m_Rewards[i];
                    // The flag is set before the autosave request, so the save includes this
                    // claim.
                    m_Claimed[i] = true;

                    StatsManager.Instance().AddToStat("AchivementClaimed", 1f);
                    GameWorld.GetInstance().RequestAutoSave();
                    AnalyticsEvent achievementClaimed = new AnalyticsEvent("missionCompleted");
                    // The analytics item name is the first stat ID only, even when the achievement
                    // sums several stats.
                    achievementClaimed.SetParameter("questItemName", m_StatIDs[0]);
                    achievementClaimed.SetParameter("questItemAmount", m_Counts[i]);
                    achievementClaimed.SetParameter("xpReward", 0);
                    achievementClaimed.SetParameter("achievementName",m_ID);
                    achievementClaimed.SetParameter("premiumReward", m_Rewards[i]);
                    Analytics.Instance().RecordEvent(achievementClaimed);

                    

                    AudioManager.Instance().PlaySFX("SFX_PositiveLarge");
                    EventManager.Instance().TriggerEvent("achClaim");
                    return i + 1;
                }
            }
        }

        return -1;
    }

    public string GetPlatformID()
    {
        // The Apple ID also serves the editor, unknown vendors and any vendor not listed below.
        MobilePlatform.Vendor vendor = MobilePlatform.GetCurrentVendor();
        switch(vendor)
        {
            case MobilePlatform.Vendor.eApple:
            case MobilePlatform.Vendor.eUnityEditor:
            case MobilePlatform.Vendor.eUnknown:
            {
                return m_AppleID;
            }

            case MobilePlatform.Vendor.eGoogle:
            {
                return m_GoogleID;
            }

            case MobilePlatform.Vendor.eAmazon:
            {
                return m_AmazonID;
            }
        }

        return m_AppleID;
    }
    
}
