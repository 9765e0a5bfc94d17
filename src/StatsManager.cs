/*
 * Keeps all-time and per-session numeric statistics, with per-building and per-group breakdowns,
 * and computes a wellbeing score from settings-driven bands, weather, blocked people, play time
 * and timed event bonuses. Update does nothing until DeSerialize has loaded the band settings.
 * After that it tracks game seconds played today, resets them when the game day changes, and
 * recalculates wellbeing every 1.5 seconds of frame time, raising camp fire alerts and analytics
 * when the wellbeing level changes. AddToStat feeds every stat dictionary and fires "statup"
 * events, and OnWellBeingEvent queues the timed bonuses that CalculateWellBeing sums and expires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = Jet.Debug;
using Jet;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The constructor is private, so the instance is obtained through the Singleton base.
/// </summary>
public class StatsManager : Singleton<StatsManager>
{
    /// <summary>
    /// A timed wellbeing bonus: m_Bonus is added on every CalculateWellBeing pass while m_TimeLeft
    /// is positive, and the entry is removed on the first pass that finds it at zero or below.
    /// </summary>
    private class WellBeingEvent
    {
        public string m_ID = string.Empty;
        public float m_Bonus;
        /// <summary>
        /// Counts down by the elapsed time passed to CalculateWellBeing, in seconds; an event
        /// created with a time of zero or less adds nothing and is removed on the next pass.
        /// </summary>
        public float m_TimeLeft;

        public WellBeingEvent(string id, float bonus, float time)
        {
            m_ID = id;
            m_Bonus = bonus;
            m_TimeLeft = time;
        }
    }

    /// <summary>
    /// Each value selects one case in OnWellBeingEvent, which pairs it with a StatID string and a
    /// settings pair for bonus size and duration.
    /// </summary>
    public enum WellBeingEventId
    {
        eLevelUp = 0,
        ePopulationIncrease,
        ePopulationDecrease,
        eQuestComplete,
        eItemHarvest,
        eScavengeHarvest,
        eCraftComplete,
        eBuildingUpgradeComplete,
        eStoreFullMessageSeen,
        eProductionCancelled,
    };

    /// <summary>
    /// These strings are the stat keys written by Serialize, so renaming a value leaves counts
    /// already saved under the old key unreachable through the new one.
    /// </summary>
    public const string StatID_LevelUp = "LevelUp";
    public const string StatID_PopulationIncrease = "PopulationIncrease";
    public const string StatID_PopulationDecrease = "PopulationDecrease";
    public const string StatID_QuestComplete = "QuestComplete";
    public const string StatID_QuestCanceled = "QuestCanceled";
    public const string StatID_ItemHarvest = "ItemHarvest";
    public const string StatID_ScavengeHarvest = "ScavengeHarvest";
    public const string StatID_CraftComplete = "CraftComplete";
    public const string StatID_BuildingOrUpgradeComplete = "BuildingUpgradeComplete";
    public const string StatID_StoreFullMessageSeen = "StoreFullMessageSeen";
    public const string StatID_ProductionCancelled = "ProductionCancelled";
    public const string StatID_StartRepair = "StartRepair";
    public const string StatID_RepairComplete = "RepairComplete";
    public const string StatID_ItemCrafted = "ItemCrafted";
    public const string StatID_UpgradeComplete = "UpgradeComplete";
    public const string StatID_BuildingPurchased = "BuildingPurchased";
    public const string StatID_AchievementClaimed = "AchivementClaimed";
    public const string StatID_ObstacleRemoved = "ObstacleRemoved";
    public const string StatID_SpaceCleared = "SpaceCleared";
    public const string StatID_SeasonComplete = "SeasonComplete";
    public const string StatID_WeatherEventComplete = "WeatherEventComplete";
    /// <summary>
    /// Incremented by Update only while m_MaxedWellbeingThisSession is false, so at most once per
    /// instance.
    /// </summary>
    public const string StatID_MaxWellbeingThisSession = "MaxWellbeingSession";


    /// <summary>
    /// Created in the constructor; DBGToggleDebug rewrites its Title to show the current mode.
    /// </summary>
    private Jet.DebugMenu.DebugMenuEntry m_DebugToggleMenuEntry;
    /// <summary>
    /// eNum only counts the modes; DBGToggleDebug wraps it straight back to eOff, so it is never an
    /// active mode.
    /// </summary>
    private enum DebugMenuMode
    {
        eOff,
        eWellBeing,
        ePopulation,
        eNum,
    }
    /// <summary>
    /// Walked from back to front in CalculateWellBeing so RemoveAt does not shift entries that are
    /// still to be visited.
    /// </summary>
    private List<WellBeingEvent> m_WellBeingEvents = new List<WellBeingEvent>();
    /// <summary>
    /// All-time totals keyed by stat id; saved by Serialize.
    /// </summary>
    private Dictionary<string,float> m_NumericStats = new Dictionary<string, float>();
    /// <summary>
    /// Totals since the last DeSerialize, which swaps in a fresh dictionary; Serialize does not
    /// write them.
    /// </summary>
    private Dictionary<string,float> m_NumericStatsThisSession = new Dictionary<string,float>();
    /// <summary>
    /// Keys are "statId_databaseId", built in AddToStatByBuilding.
    /// </summary>
    private Dictionary<string,float> m_NumericStatByBuildingId = new Dictionary<string, float>();
    /// <summary>
    /// Keys are "statId_groupId", built in AddToStatByBuilding.
    /// </summary>
    private Dictionary<string,float> m_NumericStatByBuildingTag = new Dictionary<string,float>();
    /// <summary>
    /// AddToCraftedStat ignores any produce id not in this set.
    /// </summary>
    private HashSet<string> m_ProduceWhitelist = new HashSet<string>();
    private DebugMenuMode m_DebugEnabled;
    private string m_DebugString = string.Empty;
    /// <summary>
    /// Game seconds accumulated since the game day last changed; zeroed on day change and in
    /// DeSerialize before any saved value is applied.
    /// </summary>
    private int m_SecondsPlayedToday;
    /// <summary>
    /// -1 means no game time has been sampled yet; Update then takes the current game time, so the
    /// first delta is zero.
    /// </summary>
    private int m_LastGameTimeUpdateThisSession = -1;
    /// <summary>
    /// -1 until Update samples the game day or DeSerialize loads a saved value.
    /// </summary>
    private int m_LastGameDayUpdate = -1;
    private float m_WellBeing;
    /// <summary>
    /// Sums Time.deltaTime and triggers a recalculation once it passes 1.5 seconds.
    /// </summary>
    private float m_WellBeingUpdateTimer;

    /// <summary>
    /// Range and modifier lists are parallel: modifier i applies when the measured value reaches
    /// range i. DeSerialize fills each list with five bands from settings.
    /// </summary>
    private List<float> m_RepairRanges = new List<float>();
    private List<float> m_RepairModifiers = new List<float>();
    private List<float> m_AllocatedPeopleRanges = new List<float>();
    private List<float> m_AllocatedPeopleModifiers = new List<float>();
    private List<float> m_SecondsPlayedTodayRanges = new List<float>();
    private List<float> m_SecondsPlayedTodayModifiers = new List<float>();
    private float m_BlockedPersonModifier;
    private float m_GatherAtFireBonus = 0.0f;
    private float m_BaseLineWellbeing;
    /// <summary>
    /// Countdown until the next level-change alert may fire; it decreases on every Update call
    /// after DeSerialize.
    /// </summary>
    private float m_WellBeingUpdateNotifTimer = 30.0f;

    /// <summary>
    /// Set in DeSerialize; until then the band lists are empty and the baseline is zero.
    /// </summary>
    private bool m_Deserialised = false;
    private bool m_MaxedWellbeingThisSession = false;
    /// <summary>
    /// Cleared in DeSerialize so the first recalculation after loading, which jumps from the old
    /// value, raises no alert.
    /// </summary>
    private bool m_WellbeingNotificationReady = false;
    /// <summary>
    /// Each alert lengthens the next wait by 5 seconds: after the first alert the timer is 35 s,
    /// after the second 40 s.
    /// </summary>
    private float m_WellBeingUpdateNotifCount = 0;

    /// <summary>
    /// Asset name to details; a later report for the same asset replaces the earlier details.
    /// </summary>
    private Dictionary<string, string> m_OverBudgetMap = new Dictionary<string, string>();

    /// <summary>
    /// Registers the debug toggle with DebugMenu and seeds the crafted-stat whitelist.
    /// </summary>
    StatsManager()
    {
        m_DebugEnabled = DebugMenuMode.eOff;
        m_DebugToggleMenuEntry = DebugMenu.Instance().AddDebugMenuItem("STATS", "Debug:Off", DBGToggleDebug);

        m_ProduceWhitelist.Add("ColoniserBoat");
        m_ProduceWhitelist.Add("CeremonialDress");
        m_ProduceWhitelist.Add("CeremonialHat");
        m_ProduceWhitelist.Add("Water");
    }

    public int GetTimePlayedToday()
    {
        return m_SecondsPlayedToday;
    }

    /// <summary>
    /// Returns the value stored by the last CalculateWellBeing pass; nothing is recomputed here.
    /// </summary>
    public float GetWellBeing()
    {
        return m_WellBeing;
    }

    public void Update()
    {
        // Without DeSerialize the band lists and baseline are unset, so no stats or wellbeing are
        // computed.
        if (m_Deserialised == false )
            return;

        // While the world is missing or loading, only the notification timer and achievement
        // reporting below still run.
        if (GameWorld.GetInstance() != null && GameWorld.GetInstance().IsFullyLoaded())
        {
            int gameTime = PlayerProfile.Instance().GetGameTime();
            int gameDay = PlayerProfile.Instance().GetGameDay();
            if (m_LastGameTimeUpdateThisSession < 0)
                m_LastGameTimeUpdateThisSession = gameTime;
            if (m_LastGameDayUpdate < 0)
                m_LastGameDayUpdate = gameDay;

            // The day reset happens before this call's time delta is added, so that delta counts
            // toward the new day.
            if (gameDay != m_LastGameDayUpdate)
            {
                ResetTodayBasedStats();
                m_LastGameDayUpdate = gameDay;
            }

            // Deltas of 0 or 1 keep accumulating against the old sample: with the last sample at
            // 100, game time 101 adds nothing, and 102 adds 2 and moves the sample to 102.
            int deltaTimeSecs = gameTime - m_LastGameTimeUpdateThisSession;
            // wait until we accumulate a full second so we are not thrashing the notification spam at all
            if (deltaTimeSecs > 1)
            {
                IncrementTimeStats(deltaTimeSecs);
                m_LastGameTimeUpdateThisSession = gameTime;
            }

            // The accumulated timer, not a fixed 1.5, is passed on as elapsed time, so event
            // durations count down by the real time since the last pass.
            m_WellBeingUpdateTimer += Time.deltaTime;
            if(m_WellBeingUpdateTimer > 1.5f)
            {
                float prevWellBeing = m_WellBeing;
                CalculateWellBeing(m_WellBeingUpdateTimer);
                m_WellBeingUpdateTimer = 0.0f;

                // Compares after recalculation, so reaching 100 on any pass records the stat once.
                if( GetWellBeing() >= 100.0f && m_MaxedWellbeingThisSession == false )
                {
                    m_MaxedWellbeingThisSession = true;
                    AddToStat(StatID_MaxWellbeingThisSession, 1);
                }

                // when a well being level change is detected and a camp fire notification doesnt pop
                if (m_WellbeingNotificationReady && m_WellBeingUpdateNotifTimer <= 0.0f )
                {
                    // The camp fire levels for the old and new values are compared; an alert is
                    // only considered when the level id differs and the cooldown timer has run
                    // out.
                    CampFireDatabase.CampFireLevel prevLevel = CampFireDatabase.Instance().GetLevelData(prevWellBeing);
                    CampFireDatabase.CampFireLevel curLevel = CampFireDatabase.Instance().GetLevelData(m_WellBeing);

                    if( curLevel.m_ID != prevLevel.m_ID )
                    {
                        if (m_WellBeing > prevWellBeing)
                        {
                            ++m_WellBeingUpdateNotifCount;
                            // Worked example: the third alert sets the count to 3 and the timer to
                            // 30 + 5×3 = 45 seconds.
                            m_WellBeingUpdateNotifTimer = 30.0f + (5.0f*m_WellBeingUpdateNotifCount);
                            // The alert needs a camp fire and an XP level of at least 3; the count
                            // and timer still advance when it is not shown.
                            if(CampFire.GetInstance() != null && Economy.Instance().XpLevelTruncated >= 3)
                                GameAlertManager.Instance().AddAlert("Alert_WellBeingUp", CampFire.GetInstance());
                        }
                        else if (m_WellBeing < prevWellBeing)
                        {
                            // play alert
                            ++m_WellBeingUpdateNotifCount;
                            m_WellBeingUpdateNotifTimer = 30.0f + (5.0f * m_WellBeingUpdateNotifCount);
                            if (CampFire.GetInstance() != null && Economy.Instance().XpLevelTruncated >= 3)
                                GameAlertManager.Instance().AddAlert("Alert_WellBeingDown", CampFire.GetInstance());
                        }

                        // Recorded on every level change that passes the cooldown gate, whether or
                        // not an alert was shown.
                        AnalyticsEvent evt = new AnalyticsEvent("wellbeingLevelChanged");
                        evt.SetParameter("wellbeingLevel", curLevel.m_Index);
                        Analytics.Instance().RecordEvent(evt);
                    }
                }
                // dont run any notifications until we have initialised for the first time all
                else
                {
                    // Also runs whenever the cooldown is still active, which only sets the flag
                    // that is already true.
                    m_WellbeingNotificationReady = true;
                }
            }
        }

        // Decreases unconditionally and can fall far below zero while nothing changes, which just
        // leaves the gate open.
        m_WellBeingUpdateNotifTimer -= Time.deltaTime;

        // Runs on every call after DeSerialize, even while the world is still loading.
        AchievementManager.Instance().ReportProgressIfRequired();
    }


    void ResetTodayBasedStats()
    {
        m_SecondsPlayedToday = 0;
    }

    void IncrementTimeStats(int time)
    {
        m_SecondsPlayedToday += time;
    }

    /// <summary>
    /// Rebuilds wellbeing from scratch as the baseline plus band, weather, blocked, time and fire
    /// modifiers and the active event bonuses. In each band lookup the last matching index wins;
    /// with ascending ranges 0, 0.25, 0.5, 0.75, 1.0 a ratio of 0.6 picks modifier 2, and a value
    /// below every range gives 0.
    /// </summary>
    public void CalculateWellBeing(float elapsedTime)
    {
        // Gathering at the fire adds its bonus, forces the allocated ratio to 0 and skips the
        // blocked-people count.
        bool bGatherAtFire = CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled();
        float gatherAtFireBonus = bGatherAtFire ? m_GatherAtFireBonus : 0.0f;
        float currentWeatherWBMod = Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather().m_WellBeing;
        float allocatedPeopleRatio = GameWorld.GetInstance().GetPeopleManager().GetAllocatedPeopleRatio();
        if (bGatherAtFire)
            allocatedPeopleRatio = 0.0f;

        float rangeBasedPeopleMod = 0.0f;
        for(int i = 0; i < m_AllocatedPeopleRanges.Count; ++i)
        {
            if( allocatedPeopleRatio >= m_AllocatedPeopleRanges[i])
            {
                rangeBasedPeopleMod = m_AllocatedPeopleModifiers[i];
            }
        }

        // With no damageable buildings 0/0 yields NaN, every >= comparison is false, and the
        // repair modifier stays 0.
        List<Building> damageableBuildings = GameWorld.GetInstance().GetDamageableBuildings();
        float totalMaxHp = 0.0f;
        float totalCurrentHp = 0.0f;
        for(int i = 0; i < damageableBuildings.Count; ++i )
        {
            totalCurrentHp += damageableBuildings[i].GetHP();
            totalMaxHp += damageableBuildings[i].GetMaxHP();
        }
        float percentHealth = (totalCurrentHp / totalMaxHp);

        float rangeBasedRepairMod = 0.0f;
        for( int i = 0; i < m_RepairRanges.Count; ++i )
        {
            if(percentHealth >= m_RepairRanges[i])
            {
                rangeBasedRepairMod = m_RepairModifiers[i];
            }
        }

        // A person counts as blocked when their allocated building is destroyed and they were not
        // allocated to it for repair.
        int numPeopleBlocked = 0;
        if( bGatherAtFire==false )
        {
            List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
            for (int i = 0; i < people.Count; ++i)
            {
                if (people[i].GetAllocatedBuilding() != null && 
                    people[i].GetAllocatedBuilding().IsDestroyed() &&
                    people[i].GetBuildingAllocationReason() != PeopleManager.Person.BuildingAllocationReason.eRepair)
                    ++numPeopleBlocked;
            }
        }
        // Linear in the blocked count: 3 blocked people with per-person modifier m add 3m.
        float blockedPeopleMod = numPeopleBlocked * m_BlockedPersonModifier;

        // Uses the seconds played today kept by Update, so this band drops back after a game-day
        // reset.
        float rangeBasedTimeMod = 0.0f;
        for(int i = 0; i < m_SecondsPlayedTodayRanges.Count; ++i)
        {
            if( m_SecondsPlayedToday >= m_SecondsPlayedTodayRanges[i])
            {
                rangeBasedTimeMod = m_SecondsPlayedTodayModifiers[i];
            }
        }

        // Assigned fresh on every pass, so modifiers never pile up across passes.
        m_WellBeing = m_BaseLineWellbeing;
        m_WellBeing += rangeBasedRepairMod;
        m_WellBeing += currentWeatherWBMod;
        m_WellBeing += rangeBasedPeopleMod;
        m_WellBeing += blockedPeopleMod;
        m_WellBeing += rangeBasedTimeMod;
        m_WellBeing += gatherAtFireBonus;

        for(int i = m_WellBeingEvents.Count-1; i >= 0; --i)
        {
            if(m_WellBeingEvents[i].m_TimeLeft > 0.0f)
            {
                m_WellBeingEvents[i].m_TimeLeft -= elapsedTime;
                m_WellBeing += m_WellBeingEvents[i].m_Bonus;
            }
            else
            {
                // An event whose time drops to zero or below during a pass still adds its bonus on
                // that pass and is removed on the next one.
                m_WellBeingEvents.RemoveAt(i);
            }
        }

        // Built after the final value is known, so the overlay shows the same figures that were
        // summed.
        if(m_DebugEnabled == DebugMenuMode.eWellBeing)
        {
            m_DebugString = "Population:" + GameWorld.GetInstance().GetPeopleManager().GetPopulationCount() + "/" +
                GameWorld.GetInstance().GetPeopleManager().GetPopCap();
            m_DebugString += "\nWELL BEING : " + m_WellBeing;
            m_DebugString += "\n BuildingHealth:" + (int)(percentHealth*100.0f) + "% repairModifier:" + rangeBasedRepairMod;
            m_DebugString += "\n WeatherMod:" + currentWeatherWBMod;
            m_DebugString += "\n PeopleBusy:" + (allocatedPeopleRatio*100.0f) + "% peopleModifier:" + rangeBasedPeopleMod;
            m_DebugString += "\n PeopleBlocked:" + numPeopleBlocked + " blockedMod:" + blockedPeopleMod;
            m_DebugString += "\n SecondsPlayedToday:" + m_SecondsPlayedToday + " timeModifier:" + rangeBasedTimeMod;
            m_DebugString += "\n GatherAtFire:" + bGatherAtFire + " Mod:" + gatherAtFireBonus;
            for (int i = 0; i < m_WellBeingEvents.Count; ++i)
            {
                m_DebugString += "\n EVENT-" + m_WellBeingEvents[i].m_ID + ":" + m_WellBeingEvents[i].m_Bonus + " TimeLeft:" + (int)m_WellBeingEvents[i].m_TimeLeft;
            }
        }

        // Called on every recalculation; the flag only controls whether its returned text replaces
        // the overlay string.
        string popText = GameWorld.GetInstance().GetPeopleManager().ProcessPopulationAdjustment(m_DebugEnabled == DebugMenuMode.ePopulation);
        if (m_DebugEnabled == DebugMenuMode.ePopulation)
            m_DebugString = popText;
    }
    /// <summary>
    /// Uses Unity's immediate-mode GUI, so it must be called from an OnGUI context. It changes the
    /// shared label skin's alignment and font size, which then apply to later labels drawn with
    /// that skin.
    /// </summary>
    public void RenderOnGUI()
    {
        if(m_DebugEnabled != DebugMenuMode.eOff)
        {
            GUI.skin.label.alignment = TextAnchor.UpperRight;
            GUI.skin.label.fontSize = (int)(DebugMenu.Instance().GetOverlayFontSize()*0.75f);

            // Right-aligned box 29% down the screen: on 1920×1080 the rect is x 768, y 313.2,
            // width 1152, height 540.
            float topPos = Screen.height * 0.29f;
            float width = Screen.width * 0.6f;
            float height = Screen.height * 0.5f;
            Rect labelRect = new Rect(Screen.width - width, topPos, width, height);
            GUI.Label(labelRect, m_DebugString);
        }
    }
    /// <summary>
    /// Numeric stats are written as two parallel arrays filled in the same enumeration order; the
    /// building breakdowns are written as JSON objects. Session stats, wellbeing and active events
    /// are not saved.
    /// </summary>
    public virtual void Serialize(ref JObject data)
    {
        data["LastGameDayUpdate"] = m_LastGameDayUpdate;
        data["SecondsPlayedToday"] = m_SecondsPlayedToday;

        // convert stats into resource array and resource numbers
        JArray resArray = new JArray();
        JArray resAmountArray = new JArray();
        foreach(var item in m_NumericStats)
        {
            resArray.Add(item.Key);
            resAmountArray.Add(item.Value);        
        }

        JObject byBuildingId = new JObject();
        foreach (var item in m_NumericStatByBuildingId)
        {
            byBuildingId[item.Key] = item.Value;
        }

        JObject byBuildingTag = new JObject();
        foreach (var item in m_NumericStatByBuildingTag)
        {
            byBuildingTag[item.Key] = item.Value;
        }


        // write out key values
        data["NumericStatsKeys"] = resArray;
        data["NumericStatsValues"] = resAmountArray;
        data["NumericStatsByBuildingId"] = byBuildingId;
        data["NumericStatsByBuildingTag"] = byBuildingTag;
    }
    /// <summary>
    /// Reloads the band settings and resets the session before reading save data. A null token, as
    /// for a new game, leaves the all-time and building dictionaries as they were.
    /// </summary>
    public virtual void DeSerialize(JToken data)
    {
        // Set first, which lets Update start processing on its next call.
        m_Deserialised = true;
        m_WellbeingNotificationReady = false;
        m_RepairRanges.Clear();
        m_RepairModifiers.Clear();
        m_AllocatedPeopleRanges.Clear();
        m_AllocatedPeopleModifiers.Clear();
        m_SecondsPlayedTodayRanges.Clear();
        m_SecondsPlayedTodayModifiers.Clear();
        // A new dictionary rather than Clear, so the session totals start empty after each load.
        m_NumericStatsThisSession = new Dictionary<string, float>();

        // Reads settings with suffixes 0 to 4 for each of the three band families.
        const int numBands = 5;
        for(int i = 0; i < numBands; ++i )
        {
            m_RepairRanges.Add(SettingsDatabase.Instance().GetFloatSetting("WB_REPAIR_PERCENT_BAND_" + i));
            m_RepairModifiers.Add(SettingsDatabase.Instance().GetFloatSetting("WB_REPAIR_MODIFIER_BAND_" + i));

            m_AllocatedPeopleRanges.Add(SettingsDatabase.Instance().GetFloatSetting("WB_ALLOCATED_PEOPLE_PERCENT_BAND_" + i));
            m_AllocatedPeopleModifiers.Add(SettingsDatabase.Instance().GetFloatSetting("WB_ALLOCATED_PEOPLE_MODIFIER_BAND_" + i));

            m_SecondsPlayedTodayRanges.Add(SettingsDatabase.Instance().GetFloatSetting("WB_SECONDS_PLAYED_TODAY_BAND_" + i));
            m_SecondsPlayedTodayModifiers.Add(SettingsDatabase.Instance().GetFloatSetting("WB_SECONDS_PLAYED_TODAY_MODIFIER_BAND_" + i));
        }
        m_BlockedPersonModifier = SettingsDatabase.Instance().GetFloatSetting("WB_PEOPLE_BLOCKED_MODIFIER_PER_PERSON");
        m_GatherAtFireBonus = SettingsDatabase.Instance().GetFloatSetting("WB_GATHER_AT_FIRE_BONUS");
        m_BaseLineWellbeing = SettingsDatabase.Instance().GetFloatSetting("WB_BASELINE");

        // Update resamples the game time on its next call, and the wellbeing timer restarts.
        m_LastGameTimeUpdateThisSession = -1;
        m_WellBeingUpdateTimer = 0.0f;
        m_SecondsPlayedToday = 0;

        if( data != null )
        {
            // A missing key keeps the current value, which for the game day can still be -1 and is
            // then resampled by Update.
            if (data["LastGameDayUpdate"] != null)
                m_LastGameDayUpdate = (int)data["LastGameDayUpdate"];
            if (data["SecondsPlayedToday"] != null)
                m_SecondsPlayedToday = (int)data["SecondsPlayedToday"];

            // Values are read by the same index as keys, so the values array needs at least as
            // many entries; a repeated key keeps its last value.
            if( data["NumericStatsKeys"] != null && data["NumericStatsValues"] != null )
            {
                JArray arrayKeys = (JArray)data["NumericStatsKeys"];
                JArray arrayValues = (JArray)data["NumericStatsValues"];

                m_NumericStats.Clear();
                for( int i = 0; i < arrayKeys.Count; ++i )
                {
                    m_NumericStats[arrayKeys[i].ToString()] = (float)arrayValues[i];
                }
            }

            // Anything that is not a JSON object gives null here and leaves the current dictionary
            // unchanged.
            var byBuildingId = data["NumericStatsByBuildingId"] as JObject;
            if (byBuildingId != null)
            {
                m_NumericStatByBuildingId.Clear();
                foreach( var item in byBuildingId)
                {
                    m_NumericStatByBuildingId.Add(item.Key, (float)item.Value);
                }
            }

            var byBuildingTag = data["NumericStatsByBuildingTag"] as JObject;
            if (byBuildingTag != null)
            {
                m_NumericStatByBuildingTag.Clear();
                foreach (var item in byBuildingTag)
                {
                    m_NumericStatByBuildingTag.Add(item.Key, (float)item.Value);
                }
            }
        }     
    }

    /// <summary>
    /// Cycles Off → Wellbeing → Population → Off. The overlay string is emptied so stale text is
    /// not shown before the next recalculation.
    /// </summary>
    public void DBGToggleDebug()
    {
        // for now we dont have a combo box, so this toggles through the modes
        m_DebugEnabled = (DebugMenuMode)((int)m_DebugEnabled + 1);
        if (m_DebugEnabled == DebugMenuMode.eNum)
            m_DebugEnabled = DebugMenuMode.eOff;

        m_DebugString = string.Empty;
        string debugModeString = "Off";
        switch (m_DebugEnabled)
        {
            case DebugMenuMode.eOff:
                break;
            case DebugMenuMode.eWellBeing:
                debugModeString = "Wellbeing";
                break;
            case DebugMenuMode.ePopulation:
                debugModeString = "Population";
                break;
        }

        m_DebugToggleMenuEntry.Title = "Debug:\n" + debugModeString;
    }

    /// <summary>
    /// Resource stats live under a "RES_" prefix: resource "Stone" is stored as "RES_Stone",
    /// including its per-building keys.
    /// </summary>
    public void AddToResourceCollectedStat(string resourceid, float amount, Building building)
    {
        string statid = "RES_" + resourceid;
        AddToStat(statid, amount, building);
    }
    public float GetResourceCollectedStat(string resourceid)
    {
        string statid = "RES_" + resourceid;
        return GetStat(statid);
    }
    /// <summary>
    /// Same prefix as above, read from the session totals only.
    /// </summary>
    public float GetThisSesssionResourceCollectedStat(string resourceid)
    {
        string statid = "RES_" + resourceid;
        return GetThisSesssionStat(statid);
    }

    /// <summary>
    /// A new id starts at amount, otherwise amount is added, and negative amounts subtract. Passing
    /// a building also updates both building breakdowns, and those events fire before this id's own
    /// "statup".
    /// </summary>
    public void AddToStat(string id, float amount, Building building=null)
    {
        if (m_NumericStats.ContainsKey(id))
        {
            m_NumericStats[id] = m_NumericStats[id] + amount;
        }
        else
        {
            m_NumericStats[id] = amount;
        }

        if (m_NumericStatsThisSession.ContainsKey(id))
        {
            m_NumericStatsThisSession[id] = m_NumericStatsThisSession[id] + amount;
        }
        else
        {
            m_NumericStatsThisSession[id] = amount;
        }

        if (building != null)
        {
            AddToStatByBuilding(id, amount, building);
        }

        // Fired after every dictionary is updated, so a listener that calls GetStat sees the new
        // total.
        EventManager.Instance().TriggerEvent("statup", id);
    }

    /// <summary>
    /// Overwrites the all-time and session values with the same amount; the building breakdowns are
    /// not touched.
    /// </summary>
    public void SetStat(string id, float amount)
    {
        m_NumericStats[id] = amount;
        if (m_NumericStatsThisSession.ContainsKey(id))
        {
            m_NumericStatsThisSession[id] = amount;
        }
        else
        {
            m_NumericStatsThisSession[id] = amount;
        }

        EventManager.Instance().TriggerEvent("statup", id);
    }

    /// <summary>
    /// Example: id "RES_Stone" with database id "Quarry" updates key "RES_Stone_Quarry". A "statup"
    /// event fires for each composite key.
    /// </summary>
    void AddToStatByBuilding(string id, float amount, Building building)
    {
        string bid = id + "_" + building.GetDatabaseID();
        if (m_NumericStatByBuildingId.ContainsKey(bid))
        {
            m_NumericStatByBuildingId[bid] = m_NumericStatByBuildingId[bid] + amount;
        }
        else
        {
            m_NumericStatByBuildingId[bid] = amount;
        }

        string gid = id + "_" + building.GetGroupID();
        if (m_NumericStatByBuildingTag.ContainsKey(gid))
        {
            m_NumericStatByBuildingTag[gid] = m_NumericStatByBuildingTag[gid] + amount;
        }
        else
        {
            m_NumericStatByBuildingTag[gid] = amount;
        }

        EventManager.Instance().TriggerEvent("statup", bid);
        EventManager.Instance().TriggerEvent("statup", gid);
    }

    /// <summary>
    /// Only whitelisted produce is counted, under a "Crafted_" prefix. A dress or hat adds one
    /// outfit when its count, now raised, is no higher than the partner's: with 2 hats, the dress
    /// going from 1 to 2 gives 2 ≤ 2 and adds one outfit. The check uses all-time totals and adds
    /// one outfit however large the amount is.
    /// </summary>
    public void AddToCraftedStat(string produceId, float amount, Building building=null)
    {
        if( m_ProduceWhitelist.Contains(produceId))
        {
            AddToStat("Crafted_" + produceId, amount, building);
            // we need special handling for ceremonial outfit
            // we need to give back the count.  We track it by counting up when we find the partner statistics higher
            if( produceId == "CeremonialDress")
            {
                float dressStat = GetStat("Crafted_CeremonialDress");
                float hatStat = GetStat("Crafted_CeremonialHat");
                if( dressStat <= hatStat )
                {
                    AddToStat("Crafted_CeremonialOutfit", 1, building);
                }
            }
            else if( produceId == "CeremonialHat")
            {
                float dressStat = GetStat("Crafted_CeremonialDress");
                float hatStat = GetStat("Crafted_CeremonialHat");
                if (hatStat <= dressStat)
                {
                    AddToStat("Crafted_CeremonialOutfit", 1, building);
                }
            }
        }
    }

    /// <summary>
    /// Session totals only; an unknown id returns 0.
    /// </summary>
    public float GetThisSesssionStat(string id)
    {
        if (m_NumericStatsThisSession.ContainsKey(id))
        {
            return m_NumericStatsThisSession[id];
        }
        return 0.0f;

    }

    /// <summary>
    /// Looks in the all-time stats, then the group keys, then the database-id keys, so a composite
    /// key that matches a plain stat id returns the plain stat. An unknown id returns 0.
    /// </summary>
    public float GetStat(string id)
    {
        if( m_NumericStats.ContainsKey(id))
        {
            return m_NumericStats[id];
        }

        if (m_NumericStatByBuildingTag.ContainsKey(id))
        {
            return m_NumericStatByBuildingTag[id];
        }

        if (m_NumericStatByBuildingId.ContainsKey(id))
        {
            return m_NumericStatByBuildingId[id];
        }

        return 0.0f;
    }

    /// <summary>
    /// Reads bonus and duration from settings when the event happens and appends a new timed event,
    /// so repeats stack and each expires separately. It then adds 1 to the matching stat; values
    /// outside these cases do nothing.
    /// </summary>
    public void OnWellBeingEvent( WellBeingEventId ev )
    {
        switch ( ev )
        {
            case WellBeingEventId.eLevelUp:
                {
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_LevelUp, SettingsDatabase.Instance().GetFloatSetting("WB_LEVEL_UP_BONUS_MODIFIER"), SettingsDatabase.Instance().GetFloatSetting("WB_LEVEL_UP_BONUS_SECONDS")));
                    AddToStat(StatID_LevelUp, 1);
                }
                break;
            case WellBeingEventId.ePopulationIncrease:
                {
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_PopulationIncrease, SettingsDatabase.Instance().GetFloatSetting("WB_POPULATION_UP_BONUS_MODIFIER"), SettingsDatabase.Instance().GetFloatSetting("WB_POPULATION_UP_BONUS_SECONDS")));
                    AddToStat(StatID_PopulationIncrease, 1);
                }
                break;
            case WellBeingEventId.ePopulationDecrease:
                {
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_PopulationDecrease, SettingsDatabase.Instance().GetFloatSetting("WB_POPULATION_DOWN_BONUS_MODIFIER"), SettingsDatabase.Instance().GetFloatSetting("WB_POPULATION_DOWN_BONUS_SECONDS")));
                    AddToStat(StatID_PopulationDecrease, 1);
                }
                break;
            case WellBeingEventId.eQuestComplete:
                {
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_QuestComplete, SettingsDatabase.Instance().GetFloatSetting("WB_QUEST_COMPLETE_BONUS_MODIFER"), SettingsDatabase.Instance().GetFloatSetting("WB_QUEST_COMPLETE_BONUS_SECONDS")));
                    AddToStat(StatID_QuestComplete, 1);
                }
                break;
            case WellBeingEventId.eItemHarvest:
                {
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_ItemHarvest, SettingsDatabase.Instance().GetFloatSetting("WB_ITEM_HARVEST_BONUS_MODIFIER"), SettingsDatabase.Instance().GetFloatSetting("WB_ITEM_HARVEST_BONUS_SECONDS")));
                    AddToStat(StatID_ItemHarvest, 1);
                }
                break;
            case WellBeingEventId.eScavengeHarvest:
                {
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_ScavengeHarvest, SettingsDatabase.Instance().GetFloatSetting("WB_ITEM_SCAVENGED_BONUS_MODIFIER"), SettingsDatabase.Instance().GetFloatSetting("WB_ITEM_SCAVENGED_BONUS_SECONDS")));
                    AddToStat(StatID_ScavengeHarvest, 1);
                }
                break;
            case WellBeingEventId.eCraftComplete:
                {
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_CraftComplete, SettingsDatabase.Instance().GetFloatSetting("WB_ITEM_CRAFTED_BONUS_MODIFIER"), SettingsDatabase.Instance().GetFloatSetting("WB_ITEM_CRAFTED_BONUS_SECONDS")));
                    AddToStat(StatID_CraftComplete, 1);
                }
                break;
            case WellBeingEventId.eBuildingUpgradeComplete:
                {
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_BuildingOrUpgradeComplete, SettingsDatabase.Instance().GetFloatSetting("WB_BUILDING_UPGRADED_BONUS_MODIFIER"), SettingsDatabase.Instance().GetFloatSetting("WB_BUILDING_UPGRADED_BONUS_SECONDS")));
                    AddToStat(StatID_BuildingOrUpgradeComplete, 1);
                }
                break;
            case WellBeingEventId.eStoreFullMessageSeen:
                {
                    // Fires the "strful" event before the bonus is queued and the stat counted.
                    EventManager.Instance().TriggerEvent("strful");
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_StoreFullMessageSeen, SettingsDatabase.Instance().GetFloatSetting("WB_STORE_FULL_POPUP_SEEN_BONUS_MODIFIER"), SettingsDatabase.Instance().GetFloatSetting("WB_STORE_FULL_POPUP_SEEN_BONUS_SECONDS")));
                    AddToStat(StatID_StoreFullMessageSeen, 1);
                }
                break;
            case WellBeingEventId.eProductionCancelled:
                {
                    m_WellBeingEvents.Add(new WellBeingEvent(StatID_ProductionCancelled, SettingsDatabase.Instance().GetFloatSetting("WB_PRODUCTION_CANCELLED_BONUS_MODIFIER"), SettingsDatabase.Instance().GetFloatSetting("WB_PRODUCTION_CANCELLED_BONUS_SECONDS")));
                    AddToStat(StatID_ProductionCancelled, 1);
                }
                break;
        }
    }

    /// <summary>
    /// Clears all-time stats, session stats and active events; building breakdowns, time played and
    /// the current wellbeing value are kept.
    /// </summary>
    public void Reset()
    {
        m_NumericStats.Clear();
        m_WellBeingEvents.Clear();
        m_NumericStatsThisSession.Clear();
    }

    public void ReportOverBudgetAsset( string asset, string details )
    {
        m_OverBudgetMap[asset] = details;
    }

    /// <summary>
    /// Logs every entry in one warning and leaves the map intact, so repeated calls report the same
    /// entries again.
    /// </summary>
    public void DebugLogBudgetReport()
    {
        string report = "OVER BUDGET REPORT";
        foreach (KeyValuePair<string, string> entry in m_OverBudgetMap)
        {
            report += "\n" + entry.Key + ":" + entry.Value;
        }
        Debug.LogWarning(report);
    }
}
