using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The player's own settings and one-off prompts, kept apart from the world save in
/// PlayerProfile.dat under the persistent data path. It also owns the game clock: GetGameTime is a
/// Unix timestamp in seconds that every timer in the game is measured against.
/// </summary>
public class PlayerProfile
{
	public enum Language
	{
		eNotSet,
		eEnglish,
		eFrench,
		eItalian,
		eGerman,
		eSpanish,
		ePortuguese,
		eBrazilianPortuguese,
		eTurkish,
		eRussian,
		eArabic,
	}

	private const string PROFILE_FILE_NAME = "PlayerProfile.dat";

	public const int SECONDS_PER_GAME_DAY = 24 * 60 * 60;

	// The rating prompt waits until the player has got this far, and "remind me later" (or closing
	// it) waits this long before asking again.
	private const int RATE_APP_MIN_XP_LEVEL = 4;
	private const int RATE_APP_REMIND_SECONDS = 3 * SECONDS_PER_GAME_DAY;

	private static PlayerProfile s_Instance;

	private Language m_Language = Language.eNotSet;
	private bool m_AnalyticsEnabled = true;
	private bool m_MinimalUI = false;
	private bool m_CrossPromotionUsed = false;
	private GameNotifications m_GameNotifications = new GameNotifications();

	private bool m_HasSeenIAPWarning = false;
	private bool m_IAPWarningShowing = false;
	private List<string> m_SeasonalMessagesSeen = new List<string>();

	private bool m_RateAppDone = false;
	private int m_RateAppNextTime = 0;

	private bool m_ShouldProcessNotificationPopup = false;
	private bool m_LoggedIntoC4Mail = false;

	// ---------------------------------------------------------------------------------------------
	// Game clock. Anchored to the wall clock when the profile loads, so time spent away counts,
	// then advanced by the engine's real-time clock. It never runs backwards: the anchor is at
	// least the last time saved.
	private long m_GameTimeAnchor;
	private float m_RealtimeAnchor;
	private float m_LastRealtime;
	private int m_LastGameTime;

	private PlayerProfile()
	{
	}

