/*
 * Loads campfire levels from the "Settings.CampFire" CSV, each pairing a minimum well-being
 * threshold with flame, particle, UI image and character mood settings. GetLevelData chooses the
 * level for a well-being value by scanning the levels in file order.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class CampFireDatabase : CSVDatabase
{
	public class CampFireLevel
	{
		public int m_Index = 0;
		public float m_MinWellBeing = 0.0f;
		public string m_ID = string.Empty;
		public string m_ParticlePrefab = string.Empty;
		public float m_FlamesHeight = 0.0f;
		public float m_FlamesVariance = 0.0f;
		public float m_FlamesSideBySide = 0.0f;
		public string m_UIImage = string.Empty;
		public int m_CharacterMood = 0;
	}
	
	private static CampFireDatabase s_Instance;
	
	private List<CampFireLevel> m_Levels = new List<CampFireLevel>();
	
	private CampFireDatabase() {}
	
	public static CampFireDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new CampFireDatabase();
		}
		
		return s_Instance;
	}
	
	public void LoadDatabase()
	{		
		string data = CloudDatabaseManager.Instance().GetDatabase("Settings.CampFire");
		LoadFromData(data,true,false);
		UnloadCSVData();
	}
	
	
	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		CampFireLevel workRow = new CampFireLevel();
		
		string id = entry.GetString("ID");
		float wellBeing = entry.GetNumber("WellBeing", 0.0f);
		string particlePrefab = entry.GetString("ParticlesPrefab");
		float flamesHeight = entry.GetNumber("FlamesHeight", 0.0f);
		float flamesVariance = entry.GetNumber("FlamesVariance", 0.0f);
		float flamesSideBySide = entry.GetNumber("FlamesSideBySide", 0.0f);
		string uiImage = entry.GetString("UIImage");
		int characterMood = entry.GetInteger("CharacterMood", 0);

		// The ID column is read twice: as text for m_ID and as an integer for m_Index.
		workRow.m_Index = entry.GetInteger("ID", 0);
		workRow.m_ID = id;
		workRow.m_MinWellBeing = wellBeing;
		workRow.m_ParticlePrefab = particlePrefab;
		workRow.m_FlamesHeight = flamesHeight;
		workRow.m_FlamesVariance = flamesVariance;
		workRow.m_FlamesSideBySide = flamesSideBySide;
		workRow.m_UIImage = uiImage;
		workRow.m_CharacterMood = characterMood;
		
		// Rows whose ID text is empty are not kept.
		if(workRow.m_ID.Length>0)
		{
			m_Levels.Add(workRow);
		}
	}
	
	public CampFireLevel GetLevelData(float wellbeing)
	{
		if(m_Levels.Count<=0)
		{
			return null;
		}

		// Falls back to the first level when no threshold is at or below the value.
		CampFireLevel returnLevel = m_Levels[0];
		// Keeps the last qualifying level in list order, which is the highest threshold only if
		// the CSV lists levels ascending: thresholds 0, 30, 60 with well-being 45 give the 30
		// level.
		for(int i=0;i<m_Levels.Count;i++)
		{
			if(m_Levels[i].m_MinWellBeing <= wellbeing)
			{
				returnLevel = m_Levels[i];
			}
		}

		return returnLevel;
	}
}
