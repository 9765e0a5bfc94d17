/*
 * Holds one scavenge prize entry from a CSV row: prize and building ids, an XP-level range, a
 * weighting, a bias weighting and the rewarded resource id.
 */
using UnityEngine;

public class ScavengeRewardData
{
    public string m_PrizeId             = string.Empty;
    public string m_BuildingId          = string.Empty;
    /// <summary>
    /// 0.01 is only the initial value; the constructor overwrites it from the Weighting column.
    /// </summary>
    public float m_Weighting            = 0.01f;
    public int m_MinXp                  = 0;
    public int m_MaxXp                  = 0;
    public float m_BiasWeighting        = 0;
    public string m_Reward              = string.Empty;

    public ScavengeRewardData( CSVDatabase.CSVRow entry )
    {
        this.m_PrizeId          = entry.GetString("PrizeID");
        this.m_BuildingId       = entry.GetString("BuildingID");
        this.m_MinXp            = entry.GetInteger("XPLevelMin");
        this.m_MaxXp            = entry.GetInteger("XPLevelMax");
        this.m_Weighting        = entry.GetNumber("Weighting");
        this.m_BiasWeighting    = entry.GetNumber("NotOwnedBias");

        this.m_Reward   = entry.GetString("Resource");
    }
}