	/// <summary>
	/// The profile is read from disk on the first call.
	/// </summary>
	public static PlayerProfile Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new PlayerProfile();
			s_Instance.Load();
		}
		return s_Instance;
	}

	// ---------------------------------------------------------------------------------------------
	// Game time
	public int GetGameTime()
	{
		float realtime = Time.realtimeSinceStartup;
		// A restarted real-time clock re-anchors at the last value, so game time carries on.
		if (realtime < m_LastRealtime)
		{
			m_GameTimeAnchor = m_LastGameTime;
			m_RealtimeAnchor = realtime;
		}
		m_LastRealtime = realtime;
		// The small margin keeps a second of summed frame times from reading as 0.99999.
		m_LastGameTime = (int)(m_GameTimeAnchor + (long)(realtime - m_RealtimeAnchor + 0.001f));
		return m_LastGameTime;
	}

	/// <summary>
	/// Whole days of game time, so a new day starts at midnight UTC.
	/// </summary>
	public int GetGameDay()
	{
		return GetGameTime() / SECONDS_PER_GAME_DAY;
	}

	// ---------------------------------------------------------------------------------------------
	// Settings
	public Language GetLanguage()
	{
		return m_Language;
	}

	public void SetLangauge(Language language)
	{
		m_Language = language;
		Save();
	}

	/// <summary>
	/// Flag image of the chosen language; English until one is chosen.
	/// </summary>
	public string GetLanguageFlag()
	{
		Language language = (m_Language == Language.eNotSet) ? Language.eEnglish : m_Language;
		return "SVG/PNG/Flag_" + language.ToString().Substring(1) + ".png";
	}

	public bool GetAnalyticsEnabled()
	{
		return m_AnalyticsEnabled;
	}

	public void SetAnalyticsEnabled(bool enabled)
	{
		m_AnalyticsEnabled = enabled;
		Save();
	}

	public bool MinimalUI
	{
		get { return m_MinimalUI; }
		set
		{
			m_MinimalUI = value;
			Save();
		}
	}

	public bool CrossPromotionUsed
	{
		get { return m_CrossPromotionUsed; }
		set
		{
			m_CrossPromotionUsed = value;
			Save();
		}
	}

	public GameNotifications GameNotifications
	{
		get { return m_GameNotifications; }
	}

	// ---------------------------------------------------------------------------------------------
	// One-off popups. GameWorld calls the Process methods every frame once the world is loaded;
	// each waits until IsSafeToShowPopup.

	/// <summary>
	/// True on the HUD of a loaded world with the load screen gone, no popup up or queued behind a
	/// menu change, and the build menu closed.
	/// </summary>
	public bool IsSafeToShowPopup()
	{
		if (GameWorld.GetInstance() == null || !GameWorld.GetInstance().IsFullyLoaded())
		{
			return false;
		}
		if (MenuLayerLoadScreen.GetInstance() != null && !MenuLayerLoadScreen.GetInstance().IsFullyHidden())
		{
			return false;
		}
		if (MenuRoot.Instance().GetCurrentMenuName() != "HUD" || MenuRoot.Instance().IsChangingMenu())
		{
			return false;
		}
		if (MenuRoot.Instance().IsPopupShown() || MenuLayerHUDBuildMenu.IsOpen())
		{
			return false;
		}
		return true;
	}

	public bool HasSeenIAPWarning()
	{
		return m_HasSeenIAPWarning;
	}

	/// <summary>
	/// Shows the in-app purchase notice once, after the language is chosen; the intro tutorial
	/// waits for it to be acknowledged.
	/// </summary>
	public void ProcessIAPWarning()
	{
		if (m_HasSeenIAPWarning || m_IAPWarningShowing || m_Language == Language.eNotSet || !IsSafeToShowPopup())
		{
			return;
		}

		m_IAPWarningShowing = true;

		MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
		data.m_Title = "IAPWarningTitle";
		data.m_Message = "IAPWarning";
		data.AddOption("OK", OnIAPWarningAccepted, "SVG/PNG/Lozenge_Button.png");
		MenuLayerGenericPopup.QueuePopup(data);
	}

	private void OnIAPWarningAccepted(MenuLayerGenericPopup.PopupData data)
	{
		m_HasSeenIAPWarning = true;
		m_IAPWarningShowing = false;
		Save();
	}

	/// <summary>
	/// Shows each seasonal message whose dates include today, once per year.
	/// </summary>
	public void ProcessSeasonalMessages()
	{
		if (!m_HasSeenIAPWarning || !IsSafeToShowPopup())
		{
			return;
		}

		List<SettingsDatabase.SeasonalPopup> popups = SettingsDatabase.Instance().GetSeasonalPopups();
		for (int i = 0; i < popups.Count; i++)
		{
			SettingsDatabase.SeasonalPopup popup = popups[i];
			string key = popup.m_ID + "_" + popup.m_StartDate.Year;

			if (popup.IsWithinDateRange() && !m_SeasonalMessagesSeen.Contains(key))
			{
				m_SeasonalMessagesSeen.Add(key);

				MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
				data.m_Title = popup.m_Title;
				data.m_Message = popup.m_Body;
				data.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
				MenuLayerGenericPopup.QueuePopup(data);

				Save();
				// One message at a time; the next waits for this popup to close.
				return;
			}
		}
	}

	/// <summary>
	/// Asks for a rating once the player has reached RATE_APP_MIN_XP_LEVEL, until they rate or
	/// refuse. Each showing also counts as "remind me later".
	/// </summary>
	public void ProcessRateApp()
	{
		if (m_RateAppDone || GetGameTime() < m_RateAppNextTime)
		{
			return;
		}
		if (Economy.Instance().XpLevelTruncated < RATE_APP_MIN_XP_LEVEL || !IsSafeToShowPopup())
		{
			return;
		}

		m_RateAppNextTime = GetGameTime() + RATE_APP_REMIND_SECONDS;
		MenuRoot.Instance().QueuePopup("MenuLayerRateAppPopup");
		Save();
	}

	public void RateAppConfirm()
	{
		m_RateAppDone = true;
		Save();
		OpenAppPage();
	}

	public void RateAppRemindLater()
	{
		m_RateAppNextTime = GetGameTime() + RATE_APP_REMIND_SECONDS;
		Save();
	}

	public void RateAppNever()
	{
		m_RateAppDone = true;
		Save();
	}

	/// <summary>
	/// Opens this game's page in the platform's store.
	/// </summary>
	public void OpenAppPage()
	{
		string url = string.Empty;
		switch (MobilePlatform.GetCurrentVendor())
		{
			case MobilePlatform.Vendor.eUnknown:		break;
			case MobilePlatform.Vendor.eUnityEditor:	url = SettingsDatabase.Instance().GetStringSetting("AppPageURLIOS");		break;
			case MobilePlatform.Vendor.eApple:			url = SettingsDatabase.Instance().GetStringSetting("AppPageURLIOS");		break;
			case MobilePlatform.Vendor.eGoogle:			url = SettingsDatabase.Instance().GetStringSetting("AppPageURLGoogle");		break;
			case MobilePlatform.Vendor.eAmazon:			url = SettingsDatabase.Instance().GetStringSetting("AppPageURLAmazon");		break;
		}

		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}

	/// <summary>
	/// GameWorld sets this after loading a world at XP level 2 or more; the next safe moment then
	/// registers for notifications, which is when the device asks the player for permission.
	/// </summary>
	public void SetShouldProcessNotificationPopup(bool shouldProcess)
	{
		m_ShouldProcessNotificationPopup = shouldProcess;
	}

	public void ProcessNotificationRegistration()
	{
		if (!m_ShouldProcessNotificationPopup || !IsSafeToShowPopup())
		{
			return;
		}

		m_ShouldProcessNotificationPopup = false;
		m_GameNotifications.RegisterNotifications();
		Jet.Singleton<Analytics>.Instance().RegisterForPushNotifications();
	}

	// ---------------------------------------------------------------------------------------------
	// C4 mail account
	public bool IsC4LoginAvailable()
	{
		return !m_LoggedIntoC4Mail && !string.IsNullOrEmpty(WebViewManager.C4_LOGIN_URL);
	}

	public void SetLoggedIntoC4Mail()
	{
		m_LoggedIntoC4Mail = true;
		Save();
	}

	// ---------------------------------------------------------------------------------------------
	// Save and load
	private static string GetProfilePath()
	{
		return Path.Combine(Application.persistentDataPath, PROFILE_FILE_NAME);
	}

	public void Save()
	{
		JObject data = new JObject();
		data["Language"] = m_Language.ToString();
		data["Analytics"] = m_AnalyticsEnabled;
		data["MinimalUI"] = m_MinimalUI;
		data["CrossPromotionUsed"] = m_CrossPromotionUsed;
		data["IAPWarningSeen"] = m_HasSeenIAPWarning;
		data["SeasonalSeen"] = new JArray(m_SeasonalMessagesSeen.ToArray());
		data["RateAppDone"] = m_RateAppDone;
		data["RateAppNextTime"] = m_RateAppNextTime;
		data["C4LoggedIn"] = m_LoggedIntoC4Mail;
		data["MuteMusic"] = AudioManager.Instance().IsMusicMuted();
		data["MuteSFX"] = AudioManager.Instance().IsSFXMuted();
		data["GameTime"] = GetGameTime();
		m_GameNotifications.Serialize(ref data);

		try
		{
			File.WriteAllText(GetProfilePath(), data.ToString(Newtonsoft.Json.Formatting.None));
		}
		catch (Exception e)
		{
			Jet.Debug.LogError("PlayerProfile: could not save " + GetProfilePath() + ": " + e.Message);
		}
	}

	/// <summary>
	/// A missing or unreadable file leaves the defaults, as for a new player.
	/// </summary>
	private void Load()
	{
		long savedGameTime = 0;
		string path = GetProfilePath();

		if (File.Exists(path))
		{
			try
			{
				JObject data = JObject.Parse(File.ReadAllText(path));

				Language language;
				if (data["Language"] != null && Enum.TryParse((string)data["Language"], out language))
				{
					m_Language = language;
				}
				if (data["Analytics"] != null)			m_AnalyticsEnabled = (bool)data["Analytics"];
				if (data["MinimalUI"] != null)			m_MinimalUI = (bool)data["MinimalUI"];
				if (data["CrossPromotionUsed"] != null)	m_CrossPromotionUsed = (bool)data["CrossPromotionUsed"];
				if (data["IAPWarningSeen"] != null)		m_HasSeenIAPWarning = (bool)data["IAPWarningSeen"];
				if (data["RateAppDone"] != null)		m_RateAppDone = (bool)data["RateAppDone"];
				if (data["RateAppNextTime"] != null)	m_RateAppNextTime = (int)data["RateAppNextTime"];
				if (data["C4LoggedIn"] != null)			m_LoggedIntoC4Mail = (bool)data["C4LoggedIn"];
				if (data["GameTime"] != null)			savedGameTime = (long)data["GameTime"];
				if (data["MuteMusic"] != null)			AudioManager.Instance().MuteMusic((bool)data["MuteMusic"]);
				if (data["MuteSFX"] != null)			AudioManager.Instance().MuteSFX((bool)data["MuteSFX"]);

				JArray seasonal = data["SeasonalSeen"] as JArray;
				if (seasonal != null)
				{
					for (int i = 0; i < seasonal.Count; i++)
					{
						m_SeasonalMessagesSeen.Add(seasonal[i].ToString());
					}
				}

				m_GameNotifications.DeSerialize(data);
			}
			catch (Exception e)
			{
				Jet.Debug.LogError("PlayerProfile: could not load " + path + ": " + e.Message);
			}
		}

		m_GameTimeAnchor = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), savedGameTime);
		m_RealtimeAnchor = m_LastRealtime = Time.realtimeSinceStartup;
		m_LastGameTime = (int)m_GameTimeAnchor;
	}
}
