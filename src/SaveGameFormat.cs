/*
 * Maps long save-data keys to short ones and reads values stored under either form. The static
 * table is filled with the built-in pairs in InitCheck on the first GetOptimisedID call, which
 * GetProperty also triggers; AddID can add more pairs. Code that writes under GetOptimisedID keys
 * produces compact JSON, and GetProperty still finds data written under the full key.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json.Linq;

public class SaveGameFormat  
{
    static bool m_Init = false;
    static bool m_fullDebugLog = false;
    static Dictionary<string, string> m_FormatMap = new Dictionary<string, string>();
    static List<string> m_MissingIDs = new List<string>();

    /// <summary>
    /// IDs with no mapping come back unchanged, so the result can always be used as a key.
    /// </summary>
    public static string GetOptimisedID( string id )
    {
        InitCheck();

        if( m_FormatMap.ContainsKey( id ) )
        {
            return m_FormatMap[id];
        }

        return id;
    }

    /// <summary>
    /// Looks up the short key first and falls back to the full one; for example, "Spawns" is tried
    /// as "I" and then as "Spawns". The JToken overload below does the same for sources not typed
    /// as JObject.
    /// </summary>
    public static JToken GetProperty( JObject source, string fullID )
    {
        string shortID = GetOptimisedID( fullID );

        if( source[shortID] != null )
        {
            return source[shortID];
        }
        else
        {
            return source[fullID];
        }
    }

    public static JToken GetProperty( JToken source, string fullID )
    {
        string shortID = GetOptimisedID( fullID );

        if( source[shortID] != null )
        {
            return source[shortID];
        }
        else
        {
            return source[fullID];
        }
    }

    /// <summary>
    /// Keeps the first mapping for a full ID and logs an error for a repeat. A mapping added before
    /// the first lookup wins over a built-in one for the same full ID, and InitCheck's call for
    /// that ID then logs the duplicate.
    /// </summary>
    public static void AddID( string fullID, string shortID )
    {
        if( m_FormatMap.ContainsKey( fullID ) == false )
        {
            m_FormatMap[fullID] = shortID;
        }
        else
        {
            UnityEngine.Debug.LogError( "Duplicate ID " + fullID );
        }
    }

    static void InitCheck()
    {
        if( m_Init )
        {
            return;
        }
        // The flag is set before the AddID calls, so the table is filled only once. Data stored
        // under a short key can be read back only while its mapping stays the same, because
        // GetProperty's fallback uses only the full key.
        m_Init = true;

        AddID( "Economy", "a" );
        AddID( "PeopleManager", "b" );
        AddID( "People", "c" );
        AddID( "PeopleIndex", "d" );
        AddID( "GameDayOfLastPopulationIncrease", "e" );
        AddID( "GameDayOfLastPopulationDecrease", "f" );
        AddID( "CurrentPoplationSeason", "g" );
        AddID( "NumPopulationIncreasesThisSeason", "h" );
        AddID( "NumPopulationDecreasesThisSeason", "i" );
        AddID( "Obstacles", "j" );
        AddID( "Buildings", "k" );
        AddID( "XPos", "l" );
        AddID( "ZPos", "m" );
        AddID( "DatabaseID", "n" );
        AddID( "PlacementConfirmed", "o" );
        AddID( "level", "p" );
        AddID( "hp", "q" );
        AddID( "BuildState", "r" );
        AddID( "BuildTargetLevel", "s" );
        AddID( "AssetRotationY", "t" );
        AddID( "Builders", "u" );
        AddID( "LastRemoveUpdateTime", "v" );
        AddID( "RemoveTimeElaped", "w" );
        AddID( "RepairPeople", "x" );
        AddID( "IsBeingRepaired", "y" );
        AddID( "LastRepairUpdateTime", "z" );
        AddID( "RepairTimeElapsed", "A" );
        AddID( "LastBuildUpdateTime", "B" );
        AddID( "BuildStateTimeElapsed", "C" );
        AddID( "RepairTime", "D" );
        AddID( "RepairStartHP", "E" );
        AddID( "Weather", "F" );
        AddID( "Stats", "G" );
        AddID( "Scavenge", "H" );
        AddID( "Spawns", "I" );
        AddID( "Achievements", "J" );
        AddID( "aData", "K" );
        AddID( "CampQuests", "L" );
        AddID( "Active", "M" );
        AddID( "ID", "N" );
        AddID( "State", "O" );
        AddID( "Expire", "P" );
        AddID( "cLvl", "Q" );
        AddID( "Completed", "R" );
        AddID( "GameDayLastQuestCompleted", "S" );
        AddID( "NextSpawn", "T" );
        AddID( "ResourceIDs", "U" );
        AddID( "ResourceCounts", "V" );
        AddID( "ResourceID", "W" );
        AddID( "ResourceCount", "X" );
        AddID( "fbMsgs", "Y" );
        AddID( "fbData", "Z" );
        AddID( "msgId", "aa" );
        AddID( "from", "ab" );
        AddID( "fromID", "ac" );
        AddID( "msg", "ad" );
        AddID( "to", "ae" );
        AddID( "msgDetails", "af" );
        AddID( "msgData", "ag" );
        AddID( "Tutorial", "ah" );
        AddID( "Advertising", "ai");
    }
}
