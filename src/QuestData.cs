/*
 * Holds one quest definition read from a CSV row and works out its level-scaled quantities and
 * rewards. Each amount has a fixed value and a per-level rate. CalculateAmount uses the fixed
 * value when it is positive; otherwise it rounds level times rate up, and only the quantity needed
 * is capped. Blurb text comes either from a season-specific phrase for the quest id or from a
 * random entry of the quest's text group in QuestDatabase. CooldownQuest builds a fresh
 * placeholder wait quest whose timer comes from the settings database.
 */
using UnityEngine;
using System;
using System.Collections.ObjectModel;
using Jet.SVG;

public class QuestData
{
    public string m_Id                          = string.Empty;
    public string m_TitleTag                    = string.Empty;
    public string m_QuestType                   = string.Empty;
    public string m_PreReq                      = string.Empty;
    public string m_ItemNeeded                  = string.Empty;
    public int m_TimerInSecs                    = -1;

    /// <summary>
    /// These raw values are private. Callers get level-adjusted figures from the Calculate methods,
    /// or the unscaled quantity from GetRawQtyNeeded.
    /// </summary>
    private int m_QtyNeeded                     = -1;
    private float m_QtyNeededPerLevel           = -1;
    /// <summary>
    /// Cap on the per-level quantity. A value of 0 or less turns the cap off in CalculateAmount.
    /// </summary>
    private int m_QtyNeededPerLevelMax          = 100;

    private int m_RewardXp                      = -1;
    private float m_RewardXpPerLevel            = -1;

    private int m_RewardCoins                   = -1;
    private float m_RewardCoinsPerLevel         = -1;

    private int m_RewardPremium                 = -1;
    private float m_RewardPremiumPerLevel       = -1;

    public int m_MinLevel                       = 0;
    public int m_MaxLevel                       = 0;
    public string m_Trigger                     = string.Empty;
    public string m_Data                        = string.Empty;
    public string m_Chatter                     = string.Empty;    
    public bool m_Priority                      = false;
    public bool m_IsSingleUse                   = false;
    public string m_BuildingFocus               = string.Empty;
    public string m_TextGroup                   = string.Empty;
    public string m_SkipIfComplete              = string.Empty;

    public QuestData( CSVDatabase.CSVRow entry )
    {
        this.m_Id                               = entry.GetString("QUEST_ID");
        this.m_TitleTag                         = entry.GetString("QUEST_TITLE");
        this.m_MinLevel                         = entry.GetInteger("XP_LEVEL_MIN");
        this.m_MaxLevel                         = entry.GetInteger("XP_LEVEL_MAX");
        this.m_QuestType                        = entry.GetString("QUEST_TYPE");
        this.m_PreReq                           = entry.GetString("PRE_REQUISITE");
        this.m_IsSingleUse                      = entry.GetBool("SINGLE_USE");
        this.m_Priority                         = entry.GetBool("PRIORITY");
        this.m_ItemNeeded                       = entry.GetString("ITEM_NEEDED");
        this.m_QtyNeeded                        = entry.GetInteger("QTY_NEEDED");
        this.m_QtyNeededPerLevel                = entry.GetNumber("QTY_NEEDED_PER_LEVEL");
        this.m_QtyNeededPerLevelMax             = entry.GetInteger("QTY_NEEDED_PER_LEVEL_MAX", 100);
        this.m_RewardXp                         = entry.GetInteger("XP_REWARD");
        this.m_RewardXpPerLevel                 = entry.GetNumber("XP_REWARD_PER_LEVEL");
        this.m_RewardCoins                      = entry.GetInteger("COIN_REWARD");
        this.m_RewardCoinsPerLevel              = entry.GetNumber("COIN_REWARD_PER_LEVEL");
        this.m_RewardPremium                    = entry.GetInteger("PREMIUM_REWARD");
        this.m_RewardPremiumPerLevel            = entry.GetNumber("PREMIUM_REWARD_PER_LEVEL");
        // Minutes to whole seconds, rounded down, so 2.5 becomes 150.
        this.m_TimerInSecs                      = Mathf.FloorToInt(entry.GetNumber("TIMER_MINS") * 60.0f);
        this.m_TextGroup                        = entry.GetString("TextGroup");      
             
        this.m_Trigger                          = entry.GetString("TRIGGER");
        this.m_Data                             = entry.GetString("DATA");        
        this.m_Chatter                          = entry.GetString("CHATTER");
        this.m_BuildingFocus                    = entry.GetString("BUILDING_FOCUS");
        this.m_SkipIfComplete                   = entry.GetString("SKIP_IF_COMPLETE");
    }

