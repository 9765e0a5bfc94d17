/*
 * Loads the character JSON through CloudDatabaseManager and builds two round-robin lists, one of
 * character IDs to hand out and one of idle animal IDs to spawn. Each list has its own cursor, and
 * the cursor wraps at the end of the list. When the JSON has no order array, a single default ID
 * is used, so after LoadDatabase neither list is empty. A character's data is looked up directly
 * under "Characters" in the JSON root.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class CharacterDatabase : Jet.Singleton<CharacterDatabase>
{
    private int m_CharacterAssignmentIndex = 0;
    private int m_IdleAnimalAssignmentIndex = 0;
    private List<string> m_CharacterAssignments = new List<string>();
    private List<string> m_IdleAnimalAssignments = new List<string>();
    private JsonDatabase m_JsonDatabase = new JsonDatabase();

    private CharacterDatabase()
    {

    }

    public void LoadDatabase()
    {
        // The lists are appended to and never cleared, so loading twice duplicates every entry.
        string data = CloudDatabaseManager.Instance().GetDatabase("CharacterDatabase");
        m_JsonDatabase.LoadFromData(data);

        JToken assignments = GetRoot()["CharacterAssignmentOrder"];
        if(assignments != null)
        {
            JArray array = (JArray)assignments;
            for( int i = 0; i < array.Count; ++i )
            {
                m_CharacterAssignments.Add(array[i].ToString());
            }
        }
        else
        {
            m_CharacterAssignments.Add("MaleA");
        }

        JToken idleasignments = GetRoot()["IdleAnimalSpawnOrder"];
        if(idleasignments != null)
        {
            JArray array = (JArray)idleasignments;
            for( int i = 0; i < array.Count; ++i )
            {
                m_IdleAnimalAssignments.Add(array[i].ToString());
            }
        }
        else
        {
            m_IdleAnimalAssignments.Add("Goat");
        }
    }

    public string GetNextCharacterID()
    {
        // The cursor can be set from outside, so an out-of-range value restarts at 0. With
        // ["A","B"] and a cursor of 1, the call returns "B" and leaves the cursor at 2; the next
        // call wraps and returns "A".
        if(m_CharacterAssignmentIndex < 0)
        {
            m_CharacterAssignmentIndex = 0;
        }

        if(m_CharacterAssignmentIndex >= m_CharacterAssignments.Count)
        {
            m_CharacterAssignmentIndex = 0;
        }

        string currentAssignment = m_CharacterAssignments[m_CharacterAssignmentIndex];
        m_CharacterAssignmentIndex ++;
        
        return currentAssignment;
    }

    public int GetNumCharacterIDS()
    {
        return m_CharacterAssignments.Count;
    }

    /// <summary>
    /// There is no bounds check, so index must be in [0, GetNumCharacterIDS()).
    /// </summary>
    public string GetCharacterID(int index)
    {
        return m_CharacterAssignments[index];
    }

    /// <summary>
    /// Gives the next cursor position, which may equal the list count until the next call wraps it.
    /// Any value set here is clamped on use.
    /// </summary>
    public int CharacterAssignmentIndex
    {
        get
        {
            return m_CharacterAssignmentIndex;
        }
        set
        {
            m_CharacterAssignmentIndex = value;
        }
    }

    /// <summary>
    /// Same wrap-around scheme as GetNextCharacterID, using the idle animal list and its own
    /// cursor.
    /// </summary>
    public string GetNextIdleAnimalID()
    {
        if (m_IdleAnimalAssignmentIndex < 0)
        {
            m_IdleAnimalAssignmentIndex = 0;
        }

        if (m_IdleAnimalAssignmentIndex >= m_IdleAnimalAssignments.Count)
        {
            m_IdleAnimalAssignmentIndex = 0;
        }

        string currentAssignment = m_IdleAnimalAssignments[m_IdleAnimalAssignmentIndex];
        m_IdleAnimalAssignmentIndex++;

        return currentAssignment;
    }

    public JToken GetRoot()
    {
        return m_JsonDatabase.GetRoot();
    }

    /// <summary>
    /// For an unknown id, the JObject indexer returns null.
    /// </summary>
    public JToken GetCharacterObject(string id)
    {
        return GetRoot()["Characters"][id];
    }
}
