/*
 * Keeps candidate obstacle spawn points, one per grid cell under each obstacle passed to
 * AddObstacleSpawnPoint, and refills obstacles when too few remain. Once per cooldown period,
 * Update compares the obstacle count with a minimum setting. If the count is low, Update starts a
 * search that tests locations from a random start, one per call, until an obstacle is placed or
 * every location has failed. The spawn points and the next spawn time are saved and loaded as
 * JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json.Linq;

public class ObstacleManager
{
    const int MAX_ATTEMTPS_PER_FRAME = 1;
    int m_SpawnIndex = 0;
    int m_SpawnAttempts = 0;
    bool m_AttemptingToSpawn = false;

    int m_TimeOfNextSpawn = 0;

    JArray m_JSONObstacleSpawnLocations = null;

    /// <summary>
    /// Holds the candidate positions. m_JSONObstacleSpawnLocations caches their JSON form and is
    /// set to null whenever this list changes, so Serialize rebuilds it.
    /// </summary>
    List<Vector3> m_ObstacleSpawnLocations = new List<Vector3>();

    string[] m_Obstacles = { "DeadTree", "GrassTuft", "ATree_1x1", "BTree_1x1", "CTree_1x1" };
    
	public ObstacleManager()
	{
	}

    /// <summary>
    /// Builds the JSON array only when the cache is null; otherwise it reuses the array last built
    /// or loaded. Keys are written in full rather than through SaveGameFormat.
    /// </summary>
    public virtual void Serialize(ref JObject saveData)
    {
        if (m_JSONObstacleSpawnLocations == null)
        {
            m_JSONObstacleSpawnLocations = new JArray();
            for (int i = 0; i < m_ObstacleSpawnLocations.Count; i++)
            {
                JObject newLoc = new JObject();

                Vector3 spawnPoint = m_ObstacleSpawnLocations[i];

                newLoc["x"] = spawnPoint.x;
                newLoc["y"] = spawnPoint.y;
                newLoc["z"] = spawnPoint.z;

                m_JSONObstacleSpawnLocations.Add(newLoc);
            }
        }

        saveData["Spawns"] = m_JSONObstacleSpawnLocations;
        saveData["NextSpawn"] = m_TimeOfNextSpawn;
    }

    /// <summary>
    /// Adds the saved points to the current list instead of replacing it, and keeps the loaded
    /// array as the cache. If "Spawns" is missing, the cache is left null so the next Serialize
    /// rebuilds it. If "NextSpawn" is missing, the current timer stays.
    /// </summary>
    public virtual void DeSerialize(JToken saveData)
    {
        {
            JArray locs = saveData["Spawns"] as JArray;
            if (locs != null)
            {
                for (int i = 0; i < locs.Count; i++)
                {
                    JObject loc = locs[i] as JObject;
                    float x = (float)loc["x"];
                    float y = (float)loc["y"];
                    float z = (float)loc["z"];

                    Vector3 spawnPoint = new Vector3(x, y, z);
                    m_ObstacleSpawnLocations.Add(spawnPoint);
                }
            }
            m_JSONObstacleSpawnLocations = locs;

            JToken next = saveData["NextSpawn"];
            if (next != null)
            {
                m_TimeOfNextSpawn = (int)next;
            }
        }
        
    }

    public void Update()
    {        
        if( m_AttemptingToSpawn )
        {
            Vector2 size = new Vector2(1, 1);

            // Walks the locations in a circle from the random start. A failed check moves to the
            // next index and uses up one attempt. A successful spawn ends the pending spawn, so
            // each trigger adds at most one obstacle.
            for (int i = 0; i < MAX_ATTEMTPS_PER_FRAME; i++ )
            {
                Vector3 pos = m_ObstacleSpawnLocations[m_SpawnIndex];
                if (GameWorld.GetInstance().CanPlaceBuilding(pos, size) == GameWorld.CanPlaceBuildingResult.eCanPlace)
                {
                    // place Obstacle here
                    string obstacle = m_Obstacles[Random.Range(0, m_Obstacles.Length)];
                    Building build = GameWorld.GetInstance().SpawnBuilding(obstacle, pos);

                    if (build != null)
                    {
                        build.ConfirmPlacement();
                        m_AttemptingToSpawn = false;
                        break;
                    }
                }
                else
                {
                    m_SpawnIndex++;
                    if (m_SpawnIndex >= m_ObstacleSpawnLocations.Count)
                    {
                        m_SpawnIndex = 0;
                    }

                    m_SpawnAttempts--;
                }
            }

            // m_SpawnAttempts starts at the location count, so the search stops once each location
            // has failed one time.
            if (m_SpawnAttempts <= 0)
            {
                m_AttemptingToSpawn = false;
            }
        }
        else
        {
            int currentGameTime = PlayerProfile.Instance().GetGameTime();
            // The timer moves forward by the cooldown setting whether or not a spawn is needed, so
            // the obstacle count is checked once per cooldown period.
            if (m_TimeOfNextSpawn <= currentGameTime)
            {
                int intervalInSeconds = SettingsDatabase.Instance().GetIntSetting("ObstaclesSpawnCooldownSecs");
                m_TimeOfNextSpawn = currentGameTime + intervalInSeconds;

                // check if we need to add new Obstacles
                int minObstacles = SettingsDatabase.Instance().GetIntSetting("ObstaclesMinCount");
                if (Obstacle.ObstacleCount < minObstacles)
                {
                    if (m_ObstacleSpawnLocations.Count > 0)
                    {
                        m_AttemptingToSpawn = true;
                        m_SpawnAttempts = m_ObstacleSpawnLocations.Count;
                        m_SpawnIndex = Random.Range(0, m_ObstacleSpawnLocations.Count);
                    }
                }
            }
        }
    }

    public void AddObstacleSpawnPoint( Obstacle obstacle )
    {
        // add it to the list of spawn points
        Vector3 pos = obstacle.transform.position;
        Vector2 size = obstacle.GetGridSize();

        // Places one point per cell over the obstacle's footprint, centred on its position. For
        // example, size (3,2) at (10, y, 20) gives x 9, 10, 11 and z 19.5, 20.5, which is six
        // points; a 1x1 obstacle adds only its own position.
        float minX = pos.x - (size.x - 1)*0.5f;
        float maxX = pos.x + (size.x - 1) * 0.5f;
        float minZ = pos.z - (size.y - 1) * 0.5f;
        float maxZ = pos.z + (size.y - 1) * 0.5f;
        float posY = pos.y;

        for( float x = minX; x <= maxX; x++ )
        {
            for( float  z = minZ; z <= maxZ; z++ )
            {
                Vector3 loc = new Vector3(x, posY, z);
                m_ObstacleSpawnLocations.Add(loc);
            }
        }

        m_JSONObstacleSpawnLocations = null; // need to update
    }

    /// <summary>
    /// Clears the points and any pending spawn but leaves m_TimeOfNextSpawn unchanged.
    /// </summary>
    public void Reset()
    {
        m_ObstacleSpawnLocations.Clear();
        m_JSONObstacleSpawnLocations = null;
        m_AttemptingToSpawn = false;
    }
}
