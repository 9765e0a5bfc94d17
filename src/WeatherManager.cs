/*
 * Drives a per-frame weather cycle that alternates randomly chosen idle weather with timed special
 * events. It advances the season every few game days and applies event and daily damage to random
 * buildings. Each frame it also pushes wind values to global shader properties and sea targets to
 * the water plane. Update does nothing until SetUpdatesEnabled(true), and DeSerialize or Reset
 * establish the timers and current weather it then advances. Serialize and DeSerialize persist the
 * timers, the season and, for special events only, the current weather ID.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Jet;

/// <summary>
/// WeatherManager used to update and manage VFX shader parameters
/// and weather/wind/sea settings. Also triggers temporary and random weather
/// events
/// </summary>
public class WeatherManager : Singleton<WeatherManager>
{
	/// <summary>
	/// Declaration order matters: the automatic season change in Update increments this enum, and
	/// reaching eUnknown wraps back to eSpring, giving the cycle Spring, Summer, Autumn, Winter.
	/// </summary>
	public enum Season
	{
		eSpring,
		eSummer,
		eAutumn,
		eWinter,
		eUnknown
	}

	/// <summary>
	/// Weather ID compared in SetWeather and SetSunshine to set the sunshine flag and to decide
	/// whether a sunshine grant extends the current weather or replaces it.
	/// </summary>
	const string SUNSHINE = "IAPSunshine";

	#region DataMembers
	//Wind animation values
	private float m_WindAnimationTimer = 0f;

	//Wind global shader variables
	float m_DesiredWindScale = 0.25f;
	/// <summary>
	/// Desired values are targets set by the SetWind* methods; UpdateVFX lerps the current values
	/// below toward them each frame.
	/// </summary>
	float m_DesiredWindBias = 4.0f;
	float m_DesiredWindSpeed = 1;

	float m_WindScale = 0.25f;
	float m_WindBias = 4.0f;
	float m_WindSpeed = 1;

	/// <summary>
	/// Only turns the current flag off once the lerped scale has decayed below 0.001, so wind fades
	/// out instead of snapping to zero.
	/// </summary>
	bool m_DesiredWindEnabled = true;
	bool m_WindEnabled = true;


	//Weather meta data:
	private class WeatherQueue
	{
		public string weatherID = string.Empty;
		public float delaySeconds = 100;
	};

	private WeatherDatabase.WeatherEvent m_CurrentWeather;
	private Season m_Season = Season.eSummer;
	private int m_SeasonChanges = 0;

	/// <summary>
	/// Elapsed and duration are compared in Update to end the current weather; -1 duration and -1
	/// timers mean not yet set.
	/// </summary>
	private float m_LiveTimeElapsedInCurrentWeather = 0;
	/// <summary>
	/// -1 marks that UpdateDailyDamage has not yet recorded a day, so its first call records the
	/// day without applying damage.
	/// </summary>
	private int m_LastUpdateDay = -1;
	private float m_CurrentWeatherDuration = -1;
	private bool m_UpdatesEnabled = false;
	/// <summary>
	/// Counts down in idle weather; when it goes below zero a special event is attempted, so the
	/// initial -1 triggers an attempt on the first enabled update unless DeSerialize restored a
	/// value.
	/// </summary>
	private float m_TimeUntilNextWeatherEvent = -1;
	private int m_GameDayOfLastSeasonChange = -1;
	private bool m_IsIAPSunshine = false;
	private bool m_ShouldShowWeatherChangedPopup = false;
	
	/// <summary>
	/// Multiplier on elapsed event time while gathering at the campfire; loaded from settings in
	/// DeSerialize.
	/// </summary>
	private float m_CampFireGatherBonus = 1.0f;
	
	private string m_AmbientAudio = string.Empty;

	// Whether an audio update is needed for ambient music. If at the end of the 
	// update method this flag is set, it will be unset and the audio updated.
	private bool m_AmbientAudioNeedsUpdating = true;

	#endregion

	#region DataMethods
	/// <summary>
	/// Registers debug menu items that force a weather by ID, start an event or idle weather now,
	/// or set the season; only the season entries are kept in fields.
	/// </summary>
	private WeatherManager()
	{
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/IDLE", "Sunny", DBGSetWeather, "Sunny");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/IDLE", "Calm", DBGSetWeather, "Calm");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/IDLE", "LightRain", DBGSetWeather, "LightRain");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/IDLE", "LightSnow", DBGSetWeather, "LightSnow");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/IDLE", "Leaves", DBGSetWeather, "Leaves");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/IDLE", "HeavySidewaysRain", DBGSetWeather, "HeavySidewaysRain");

		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/WINDY", "Gale1", DBGSetWeather, "Gale1");

		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/STORM", "Storm1", DBGSetWeather, "Storm1");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/STORM", "Storm2", DBGSetWeather, "Storm2");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/STORM", "Storm3", DBGSetWeather, "Storm3");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/STORM", "Storm4", DBGSetWeather, "Storm4");

		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/SNOW", "Snow1", DBGSetWeather, "Snow1");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/SNOW", "Snow2", DBGSetWeather, "Snow2");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/SNOW", "Snow3", DBGSetWeather, "Snow3");
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/OVERRIDE/SNOW", "Snow4", DBGSetWeather, "Snow4");

		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER", "EVENT NOW", StartWeatherEvent);
		Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER", "IDLE NOW", SelectRandomIdleWeather);

		m_DebugMenuEntrySeasonSpring = Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/SEASON", "Spring", SetSeasonSpring);
		m_DebugMenuEntrySeasonSummer = Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/SEASON", "Summer", SetSeasonSummer);
		m_DebugMenuEntrySeasonAutumn = Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/SEASON", "Autumn", SetSeasonAutumn);
		m_DebugMenuEntrySeasonWinter = Jet.DebugMenu.Instance().AddDebugMenuItem("WEATHER/SEASON", "Winter", SetSeasonWinter);
	}

	public WeatherDatabase.WeatherEvent GetCurrentWeather()
	{
		return m_CurrentWeather;
	}

	public void SetWeather(string id)
	{
		SetWeather(WeatherDatabase.Instance().GetWeather(id));
	}

	/// <summary>
	/// Switches to the given weather, restarting its elapsed time and rolling a new random duration
	/// between its min and max seconds. Any special event being replaced is counted as completed,
	/// even if the new weather has the same ID.
	/// </summary>
	public void SetWeather(WeatherDatabase.WeatherEvent weather)
	{
		// Only add a HUD alert when the weather actually changes
		if (m_CurrentWeather == null
			|| weather.m_ID != m_CurrentWeather.m_ID)
		{
			if (weather.m_HUDAlert.Length > 0)
			{
				GameAlertManager.Instance().AddAlert("Weather", weather.m_HUDAlert);
			}
		}

		if (m_CurrentWeather != null)
		{
			if (m_CurrentWeather.m_IsSpecialEvent)
			{
				StatsManager.Instance().AddToStat("WeatherEventComplete", 1f); 
			}
		}

		m_CurrentWeather = weather;
		m_IsIAPSunshine = (weather.m_ID == SUNSHINE);
		
		// Elapsed time is zeroed here, so callers that restore saved timers (DeSerialize) must
		// assign them after calling this.
		m_LiveTimeElapsedInCurrentWeather = 0.0f;
		m_CurrentWeatherDuration = UnityEngine.Random.Range(m_CurrentWeather.m_MinTimeSeconds, m_CurrentWeather.m_MaxTimeSeconds);

		m_AmbientAudio = weather.m_Audio;
		// Update replays music once the load screen is hidden and no "music_" track is playing.
		m_AmbientAudioNeedsUpdating = true;
	}
	
	/// <summary>
	/// Non-positive durations are ignored. When sunshine is not current it replaces the weather and
	/// its duration is exactly the given seconds; when it already is, the seconds are added, e.g.
	/// duration 300 with 200 elapsed plus 60 gives 360, leaving 160.
	/// </summary>
	public void SetSunshine(int durationSecs)
	{
		if (durationSecs <= 0){
			return;
		} else if (m_CurrentWeather == null || m_CurrentWeather.m_ID != SUNSHINE){
			// Set to sunshine for the duration
			SetWeather(SUNSHINE);
			// Overwrite the duration with the given one
			m_CurrentWeatherDuration = durationSecs;
		} else {
			// Otherwise just update the timer
			m_CurrentWeatherDuration += durationSecs;
		}
	}

	public Season GetCurrentSeason()
	{
		return m_Season;
	}

    /// <summary>
    /// Returns an empty string for eUnknown.
    /// </summary>
    public string GetCurrentSeasonTextTag()
    {
        switch (m_Season)
        {
	    case Season.eSpring:
	        return "Spring";
        case Season.eSummer:
			return "Summer";
        case Season.eAutumn:
			return "Autumn";
        case Season.eWinter:
			return "Winter";
	    default:
			return string.Empty;
        }
    }

	public bool IsIAPSunshine()
	{
		return m_IsIAPSunshine;
	}

	/// <summary>
	/// Reset runs before updates are disabled, so if updates were enabled SetSeasonSummer inside it
	/// stamps the season-change day with the current game day.
	/// </summary>
	public void Unload()
	{
		Reset();
		m_UpdatesEnabled = false;
	}

	/// <summary>
	/// Per-frame driver; the order of its steps is significant because weather selection, season
	/// change and damage all feed UpdateVFX and the music checks at the end.
	/// </summary>
	public void Update()
	{
		// Don't update anything until updates have been enabled
		if (m_UpdatesEnabled == false)
		{
			return;
		}

		// Guarantees a current weather before the dereferences below; SelectRandomIdleWeather
		// always assigns one, falling back to a default event.
		if (m_CurrentWeather == null)
		{
			SelectRandomIdleWeather();
		}

		// During a special event while gathering at the fire, elapsed time is scaled, e.g. a bonus
		// of 2 ends a 60-second event after 30 real seconds.
		if ((m_CurrentWeather.m_IsSpecialEvent) && (CampFire.GetInstance() != null) && (CampFire.GetInstance().IsGatherAtFireEnabled() == true))
		{
			m_LiveTimeElapsedInCurrentWeather += (m_CampFireGatherBonus * Time.deltaTime);
		}
		else
		{
			m_LiveTimeElapsedInCurrentWeather += (Time.deltaTime);
		}

		if (m_CurrentWeather.m_IsSpecialEvent)
		{
			// Targets are picked once per event: Range(1, 3) on ints yields 1 or 2. If no
			// damageable buildings exist, the list stays empty and picking is retried every frame.
			if (m_WeatherEventDamage.Count <= 0)
			{
				// Damage one or two randomly picked buildings
				int buildingsToHit = UnityEngine.Random.Range(1, 3);

				for (int i = 0; i < buildingsToHit; ++i)
				{
					Building building = PickBuildingToDamage();
					if (building != null)
					{
						m_WeatherEventDamage.Add(building);
					}
				}
			}

			for (int i = 0; i <m_WeatherEventDamage.Count; ++i)
			{
				if (m_WeatherEventDamage[i] != null)
				{
					// Damage scales with frame time, e.g. 10 per second over a 0.02-second frame
					// applies 0.2.
					m_WeatherEventDamage[i].ApplyDamage(m_CurrentWeather.m_DamagePerSecond * Time.deltaTime);
				}
			}

			// On expiry the event returns to idle weather, a fresh gap until the next event is
			// rolled, and the damage targets are dropped so the next event picks new ones.
			if (m_LiveTimeElapsedInCurrentWeather >= m_CurrentWeatherDuration)
			{
				SelectRandomIdleWeather();
				ResetNextWeatherTimer();
				AnalyticsEvent evt = new AnalyticsEvent("weatherEventOver"); Analytics.Instance().RecordEvent(evt);
				m_WeatherEventDamage.Clear();
			}
		}
		else
		{
			// Idle weather is re-rolled whenever its duration runs out, independent of the event
			// countdown below.
			if (m_LiveTimeElapsedInCurrentWeather >= m_CurrentWeatherDuration)
			{
				SelectRandomIdleWeather();
			}

			m_TimeUntilNextWeatherEvent -= Time.deltaTime;
			if (m_TimeUntilNextWeatherEvent < 0)
			{
				StartWeatherEvent();
			}
		}

		// With the -1 default, days since change is game day + 1, so an unset value triggers a
		// change once that reaches 3. Otherwise e.g. last change on day 7 and current day 10 gives
		// 3 and advances the season.
		int daysSinceLastSeasonChanged = PlayerProfile.Instance().GetGameDay() - m_GameDayOfLastSeasonChange;
		int seasonChangeAfterDays = 3;
		if (daysSinceLastSeasonChanged >= seasonChangeAfterDays)
		{
			m_Season++;
			m_SeasonChanges++;
			// Only this automatic path counts season changes and raises the popup; the SetSeason*
			// methods do neither.
			m_ShouldShowWeatherChangedPopup = true;

			if (m_Season == Season.eUnknown)
			{
				m_Season = Season.eSpring;
			}
			m_GameDayOfLastSeasonChange = PlayerProfile.Instance().GetGameDay();
			EventManager.Instance().TriggerEvent("season", null);
			StatsManager.Instance().AddToStat("SeasonComplete", 1f);

			// Re-rolls idle weather for the new season, which also replaces any special event in
			// progress.
			SelectRandomIdleWeather();
		}

		UpdateDailyDamage();
		UpdateVFX();

		// Keeps ambient audio playing whenever no music is playing at all, regardless of the
		// pending flag.
		if (AudioManager.Instance().IsMusicPlaying() == false)
		{
			AudioManager.Instance().PlayMusic(m_AmbientAudio, 0.5f, true);
		}

		// The popup waits until the world is loaded, no load screen shows, no other popup is open
		// and the HUD is current; the flag is cleared only when ShowPopup returns a popup, so
		// failures retry next frame.
		if (m_ShouldShowWeatherChangedPopup == true &&
			GameWorld.GetInstance().IsFullyLoaded() == true &&
			GameWorld.GetInstance().ShouldShowLoading() == false &&
			MenuLayerLoadScreen.GetInstance().IsFullyHidden() == true &&
			MenuRoot.Instance().IsPopupShown() == false &&
			MenuRoot.Instance().GetCurrentMenuName() == "HUD")
		{
			if (MenuRoot.Instance().ShowPopup("MenuLayerSeasonChangedPopup") != null)
			{
				m_ShouldShowWeatherChangedPopup = false;
			}
		}

		// play ambient music

		if (m_AmbientAudioNeedsUpdating == true &&
			MenuLayerLoadScreen.GetInstance() != null &&
			MenuLayerLoadScreen.GetInstance().IsFullyHidden())
		{
			// A playing track whose name starts with "music_" (case-insensitive) holds off the
			// switch, and the flag stays set until that track stops.
			if (AudioManager.Instance().IsMusicPlaying() == false ||
				AudioManager.Instance().GetCurrentMusic().ToLower().StartsWith("music_") == false)
			{
				AudioManager.Instance().PlayMusic(m_AmbientAudio, 0.5f, true);
				m_AmbientAudioNeedsUpdating = false;
			}
		}
	}

	public bool HasSeasonChangePopupPending()
	{
		return m_ShouldShowWeatherChangedPopup;
	}

	/// <summary>
	/// E.g. game day 12 with the last change on day 10 returns 2.
	/// </summary>
	public int GetDaysElapedInCurrentSeason()
	{
		return PlayerProfile.Instance().GetGameDay() - m_GameDayOfLastSeasonChange;
	}

	void ResetNextWeatherTimer()
	{
		
		// Random float gap between the configured min and max seconds.
		m_TimeUntilNextWeatherEvent = UnityEngine.Random.Range(
			SettingsDatabase.Instance().GetFloatSetting("MIN_TIME_BETWEEN_EVENTS_SECONDS_LIVE_TIME"),
			SettingsDatabase.Instance().GetFloatSetting("MAX_TIME_BETWEEN_EVENTS_SECONDS_LIVE_TIME"));
	}
	
	/// <summary>
	/// Resets the countdown first so that falling back to idle weather still schedules the next
	/// attempt; otherwise the negative timer would call this every frame.
	/// </summary>
	public void StartWeatherEvent()
	{
		ResetNextWeatherTimer();

		// Don't start weather events until the player reaches the minimum XP level
		int minXpLevelForWeatherEvents = SettingsDatabase.Instance().GetIntSetting("WEATHER_EVENT_MIN_XP_LEVEL");
		if (Economy.Instance().XpLevelTruncated < minXpLevelForWeatherEvents)
		{
			SelectRandomIdleWeather();
		}
		else
		{
			List<WeatherDatabase.WeatherEvent> specialEvents = WeatherDatabase.Instance().GetSpecialEventWeather(m_Season);
			if (specialEvents.Count == 0)
			{
				SelectRandomIdleWeather();
			}
			else
			{
				// Integer Range excludes the upper bound; the clamp keeps the index within the
				// list either way.
				int eventIndex = UnityEngine.Random.Range(0, specialEvents.Count);
				if (eventIndex >= specialEvents.Count)
				{
					eventIndex = specialEvents.Count - 1;
				}
				SetWeather(specialEvents[eventIndex]);
			}
		}
	}
	
	/// <summary>
	/// Candidates depend on the season and the current weather. An empty list yields a
	/// default-constructed event so the current weather is never null afterwards.
	/// </summary>
	public void SelectRandomIdleWeather()
	{

		List<WeatherDatabase.WeatherEvent> potentialIdles = WeatherDatabase.Instance().GetIdleWeather(m_Season, m_CurrentWeather);
		if (potentialIdles.Count == 0)
		{
			SetWeather(new WeatherDatabase.WeatherEvent());
		}
		else
		{
			int idleIndex = UnityEngine.Random.Range(0, potentialIdles.Count);
			if (idleIndex >= potentialIdles.Count)
			{
				idleIndex = potentialIdles.Count - 1;
			}
			SetWeather(potentialIdles[idleIndex]);
		}
	}

	/// <summary>
	/// Damage happens at most once per call when the game day differs from the last recorded one;
	/// the number of hits comes from settings, not from how many days passed, e.g.
	/// DailyDamageNumHits of 3 makes three random picks.
	/// </summary>
	void UpdateDailyDamage()
	{
		if (m_LastUpdateDay < 0)
		{
			//If this is the first update initialize our last update day to this current day.. don't roll back 
			m_LastUpdateDay = PlayerProfile.Instance().GetGameDay();
			PopulateWeatherQueue();
		}
		else if (m_LastUpdateDay != PlayerProfile.Instance().GetGameDay())
		{
			//Damage every time we've advanced the day
			int numDaysElapsed = PlayerProfile.Instance().GetGameDay() - m_LastUpdateDay;
			// Recording the day before the XP check means days below the XP threshold are consumed
			// without damage.
			m_LastUpdateDay = PlayerProfile.Instance().GetGameDay();

			// Don't start damaging storage until the player reaches the minimum XP level
			int minXpLevelForDailyDamage = SettingsDatabase.Instance().GetIntSetting("DAILY_DAMAGE_MIN_XP_LEVEL");
			if (Economy.Instance().XpLevelTruncated >= minXpLevelForDailyDamage)
			{
				// Damage as many buildings as the settings ask for
				int damageNumHits = SettingsDatabase.Instance().GetIntSetting("DailyDamageNumHits");

				for (int i = 0; i <damageNumHits; ++i)
				{
					Building building = PickBuildingToDamage();
					if (building != null)
					{
						building.ApplyDailyDamage(1.0f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns null when nothing is damageable; repeated calls can return the same building.
	/// </summary>
	Building PickBuildingToDamage()
	{
		List<Building> damageableBuildings = GameWorld.GetInstance().GetDamageableBuildings();
		if (damageableBuildings.Count == 0)
		{
			return null;
		}
		int buildingIndex = UnityEngine.Random.Range(0, damageableBuildings.Count);
		if (buildingIndex >= damageableBuildings.Count)
		{
			buildingIndex = 0;
		}
		return damageableBuildings[buildingIndex];
	}

	/// <summary>
	/// Pushes this frame's current wind values to shaders, then retargets from the weather's wind
	/// power and moves the current values toward the targets for the next frame.
	/// </summary>
	void UpdateVFX()
	{
		//Update Wind
		m_WindAnimationTimer += Time.deltaTime * m_WindSpeed;
		// The timer accumulates deltaTime times speed rather than total time times speed, so a
		// speed change alters the rate without jumping the animation phase.
		Shader.SetGlobalFloat("_WindAnimationTimer", m_WindAnimationTimer);
		if (m_WindEnabled)
		{
			Shader.SetGlobalFloat("_WindScale", m_WindScale);
			Shader.SetGlobalFloat("_WindBias", m_WindBias);
		}
		else
		{
			Shader.SetGlobalFloat("_WindScale", 0);
			Shader.SetGlobalFloat("_WindBias", 0);			
		}

		// Wind power 0 to 4 maps to off through very high; any other value is treated as high.
		switch (m_CurrentWeather.m_WindPower)
		{
			case 0:
				SetWindOff();
				break;
			case 1:
				SetWindLow();
				break;
			case 2:
				SetWindMed();
				break;
			case 3:
				SetWindHigh();
				break;
			case 4:
				SetWindVeryHigh();
				break;
			default:
				SetWindHigh();
				break;
		}
		// Sea targets are set to low every frame, so a SetSeaMed or SetSeaHigh call is overwritten
		// on the next update.
		SetSeaLow();

		// Was too fast.. terms were accumulating faster than the animation was ticking
		// causing the waves to animate almost instantly during the transition.
		float lerpRate = Time.deltaTime;
		m_WindScale = Mathf.Lerp(m_WindScale, m_DesiredWindScale, lerpRate);
		m_WindBias = Mathf.Lerp(m_WindBias, m_DesiredWindBias, lerpRate);
		m_WindSpeed = Mathf.Lerp(m_WindSpeed, m_DesiredWindSpeed, lerpRate);

		// While the target is off, wind stays enabled until the decaying scale drops below 0.001,
		// after which the shader receives zeros.
		if (m_DesiredWindEnabled == false)
		{
			if (m_WindScale < 0.001f)
			{
				m_WindEnabled = false;
			}
		}
		else
		{
			m_WindEnabled = true;
		}
	}

	void PopulateWeatherQueue()
	{
			
	}

	/// <summary>
	/// Zero targets plus disabling let UpdateVFX fade wind out and then stop it.
	/// </summary>
	public void SetWindOff()
	{
		m_DesiredWindScale = 0.0f;
		m_DesiredWindSpeed = 0.0f;
		m_DesiredWindBias = 0.0f;
		m_DesiredWindEnabled = false;
	}

	public void SetWindLow()
	{
		m_DesiredWindScale = 0.1f;
		m_DesiredWindSpeed = 1;
		m_DesiredWindBias = 0;
		m_DesiredWindEnabled = true;
	}

	public void SetWindMed()
	{
		m_DesiredWindScale = 0.3f;
		m_DesiredWindSpeed = 1.1f;
		m_DesiredWindBias = 0.8f;
		m_DesiredWindEnabled = true;
	}

	public void SetWindHigh()
	{
		m_DesiredWindScale = 0.5f;
		m_DesiredWindSpeed = 1.5f;
		m_DesiredWindBias = 1.5f;
		m_DesiredWindEnabled = true;
	}

	public void SetWindVeryHigh()
	{
		m_DesiredWindScale = 0.8f;
		m_DesiredWindSpeed = 2.5f;
		m_DesiredWindBias = 2.0f;
		m_DesiredWindEnabled = true;
	}

	public void SetSeaOff()
	{
		WaterPlane.GetInstance().m_MovementEnabled = false;
	}

	/// <summary>
	/// These set desired values on the water plane, which are targets rather than immediate values.
	/// </summary>
	public void SetSeaLow()
	{
		WaterPlane.GetInstance().m_MovementEnabled = true;
		WaterPlane.GetInstance().m_DesiredWaveSpeedX = -1.0f;
		WaterPlane.GetInstance().m_DesiredWaveSpeedZ = 0.001f;
		WaterPlane.GetInstance().m_DesiredWaveFreq = 1.0f;
		WaterPlane.GetInstance().m_DesiredWaveFreq2 = 0.01f;
		WaterPlane.GetInstance().m_DesiredWaveHeight = 0.05f;
		WaterPlane.GetInstance().m_DesiredNormalBiasA = 1.8f;
		WaterPlane.GetInstance().m_DesiredNormalBiasB = 0.14f;
	}
	
	public void SetSeaMed()
	{
		WaterPlane.GetInstance().m_MovementEnabled = true;
		WaterPlane.GetInstance().m_DesiredWaveSpeedX = -2.0f;
		WaterPlane.GetInstance().m_DesiredWaveSpeedZ = 0.003f;
		WaterPlane.GetInstance().m_DesiredWaveFreq = 2.0f;
		WaterPlane.GetInstance().m_DesiredWaveFreq2 = 0.01f;
		WaterPlane.GetInstance().m_DesiredWaveHeight = 0.05f;
		WaterPlane.GetInstance().m_DesiredNormalBiasA = 1.8f;
		WaterPlane.GetInstance().m_DesiredNormalBiasB = 0.14f;
	}

	public void SetSeaHigh()
	{
		WaterPlane.GetInstance().m_MovementEnabled = true;
		WaterPlane.GetInstance().m_DesiredWaveSpeedX = -3.0f;
		WaterPlane.GetInstance().m_DesiredWaveSpeedZ = 0.003f;
		WaterPlane.GetInstance().m_DesiredWaveFreq = 2.0f;
		WaterPlane.GetInstance().m_DesiredWaveFreq2 = 0.01f;
		WaterPlane.GetInstance().m_DesiredWaveHeight = 0.07f;
		WaterPlane.GetInstance().m_DesiredNormalBiasA = 1.8f;
		WaterPlane.GetInstance().m_DesiredNormalBiasB = 0.14f;
	}

	/// <summary>
	/// Current weather is saved only for special events; idle weather is re-rolled on load. Ambient
	/// audio is rebuilt from the weather.
	/// </summary>
	public virtual void Serialize(ref JObject data)
	{
		data["LastUpdateDay"] = m_LastUpdateDay;
		data["SeasonChanges"] = m_SeasonChanges;

		if (m_CurrentWeather != null)
		{
			if (m_CurrentWeather.m_IsSpecialEvent)
			{
				data["CurrentWeather"] = m_CurrentWeather.m_ID;
			}
		}

		data["LiveTimeElapsedInCurrentWeather"] = m_LiveTimeElapsedInCurrentWeather;
		data["CurrentWeatherDuration"] = m_CurrentWeatherDuration;
		data["TimeUntilNextWeatherEvent"] = m_TimeUntilNextWeatherEvent;
		data["GameDayOfLastSeasonChange"] = m_GameDayOfLastSeasonChange;
		data["Season"] = (int)m_Season;
		data["SSPopup"] = m_ShouldShowWeatherChangedPopup;
		
		// ambient audio not serialized - it will get automatically regenerated if needed
	}

	/// <summary>
	/// Missing keys keep current values, except the season-change day, which defaults to today, and
	/// the season count and popup flag, which default to 0 and false.
	/// </summary>
	public virtual void DeSerialize(JToken data)
	{
		if (data["LastUpdateDay"] != null)
		{
			m_LastUpdateDay = (int)data["LastUpdateDay"];
		}

		if (data["GameDayOfLastSeasonChange"] != null)
		{
			m_GameDayOfLastSeasonChange = (int)data["GameDayOfLastSeasonChange"];
		}
		else
		{
			// If this was not serialized, set to the current day
			m_GameDayOfLastSeasonChange = PlayerProfile.Instance().GetGameDay();
		}
		if (data["Season"] != null)
		{
			m_Season = (Season)(int)data["Season"];
		}
		m_SeasonChanges = 0;
		if (data["SeasonChanges"] != null)
		{
			m_SeasonChanges = (int)data["SeasonChanges"];
		}

		m_ShouldShowWeatherChangedPopup = false;
		if (data["SSPopup"] != null)
		{
			m_ShouldShowWeatherChangedPopup = (bool)data["SSPopup"];
		}

		// Season is restored above first so any idle re-roll here uses the loaded season; an
		// unknown saved ID also falls back to idle weather.
		if (data["CurrentWeather"] != null)
		{
			WeatherDatabase.WeatherEvent weather = WeatherDatabase.Instance().GetWeather(data["CurrentWeather"].ToString());
			if (weather != null)
			{
				SetWeather(weather);
			}
			else
			{
				SelectRandomIdleWeather();
			}
		}
		else
		{
			SelectRandomIdleWeather();
		}

		if (data["TimeUntilNextWeatherEvent"] != null)
		{
			m_TimeUntilNextWeatherEvent = (float)data["TimeUntilNextWeatherEvent"];
		}
		else
		{
			ResetNextWeatherTimer();
		}
		// Restored after SetWeather, which zeroes elapsed time and rolls a new duration, so a
		// saved event resumes where it left off.
		if (data["LiveTimeElapsedInCurrentWeather"] != null)
		{
			m_LiveTimeElapsedInCurrentWeather = (float)data["LiveTimeElapsedInCurrentWeather"];
		}
		if (data["CurrentWeatherDuration"] != null)
		{
			m_CurrentWeatherDuration = (float)data["CurrentWeatherDuration"];
		}
		
		m_CampFireGatherBonus = SettingsDatabase.Instance().GetFloatSetting("GATHER_AT_FIRE_WEATHER_SPEED_BONUS");
	}

	public float GetTimeUntilNextWeatherEvent()
	{
		return m_TimeUntilNextWeatherEvent;
	}
	public bool IsWeatherEventActive()
	{
		if (m_CurrentWeather != null)
		{
			return m_CurrentWeather.m_IsSpecialEvent;
		}
		return false;
	}

	/// <summary>
	/// Clamped at zero, e.g. duration 300 with 320 elapsed returns 0.
	/// </summary>
	public float GetTimeLeftOfCurrentWeatherEvent()
	{
		return Mathf.Max(0f, m_CurrentWeatherDuration - m_LiveTimeElapsedInCurrentWeather);
	}

	public void SetUpdatesEnabled(bool enable)
	{
		m_UpdatesEnabled = enable;
	}

	/// <summary>
	/// The change day is stamped only while updates run, so calls made before enabling leave the
	/// saved three-day timer untouched; unlike the automatic change, this neither counts a change
	/// nor queues the popup.
	/// </summary>
	public void SetSeasonSpring()
	{
		if(m_UpdatesEnabled == true)
		{
			m_GameDayOfLastSeasonChange = PlayerProfile.Instance().GetGameDay();
		}
		m_Season = WeatherManager.Season.eSpring;
		EventManager.Instance().TriggerEvent("season", null);
	}

	public void SetSeasonSummer()
	{
		if(m_UpdatesEnabled == true)
		{
			m_GameDayOfLastSeasonChange = PlayerProfile.Instance().GetGameDay();
		}
		m_Season = WeatherManager.Season.eSummer;
		EventManager.Instance().TriggerEvent("season", null);
	}

	public void SetSeasonAutumn()
	{
		if(m_UpdatesEnabled == true)
		{
			m_GameDayOfLastSeasonChange = PlayerProfile.Instance().GetGameDay();
		}
		m_Season = WeatherManager.Season.eAutumn;
		EventManager.Instance().TriggerEvent("season", null);
	}
	
	public void SetSeasonWinter()
	{
		if(m_UpdatesEnabled == true)
		{
			m_GameDayOfLastSeasonChange = PlayerProfile.Instance().GetGameDay();
		}
		m_Season = WeatherManager.Season.eWinter;
		EventManager.Instance().TriggerEvent("season", null);
	}

	public void DBGSetWeather(object o)
	{
		WeatherManager.Instance().SetWeather(o as string);
	}
	
	/// <summary>
	/// Clears timers and counters, then starts "Sunny" weather and summer; the -1 season day stays
	/// unless updates are enabled.
	/// </summary>
	public void Reset()
	{
        m_LiveTimeElapsedInCurrentWeather = 0;
        m_CurrentWeatherDuration = -1;
        m_TimeUntilNextWeatherEvent = -1;
        m_SeasonChanges = 0;
        m_GameDayOfLastSeasonChange = -1;
		m_ShouldShowWeatherChangedPopup = false;

        SetWeather("Sunny");
		SetSeasonSummer();
	}

	public int GetNumSeasonChanges()
	{
		return m_SeasonChanges;
	}
        
    #endregion
    
    Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntryWindOff;
	Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntryWindLow;
	Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntryWindMed;
	Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntryWindHigh;
	Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntrySeaOff;
	Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntrySeaLow;
	Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntrySeaMedium;
	Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntrySeaHigh;
    Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntrySeasonSpring;
    Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntrySeasonSummer;
    Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntrySeasonAutumn;
    Jet.DebugMenu.DebugMenuEntry m_DebugMenuEntrySeasonWinter;

	/// <summary>
	/// Buildings damaged by the current special event; filled once per event in Update and cleared
	/// when it ends.
	/// </summary>
	List<Building> m_WeatherEventDamage = new List<Building>();

}
