using UnityEngine;
using System.Collections.ObjectModel;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

/// <summary>
///  Handles initialisation of and progress tracking for achievements.
/// </summary>
class AchievementManager
{
	private static AchievementManager	s_Instance;
	
	private bool 						m_UserIsAuthenticated = false;

	/// <summary>
	/// Starts true so the first call scans the database once even before any stat update.
	/// </summary>
	private bool 						m_IsWaitingToReportProgress = true;
	
	private AchievementManager()
    {
		// Add debug menu entries
		CreateDebugEntries();
		
		// Register for stats updates
		EventManager.Instance().RegisterForEvent(OnStatUpdated, "statup");
    }
	
	/// <summary>
	/// Singleton
	/// </summary>
	public static AchievementManager 	Instance()
	{
		if(s_Instance == null)
		{
			// The constructor registers for "statup" and adds the debug entries, so both happen
			// once, on first access.
			s_Instance = new AchievementManager();
		}
	
		return(s_Instance);
		
	} // end of Instance()

	/// <summary>
	/// If the stats are updated we need to connect soon as possible with the 
	/// achievement manage if that is possible.
	/// </summary>
	private void OnStatUpdated(object data)
	{
		m_IsWaitingToReportProgress = true;
	}

	/// <summary>
	/// If required this function report the achievements.
	/// </summary>
	public void ReportProgressIfRequired()
	{
		if (m_IsWaitingToReportProgress==false) {
			return;
		}
		
		bool somethingWasReported = false;
		ReadOnlyCollection<AchievementData> achievements = AchievementsDatabase.Instance().GetAchievements();
		for (int i = 0; i < achievements.Count; i++)
		{
			AchievementData achievement = achievements[i];
			if (achievement.m_NeedsReporting == true)
			{
				// The flag is cleared only once the progress has been sent, so progress made while
				// the user is not signed in is sent after the sign-in.
				if (UserIsAuthenticated() == true)
				{
					ReportProgress(achievement.GetPlatformID(), achievement.GetAchievementCompitionPercentage());
					achievement.m_NeedsReporting = false;
				}
				somethingWasReported = true;
			}
		}
		// Another scan only happens after the next "statup" event.
		m_IsWaitingToReportProgress = false;
		
		if (somethingWasReported == true)
		{
			// This fires whenever a flagged achievement was found, even if nothing was sent because
			// the user was not signed in, so the HUD counts the stars to claim again.
			EventManager.Instance().TriggerEvent("achvrep",null);
		}
	}
	
	/// <summary>
	/// Gets whether or not the user has been authenticated.
	/// </summary>
	/// <returns><c>true</c> if the user is authenticated, <c>false</c> otherwise.</returns>
	public bool UserIsAuthenticated()
	{
		return(m_UserIsAuthenticated);
	}

	/// <summary>
	/// Trys to authenticate user using game specific code for initialising and sugning in.
	/// </summary>
	public void Authenticate()
	{
		MobilePlatform.Vendor vendor = MobilePlatform.GetCurrentVendor();
		switch(vendor)
		{
		case MobilePlatform.Vendor.eApple:
			GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
			Social.localUser.Authenticate(ProcessAuthentication);
			break;
		case MobilePlatform.Vendor.eGoogle:
			//Activate the Google Play Games Bridge. This must only be done once before any API usage
			GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
			// Activation must come before Social.localUser is used, so that sign-in goes through
			// Play Games.
			GooglePlayGames.PlayGamesPlatform.Activate();
			//Google Play Services login. Use authenticated user instance for API interactions.
			Social.localUser.Authenticate(ProcessAuthentication);		
		break;
		case MobilePlatform.Vendor.eAmazon:
			// Social.Active must point at GameCircle before Authenticate, or the sign-in goes to
			// the default platform.
			Social.Active = GameCircleSocial.Instance;
			Social.localUser.Authenticate(ProcessAuthentication);
		break;
		}
	}

	/// <summary>
	/// Process the results of the authentication. If successful then load the achievements.
	/// </summary>
	/// <param name="success">If set to <c>true</c> success.</param>
	public void ProcessAuthentication(bool success)
	{
		if (success) 
		{
			// This is the only place the flag is set; a later failed sign-in leaves it true.
			m_UserIsAuthenticated = true;
			Jet.Debug.Log ("Authenticated, checking achievements");
			// The next check sends the progress flagged before the sign-in.
			m_IsWaitingToReportProgress = true;
			
			// Get local copy of achievement data
			Social.Active.LoadAchievements (ProcessLoadedAchievements);
		} 
		else 
		{
			Jet.Debug.Log ("Achievements failed to authenticate");
		}
	}

	/// <summary>
	/// Processes the loaded achievements and logs their states.
	/// </summary>
	/// <param name="achievements">Achievements.</param>
	public void ProcessLoadedAchievements(IAchievement[] achievements) 
	{
		if (achievements.Length == 0) 
		{
			Jet.Debug.Log ("No achievements recorded");
		} 
		else 
		{
			Jet.Debug.Log ("Got " + achievements.Length + " achievements");
			for(int i = 0; i < achievements.Length; i++) 
			{
				Jet.Debug.Log (string.Format ("{0}: {1}% ({2})", achievements [i].id, achievements [i].percentCompleted, achievements [i].lastReportedDate));
			}
		}
	}

	/// <summary>
	/// Report achievement progress to platform.
	/// </summary>
	public void ReportProgress(string name, float totalProgress)
	{
		if (UserIsAuthenticated() == true)
		{
			// Some platforms we only report complete acheivements as we need to report then as uncompleted the first time.
			bool ignoreReport = MobilePlatform.GetCurrentVendor() == MobilePlatform.Vendor.eGoogle && totalProgress < 100.0f;
			if (ignoreReport == true)
			{
				totalProgress = 0.0f;
			}
			
			Jet.Debug.Log ("ReportProgress: " + name + " " + totalProgress);
			Social.Active.ReportProgress (name, totalProgress, (bool result) => {
				if (result) 
				{
					Jet.Debug.Log ("Successfully reported achievement progress");
				} 
				else 
				{
					Jet.Debug.Log ("Failed to report achievement");
				}
			});
		}
		else
		{
			Jet.Debug.Log ("ReportProgress not possible. User is not authenticated");
		}
	}
	
	/// <summary>
	/// Creates the debug entries.
	/// </summary>
	private void CreateDebugEntries()
	{
		Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ONLINE/ACHIEVEMENTS", "WATER_CARRIER 001%", DBGProgress);
		Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("ONLINE/ACHIEVEMENTS", "WATER_CARRIER 100%", DBGComplete);
		
	} // end of CreateDebugEntries()

	/// <summary>
	/// Dbgs the progress.
	/// </summary>
	private void DBGProgress()
	{
		// 1.0 means 1 percent, matching the menu label; on Google this is sent as 0.
		Instance().ReportProgress("yearzero_WATER_CARRIER", 1.0f);
	}
	
	/// <summary>
	/// Dbgs the complete.
	/// </summary>
	private void DBGComplete()
	{
		Instance().ReportProgress("yearzero_WATER_CARRIER", 100.0f);
	}
}
