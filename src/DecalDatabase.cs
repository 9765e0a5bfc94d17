/*
 * Builds one lazily created list of decal placement settings from the cloud table
 * "Settings.Decals". LoadDatabase fetches the table text and passes it to the CSVDatabase base,
 * which hands rows to ParseRow. ParseRow turns each row into a DecalData and keeps it only if at
 * least one season count is above zero. GetDecalData returns that stored list itself, not a copy.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class DecalDatabase : CSVDatabase
{
    /// <summary>
    /// The field defaults apply only to instances made elsewhere. ParseRow overwrites every field,
    /// so a row with no Width or Height gets a size of 0 by 0 rather than 1 by 1, and a row with no
    /// SlopeThresh gets 0 rather than 0.001.
    /// </summary>
    public class DecalData
    {
        public string m_Image = String.Empty;
		public int m_SpringCount = 0;
		public int m_SummerCount = 0;
		public int m_AutumnCount = 0;
		public int m_WinterCount = 0;
		public Vector2 m_Size = new Vector2(1f, 1f);
		public bool m_Vertival = false;
		public string m_LocationID = string.Empty;
		public float m_SlopeThresh = 0.001f;
		public bool m_AllignWithTerrain = false;
    }

	private static DecalDatabase s_Instance;

	private List<DecalData> m_DecalData = new List<DecalData>();

	private DecalDatabase()
	{
	}

	public static DecalDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new DecalDatabase();
		}
		return s_Instance;
	}

	public void LoadDatabase()
	{
		string json = CloudDatabaseManager.Instance().GetDatabase("Settings.Decals");
		LoadFromData(json, true, false);
		UnloadCSVData();
	}

	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
        DecalData data = new DecalData();
		string img = entry.GetString("Image");
		int spring = entry.GetInteger("Spring", 0);
		int summer = entry.GetInteger("Summer", 0);
		int fall = entry.GetInteger("Autumn", 0);
		int winter = entry.GetInteger("Winter", 0);
		float width = entry.GetNumber("Width", 0f);
		float height = entry.GetNumber("Height", 0f);
		bool vertical = entry.GetBool("Vertical");
		string location = entry.GetString("Location");
		float slopeThresh = entry.GetNumber("SlopeThresh", 0f);
		bool allignWithTerrain = entry.GetBool("AllignWithTerrain");
		data.m_Image = img;
		data.m_SpringCount = spring;
		data.m_SummerCount = summer;
		data.m_AutumnCount = fall;
		data.m_WinterCount = winter;
		data.m_Size = new Vector2(width, height);
		data.m_Vertival = vertical;
		data.m_LocationID = location;
		data.m_SlopeThresh = slopeThresh;
		data.m_AllignWithTerrain = allignWithTerrain;
		// A row whose four season counts are all zero or negative is dropped. For example, counts
		// 0,0,0,0 are skipped, while 0,2,0,0 are kept.
		if (data.m_SpringCount > 0 || data.m_SummerCount > 0 || data.m_AutumnCount > 0 || data.m_WinterCount > 0)
		{
			m_DecalData.Add(data);
		}
	}

	public List<DecalData> GetDecalData()
	{
		return m_DecalData;
	}
}
