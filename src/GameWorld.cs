/*
 * Owns the live game world: the list of spawned buildings, the managers it creates itself, and the
 * save/load cycle that moves them to and from an MD5-checked JSON file. Loading is a state machine
 * that Update advances one step per frame once the load screen is fully visible, streaming
 * buildings in a few at a time. If a save can't be read, it falls back to the newest untried
 * backup and then to a bundled default level. Saving gathers every manager and placed building
 * into one JObject, and Update writes it to disk a couple of frames later, rate-limited and with a
 * rotating backup folder. Once loaded, Update pumps the managers, polls building state into cached
 * lists, and runs the soak test and version check. Placement, terrain height and fog queries use
 * downward raycasts against TerrainTier and FogOfWar colliders.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;

using Jet;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class GameWorld : MonoBehaviour {

    /// <summary>
    /// Orders files newest first by UTC creation time. A file created later than another compares
    /// as smaller, so Array.Sort puts it at index 0, and equal times compare as 0. Backup restore
    /// and backup pruning both rely on this order.
    /// </summary>
    public class FileInfoDateSorter : IComparer<FileInfo>
    {
        public virtual int Compare(FileInfo a, FileInfo b)
        {
            if ( a.CreationTimeUtc < b.CreationTimeUtc )
            {
                return 1;
            }
            else if (a.CreationTimeUtc > b.CreationTimeUtc)
            {
                return -1;
            }

            return 0;
        }
    }

    /// <summary>
    /// Outcome of a placement check. The position overload returns the first check that fails, in
    /// the order flatness, buildable terrain, then overlap. eUnknown is only returned for a null
    /// building.
    /// </summary>
    public enum CanPlaceBuildingResult
    {
        eCanPlace,
        eGroundNotFlat,
        eOutOfBounds,
        eOccupiedSpace,

        eUnknown
    }

    /// <summary>
    /// Load steps, which ProcessLoading advances once per Update call in declaration order starting
    /// at eWaitForLoadScreen. eStreamingInBuildings can span several frames, and eLoadData can send
    /// the load back to eWaitForLoadScreen for a backup or default-level retry. eNone means no load
    /// has been requested, and the normal game loop runs only in eFullyLoaded.
    /// </summary>
    enum LoadState
    {
        eNone,
        eWaitForLoadScreen,
        eUnloading,
        eLoadData,

        eLoadEconomy,
        eLoadingPeopleManager,
        eLoadingObstacleManager,
        eStreamingInBuildings,
        eLoadingWeatherManager,
        eLoadingStats,
        eLoadScavengables,
        eLoadQuests,
        ePostProcessLoad,
        eFullyLoaded
    }

    /// <summary>
    /// Set in Awake, so GetInstance returns null until a GameWorld has woken.
    /// </summary>
    static GameWorld s_Instance = null;

    /// <summary>
    /// Rebuilt on each PollWorldState as the first building in m_AllBuildings that reports being
    /// dragged, or null when none is.
    /// </summary>
    Building m_DraggingBuilding = null;
    Building m_SelectedBuilding = null;
    /// <summary>
    /// Set by LoadDefaultWorld so that the ePostProcessLoad step clears progress with
    /// ResetAllProgress after the default level has been read. Cleared once that reset has run.
    /// </summary>
    bool m_IsPerformingReset = false;

    public bool AutoSave
    {
        get
        {
            return m_AutoSave;
        }
        set
        {
            m_AutoSave = value;
        }
    }

    public static GameWorld GetInstance()
    {
        return s_Instance;
    }

    public Building GetDraggingBuilding()
    {
        return m_DraggingBuilding;
    }

    public bool IsFullyLoaded()
    {
        return m_LoadState == LoadState.eFullyLoaded;
    }

    /// <summary>
    /// Builds the save JObject immediately but normally defers the disk write. Update counts
    /// m_CommitSaveDelayFrames down and commits at zero, so a save started in Update at frame N is
    /// written at frame N+2. With writeToDiskNow, the data is written and cleared at once. In every
    /// successful call, the autosave timer restarts at m_MaxSaveFreq. The call is refused until
    /// loading has finished, so a half-loaded world is never saved.
    /// </summary>
    public void SaveWorld( string fileName = "", bool writeToDiskNow = false, bool writeBackupToo = true )
    {
        if (m_LoadState != LoadState.eFullyLoaded)
        {
            Jet.Debug.LogError("Load is incomplete and we are trying to save already!");
            return;
        }

        // This is null if any serializer threw, and CommitSaveDataToDisk then logs an abort
        // instead of writing.
        m_JSaveData = GenerateSaveGame();
        m_SaveFilePath = fileName;
        m_CommitSaveDelayFrames = 2;

        if (writeToDiskNow == true)
        {
            CommitSaveDataToDisk( writeBackupToo );
        }

        m_SaveLimitTimer = m_MaxSaveFreq;
    }

    /// <summary>
    /// Writes the pending JSON in compact form through MD5TextFile to m_SaveFilePath and, when due,
    /// copies it to a timestamped backup. It then clears the pending data so Update stops trying to
    /// commit.
    /// </summary>
    private void CommitSaveDataToDisk( bool writeBackupToo = true ) 
    {
        if ( m_JSaveData == null )
        {
            Jet.Debug.LogError("SAVE GAME ABORTED BAD DATA!");
            return;
        }
        
        string buffer = m_JSaveData.ToString(Newtonsoft.Json.Formatting.None);

        MD5TextFile savefile = new MD5TextFile();
        double startTime = PlatformUtils.GetDebugTime();
        savefile.GenerateData(buffer);
        double stopTime = PlatformUtils.GetDebugTime();

        // The main save file is rewritten on every commit; only the backup copy is conditional.
        savefile.WriteData(m_SaveFilePath);

        // write to a backup every 5 minutes ( if enabled )
        int currentRealTime = PlayerProfile.Instance().GetGameTime();
        // m_LastBackupTime starts at -1, so the first backup is written once GetGameTime reaches
        // 300 (300 - (-1) = 301, which exceeds 300). Each later backup needs more than 300 further
        // game-time units.
        if ( writeBackupToo == true && (currentRealTime - m_LastBackupTime) > 60 * 5 )
        {
            m_LastBackupTime = currentRealTime;
            savefile.WriteData(GetBackupSavePath());

            // prune excess backups
            PruneBackups();
        }

        // Clearing both lets Update's pending-commit branch go idle and lets the next autosave
        // pass its m_JSaveData == null check.
        m_JSaveData = null;
        m_CommitSaveDelayFrames = 0;
    }

    /// <summary>
    /// Only raises a flag. Update performs the save once m_SaveLimitTimer has run out and no
    /// earlier save is still waiting to be committed. Requests made while autosave is off or a load
    /// is running are dropped, not queued.
    /// </summary>
    public void RequestAutoSave()
    {
        if ( m_AutoSave == true && IsFullyLoaded())
        {
            m_SaveRequested = true;
        }
    }

    /// <summary>
    /// Writes the world to the default path straight away, with a backup if one is due, and then
    /// saves the player profile. If the world isn't fully loaded, SaveWorld logs and does nothing,
    /// but the profile is still saved.
    /// </summary>
    public void ForceSaveNow()
    {
        SaveWorld(GameDefaultSavePath(), true, true);

        if ( PlayerProfile.Instance() != null )
        {
            PlayerProfile.Instance().Save();
        }
    }

    /// <summary>
    /// Asks each manager to fill its own JObject and stores them under keys from
    /// SaveGameFormat.GetOptimisedID. It then adds an array of the buildings that report
    /// HasBeenPlaced. Any exception from a serializer throws away the whole save and returns null
    /// rather than a partial object.
    /// </summary>
    JObject GenerateSaveGame()
    {
        // /////////////////
        // save data
        JObject rootObj = new JObject( );

        try
        {
            // Create any manager data we need here
            JObject peopleData = new JObject();
            m_PeopleManager.Serialize(ref peopleData);

            JObject obstacleData = new JObject();
            m_ObstacleManager.Serialize(ref obstacleData);

            JObject economyData = new JObject();
            Economy.Instance().Serialize(ref economyData);

            JObject weatherData = new JObject();
            WeatherManager.Instance().Serialize(ref weatherData);

            JObject advertisingData = new JObject();
            AdvertisingManager.Instance().Serialize(ref advertisingData);

            JObject dailyRewards = new JObject();
            DailyRewardsManager.Instance().Serialize(ref dailyRewards);

            JObject statsData = new JObject();
            StatsManager.Instance().Serialize(ref statsData);

            JObject scavengableData = new JObject();
            m_ScavengeManager.Serialize(ref scavengableData);

            JObject questData = new JObject();
            QuestManager.Instance().Serialize(ref questData);

            JObject achievementsData = new JObject();
            AchievementsDatabase.Instance().Serialize(ref achievementsData);

            // first save out non-realtime data
            rootObj[SaveGameFormat.GetOptimisedID("Advertising")] = advertisingData;
            rootObj[SaveGameFormat.GetOptimisedID("DailyRewards")] = dailyRewards;
            rootObj[SaveGameFormat.GetOptimisedID("PeopleManager")] = peopleData;
            rootObj[SaveGameFormat.GetOptimisedID("Obstacles")] = obstacleData;
            rootObj[SaveGameFormat.GetOptimisedID("Economy")] = economyData;
            rootObj[SaveGameFormat.GetOptimisedID("Weather")] = weatherData;
            rootObj[SaveGameFormat.GetOptimisedID("Scavenge")] = scavengableData;
            rootObj[SaveGameFormat.GetOptimisedID("Stats")] = statsData;
            rootObj[SaveGameFormat.GetOptimisedID("CampQuests")] = questData;
            rootObj[SaveGameFormat.GetOptimisedID("Achievements")] = achievementsData;

            JArray buildingsArray = new JArray();
            if (m_AllBuildings != null)
            {
                // then iterate the buildings and save that out ( lots of data )
                foreach (Building b in m_AllBuildings)
                {
                    // Null entries and buildings not yet placed are skipped, so a building still
                    // being positioned is not written to the save.
                    if (b != null && b.HasBeenPlaced())
                    {
                        JObject o = b.Serialize();

                        // add to array
                        buildingsArray.Add(o);
                    }
                }

                rootObj[SaveGameFormat.GetOptimisedID("Buildings")] = buildingsArray;
            }
        }
        catch( Exception exception )
        {
            UnityEngine.Debug.LogError("SAVE FAILED : " + exception.ToString());
            return null;
        }
        
        // /////////////////

        return rootObj;
    }

    /// <summary>
    /// Only queues the load; ProcessLoading does the work once the load screen is fully visible.
    /// The path is read as a disk file as long as m_LoadFromResources is false.
    /// </summary>
    public void LoadWorld( string fileName = "" )
    {
        m_LoadState = LoadState.eWaitForLoadScreen;
        m_ToLoadPath = fileName;
    }

	/// <summary>
	/// Fixed file under Unity's persistentDataPath. Autosave, ForceSaveNow and
	/// LoadPlayersDefaultSaveGame all use it.
	/// </summary>
	public static string GameDefaultSavePath()
	{		
		return Application.persistentDataPath + "/GameWorldSave9.dat";
	}

    /// <summary>
    /// Creates the Backups folder on first use and names each file from local time, down to the
    /// minute. Two backups written within the same minute therefore go to the same file.
    /// </summary>
    public static string GetBackupSavePath()
    {
        string backupsDir = Application.persistentDataPath + "/Backups/";

        if (!Directory.Exists(backupsDir))
        {
            System.IO.Directory.CreateDirectory(backupsDir);
        }

        string fileName = DateTime.Now.ToString("ddMMyyyy_HHmm");

        string path = Application.persistentDataPath + "/Backups/" + fileName + ".dat";

        return path;

    }


    /// <summary>
    /// Queues a load of the backup at index m_RestoreBackupAttempts in newest-first order, then
    /// advances that index, so each failed load tries the next older backup. Returns false when the
    /// folder is missing or every backup has been tried. For example, with 3 files the calls
    /// succeed for indexes 0, 1 and 2, and the fourth call returns false.
    /// </summary>
    public bool AttemptBackupRestore()
    {
        string backupsDir = Application.persistentDataPath + "/Backups/";

        if (!System.IO.Directory.Exists(backupsDir))
        {
            return false;
        }

        DirectoryInfo info = new DirectoryInfo(backupsDir);

        if (info == null)
        {
            return false;
        }

        FileInfo[] files = info.GetFiles();

        // This check runs before sorting. An empty folder gives files.Length of 0 and so returns
        // false straight away.
        if (m_RestoreBackupAttempts >= files.Length)
        {
            return false;
        }


        FileInfoDateSorter comparer = new FileInfoDateSorter();
        Array.Sort(files, comparer);

        m_LoadState = LoadState.eWaitForLoadScreen;
        // m_LoadFromResources is not touched, so a backup goes through the disk branch of
        // eLoadData, including its checksum check.
        m_ToLoadPath = files[m_RestoreBackupAttempts].FullName;
        m_RestoreBackupAttempts++;

        return true;
    }

    /// <summary>
    /// Keeps the ten newest backups. After the newest-first sort, every file from index 10 onward
    /// is deleted; for example, 13 files lose indexes 12, 11 and 10. Its one call here comes right
    /// after a backup write, which creates the folder.
    /// </summary>
    public static void PruneBackups()
    {
        string backupsDir = Application.persistentDataPath + "/Backups/";
        DirectoryInfo info = new DirectoryInfo(backupsDir);
        FileInfo[] files = info.GetFiles();

        FileInfoDateSorter comparer = new FileInfoDateSorter();
        Array.Sort(files, comparer);

        // remove all but the first N files in sorted list
        for ( int i = files.Length-1; i >= 10; i-- )
        {
            System.IO.File.Delete(files[i].FullName);
        }
    }

    /// <summary>
    /// Starts a fresh game from the bundled default level. The reset flag makes ePostProcessLoad
    /// call ResetAllProgress, and quest updates stay off until the eLoadQuests step turns them back
    /// on.
    /// </summary>
    public void LoadDefaultWorld()
    {
        m_IsPerformingReset = true;

        LoadWorldFromResources("Levels/defaultWorld");

        QuestManager.Instance().SetUpdatesEnabled(false);
    }

    /// <summary>
    /// Resets the economy immediately, before the load begins, and marks the path as a Resources
    /// asset for eLoadData. That flag is cleared only after the asset has been read successfully.
    /// </summary>
    public void LoadWorldFromResources(string path)
    {
        Economy.Instance().ResetEconomy();

        m_LoadFromResources = true;
        m_LoadState = LoadState.eWaitForLoadScreen;
        m_ToLoadPath = path;
    }

    public void LoadPlayersDefaultSaveGame()
    {
        m_LoadState = LoadState.eWaitForLoadScreen;
        m_ToLoadPath = GameDefaultSavePath();
    }

    /// <summary>
    /// Also true in eNone, so the loading screen is wanted even before any load has been requested.
    /// </summary>
    public bool ShouldShowLoading()
    {
        return m_LoadState != LoadState.eFullyLoaded;
    }

    // returns true when its fully done and the normal game loop can run
    bool ProcessLoading()
    {
        // Runs one step per call from Update. Each case does its work, advances m_LoadState and
        // returns false, so nothing else in Update runs until eFullyLoaded. Even the step that
        // reaches eFullyLoaded returns false, so the normal loop starts on the following frame.
        switch (m_LoadState)
        {
            case LoadState.eNone:
                {
                    return false;
                }

            case LoadState.eWaitForLoadScreen:
                {
                    // we dont want to commence loading the game untill the play has had a chance to see the screen...
                    if (MenuLayerLoadScreen.GetInstance() != null && MenuLayerLoadScreen.GetInstance().IsFullyVisible() == true)
                    {
                        m_LoadState = LoadState.eUnloading;
                    }

                    return false;
                }


            case LoadState.eUnloading:
                {
                    // Clears the selection, managers and every building before any new data is
                    // read, so loaded buildings never mix with the previous world's.
                    UnloadWorld();
                    m_LoadState = LoadState.eLoadData;

                    return false;
                }

            // Reads the pending path either as a Resources TextAsset or as a checksummed disk
            // file. Only a disk file that both loads and passes its MD5 check is parsed.
            case LoadState.eLoadData:
                {
                    MD5TextFile savefile = new MD5TextFile();

                    if ( m_LoadFromResources == true )
                    {
                        // The path is given without a file extension, as Resources.Load expects.
                        var loadedResource = Resources.Load(m_ToLoadPath) as TextAsset;

                        if (loadedResource != null)
                        {
                            savefile.LoadDataFromBuffer(loadedResource.text);
                            m_LoadingJSON = JObject.Parse(savefile.GetData());

                            // no disk save data. Created a templated save and display an intro quest for a brand new user and guide control and neighbours

                            m_LoadFromResources = false;
                        }
                    }
                    else 
                    {
                        savefile.LoadData(m_ToLoadPath);

                        if (savefile.IsDataLoaded() == true && savefile.IsCheckSumValid() == true)
                        {
                            m_LoadingJSON = JObject.Parse(savefile.GetData());
                        }
                    }
                    

                    // Cursor into the Buildings array for eStreamingInBuildings. Resetting it here
                    // means a retried load starts from the first building.
                    m_NumJsonBuildingsLoaded = 0;
                    
                    // On failure the fallbacks run in this order: the newest untried backup, then
                    // the bundled default world. Both re-enter the state machine at
                    // eWaitForLoadScreen.
                    if( m_LoadingJSON != null )
                    {
                        m_LoadState = LoadState.eLoadEconomy;
                        MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_LOADDATA);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Could not load save game ( it probably doesn't exist yet ) Loading default layout");

                        // first lets try to restore from a backup
                        if (AttemptBackupRestore() == true)
                        {
                            UnityEngine.Debug.LogWarning("Attempting to load backup m_ToLoadPath = " + m_ToLoadPath);
                        }
                        else
                        {		
                            UnityEngine.Debug.LogWarning("No valid backups to restore from, this must be a fresh install");

                            // LoadDefaultWorld immediately replaces this with eWaitForLoadScreen,
                            // so eNone only lasts for the length of this call.
                            m_LoadState = LoadState.eNone;
                            LoadDefaultWorld();    
                        }
                    }

                    return false;
                }
            case LoadState.eLoadEconomy:
                {
                    // load economy
                    JToken economyData = SaveGameFormat.GetProperty(m_LoadingJSON, "Economy");
                    // A save without an Economy entry leaves the economy untouched at this step,
                    // whereas the people manager below is handed its token even when it is
                    // missing.
                    if (economyData != null)
                    {
                        Economy.Instance().DeSerialize(economyData);
                    }

                    m_LoadState = LoadState.eLoadingPeopleManager;
                    MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_ECONOMY);

                    return false;
                }

            case LoadState.eLoadingPeopleManager:
                {
                    JToken peopleData = SaveGameFormat.GetProperty(m_LoadingJSON, "PeopleManager");

                    // we dont check for peopleData existance because it will create a data structure on missing data.
                    m_PeopleManager.DeSerialize(peopleData);
                    
                    m_LoadState = LoadState.eLoadingObstacleManager;
                    MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_PEOPLE_MANAGER);
                    return false;
                }

            case LoadState.eLoadingObstacleManager:
                {
                    JToken obstacleData = SaveGameFormat.GetProperty(m_LoadingJSON, "Obstacles");

                    if (obstacleData != null)
                    {
                        m_ObstacleManager.DeSerialize(obstacleData);
                    }

                    m_LoadState = LoadState.eStreamingInBuildings;
                    MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_OBSTACLE_MANAGER);
                    return false;
                }

            // Loads at most five buildings per frame, spreading a large save over several frames,
            // and credits load-screen progress per building while the running count is below the
            // MAX_BUILDINGS budget. Once the array is used up, the unused part of the budget is
            // credited in one go. Example with a budget of 50 and 12 buildings: the buildings load
            // over three frames (5, 5, 2), giving 12 credits, then 38 more bring the total to 50.
            case LoadState.eStreamingInBuildings:
                {
                    JArray jsonBuildings = SaveGameFormat.GetProperty(m_LoadingJSON, "Buildings") as JArray;

                    for( int i = 0; i < 5; i++ )
                    {
                        if ( m_NumJsonBuildingsLoaded < jsonBuildings.Count )
                        {
                            JToken val = jsonBuildings[m_NumJsonBuildingsLoaded];

                            LoadBuildingFromJSON(val);

                            m_NumJsonBuildingsLoaded++;

                            if ( m_NumJsonBuildingsLoaded < GameConfig.LOADING_NUM_TASKS_GAMEWORLD_MAX_BUILDINGS )
                            {
                                MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_BUILDING);
                            } 
                            
                    
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (m_NumJsonBuildingsLoaded >= jsonBuildings.Count)
                    {
                        // fill out any more tasks we might have loaded buildings for...
                        int remainingTasksToJustify = m_NumJsonBuildingsLoaded;

                        if (remainingTasksToJustify < GameConfig.LOADING_NUM_TASKS_GAMEWORLD_MAX_BUILDINGS)
                        {
                            int delta = GameConfig.LOADING_NUM_TASKS_GAMEWORLD_MAX_BUILDINGS - remainingTasksToJustify;

                            // assume each building is worth 1 building tasks
                            MenuLayerLoadScreen.GetInstance().CompleteTasks( GameConfig.LOADING_NUM_TASKS_GAMEWORLD_BUILDING * delta );
                        }



                        m_LoadState = LoadState.eLoadingWeatherManager;
                    }

                    return false;
                }

            case LoadState.eLoadingWeatherManager:
                {
                    // Weather updates are switched on whether or not the save contains a Weather
                    // entry.
                    JToken weatherData = SaveGameFormat.GetProperty(m_LoadingJSON, "Weather");
                    MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_WEATHER_MANAGER);

                    if (weatherData != null)
                    {
                        WeatherManager.Instance().DeSerialize(weatherData);
                    }

                    WeatherManager.Instance().SetUpdatesEnabled(true);

                    // generate decals after weather manager is loaded
                    DecalManager.s_DecalManager.GenerateSeasonalDecals();

                    m_LoadState = LoadState.eLoadingStats;
                    return false;
                }

            case LoadState.eLoadingStats:
                {

                    // These three managers receive their tokens without a null check, unlike
                    // economy, obstacles and weather.
                    JToken statsData = SaveGameFormat.GetProperty(m_LoadingJSON, "Stats");
                    StatsManager.Instance().DeSerialize(statsData);

                    JToken advertisingData = SaveGameFormat.GetProperty(m_LoadingJSON, "Advertising");
                    AdvertisingManager.Instance().DeSerialize(advertisingData);

                    JToken rewardInfo = SaveGameFormat.GetProperty(m_LoadingJSON, "DailyRewards");
                    DailyRewardsManager.Instance().DeSerialize(rewardInfo);
                    

                    MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_STATS_MANAGER);

                    m_LoadState = LoadState.eLoadScavengables;

                    return false;
                }

            case LoadState.eLoadScavengables:
                {
                    JToken scavData = SaveGameFormat.GetProperty(m_LoadingJSON, "Scavenge");

                    if (scavData != null)
                    {
                        m_ScavengeManager.DeSerialize(scavData);
                    }
					// need to load spawn locations even if scavenge data is null to prevent building destroy not working
					m_ScavengeManager.LoadSpawnLocations();

                    // Runs after the spawn locations are loaded and after every saved building has
                    // been streamed in.
                    m_ScavengeManager.RemoveExcessBuildings();
                    
                    MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_SCAVENGE_MANAGER);
                    m_LoadState = LoadState.eLoadQuests;
                    return false;
                }

            case LoadState.eLoadQuests:
                {
                    // Achievements are restored before quests. Quest updates are re-enabled
                    // whether or not quest data was present, which also ends the pause set by
                    // LoadDefaultWorld.
                    JToken achievementData = SaveGameFormat.GetProperty(m_LoadingJSON, "Achievements");
                    if (achievementData != null)
                    {
                        AchievementsDatabase.Instance().DeSerialize(achievementData);
                    }

                    JToken questData = SaveGameFormat.GetProperty(m_LoadingJSON, "CampQuests");
                    if (questData != null)
                    {
                        QuestManager.Instance().DeSerialize(questData);
                    }


                    QuestManager.Instance().SetUpdatesEnabled(true);

                    MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_QUESTS_MANAGER);

                    m_LoadState = LoadState.ePostProcessLoad;
                    return false;
                }

            case LoadState.ePostProcessLoad:
                {
                    // Final step. It applies a pending reset now that all data is in and plays the
                    // intro audio, with the cockerel delayed by a random 0.5 to 5 seconds. For
                    // players at XP level 2 or above, it also starts achievement sign-in and
                    // allows the notification popup.
                    if (m_IsPerformingReset)
                    {
                        ResetAllProgress();
                        m_IsPerformingReset = false;
                    }

                    AudioManager.Instance().PlayDelayedSX("SFX_Cockerel", UnityEngine.Random.Range(0.5f, 5.0f), 1.0f);
                    AudioManager.Instance().PlayMusic("MUSIC_Intro", 0.9f, false);

                    if (Economy.Instance().XpLevelTruncated >= 2)
                    {
                        AchievementManager.Instance().Authenticate();
                        PlayerProfile.Instance().SetShouldProcessNotificationPopup(true);
                    }

                    // Assets left over from the previous world are released before the forced
                    // collection below.
                    Resources.UnloadUnusedAssets();
                    // force garbage collect atm to get rid of crazy memory leak growth
                    System.GC.Collect();

                    AnalyticsEvent evnt = new AnalyticsEvent("gameWorldLoaded");
                    Analytics.Instance().RecordEvent(evnt);

                    // Set before the BoatHouse check, so IsFullyLoaded is already true while a
                    // missing BoatHouse is spawned and the advertising video is prepared.
                    // ProcessLoading still returns false on this frame.
                    m_LoadState = LoadState.eFullyLoaded;


                    // done loading, perform some post load operations
                    if (BoatHouse.Instance() == null)
                    {
                        // A world loaded without a BoatHouse gets one at BoatHouse.s_DefaultPos.
                        SpawnBuilding("BoatHouse", BoatHouse.s_DefaultPos);
                    }

                    MenuLayerLoadScreen.GetInstance().CompleteTasks(GameConfig.LOADING_NUM_TASKS_GAMEWORLD_POST_PROCESS);

                    AdvertisingManager.Instance().PrepareFyberForRewardedVideo();

                    return false;
                }




            case LoadState.eFullyLoaded:
            default:
                {
                    return true;
                }
        }
    }

    /// <summary>
    /// Returns the managers to their starting state in a fixed order and repairs broken buildings,
    /// but keeps the buildings themselves. It is called from ePostProcessLoad after the default
    /// level has loaded, so the level's layout survives while progress is cleared.
    /// </summary>
    public void ResetAllProgress()
    {
        WeatherManager.Instance().Reset();

        Economy.Instance().ResetEconomy();

        m_PeopleManager.Reset();

        m_ScavengeManager.Reset();

        QuestManager.Instance().Reset();
        QuestManager.Instance().ResetTutorial();

        StatsManager.Instance().Reset();

        // repair any currently broken buildings
        Building.RepairAllBuildings();

    }

    public bool IsPerformingReset()
    {
        return m_IsPerformingReset;
    }

    /// <summary>
    /// Tears down the current world before a load: the selection and managers first, then every
    /// building. Each pass removes index 0 through RemoveBuilding, which takes it out of
    /// m_AllBuildings, so the loop ends once the list is empty. Unity destroys the GameObjects
    /// themselves at the end of the frame.
    /// </summary>
    public void UnloadWorld()
    {
        m_DraggingBuilding = null;
        m_SelectedBuilding = null;

        DynamicWallManager.Instance().Reset();

        WeatherManager.Instance().Unload();
        QuestManager.Instance().Unload();

        StatsManager.Instance().Reset();

        GetAIManager().DespawnAllCharacters();


        m_PeopleManager.Unload();

        while( m_AllBuildings.Count > 0 )
        {
            RemoveBuilding(m_AllBuildings[0]);
        }

        // Marks the cached building lists stale so the next getter rebuilds them from the
        // now-empty list.
        m_WorldStatePollDirty = true;

        m_ObstacleManager.Reset();

        GC.Collect();
    }

    //=====================================================
    // Public Behaviour Functions
    //=====================================================
    void Awake()
    {
        // Registering in Awake lets other objects reach the world from their own Start methods.
        s_Instance = this;

        // Built around this object's transform when the world wakes.
        m_DebugGrid = new GameWorldGrid(transform);
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Marks the cached building lists stale once per frame. The first getter or PollWorldState
        // call in the frame rebuilds them, and later calls reuse the result.
        m_WorldStatePollDirty = true;

        // While loading, only the load state machine runs; saving, manager updates, the soak test
        // and the version check all wait for eFullyLoaded.
        if (ProcessLoading() == false)
        {
            return;
        }



        PlayerProfile.Instance().ProcessIAPWarning();
        PlayerProfile.Instance().ProcessSeasonalMessages();
        PlayerProfile.Instance().ProcessRateApp();
        PlayerProfile.Instance().ProcessNotificationRegistration();

        // Counts down from m_MaxSaveFreq after each save. An autosave request waits until it
        // reaches zero or below.
        m_SaveLimitTimer -= Time.deltaTime;

        // Skipped while an earlier save is still waiting to be committed, so pending data is never
        // replaced before it reaches disk.
        if (m_SaveRequested == true && m_SaveLimitTimer <= 0.0f && m_JSaveData == null )
        {
            SaveWorld(GameDefaultSavePath(), false, true);

            // save the profile as well
            if (PlayerProfile.Instance() != null)
            {
                PlayerProfile.Instance().Save();
            }

            // reset request until the next call
            m_SaveRequested = false;
        }

        // Commits two frames after SaveWorld sets the delay: 2 becomes 1, then 0, and then the
        // write happens.
        if ( m_JSaveData != null )
        {
            if (m_CommitSaveDelayFrames > 0)
            {
                m_CommitSaveDelayFrames--;
            }
            else
            {
                CommitSaveDataToDisk();
            }

        }

        // main world update pump
        m_AIManager.Update();
        m_ObstacleManager.Update();
        m_ScavengeManager.Update();
        DynamicWallManager.Instance().Update();

        m_PeopleManager.ProcessUnclaimedPeople();

        Economy.Instance().ProcessUnclaimedPurchases();
        Economy.Instance().Process();

        PollDebugKeys();
        PollWorldState();


        // Automated stress test behind a cheat flag, running only while the debug menu is closed.
        // Each time the timer expires, it either cancels the current selection or picks a new
        // target. The timer runs five times faster on the HUD and pauses while menus are changing.
        if (GameCheats.SOAK_TEST == true && DebugMenu.Instance().IsOpen() == false)
        {
            float multiplier = 1.0f;

            if (MenuRoot.Instance().GetCurrentMenuName() == "HUD")
            {
                multiplier = 5.0f;
            }

            if (!MenuRoot.Instance().IsChangingMenu())
            {
                m_SoakTestTimer -= Time.deltaTime * multiplier;
            }

            if (m_SoakTestTimer < 0.0f)
            {
                if (GetSelectedBuilding() == null)
                {
                    // select a building
                    List<Building> b = null;

                    // Stages cycle in blocks of ten: 0-9 pick in-progress buildings, 10-19
                    // harvestable, 20-29 damageable, 30-39 any building, and 40-49 toggle the
                    // build menu. Stage 50 wraps to 0 and picks from all buildings, so the next
                    // expiry is stage 1.
                    if (m_SoakTestStage < 10)
                    {
                        b = m_InProgressBuildings;
                    }
                    else if (m_SoakTestStage < 20)
                    {
                        b = m_HarvestableBuildings;
                    }
                    else if (m_SoakTestStage < 30)
                    {
                        b = m_DamageableBuildings;
                    }
                    else if (m_SoakTestStage < 40)
                    {
                        b = m_AllBuildings;
                    }
                    else if (m_SoakTestStage < 50)
                    {
                        // random menus
                        b = null;
                    }
                    else
                    {
                        m_SoakTestStage = 0;
                        b = m_AllBuildings;
                    }

                    m_SoakTestStage++;

                    if (b != null)
                    {
                        // The int overload of Random.Range excludes its upper bound, so an empty
                        // list gives Range(0, 0) = 0, which the bounds check below then skips.
                        int selection = UnityEngine.Random.Range(0, b.Count);

                        if (selection < b.Count && selection >= 0)
                        {
                            if (b[selection].CanBeSelected() == true)
                            {
                                // wind up fake tap on the building
                                SelectBuilding(b[selection]);
                            }
                        }
                    }
                    else
                    {
                        if (MenuLayerHUDBuildMenu.IsOpen())
                        {
                            MenuRoot.Instance().GetMenuVars().MenuEvent = EventManager.GetEventID("CloseBuildMenu");
                        }
                        else
                        {
                            MenuRoot.Instance().GetMenuVars().MenuEvent = EventManager.GetEventID("OpenBuildMenu");
                        }
                    }


                }
                else
                {
                    CancelCurrentSelection();
                }


                // Because a selection is cancelled on the next expiry, selecting and cancelling
                // alternate, one per second of timer.
                m_SoakTestTimer = 1.0f;
            }
        }


        // Checks once per session for a newer app version. If one exists but the player isn't on
        // the HUD with no popup showing and the load screen hidden, the check repeats every frame
        // until the popup can be queued. With no new version, it stops at once.
        if (m_VersionCheckDone == false && IsFullyLoaded() == true)
        {
            // perform version check
            bool newVer = CloudDatabaseManager.Instance().IsNewVersionAvailable();

            if (newVer == true)
            {
                if (IsFullyLoaded() && !ShouldShowLoading() && MenuLayerLoadScreen.GetInstance().IsFullyHidden() && !MenuRoot.Instance().IsPopupShown() &&
                    MenuRoot.Instance().GetCurrentMenuName() == "HUD")
                {
                    m_VersionCheckDone = true;
                    MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
                    data.m_Title = "NewUpdateTitle";
                    data.m_Message = "NewUpdatePopup";
                    data.AddOption("No", null, "SVG/PNG/Lozenge_Button.png");
                    data.AddOption("Yes", GoToAppUpdate, "SVG/PNG/Lozenge_ButtonGreen.png");
                    MenuLayerGenericPopup.QueuePopup(data);
                }
            }
            else
            {
                // no need to check again if no new version available
                m_VersionCheckDone = true;
            }
        }
    }

    /// <summary>
    /// Callback for the popup's Yes option.
    /// </summary>
    private void GoToAppUpdate(object o=null)
    {
        PlayerProfile.Instance().OpenAppPage();
    }

    /// <summary>
    /// Runs in every LateUpdate, including during loading, unlike the Update pump, which waits for
    /// eFullyLoaded.
    /// </summary>
    void LateUpdate()
    {
        m_AIManager.LateUpdate();
    }


    /// <summary>
    /// Rebuilds the in-progress, harvestable and damageable lists, the dragged building and the
    /// population cap from m_AllBuildings in a single pass, at most once per dirty flag. When LOD
    /// screen culling is on, it also hides the render assets of buildings lying well outside the
    /// view.
    /// </summary>
    void PollWorldState()
    {

        if (!m_WorldStatePollDirty )
        {
            return;
        }


        Camera c = CameraController.GetInstance().GetCamera();
        bool shouldPoll = LODManager.Instance().DoGameObjectScreenCulling();
        float percentageOfSceneTocullOn = 1.0f;

        // The margin is how far apart, in viewport units, two points appear on screen: the terrain
        // point at screen centre and a point 12 world units further along z. It grows as those 12
        // units cover more of the screen.
        if (shouldPoll == true)
        {
            // work out % of scene to cull on

            // center cam pos
            Vector3 pos = GetTerrainPosUnderTouch( new Vector2(Screen.width, Screen.height) * 0.5f );
            
            Vector2 firstPos = c.WorldToViewportPoint(pos);
            Vector2 zOffsetPos = c.WorldToViewportPoint(pos + new Vector3(0.0f, 0.0f, 12.0f));

            percentageOfSceneTocullOn = ( firstPos - zOffsetPos ).magnitude;
        }


        int precalculatedPopCap = 0;

        m_InProgressBuildings.Clear( );
        m_HarvestableBuildings.Clear( );
        m_DamageableBuildings.Clear( );
        // Reset here and refilled by the first dragged building found, so it stays null when
        // nothing is being dragged. The bup event fires on every poll while a drag continues.
        m_DraggingBuilding = null;

        // work out what kind of buildings are currently doing which things
        int numBuildings = m_AllBuildings.Count;
        for(int i = 0; i < numBuildings; i++)
        {
            Building currentBuilding = m_AllBuildings[i];

            if (m_DraggingBuilding == null && currentBuilding.IsBeingDragged() )
            {
                EventManager.Instance().TriggerEvent("bup");
                m_DraggingBuilding = currentBuilding;
            }

            if ( currentBuilding.HasInProgressAction() )
            {
                m_InProgressBuildings.Add(currentBuilding);
            }

            if ( currentBuilding.HasHarvestAction() )
            {
                m_HarvestableBuildings.Add(currentBuilding);
            }

            if ( !currentBuilding.IsInvicible() )
            {
                m_DamageableBuildings.Add(currentBuilding);
            }

            // Sum of every building's cap, handed to the people manager after the loop.
            precalculatedPopCap += currentBuilding.GetPopCap();

            {
                // lets cull the anim geometry when it is 
                if ( shouldPoll == true )
                {
                    Vector2 viewPortPositionBuilding = c.WorldToViewportPoint(currentBuilding.transform.position);
                    bool show = true;

                    // A building is shown only when both viewport coordinates lie within the
                    // margin around the 0 to 1 screen range. For example, with a margin of 0.2, x
                    // = 1.1 is shown, while x = 1.3 or x = -0.25 is hidden.
                    if (viewPortPositionBuilding.x < -percentageOfSceneTocullOn)
                    {
                        show = false;
                    }
                    else if (viewPortPositionBuilding.x > 1.0f + percentageOfSceneTocullOn)
                    {
                        show = false;
                    }

                    if (viewPortPositionBuilding.y < -percentageOfSceneTocullOn)
                    {
                        show = false;
                    }
                    else if (viewPortPositionBuilding.y > 1.0f + percentageOfSceneTocullOn)
                    {
                        show = false;
                    }


                    currentBuilding.ShowRanderAsset(show);
                }
            }


        }

        // Cleared only after the whole pass, so any later spawn or removal makes the next getter
        // rebuild.
        m_WorldStatePollDirty = false;
        m_PeopleManager.SetPopCap(precalculatedPopCap);
    }


    /// <summary>
    /// Each getter refreshes the cache first if it is stale and returns the live list, which the
    /// next poll clears and refills in place.
    /// </summary>
    public List<Building> GetInProgressBuildings()
    {
        PollWorldState();

        return m_InProgressBuildings;
    }

    public List<Building> GetHarvestableBuildings()
    {
        PollWorldState();

        return m_HarvestableBuildings;
    }

    public List<Building> GetDamageableBuildings()
    {
        PollWorldState();
        
        return m_DamageableBuildings;
    }

    public List<Building> GetAllBuildings()
    {
        PollWorldState();

        return m_AllBuildings;
    }

    /// <summary>
    /// Linear scan that does not poll. It returns a new list, which is empty when nothing matches.
    /// </summary>
    public List<Building> GetAllBuildingsOfType(string databaseID)
    {
        List<Building> ret = new List<Building>();

        for ( int i = 0; i < m_AllBuildings.Count; ++i )
        {
            if ( m_AllBuildings[i].GetDatabaseID() == databaseID )
            {
                ret.Add( m_AllBuildings[i] );
            }
        }

        return ret;
    }

    public void PollDebugKeys()
    {
    }

    /// <summary>
    /// Returns the closest point along the touch ray on any collider carrying a TerrainTier. If
    /// none is hit, it falls back to where the ray crosses the y = 0 plane; a ray parallel to that
    /// plane gives a distance of 0 and so returns the ray origin.
    /// </summary>
    public Vector3 GetTerrainPosUnderTouch(Vector2 touchPos)
    {
        Ray ray = CameraController.GetInstance().ScreenPointToRay(touchPos);

        RaycastHit[] hits = Physics.RaycastAll(ray);
        bool gotHit = false;
        Vector3 lastHitPosition = new Vector3();
        float lastHitDist = 0.0f;
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.gameObject != null)
            {
                GameObject obj = hits[i].collider.gameObject;

                TerrainTier tier = obj.GetComponent<TerrainTier>();

                if (tier != null)
                {
                    float hitDist = hits[i].distance;
					if (hitDist < lastHitDist || gotHit == false) 
					{
						gotHit = true;
						lastHitDist = hitDist;
						lastHitPosition = hits [i].point;
					}
                }
            }
        }

        if (gotHit == true)
        {
            return lastHitPosition;
        }

        Plane groundPlane = new Plane(new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f));
        float rayDist = 0.0f;
        groundPlane.Raycast(ray, out rayDist);
        Vector3 pos = ray.origin + (ray.direction * rayDist);

        return pos;

    }


    public Building GetBuildingAtWorldPos(Vector3 pos)
    {
        return null;
    }

    /// <summary>
    /// Matches on database id, so it returns the first building of that type in m_AllBuildings, or
    /// null.
    /// </summary>
    public Building FindBuildingByID(string id)
    {
        for (int i = 0; i < m_AllBuildings.Count; i++)
        {
            if (m_AllBuildings[i].GetDatabaseID() == id)
            {
                return m_AllBuildings[i];
            }
        }

        return null;
    }

    public bool IsUnderFog(Vector3 worldPos)
    {
        return IsUnderFog(worldPos.x, worldPos.z);
    }

    /// <summary>
    /// Casts straight down from height 40 and reports fog if any FogOfWar collider under the point
    /// needs a higher XP level than the player's truncated level. For example, fog with unlock
    /// level 5 hides the point at level 4 but not at level 5.
    /// </summary>
    public bool IsUnderFog(float xPos, float zPos)
    {
        Ray ray = new Ray(new Vector3(xPos,40.0f,zPos), new Vector3(0.0f,-1.0f,0.0f));

        RaycastHit[] hits = Physics.RaycastAll(ray);
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.gameObject != null)
            {
                GameObject obj = hits[i].collider.gameObject;

                FogOfWar fog = obj.GetComponent<FogOfWar>();

                if (fog != null)
                {
                    if (Economy.Instance().XpLevelTruncated < fog.m_UnlockXPLevel)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Estimates the surface normal from two extra samples 0.1 units along z and x. With height
    /// differences dz and dx, the cross product is (-0.1·dx, 0.01, -0.1·dz), so flat ground gives
    /// (0, 1, 0) after normalising, and the normal always points upward.
    /// </summary>
    public float GetTerrainHeight(float xPos, float zPos, out Vector3 normal)
    {
        float height = GetTerrainHeight(xPos, zPos);
        normal = Vector3.Cross(new Vector3(0.0f, GetTerrainHeight(xPos, zPos + 0.1f) - height, 0.1f), new Vector3(0.1f, GetTerrainHeight(xPos + 0.1f, zPos) - height, 0.0f)).normalized;
        return height;
    }

    /// <summary>
    /// Returns the highest TerrainTier hit under the point, cast down from height 40, so stacked
    /// tiers report the top one. Returns -1 when no tier is hit.
    /// </summary>
    public float GetTerrainHeight(float xPos, float zPos)
    {
        Ray ray = new Ray(new Vector3(xPos, 40.0f, zPos), new Vector3(0.0f, -1.0f, 0.0f));
        float maxHeight = -1.0f;

        RaycastHit[] hits = Physics.RaycastAll(ray);
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.gameObject != null)
            {
                GameObject obj = hits[i].collider.gameObject;

                if (obj.GetComponent<TerrainTier>() != null)
                {
                    float currentHeight = hits[i].point.y;
                    if (currentHeight > maxHeight)
                    {
                        maxHeight = currentHeight;
                    }
                }
            }
        }

        return maxHeight;
    }

	/// <summary>
	/// Uses only the nearest collider under the point. If that collider is not a TerrainTier, both
	/// outputs stay false even when a tier lies beneath it.
	/// </summary>
	public void SeaGenerationRayCast(float xPos, float zPos, out bool isShore, out bool blockSea)
	{
		Ray ray = new Ray(new Vector3(xPos, 40.0f, zPos), new Vector3(0.0f, -1.0f, 0.0f));

		isShore = false;
		blockSea = false;

		RaycastHit hit;
		if (Physics.Raycast (ray, out hit)) {
			if (hit.collider.gameObject != null)
			{
				GameObject obj = hit.collider.gameObject;

				TerrainTier tier = obj.GetComponent<TerrainTier>();
				if (tier != null) 
				{
					isShore = tier.m_IsShore;
					blockSea = tier.m_BlocksSea;
				}
			}
		}
	}

    /// <summary>
    /// Picks the highest TerrainTier hit under the point and reports its m_CanBuildOn flag. Because
    /// the running maximum starts at 0, only tiers hit above height 0 can be chosen; when none
    /// qualify, the point is not buildable.
    /// </summary>
    public bool CanTerrainLocationBeBuiltOn(float xPos, float zPos)
    {
        Ray ray = new Ray(new Vector3(xPos, 40.0f, zPos), new Vector3(0.0f, -1.0f, 0.0f));
        float maxHeight = 0.0f;

        RaycastHit[] hits = Physics.RaycastAll(ray);
        
        TerrainTier retResult = null;
        
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.gameObject != null)
            {
                GameObject obj = hits[i].collider.gameObject;

                if (obj.GetComponent<TerrainTier>() != null)
                {
                    float currentHeight = hits[i].point.y;
                    if (currentHeight > maxHeight)
                    {
                        retResult = obj.GetComponent<TerrainTier>();
                        maxHeight = currentHeight;
                    }
                }
            }
        }

        return retResult != null && retResult.m_CanBuildOn == true;
    }

    /// <summary>
    /// The tech tree is told only about buildings not already in eDead. The building is then
    /// removed from the list, given OnRemove, and destroyed by Unity at the end of the frame. The
    /// Contains check still lets a building that was never listed be torn down.
    /// </summary>
    public void RemoveBuilding( Building b )
    {
        if (b.GetBuildState() != Building.BuildState.eDead)
        {
            TechTree.Instance().OnRemoveBuilding( b.GetDatabaseID() );
        }

        if (m_AllBuildings.Contains(b) == true)
        {
            m_AllBuildings.Remove(b);
        }
        

        b.OnRemove();

        m_WorldStatePollDirty = true;
        GameObject.Destroy(b.gameObject);
    }

    /// <summary>
    /// Rebuilds one saved building. Disabled ids are dropped with a warning before the completeness
    /// check; otherwise the building is spawned at the saved x and z, and its own DeSerialize
    /// restores the rest. Returns null for missing, disabled or incomplete data, or when spawning
    /// fails.
    /// </summary>
    public Building LoadBuildingFromJSON(JToken data)
    {

        if (data == null)
        {
            Jet.Debug.LogError("Attempt to load null building data");
            return null;
        }

        JToken xPos = SaveGameFormat.GetProperty(data, "XPos");
        JToken zPos = SaveGameFormat.GetProperty(data, "ZPos");

        JToken databaseID = SaveGameFormat.GetProperty(data, "DatabaseID");

        if( databaseID != null && GameConfig.IsBuildingDisabled( databaseID.ToString() ) )
        {
            Jet.Debug.LogWarning("Stripping " + databaseID.ToString() + " Because its disabled in game config");
            return null;
        }

        if (xPos == null || zPos == null || databaseID == null)
        {
            Jet.Debug.LogError("Incomplete data to load building");
            return null;
        }

        // No saved height is read; y comes from the terrain, and SpawnBuilding snaps the position
        // and samples the height again.
        Vector3 pos = new Vector3((float)xPos, 0.0f, (float)zPos);
        pos.y = GetTerrainHeight(pos.x, pos.z);

        Building newBuilding = SpawnBuilding(databaseID.ToString(), pos );

        if (newBuilding != null)
        {
            newBuilding.DeSerialize(data);
        }

        return newBuilding;
    }

    /// <summary>
    /// Looks the id up in ObjectDatabase, then instantiates the prefab named by its BuildingType at
    /// the grid-snapped, terrain-height position. It binds the database entry, sets level 1 and
    /// registers the building. Returns null for an unknown id, an empty type name, a missing
    /// prefab, or a prefab without a Building component, which is destroyed. On load, DeSerialize
    /// runs only after this returns, on top of the level-1 state.
    /// </summary>
    public Building SpawnBuilding(string building, UnityEngine.Vector3 position)
    {
        JToken buildingData = ObjectDatabase.Instance().GetBuildingData(building);

        if (buildingData == null)
        {
            return null;
        }

        string spawnObjectName = buildingData["BuildingType"].ToString();
        Vector2 buildingSize = new Vector2((float)buildingData["SizeX"], (float)buildingData["SizeZ"]);

        // snap the position to the grid
        position = Building.SnapToGrid(position, buildingSize);

        // most buildings will have correct height for their grid position, but some don't (or dont want to) such as clink link. Hence, force the height here
        position.y = GetTerrainHeight(position.x, position.z);

        // create the object in the scene, then later hook up the database
        GameObject newObj = SpawnObject(spawnObjectName, position  );
               
        if (newObj != null)
        {
            Building bComponent = newObj.GetComponent<Building>();

            if (bComponent != null)
            {
                bComponent.SetDatabaseObject(buildingData, building);
                bComponent.SetLevel(1);

                // add to any global handlers
                m_AllBuildings.Add(bComponent);
                m_WorldStatePollDirty = true;

                return bComponent;
            }
            else
            {
                Jet.Debug.LogError(" Buildings must contain a building component ");

                // destroy incorrectly serialized object immediately
                GameObject.Destroy(newObj);
            }
        }

        return null;
    }

    //Check if we can build a new building at this position, return bool
    public CanPlaceBuildingResult CanPlaceBuilding( Building building )
    {
        // Checks a building where it currently stands and leaves it out of the overlap test.
        // Buildings that report CanBePlacedAnywhere skip the terrain checks but still go through
        // the overlap test.
        if (building == null)
        {
            return GameWorld.CanPlaceBuildingResult.eUnknown;
        }

        Vector3 position    = building.transform.position;
        Vector2 gridSize    = building.GetGridSize();
        bool ignoreAllRules = building.CanBePlacedAnywhere();
        
        return CanPlaceBuilding( position, gridSize, building, ignoreAllRules );
    }



    /// <summary>
    /// Loads the prefab through PlatformUtils and instantiates it as a child of this GameWorld, so
    /// all spawned world objects share one parent.
    /// </summary>
    private GameObject SpawnObject(string behaviourPrefab, Vector3 position)
    {
        if (behaviourPrefab == null || behaviourPrefab == string.Empty)
        {
            return null;
        }

        GameObject retPrefab = PlatformUtils.LoadResource(behaviourPrefab, typeof(GameObject)) as GameObject;
        if (retPrefab != null)
        {
            GameObject retObject = GameObject.Instantiate(retPrefab) as GameObject;

			retObject.transform.parent = gameObject.transform;

			retObject.transform.position = position;
            if (retObject != null)
            {
                return retObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Snaps the position, then tests the four corners of a rectangle half the grid size out from
    /// the centre. Each corner's height must be within 0.1 of the centre's, then each corner must
    /// be buildable terrain, then no other building may overlap. For example, a 2 by 2 grid at (10,
    /// 10) tests corners (11, 11), (11, 9), (9, 11) and (9, 9). The first failure decides the
    /// result.
    /// </summary>
    public CanPlaceBuildingResult CanPlaceBuilding( Vector3 position, Vector2 gridSize, Building ignore = null, bool ignoreTerrainChecks = false )
    {
        position = Building.SnapToGrid(position, gridSize);

        Vector2 colliderSize = gridSize * 0.5f;

        if (ignoreTerrainChecks == false)
        {
            float heightMain = GetTerrainHeight(position.x, position.z);
            float heightBR = GetTerrainHeight(position.x + colliderSize.x, position.z + colliderSize.y);
            float heightTL = GetTerrainHeight(position.x - colliderSize.x, position.z - colliderSize.y);
            float variance = 0.1f;

            if (Mathf.Abs(heightMain - heightBR) > variance)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            float heightTR = GetTerrainHeight(position.x + colliderSize.x, position.z - colliderSize.y);
            if (Mathf.Abs(heightMain - heightTR) > variance)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            float heightBL = GetTerrainHeight(position.x - colliderSize.x, position.z + colliderSize.y);
            if (Mathf.Abs(heightMain - heightBL) > variance)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            if (Mathf.Abs(heightMain - heightTL) > variance)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            if (!CanTerrainLocationBeBuiltOn(position.x + colliderSize.x, position.z + colliderSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }

            if (!CanTerrainLocationBeBuiltOn(position.x + colliderSize.x, position.z - colliderSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }

            if (!CanTerrainLocationBeBuiltOn(position.x - colliderSize.x, position.z + colliderSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }

            if (!CanTerrainLocationBeBuiltOn(position.x - colliderSize.x, position.z - colliderSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }
        }
        
		// The overlap pass stops at the first colliding building, marks that building's plot
		// marker and reports eOccupiedSpace. The cheat flag skips the pass entirely.
		if (!GameCheats.CAN_BUILD_ANYWHERE) {
			for (int i = 0, n = m_AllBuildings.Count; i < n; ++i) {
				// if we're ignoring, skip to the next object
				if (m_AllBuildings [i] == ignore) {
					continue;
				}

				// if we are trying to ignore...
				bool tryingToIgnore = (ignore != null && ignore.SupportsAutoSell ());
				if (m_AllBuildings [i].CheckForGridCollision (position, gridSize, tryingToIgnore) == true) {
					m_AllBuildings [i].SetPlotMarkerCollidedWithObject (true);
					return CanPlaceBuildingResult.eOccupiedSpace;
				}
			}
		}

        return CanPlaceBuildingResult.eCanPlace;
    }


    public Building GetSelectedBuilding()
    {
        return m_SelectedBuilding;
    }

	/// <summary>
	/// Taps are ignored while quests put the game into non-interactive mode.
	/// </summary>
	public void OnCameraTapBuilding( Building b )
	{
		if( b != null && QuestManager.Instance().IsNonInteractiveMode() == false )
		{
			SelectBuilding( b );
		}
	}

    /// <summary>
    /// Deselects the previous building before selecting the new one, then raises the SelectBuilding
    /// event. Null or unselectable buildings, or a tutorial block, leave the current selection
    /// unchanged.
    /// </summary>
    public void SelectBuilding( Building b, bool triggerMenu = true )
    {
		if( b != null && b.CanBeSelected() == true && QuestTypeTutorialControls.s_BlockBuildingSelection == false)
		{
			if( m_SelectedBuilding != null )
			{
				m_SelectedBuilding.SetSelected( false, true );
			}

			m_SelectedBuilding = b;
			m_SelectedBuilding.SetSelected( true, triggerMenu );

			EventManager.Instance ().TriggerEvent ("SelectBuilding", b);
		}
    }

    public void CancelCurrentSelection()
    {
        // The ClearSelection event fires even when nothing is selected.
        EventManager.Instance().TriggerEvent("ClearSelection");

        if (m_SelectedBuilding != null)
        {
            m_SelectedBuilding.SetSelected(false, true);
        }

        m_SelectedBuilding = null;
    }

    public PeopleManager GetPeopleManager()
    {
        return m_PeopleManager;
    }

    public ObstacleManager GetObstacleManager()
    {
        return m_ObstacleManager;
    }

    public AIManager GetAIManager()
    {
        return m_AIManager;
    }


    //========================================================
    // Private
    //========================================================

    // Quest Callbacks
    public void GenericPopupCallback(MenuLayerGenericPopup.PopupData data)
    {
        Jet.Debug.Log("GenericPopupCallback invoked");
    }
		
    /// <summary>
    /// Resources path or disk path, depending on m_LoadFromResources; it is read in eLoadData.
    /// </summary>
    string m_ToLoadPath = System.String.Empty;
    LoadState m_LoadState = LoadState.eNone;
    bool m_LoadFromResources = false;

    /// <summary>
    /// Parsed save that each load step reads its section from.
    /// </summary>
    JObject m_LoadingJSON = null;

    float m_MaxSaveFreq = 10; // limit save writes to disk max every N secs
    bool m_AutoSave = true;
    bool m_SaveRequested = false;
    float m_SaveLimitTimer = 0.0f;

    /// <summary>
    /// Target of the next commit, set by SaveWorld.
    /// </summary>
    string m_SaveFilePath = System.String.Empty;
    GameWorldGrid m_DebugGrid = null;

    // polled buildings
    bool m_WorldStatePollDirty = true;
	/// <summary>
	/// Master list of spawned buildings, including unplaced ones. PollWorldState derives the three
	/// lists below from it.
	/// </summary>
	List<Building> m_AllBuildings = new List<Building>();
    List<Building> m_InProgressBuildings = new List<Building>();
    List<Building> m_HarvestableBuildings = new List<Building>();
    List<Building> m_DamageableBuildings = new List<Building>();

    /// <summary>
    /// Managers owned by this world and created with it; the others used here are reached through
    /// their Instance methods.
    /// </summary>
    PeopleManager m_PeopleManager = new PeopleManager();
    ObstacleManager m_ObstacleManager = new ObstacleManager();
    AIManager m_AIManager = new AIManager();
    ScavengeManager m_ScavengeManager = new ScavengeManager();

    /// <summary>
    /// Index of the next building in the Buildings array to stream in.
    /// </summary>
    int m_NumJsonBuildingsLoaded = 0;
    /// <summary>
    /// Frames left before a pending save is written; SaveWorld sets it to 2.
    /// </summary>
    int m_CommitSaveDelayFrames = 0;

    /// <summary>
    /// Pending save awaiting its disk write, or null when nothing is waiting.
    /// </summary>
    JObject m_JSaveData = null;

    bool m_VersionCheckDone = false;
    bool m_VersionPopupShown = false;
    
    int m_SoakTestStage = 0;
    /// <summary>
    /// The first soak-test action comes after five seconds of timer once loading is done; later
    /// ones come one second apart.
    /// </summary>
    float m_SoakTestTimer = 5.0f;
    /// <summary>
    /// Index of the next backup to try, newest first; it grows with every successful
    /// AttemptBackupRestore call.
    /// </summary>
    int m_RestoreBackupAttempts = 0;
    /// <summary>
    /// Game time of the last backup written, or -1 until the first one.
    /// </summary>
    int m_LastBackupTime = -1;
}
