/*
 * Keeps the number of scavengable buildings in the world up to a minimum. Spawn spots, each a
 * position plus a building database ID, come either from the scavengables already in the world
 * (FindSpawnLocations) or from a layout resource (LoadSpawnLocations). Update refreshes the
 * minimum through PopulateSettings and, when the count is below it and the timers allow, places
 * one building at a free spot outside the fog. RemoveExcessBuildings trims the count the other
 * way, and the next spawn time is saved and restored through Serialize and DeSerialize.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json.Linq;

public class ScavengeManager
{
    /// <summary>
    /// PopulateSettings overwrites this minimum, so the 5 here lasts only until that method first
    /// runs.
    /// </summary>
    int MIN_SCAVENGABLE_COUNT = 5;
    const int spawnDelay = 300; // 5 min
    int SPAWN_TIME = 10;

    Vector2 m_PlotSize = new Vector2(1, 1);
    /// <summary>
    /// m_NextSpawnTime is the earliest regular spawn time. m_DeficitTimer advances by SPAWN_TIME
    /// with each spawn, which lets spawns catch up after a long shortfall. Both are game-time
    /// values from PlayerProfile.
    /// </summary>
    int m_NextSpawnTime = spawnDelay;
    int m_DeficitTimer = spawnDelay;

    const int m_UpdateFrequencySec = 15;    
    int m_NextUpdateTime = 0;

    class ScavengeSpot
    {
        public Vector3 m_Location = new Vector3();
        public string m_BuildingId = string.Empty;
    }

    List<ScavengeSpot> m_SpawnLocations = new List<ScavengeSpot>();

	public ScavengeManager()
	{
	}

    /// <summary>
    /// Until both harvest tutorial quests are complete, the minimum stays at 5. After that it comes
    /// from the late-game or early-game setting, depending on whether the truncated XP level has
    /// reached the threshold.
    /// </summary>
    public void PopulateSettings()
    {
        SPAWN_TIME = SettingsDatabase.Instance().GetIntSetting("SCAVENGABLES_RESPAWN_TIME_SEC");

        bool ptrAndStreamComplete = QuestManager.Instance().IsTutorialQuestComplete("TutorialHarvestForest") &&
            QuestManager.Instance().IsTutorialQuestComplete("TutorialHarvestStream");

        if (ptrAndStreamComplete)
        {
            int highLevelThreshold = SettingsDatabase.Instance().GetIntSetting("SCAVENGABLES_EARLY_GAME_XP_LEVEL");

            if (Singleton<Economy>.Instance().XpLevelTruncated >= highLevelThreshold)
            {
                MIN_SCAVENGABLE_COUNT = SettingsDatabase.Instance().GetIntSetting("SCAVENGABLES_MIN_COUNT_LATE_GAME");
            }
            else
            {
                MIN_SCAVENGABLE_COUNT = SettingsDatabase.Instance().GetIntSetting("SCAVENGABLES_MIN_COUNT_EARLY_GAME");
            }
        }
        else
        {
            MIN_SCAVENGABLE_COUNT = 5;
        }

        
    }

    /// <summary>
    /// Nothing is saved while the layout cheat is set. The key goes through SaveGameFormat, so it
    /// is stored in short form only if a mapping for it has been added.
    /// </summary>
    public virtual void Serialize(ref JObject saveData)
    {
        if (GameCheats.LAYOUT_SCAVEGABLES)
        {
            return;
        }

        saveData[SaveGameFormat.GetOptimisedID("SCAVNSPAWN")] = m_NextSpawnTime;
    }

    /// <summary>
    /// Both timers are restored from the same saved value, and then the settings are reloaded so
    /// the minimum matches current progress.
    /// </summary>
    public virtual void DeSerialize(JToken saveData)
    {
        JToken next = saveData[SaveGameFormat.GetOptimisedID("SCAVNSPAWN")];
        if (next != null)
        {
            m_NextSpawnTime = (int)next;
            m_DeficitTimer = (int)next;
        }

        PopulateSettings();
    }

    
    
    public void Update()
    {
        int currentTime = PlayerProfile.Instance().GetGameTime();
        // m_NextUpdateTime is set only when no spawn happens, so after a successful spawn Update
        // runs again on the next call.
        if ( m_NextUpdateTime > currentTime )
        {
            return;
        }     

        PopulateSettings();

        if (ScavengableBuilding.ScavengableCount < MIN_SCAVENGABLE_COUNT && !GameCheats.LAYOUT_SCAVEGABLES)
        {
            // Spawning is allowed once m_NextSpawnTime has passed, or once m_DeficitTimer +
            // SPAWN_TIME is at or before now. For example, with SPAWN_TIME 10 and now at 100,
            // m_NextSpawnTime 110 would block, but m_DeficitTimer 80 gives 90 <= 100, so a spawn
            // happens. Each spawn adds 10, so the next call spawns at 90 and the one after is
            // blocked at 100.
            bool enforceSpawnDelay = m_NextSpawnTime <= currentTime || !((m_DeficitTimer + SPAWN_TIME) > currentTime);
            if ( enforceSpawnDelay && m_SpawnLocations.Count >= 1)
            {
                bool spawned = false;

                // Starts at a random spot and walks in a circle, trying each spot at most once. A
                // spot needs a placeable 1x1 plot that is not under fog.
                int index = Random.Range(0, m_SpawnLocations.Count);

                int attempts = 0;
                while (!spawned && attempts < m_SpawnLocations.Count)
                {
                    ScavengeSpot spot = m_SpawnLocations[index];
                    Vector3 pos = spot.m_Location ;

                    if (GameWorld.GetInstance().CanPlaceBuilding(pos, m_PlotSize) == GameWorld.CanPlaceBuildingResult.eCanPlace)
                    {
                        if (!GameWorld.GetInstance().IsUnderFog(pos))
                        {
                            // place Scaveng here
                            spawned = SpawnScavengableBuilding(spot.m_BuildingId, pos);

                            if (spawned)
                            {
                                m_NextSpawnTime = currentTime + SPAWN_TIME;
                                m_DeficitTimer += SPAWN_TIME;
                            }
                        }
                    }

                    index++;
                    attempts++;
                    if (index >= m_SpawnLocations.Count)
                    {
                        index = 0;
                    }
                }

                // When every spot fails, the deficit timer resets to now, so catch-up resumes only
                // after a full SPAWN_TIME, and the next check waits m_UpdateFrequencySec.
                if (!spawned)
                {
                    m_DeficitTimer = currentTime;

                    m_NextUpdateTime = currentTime + m_UpdateFrequencySec;
                }
            }
            else
            {
                m_NextUpdateTime = currentTime + m_UpdateFrequencySec;
            }
        }
        else
        {
            // At or above the minimum, or while the layout cheat is set, the timers restart from
            // now, so the first spawn after a drop waits SPAWN_TIME.
            m_NextSpawnTime = currentTime + SPAWN_TIME;
            m_DeficitTimer = currentTime;
            m_NextUpdateTime = currentTime + m_UpdateFrequencySec;
        }
    }

    /// <summary>
    /// Marks the spawned building as not placed by the player and finishes it at once. Returns
    /// false only when SpawnBuilding returns null.
    /// </summary>
    bool SpawnScavengableBuilding(string id, Vector3 pos )
    {
        Building build = GameWorld.GetInstance().SpawnBuilding(id, pos);
        if (build != null)
        {
            build.SetPlacedByPlayer(false);
            build.ConfirmPlacement();
            build.CompleteBuild();
            return true;
        }

        return false;
    }

    /// <summary>
    /// First removes scavengables under fog, then removes random ones until the total is at most
    /// MIN_SCAVENGABLE_COUNT. Buildings with an in-progress or harvest action are never removed but
    /// still count toward the total. With a minimum of 5, three such buildings and four others, two
    /// of the others go. If only protected buildings remain, the loop stops even though the total
    /// is still above the minimum.
    /// </summary>
    public void RemoveExcessBuildings()
    {
        List<Building> scavengables = new List<Building>();
        List<Building> protectedBuildings = new List<Building>();

        List<Building> allBuildings = GameWorld.GetInstance().GetAllBuildings();
        for (int i = 0; i < allBuildings.Count; i++)
        {
            if (allBuildings[i] is ScavengableBuilding)
            {
                scavengables.Add(allBuildings[i]);
            }
        }

        // first remove any scavengable buildings that are placed inside the fog
        for (int i = scavengables.Count - 1; i >= 0; i--)
        {
            // The list is walked from the end, so RemoveAt never shifts an entry that has not been
            // checked yet.
            if (GameWorld.GetInstance().IsUnderFog(scavengables[i].transform.position))
            {
                if (scavengables[i].HasInProgressAction() || scavengables[i].HasHarvestAction())
                {
                    protectedBuildings.Add(scavengables[i]);
                    scavengables.RemoveAt(i);
                }
                else
                {
                    GameWorld.GetInstance().RemoveBuilding(scavengables[i]);
                    scavengables.RemoveAt(i);
                }
            }
        }

        // now remove from the list if the count is too high
        while ((protectedBuildings.Count + scavengables.Count) > MIN_SCAVENGABLE_COUNT &&
               scavengables.Count > 0)
        {
            int removeIndex = Random.Range(0, scavengables.Count);
            if (scavengables[removeIndex].HasInProgressAction() || scavengables[removeIndex].HasHarvestAction())
            {
                protectedBuildings.Add(scavengables[removeIndex]);
                scavengables.RemoveAt(removeIndex);
            }
            else
            {
                GameWorld.GetInstance().RemoveBuilding(scavengables[removeIndex]);
                scavengables.RemoveAt(removeIndex);
            }
        }
    }

    public bool HasEnoughSpawns()
    {
        return m_SpawnLocations.Count >= MIN_SCAVENGABLE_COUNT;
    }

    public void Reset()
    {
        PopulateSettings();
    }

    /// <summary>
    /// Rebuilds the spot list from the scavengables now in the world, one spot per building with
    /// its database ID and position.
    /// </summary>
    public void FindSpawnLocations()
    {
        List<Building> scavenges = FindAllScavengables();
        m_SpawnLocations.Clear();

        for( int i = 0; i < scavenges.Count; i++ )
        {
            ScavengeSpot spot = new ScavengeSpot();

            spot.m_BuildingId = scavenges[i].GetDatabaseID();
            spot.m_Location = scavenges[i].transform.position;

            m_SpawnLocations.Add( spot );
        }
    }

    public Dictionary<string, int> GenerateSpawnLocationsReport()
    {
        Dictionary<string, int> report = new Dictionary<string, int>();
        for (int i = 0; i < m_SpawnLocations.Count; i++)
        {
            if (report.ContainsKey(m_SpawnLocations[i].m_BuildingId))
            {
                report[m_SpawnLocations[i].m_BuildingId]++;
            }
            else
            {
                report.Add(m_SpawnLocations[i].m_BuildingId, 1);
            }

        }
        return report;
    }

    public void SaveSpawnLocations()
    {
    }

    /// <summary>
    /// Reads the layout resource through MD5TextFile and returns quietly if nothing loaded or there
    /// is no spawn array. Spots are appended to the current list, and each entry needs x, y, z and
    /// id.
    /// </summary>
    public void LoadSpawnLocations()
    {        
        MD5TextFile textAsset = new MD5TextFile();
        TextAsset asset = PlatformUtils.LoadResource("Database/ScavengeLayout", typeof(TextAsset)) as TextAsset;
        if (asset != null)
        {
            textAsset.LoadDataFromBuffer(asset.text);
        }

        if( textAsset.IsDataLoaded() == false )
        {
            return;
        }

        JObject root = JObject.Parse( textAsset.GetData() );
        if( SaveGameFormat.GetProperty( root, "Spawns") == null)
        {
            return;
        }

        JArray arr = SaveGameFormat.GetProperty(root, "Spawns") as JArray;
        if( arr == null )
        {
            return;
        }

        for( int i = 0; i < arr.Count; i++ )
        {
            float x     = (float)arr[i]["x"];
            float y     = (float)arr[i]["y"];
            float z     = (float)arr[i]["z"];
            
            ScavengeSpot spot = new ScavengeSpot();
            spot.m_BuildingId = arr[i]["id"].ToString();
            spot.m_Location = new Vector3( x, y, z );

            m_SpawnLocations.Add( spot );
        }
    }

    /// <summary>
    /// Removes all current scavengables, then spawns one at every spot. ignoreRestrictions skips
    /// the placement check, but SpawnBuilding can still fail.
    /// </summary>
    public void PopulateAllSpawnLocations( bool ignoreRestrictions = false )
    {
        ClearAllScavengableBuildings();

        for( int i = 0; i < m_SpawnLocations.Count; i++ )
        {
            ScavengeSpot spot = m_SpawnLocations[i];
            if (ignoreRestrictions || GameWorld.GetInstance().CanPlaceBuilding(spot.m_Location, m_PlotSize) == GameWorld.CanPlaceBuildingResult.eCanPlace)
            {
                SpawnScavengableBuilding(spot.m_BuildingId, spot.m_Location );
            }            
        }
    }

    public void ClearAllScavengableBuildings()
    {
        List<Building> buildings = FindAllScavengables();
        for( int i = 0; i < buildings.Count; i++ )
        {
            GameWorld.GetInstance().RemoveBuilding( buildings[i] );    
        }    
    }

    List<Building> FindAllScavengables()
    {
        List<Building> buildings = new List<Building>();
        List<Building> allBuildings = GameWorld.GetInstance().GetAllBuildings();
        for( int i = 0; i < allBuildings.Count; i++ )
        {
            if( allBuildings[i] is ScavengableBuilding )
            {
                buildings.Add( allBuildings[i] );
            }    
        }

        return buildings;
    }

    void CreateDebugMenuItems()
    {
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("WORLD/Scavengables", "Load Layout",    DBGLoadLayout);
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("WORLD/Scavengables", "Save Layout",    DBGSaveLayout);
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("WORLD/Scavengables", "Clear Layout",   DBGClear);
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("WORLD/Scavengables", "Report",         DBGReport);
    }
    void DBGReport()
    {
        Dictionary<string, int> report = GenerateSpawnLocationsReport();
        string reportOut = string.Empty;
        foreach( KeyValuePair<string, int> current in report )
        {
            // Counts are padded to three digits, so a count of 7 prints as "007 x " followed by
            // the ID.
            reportOut += string.Format("{0:000} x {1}\n", current.Value, current.Key );
        }
        Jet.Debug.Log(reportOut);
    }
    void DBGLoadLayout()
    {
        LoadSpawnLocations();
        PopulateAllSpawnLocations( true );
    }
    void DBGSaveLayout()
    {
        SaveSpawnLocations();
    }

    void DBGClear()
    {
        ClearAllScavengableBuildings();
        m_SpawnLocations.Clear();
    }
}
