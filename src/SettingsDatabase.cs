/*
 * Holds game configuration read from cloud CSV tables: keyed settings in both string and float
 * form, a starting resource bundle, a list of tool item IDs, seasonal popups with date windows,
 * and coin costs for adding people. LoadDatabase must run before the getters return any data. It
 * clears the keyed settings and then fills each store in a fixed order. Each parser walks rows
 * with GetFirst/GetNext until null and skips rows whose key is null, empty or contains "//". A
 * settings value can be replaced by a cloud override and then by an AB test override.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Collections.ObjectModel;

public class SettingsDatabase
{
	/// <summary>
	/// Created on the first call to Instance and reused afterwards.
	/// </summary>
	private static SettingsDatabase s_Instance;
	
	/// <summary>
	/// Settings by key. Later rows and later tables replace earlier entries that have the same key.
	/// </summary>
	private Dictionary<string, Setting> m_Settings = new Dictionary<string, Setting>();
	private List<SeasonalPopup> m_SeasonalPopups = new List<SeasonalPopup>();
	
	private ResourceBundle m_StartingBundle = new ResourceBundle();
	private List<string> m_ToolsList = new List<string>();
	/// <summary>
	/// Coin cost keyed by the number of people already owned. GetNewPersonCost falls back to lower
	/// keys where there are gaps.
	/// </summary>
	private Dictionary<int, int> m_PeopleCosts = new Dictionary<int, int>();
		
	public SettingsDatabase() {}
	
	public static SettingsDatabase Instance()
	{ 
		if(s_Instance == null)
		{ 
			s_Instance = new SettingsDatabase();			
		}
		return s_Instance;
	}
	
	
	public void LoadDatabase()
	{
		// Only the keyed settings are cleared here. Tools, popups and the starting bundle are
		// reset inside their own parsers, and people costs are overwritten key by key.
		m_Settings.Clear();
		
		ParseSettings("Settings.GameplaySettings");
		// WellBeing is parsed after GameplaySettings, so a key present in both tables takes the
		// WellBeing row's value.
		ParseSettings("Settings.WellBeing");
		ParseStartingItems("Settings.StartingItems");
		ParseToolsList("Settings.StoreTools");
		ParseSeasonalMessages("Settings.SeasonalMessages");
		ParsePeopleCosts("Settings.PeopleCosts");
	}
	
	private void ParsePeopleCosts(string path)
	{
		CSVDatabase db = new CSVDatabase();
		string data = Jet.Singleton<CloudDatabaseManager>.Instance ().GetDatabase(path);
		
		db.LoadFromData(data);	
		
		CSVDatabase.CSVRow entry = db.GetFirst();
		while(entry != null)
		{
			int existing = entry.GetInteger("ExistingPeople", 0);
			int cost = entry.GetInteger("CostCoins", 0);
			
			// A repeated ExistingPeople value keeps the cost from the last row. A missing column
			// reads as 0.
			m_PeopleCosts[existing] = cost;
			
			entry = db.GetNext();
		}		
	}
	
	
	private void ParseSeasonalMessages(string path)
	{
		CSVDatabase db = new CSVDatabase();
		string data = Jet.Singleton<CloudDatabaseManager>.Instance ().GetDatabase(path);
		
		db.LoadFromData(data);	
		
		CSVDatabase.CSVRow entry = db.GetFirst();
		m_SeasonalPopups.Clear();
				
		while(entry != null)
		{		
			string ID = entry.GetString("PopupID");
			string title = entry.GetString("Title");
			string body = entry.GetString("Body");
			
			string endDate = entry.GetString("EndDate");
			string startDate = entry.GetString("StartDate");
			
			// Rows without an ID, or whose ID contains "//", are treated as comment rows and
			// skipped.
			if((ID == null) || (ID.Length == 0) || ID.Contains("//"))
			{
				entry = db.GetNext();
				continue;
			}
						
			SeasonalPopup popup = new SeasonalPopup();
			popup.m_ID = ID;
			popup.m_Body = body;
			popup.m_Title = title;
			
			// The dates are day/month with no year, so parsing fills in the current year. Both
			// dates must parse for ok to stay true.
			bool ok = DateTime.TryParseExact(startDate, "dd/MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out popup.m_StartDate);
			ok &= DateTime.TryParseExact(endDate, "dd/MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out popup.m_EndDate);	
			// Handles windows that cross New Year. For example, 20/12 to 05/01 parses with the end
			// before the start, so a year is added to the end.
			if(popup.m_EndDate < popup.m_StartDate) 
			{ 
				popup.m_EndDate = popup.m_EndDate.AddYears(1);
			}
		
			// A popup is kept only when both dates parsed. A failed parse leaves a default
			// DateTime in the field.
			if(ok)
			{ 
				m_SeasonalPopups.Add(popup);
			}
			
			entry = db.GetNext();
		}	
	}
	
	public List<SeasonalPopup> GetSeasonalPopups()
	{ 
		// Returns the stored list itself. Callers check each entry with IsWithinDateRange.
		return m_SeasonalPopups;
	}
	
	
	
	private void ParseToolsList(string path)
	{
		CSVDatabase db = new CSVDatabase();
		string data = Jet.Singleton<CloudDatabaseManager>.Instance ().GetDatabase(path);
		
		db.LoadFromData(data);	
		
		CSVDatabase.CSVRow entry = db.GetFirst();
		m_ToolsList.Clear();
		
		while(entry != null)
		{		
			string type = entry.GetString("ResourceID");
			
			if((type == null) || (type.Length == 0) || type.Contains("//"))
			{
				entry = db.GetNext();
				continue;
			}
			
			m_ToolsList.Add(type);
			
			entry = db.GetNext();
		}
		
	}
	
	private void ParseStartingItems(string path)
	{
		CSVDatabase db = new CSVDatabase();
		string data = Jet.Singleton<CloudDatabaseManager>.Instance ().GetDatabase(path);
		
		db.LoadFromData(data);	
		
		CSVDatabase.CSVRow entry = db.GetFirst();
		// A fresh bundle on each load, so resources from an earlier load are not carried over.
		m_StartingBundle = new ResourceBundle();
		
		while(entry != null)
		{		
			string type = entry.GetString("ResourceID");
			
			if((type == null) || (type.Length == 0) || type.Contains("//"))
			{
				entry = db.GetNext();
				continue;
			}
			
			int qty = entry.GetInteger("Qty", 0);
						
			// "coins" and "premium", matched case-insensitively, go to dedicated fields. Every
			// other ID is a resource quantity, and a repeated ID keeps the last row's value.
			if(type.ToLowerInvariant() == "coins")
			{ 
				m_StartingBundle.m_Coins = qty;
			}
			else if(type.ToLowerInvariant() == "premium")
			{ 
				m_StartingBundle.m_Premium = qty;
			}
			else
			{ 
				m_StartingBundle.m_Resources[type] = qty;
			}
			
			entry = db.GetNext();
		}
		
	}
	
	
	/// <summary>
	/// Grabs the Settings defined in the given cloud database 
	/// and adds them to the m_Settings Dictionary
	/// </summary>
	private void ParseSettings(string path)
	{		
		CSVDatabase db = new CSVDatabase();
		string data = Jet.Singleton<CloudDatabaseManager>.Instance ().GetDatabase(path);
		
		db.LoadFromData(data);	
		SettingsDatabase.Setting setting = null;
		
		CSVDatabase.CSVRow entry = db.GetFirst();
		while(entry != null)
		{		
			string key = entry.GetString("Key");
			
			if((key == null) || (key.Length == 0) || key.Contains("//"))
			{
				entry = db.GetNext();
				continue;
			}
			
			// Both forms come from the same Value column, so callers can read any setting as text
			// or as a number.
			string stringValue  = entry.GetString("Value");
			float floatValue = entry.GetNumber("Value");
			
			/// Check for Cloud Setting overrides
			string result;	
			// The cloud override is applied first and the AB test override second, so the AB value
			// wins when both exist. If override text does not parse, TryParse sets floatValue to 0
			// while stringValue keeps the text. With AllowThousands, "1,500" gives 1500.
			if(CloudDatabaseManager.IsInstanced())
			{
				result = CloudDatabaseManager.Instance().GetSettingOverride(key);	
				if(!string.IsNullOrEmpty(result))
				{
					stringValue = result;
					float.TryParse(result, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatValue);
				}
			}
			
			/// Check for AB test setting overrides
			if(ABTestingManager.IsInstanced())
			{
				result = ABTestingManager.Instance().GetSettingOverride(key);

				if(!string.IsNullOrEmpty(result))
				{
					stringValue = result;
					float.TryParse(result, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatValue);			
				}
			}
			

			
			setting = new Setting();			
			setting.SetGeneral(key, stringValue, floatValue);
			m_Settings[key] = setting;
			
			entry = db.GetNext();
		}
	}
	
	public int GetIntSetting(string key)
	{
		if(m_Settings.ContainsKey(key))
		{ 					
			// The cast truncates toward zero: 2.9 gives 2 and -1.5 gives -1. A missing key gives
			// 0.
			return (int)m_Settings[key].FloatValue;
		}		
		return 0;
	}
	
	public float GetFloatSetting(string key)
	{
		if(m_Settings.ContainsKey(key))
		{ 			
			return m_Settings[key].FloatValue;
		}		
		return 0;
	}
	
	public string GetStringSetting(string key)
	{
		if(m_Settings.ContainsKey(key))
		{ 			
			return m_Settings[key].StringValue;
		}		
		return string.Empty;
	}
	
	
	public bool GetBoolSetting(string key)
	{
		if(m_Settings.ContainsKey(key))
		{ 
			// Tests the first letter, ignoring case. "True", "yes" and "1" give true, while
			// "false", "0" and an empty value give false.
			string val = m_Settings[key].StringValue.ToLower();
			return (val.StartsWith("t") || val.StartsWith("y") || val.StartsWith("1"));
		}		
		return false;
	}
	
	
	
	
	public ResourceBundle GetStartingBundle()
	{ 
		// Coins and premium from the StartingItems table are replaced on every call by the
		// STARTING_PREMIUM and STARTING_COINS settings. If a setting is missing, that field
		// becomes 0.
		m_StartingBundle.m_Premium = GetIntSetting ("STARTING_PREMIUM");
		m_StartingBundle.m_Coins = GetIntSetting ("STARTING_COINS");
		return m_StartingBundle;
	}
	
	
	public ReadOnlyCollection<string> GetToolsList()
	{ 
		// Read-only view over the live list, so later loads show through it.
		return m_ToolsList.AsReadOnly();
	}
	
	public bool IsItemATool(string itemID)
	{ 
		return m_ToolsList.Contains(itemID);
	}
	
	/// <summary>
	/// Walks down one at a time to the nearest stored key at or below existingPeople. With costs
	/// {0:0, 3:500}, an input of 5 checks 5, then 4, then 3, and returns 500. With no key at or
	/// below the input, it reaches 0 and returns 0. Recursion depth grows with the size of the gap.
	/// </summary>
	public int GetNewPersonCost(int existingPeople)
	{		
		if(m_PeopleCosts.ContainsKey(existingPeople))
		{ 
			return m_PeopleCosts[existingPeople];
		}

		if(existingPeople > 0)
		{ 
			return GetNewPersonCost(existingPeople - 1);
		}
		
		return 0;
	}
	
	
	
	
	
	
	
	public class SeasonalPopup
	{ 
		public string m_ID = string.Empty;
		public string m_Body = string.Empty;
		public string m_Title = string.Empty;
		
		public DateTime m_StartDate;
		public DateTime m_EndDate;
	
		
		public SeasonalPopup(){ }
		
		/// <summary>
		/// Compares calendar dates only, against local time, with both ends inclusive.
		/// </summary>
		public bool IsWithinDateRange()
		{ 
			DateTime now = DateTime.Now;
			
			if(now.Date < m_StartDate.Date)
			{ 
				return false; 
			}

			if(now.Date > m_EndDate.Date)
			{ 
				return false; 
			}
						
			return true;
		}
	}
	
	
	
	
	/// <summary>
	/// One settings row: its key plus text and numeric values. SetGeneral is the only way to change
	/// it.
	/// </summary>
	public class Setting
	{
		private string m_ID = string.Empty;
		private string m_StringValue = string.Empty;		
		private float m_FloatValue = 0f;
		
		public Setting(){}
		public string ID
		{ 
			get { return m_ID; }
		}
		public string StringValue
		{ 
			get { return m_StringValue; }
		}
		public float FloatValue
		{ 
			get { return m_FloatValue; }
		}
		
		//Set methods
		public void SetGeneral (string id, string stringValue, float floatValue)
		{
			m_ID = id;
			m_FloatValue = floatValue;
			m_StringValue = stringValue;
		}
	}
}
