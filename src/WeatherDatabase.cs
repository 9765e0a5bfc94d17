/*
 * Loads weather event definitions from the cloud Weather.Weather table and serves them filtered by
 * season and player XP level. ParseRow builds a WeatherEvent from one row, indexes it by ID and
 * files it into either the special list or the idle list. GetIdleWeather and
 * GetSpecialEventWeather build a new list on each call, so callers may change the result without
 * touching the stored lists. The idle query can also exclude one given event.
 */
using UnityEngine;
using System.Collections.Generic;


public class WeatherDatabase : CSVDatabase
{
	private static WeatherDatabase s_Instance;	
	
	/// <summary>
	/// Every indexed event is also in exactly one of the idle or special lists.
	/// </summary>
	Dictionary<string, WeatherEvent> m_WeatherEventsByID = new Dictionary<string, WeatherEvent>();	
	List<WeatherEvent> 				m_IdleEvents = new List<WeatherEvent>();
	List<WeatherEvent> 				m_SpecialEvents = new List<WeatherEvent>();
	
	WeatherDatabase()
	{
	
	}
	
	public static WeatherDatabase Instance ()
	{
		if (s_Instance == null) {
			s_Instance = new WeatherDatabase ();
		}
		return s_Instance;
	}

	public void LoadDatabase ()
	{
		string data = CloudDatabaseManager.Instance ().GetDatabase ("Weather.Weather");
		
		LoadFromData (data, true, false);
		
		UnloadCSVData();
	}

	protected override void ParseRow (CSVRow entry)
	{
		WeatherEvent w = new WeatherEvent();
		
		string id = entry.GetString("ID");
		bool specialEvent = entry.GetBool("SpecialEvent");

		string vfx = entry.GetString("VFX");
		
		string sprite2DDimentions = entry.GetString("2DVFX");
		
		string audio = entry.GetString("Audio");
		string cloudShadow = entry.GetString("CloudShadow");
		

		// Wind and Sea are read as numbers and truncated to int, so 2.7 becomes 2.
		int windPower = (int)entry.GetNumber("Wind", 1);
		int seaPower = (int)entry.GetNumber("Sea", 1);
		
		float minTimeSeconds = entry.GetNumber("MinTimeSeconds", 1);
		float maxTimeSeconds = entry.GetNumber("MaxTimeSeconds", 1);
		float damagePerSecond = entry.GetNumber("DamagePerSecond", 1);
		float vfxCameraOffset = entry.GetNumber("VFXCameraOffset", 0f);
		
		float rainImpactRate = entry.GetNumber("RainImpactRate", 0f);
		

		
		float cloudShadowSpeed = entry.GetNumber("CloudShadowSpeed", 0f);
		float wellBeing = entry.GetNumber("WellBeing", 0f);
		
		bool lightShafts = entry.GetBool("LightShafts");
		float lightIntensity = entry.GetNumber("SkyLightIntensity", 0f);
		
		
		bool fog = entry.GetBool("Fog");
		float fogSpeed = entry.GetNumber("FogSpeed", 0f);
		bool lightning = entry.GetBool("Lightning");
		
		bool continueSpring = entry.GetBool("Spring");
		bool continueSummer = entry.GetBool("Summer");
		bool continueAutumn = entry.GetBool("Autumn");
		bool continueWinter = entry.GetBool("Winter");
		
		string hudAlert = entry.GetString("HudAlert");
		
		w.m_MinXPLVL = entry.GetInteger("MinXPLVL");
		w.m_ID = id;
		w.m_IsSpecialEvent = specialEvent;
		w.m_VFX = vfx;
		w.m_HUDAlert = hudAlert;
		
		w.m_2DVFX = sprite2DDimentions;
		
		w.m_Audio = audio;
		w.m_CloudShadow = cloudShadow;
		w.m_WindPower = windPower;
		w.m_SeaPower = seaPower;
		w.m_MinTimeSeconds = minTimeSeconds;
		w.m_MaxTimeSeconds = maxTimeSeconds;
		w.m_DamagePerSecond = damagePerSecond;
		w.m_EnabledInSpring = continueSpring;
		w.m_EnabledInSummer = continueSummer;
		w.m_EnabledInAutumn = continueAutumn;
		w.m_EnabledInWinter = continueWinter;
		
		w.m_VFXCameraOffset = vfxCameraOffset;
		
		w.m_RainImpactRate = rainImpactRate;

		w.m_CloudShadowSpeed = cloudShadowSpeed;
		w.m_WellBeing = wellBeing;
		
		w.m_LightShafts = lightShafts;
		w.m_Fog = fog;
		w.m_Lightning = lightning;
		w.m_FogSpeed = fogSpeed;
		w.m_SkyLightIntensity = lightIntensity;
		
		// Rows with an empty ID are dropped. A repeated ID keeps the first row, so later
		// duplicates never reach either list.
		if((w.m_ID.Length > 0) && (!m_WeatherEventsByID.ContainsKey(w.m_ID)))
		{
			m_WeatherEventsByID[w.m_ID] = w;
			
			if(w.m_IsSpecialEvent)
			{ 
				m_SpecialEvents.Add(w);
			}
			else
			{ 
				m_IdleEvents.Add(w);
			}
			
		}	
	}

	
	public WeatherEvent GetWeather(string id)
	{ 
		if(m_WeatherEventsByID.ContainsKey(id))
		{ 
			return m_WeatherEventsByID[id];
		}
		
		return null;
	}
	
