/*
 * Maps resource ids to an XP percentage from "Economy.ResourceXP", and a later row for the same id
 * overwrites an earlier one. GetMapping first falls back to the row whose id is "Default", then to
 * 0.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ResourceXPDatabase : CSVDatabase
{
    private static ResourceXPDatabase s_Instance;

    private Dictionary<string,float> m_Mappings = new Dictionary<string, float>();

    private ResourceXPDatabase()
    {
    }

    public static ResourceXPDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new ResourceXPDatabase();
        }
        return s_Instance;
    }

    public void LoadDatabase()
    {
		string json = CloudDatabaseManager.Instance().GetDatabase("Economy.ResourceXP");
		LoadFromData(json, true, false);
		UnloadCSVData();
    }

	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		string resourceID = entry.GetString("ResourceID");
		float xpPercent = entry.GetNumber("XPPercent", 0f);
		if (resourceID.Length > 0)
		{
			m_Mappings[resourceID] = xpPercent;
		}
	}

	/// <summary>
	/// For example, with rows Wood=2 and Default=1, "Wood" gives 2 and "Stone" gives 1. Without a
	/// Default row, "Stone" gives 0.
	/// </summary>
	public float GetMapping(string resourceID)
	{
		if (m_Mappings.ContainsKey(resourceID))
		{
			return m_Mappings[resourceID];
		}
		
		if (m_Mappings.ContainsKey("Default"))
		{
			return m_Mappings["Default"];
		}
		
		return 0f;
	}
}