    /// <summary>
    /// Placeholder values for the wait shown during cooldown. Fields not set here keep their
    /// defaults, such as -1 quantities and rewards.
    /// </summary>
    private QuestData()
    {
        this.m_QuestType = "Wait";
        this.m_Id = "QuestUnavailableBlurb";
        this.m_TitleTag = "QuestUnavailableTitle";
        this.m_TimerInSecs = SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC");
    }

    public static QuestData CooldownQuest
    {
        // Builds a new instance on every read, so the timer setting is fetched each time.
        get { return new QuestData(); }
    }

    public int GetRawQtyNeeded()
    {
        return this.m_QtyNeeded;
    }

    public int CalculateQuantityNeeded( int level )
    {
        // The quantity level counts from the quest's minimum level with a floor of 1: player level
        // 7 with minimum 5 gives 2, and level 5 or below gives 1. The rewards use the raw level
        // instead.
        level = Mathf.Max( 1, level - this.m_MinLevel);
        return CalculateAmount(this.m_QtyNeeded, this.m_QtyNeededPerLevel, level, this.m_QtyNeededPerLevelMax);
    }

    public int CalculateRewardXp( int level )
    {
        return CalculateAmount(this.m_RewardXp, this.m_RewardXpPerLevel, level);
    }

    public int CalculateRewardCoins( int level )
    {
        return CalculateAmount(this.m_RewardCoins, this.m_RewardCoinsPerLevel, level);
    }

    public int CalculateRewardPremium( int level )
    {
        return CalculateAmount(this.m_RewardPremium, this.m_RewardPremiumPerLevel, level);
    }

    /// <summary>
    /// Example: fixed 0, rate 1.5 and level 3 give CeilToInt(4.5) = 5, or 4 with max 4. A fixed
    /// value of 0 or -1 falls through to the rate, while any fixed value above 0 wins regardless of
    /// level.
    /// </summary>
    private int CalculateAmount( int fixedReward, float perLevelReward, int level, int max = -1)
    {
        if (fixedReward > 0)
        {
            return fixedReward;
        }

        if (max > 0)
        {
            return Mathf.Min(max, Mathf.CeilToInt(level * perLevelReward));    
        }

        return Mathf.CeilToInt(level * perLevelReward);
    }
        
    private string GetBlurbTag()
    {
        // The tag is "<id>_<season tag>". It is used only if the dictionary holds a non-empty
        // phrase for it; otherwise the plain id is used.
        string seasonTag = string.Format("{0}_{1}", this.m_Id, Jet.Singleton<WeatherManager>.Instance().GetCurrentSeasonTextTag() );

        if (string.IsNullOrEmpty(DictionaryManager.Instance().GetDictionary().GetPhrase(seasonTag)))
        {
            return this.m_Id;
        }

        return seasonTag;
    }

    public string GetBlurbForQuantity( int qty )
    {
        if (string.IsNullOrEmpty(this.m_TextGroup))
        {
            return DictionaryManager.Instance().GetDictionary().GetPhrase( GetBlurbTag() );
        }

        ReadOnlyCollection<QuestText> group = QuestDatabase.Instance().GetQuestTextByGroup(this.m_TextGroup);

		// The int overload of Random.Range excludes the upper bound, so idx runs from 0 to Count -
		// 1.
		int idx = UnityEngine.Random.Range(0, group.Count );
		QuestText newText = group[idx];	
		
		string phrase = DictionaryManager.Instance().GetDictionary().GetPhrase(newText.m_RawTag);
		if (string.IsNullOrEmpty(phrase))
		{
			// A missing phrase is returned as a visible marker that includes the raw tag.
			return "MissingLOCTAG:'"+newText.m_RawTag+"'";						
		}
		
		return phrase;
    }

    public string GetResourceNameTag()
    {
        // Takes the part before the first '_', else before the first ';', else the whole string,
        // so "Wood_3" gives "Wood". The underscore is checked first, so "A;B_C" gives "A;B".
        if (this.m_ItemNeeded.Contains("_"))
        {
            string[] items = this.m_ItemNeeded.Split('_');
            return items[0];
        }
        else if (this.m_ItemNeeded.Contains(";"))
        {
            string[] items = this.m_ItemNeeded.Split(';');
            return items[0];
        }

        return this.m_ItemNeeded;
    }
}