	public List<WeatherEvent> GetIdleWeather(WeatherManager.Season season, WeatherEvent ignore = null)
	{ 
		// The level is read once per call. Events whose m_MinXPLVL is above it are excluded.
		int xpLevel = Economy.Instance().XpLevelTruncated;
		
		List<WeatherEvent> matchingEvents = new List<WeatherEvent>();
		
		for(int i = 0; i < m_IdleEvents.Count; ++i)
		{ 
			bool hasEvent = false;
			// The season picks which enabled flag to test. eUnknown accepts every event whatever
			// its flags, and a season with no case leaves hasEvent false.
			switch(season)
			{
				case WeatherManager.Season.eSpring:
				{
					if(m_IdleEvents[i].m_EnabledInSpring)
					{
						hasEvent = true;
					}
				}
				break;
				case WeatherManager.Season.eSummer:
				{
					if(m_IdleEvents[i].m_EnabledInSummer)
					{
						hasEvent = true;
					}
				}
				break;
				case WeatherManager.Season.eAutumn:
				{
					if(m_IdleEvents[i].m_EnabledInAutumn)
					{
						hasEvent = true;
					}
				}
				break;
				case WeatherManager.Season.eWinter:
				{
					if(m_IdleEvents[i].m_EnabledInWinter)
					{
						hasEvent = true;
					}
				}
				break;
				case WeatherManager.Season.eUnknown:
				{
					hasEvent = true;
				}
				break;
			}
			
			// The level and ignore checks run after the season test, so they can only remove an
			// event, never add one.
			if(m_IdleEvents[i].m_MinXPLVL > xpLevel)
			{
				hasEvent = false;
			}
			
			// Compares by reference. Passing null excludes nothing, because stored entries are
			// never null.
			if(m_IdleEvents[i] == ignore)
			{ 
				hasEvent = false;
			}
			
			if(hasEvent)
			{ 
				matchingEvents.Add(m_IdleEvents[i]);	
			}
		}
		
		return matchingEvents;
	}
	
	/// <summary>
	/// Same filtering as GetIdleWeather, applied to the special list and with no event to ignore.
	/// </summary>
	public List<WeatherEvent> GetSpecialEventWeather(WeatherManager.Season season)
	{ 
		int xpLevel = Economy.Instance().XpLevelTruncated;

		List<WeatherEvent> matchingEvents = new List<WeatherEvent>();
		
		for(int i = 0; i < m_SpecialEvents.Count; ++i)
		{ 
			bool hasEvent = false;
			switch(season)
			{
				case WeatherManager.Season.eSpring:
				{
					if(m_SpecialEvents[i].m_EnabledInSpring)
					{
						hasEvent = true;
					}
				}
				break;
				case WeatherManager.Season.eSummer:
				{
					if(m_SpecialEvents[i].m_EnabledInSummer)
					{
						hasEvent = true;
					}
				}
				break;
				case WeatherManager.Season.eAutumn:
				{
					if(m_SpecialEvents[i].m_EnabledInAutumn)
					{
						hasEvent = true;
					}
				}
				break;
				case WeatherManager.Season.eWinter:
				{
					if(m_SpecialEvents[i].m_EnabledInWinter)
					{
						hasEvent = true;
					}
				}
				break;
				case WeatherManager.Season.eUnknown:
				{
					hasEvent = true;
				}
				break;
			}
			
			if(m_SpecialEvents[i].m_MinXPLVL > xpLevel)
			{
				hasEvent = false;
			}
			
			if(hasEvent)
			{ 
				matchingEvents.Add(m_SpecialEvents[i]);	
			}
		}
		
		return matchingEvents;
	}
	

	
	
	
	/// <summary>
	/// ParseRow assigns every field, so when loading from the table these initializers are replaced
	/// by row values.
	/// </summary>
	public class WeatherEvent
	{
		public int m_MinXPLVL;
		
		public string m_ID = string.Empty;
		public string m_VFX = string.Empty;
		public string m_HUDAlert = string.Empty;
		public string m_2DVFX = string.Empty;
		public float m_VFXCameraOffset = 1;
		public string m_CloudShadow = "WorldEffects/CloudMap";
		public float m_CloudShadowSpeed = 0.001f;
		public string m_Audio = string.Empty;
		
		public bool m_IsSpecialEvent = false;
		
		public int m_WindPower = 1;
		public int m_SeaPower = 1;
		
		
		/// <summary>
		/// A negative duration marks an event whose time range has not been set.
		/// </summary>
		public float m_MinTimeSeconds = -1;
		public float m_MaxTimeSeconds = -1;

		public float m_RainImpactRate;
		
		public float m_WellBeing;
		
		public float m_DamagePerSecond = 1;


		
		public bool m_LightShafts = false;
		public bool m_Fog = false;
		public bool m_Lightning = false;
		
		public float m_FogSpeed = 0.01f;
		public float m_SkyLightIntensity = 0f;
		
		
		public bool m_EnabledInSpring = true;
		public bool m_EnabledInSummer = true;
		public bool m_EnabledInAutumn = true;
		public bool m_EnabledInWinter = true;
		
			
		public WeatherEvent()
		{
			
		}

	}
	
}
