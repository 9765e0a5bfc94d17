/*
 * Keeps the list of live AI characters and spawns into it. Each update gives every person from the
 * people manager who has no character a new one at a fixed spot on the terrain. It also tops idle
 * animals up to five, one per update. SpawnAnimal and SpawnCharacter both load the BehaviourPrefab
 * named by a character database entry, instantiate it and add its component to the shared list,
 * which the despawn methods empty again. A timer advanced by Update limits SpawnBird to one bird
 * per 30 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIManager 
{
    /// <summary>
    /// Every character spawned here; GetAllCharacters returns this same list, not a copy, so
    /// callers see and can change it.
    /// </summary>
    private List<AICharacter> m_Characters = new List<AICharacter>();
    /// <summary>
    /// Counts spawn attempts, not successes: it rises even when SpawnAnimal returns null, and
    /// DespawnAllCharacters sets it back to zero.
    /// </summary>
    private int m_IdleAnimalsSpawned = 0;
    private float m_TimeSinceBirdSpawn = 0.0f;
    private GameObject m_BirdPrefab = null;

    public AIManager()
    {}

//-----------------------------------------
    #region Monobehaviour Functions
    public void LateUpdate()
    {

    }

    /// <summary>
    /// AIManager is not a MonoBehaviour, so Unity never calls this itself; its owner must call it
    /// each frame for spawning and the bird timer to advance.
    /// </summary>
    public void Update()
    {
        // Check for any locals that needs to be spawned for our people list...
        List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
        for(int i = 0; i < people.Count; i++)
        {
            PeopleManager.Person p = people[i];

            // If SpawnCharacter returns null (no database entry, prefab or component), the
            // position is not set, and the same person is retried next frame.
            if (p.m_AICharacter == null)
            {
                p.m_AICharacter = SpawnCharacter(p);

                // Teleport them to the main post!
                Vector3 pos = new Vector3(18.0f, 3.7f, 6.2f);
                // Snap the fixed spawn point's height to the terrain at its x and z so the
                // character stands on the ground.
                pos.y = GameWorld.GetInstance().GetTerrainHeight(pos.x, pos.z);
                if (p.m_AICharacter != null)
                {
                    p.m_AICharacter.transform.position = pos;
                }
            }
        }

        // One attempt per frame: starting from zero, the first five frames each request the next
        // idle animal ID, then this stops until a despawn-all.
        if (m_IdleAnimalsSpawned < 5)
        {
            string ia = Jet.Singleton<CharacterDatabase>.Instance().GetNextIdleAnimalID();
            SpawnAnimal(ia);
            m_IdleAnimalsSpawned++;
        }

        m_TimeSinceBirdSpawn += Time.deltaTime;
    }
    #endregion

    #region Character Creation
    public AICharacter SpawnAnimal(string id, Building ownedByBuilding = null)
    {
        Newtonsoft.Json.Linq.JToken o = Jet.Singleton<CharacterDatabase>.Instance().GetCharacterObject(id);
        if (o == null)
        {
            return null;
        }

        string prefab = o["BehaviourPrefab"].ToString();
        GameObject p = Resources.Load(prefab) as GameObject;
        if (p != null)
        {
            GameObject g = GameObject.Instantiate(p) as GameObject;
            if (g != null)
            {
                // Looks up AIAnimal, so a prefab whose character component is not an AIAnimal
                // yields null here.
                AICharacter animal = g.GetComponent<AIAnimal>();
                if (animal != null)
                {
                    animal.SetDefaults(id, ownedByBuilding);

                    Vector3 pos = new Vector3(18.0f, 3.7f, 6.2f);
                    pos.y = GameWorld.GetInstance().GetTerrainHeight(pos.x, pos.z);
                    animal.transform.position = pos;

                    m_Characters.Add(animal);

                    return animal;
                }
            }
        }
        return null;
    }

    public AICharacter SpawnCharacter(PeopleManager.Person person)
    {
        Newtonsoft.Json.Linq.JToken o = Jet.Singleton<CharacterDatabase>.Instance().GetCharacterObject(person.GetCharacterType());
        if (o == null)
        {
            return null;
        }

        // Spawn appropriate AI prefab!
        string prefab = o["BehaviourPrefab"].ToString();
        GameObject p = Resources.Load(prefab) as GameObject;
        if (p != null)
        {
            GameObject g = GameObject.Instantiate(p) as GameObject;
            if (g != null)
            {
                AICharacter ch = g.GetComponent<AICharacter>();
                if (ch != null)
                {
                    m_Characters.Add(ch);
                    ch.SetPerson(person);

                    // Does this person have an assigned ID to it's asset?
                    if (string.IsNullOrEmpty(person.CharacterAssetID))
                    {
                        // The asset ID is handed out only once and stays on the person, so later
                        // respawns of the same person reuse it.
                        person.CharacterAssetID = Jet.Singleton<CharacterDatabase>.Instance().GetNextCharacterID();
                    }

                    // A negative AutoNameId marks a person with no name assigned yet.
                    if (person.AutoNameId < 0)
                    {
                        person.AutoNameId = GameWorld.GetInstance().GetPeopleManager().GetNextNameID();
                    }

                    ch.SetDefaults(person.CharacterAssetID, null);
                    return ch;
                }
            }
        }
        return null;
    }

    public void SpawnBird(Vector3 pos)
    {
        // Calls within 30 seconds of the last bird are ignored; past that the timer resets even if
        // the prefab then fails to load.
        if (m_TimeSinceBirdSpawn < 30.0f)
        {
            return;
        }

        m_TimeSinceBirdSpawn = 0.0f;
        if (m_BirdPrefab == null)
        {
            m_BirdPrefab = Resources.Load("Prefabs/Effects/BillboardBird") as GameObject;
        }
        if (m_BirdPrefab != null)
        {
            GameObject bird = GameObject.Instantiate(m_BirdPrefab) as GameObject;
            bird.transform.position = pos;
        }
    }

    public void DespawnCharacter(AICharacter ch)
    {
        if (ch == null)
        {
            return;
        }

        if (m_Characters.Contains(ch))
        {
            m_Characters.Remove(ch);
        }

        Object.Destroy(ch.gameObject);
    }

    public void DespawnAllCharacters()
    {
        // Each pass hands the first entry to DespawnCharacter, which removes a non-null entry from
        // the list before destroying it.
        while (m_Characters.Count > 0)
        {
            DespawnCharacter(m_Characters[0]);
        }
        // Resetting the counter lets Update spawn a fresh set of five idle animals.
        m_IdleAnimalsSpawned = 0;
    }
    #endregion

    #region Character Access
    public List<AICharacter> GetAllCharacters() { return m_Characters; }
    #endregion
}
