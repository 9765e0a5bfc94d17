/*
 * Maps resource ids to icon names from "Economy.ResourceIcons". Rows with an empty resource id or
 * icon name are skipped, and a later row for the same resource replaces an earlier one. GetMapping
 * returns null for a resource with no icon, so callers must handle null.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ResourceIconsDatabase : CSVDatabase
{
    private static ResourceIconsDatabase s_Instance;

    private Dictionary<string,string> m_Mappings = new Dictionary<string, string>();

    private ResourceIconsDatabase()
    {
    }

    public static ResourceIconsDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new ResourceIconsDatabase();
        }
        return s_Instance;
    }

    public void LoadDatabase()
    {
		string json = CloudDatabaseManager.Instance().GetDatabase("Economy.ResourceIcons");
		LoadFromData(json, true, false);
		UnloadCSVData();
    }

	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		string resourceID = entry.GetString("ResourceID");
		string iconID = entry.GetString("IconName");
		if (resourceID.Length > 0 && iconID.Length > 0)
		{
			m_Mappings[resourceID] = iconID;
		}
	}

	public string GetMapping(string resourceID)
	{
		if (m_Mappings.ContainsKey(resourceID))
		{
			return m_Mappings[resourceID];
		}
		return null;
	}
}
