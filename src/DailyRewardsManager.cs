using UnityEngine;
using Newtonsoft.Json.Linq;
using Jet;

/// <summary>
/// Tracks the login streak and daily crates, saved and restored through the save game manager.
/// </summary>
public class DailyRewardsManager : Singleton<DailyRewardsManager> {


	// Returns how many login rewards a player has claimed

	int m_RewardDay = -1;
	/// <summary>
	/// Starts far below any real game day so the first update after a fresh profile always counts
	/// as a new day.
	/// </summary>
	int m_GameDayOfLastUpdate = -100;

	// Flags: Used in save to tell if the reward is currently available
	bool m_TodaysRewardAvailable = false;

	// States for how many daily reward crates have been claimed
	int m_SmallCratesClaimed = 0;
	int m_LargeCratesClaimed = 0;

	// Flags for each crate, which get set at the start of a new day
	bool m_SmallCrateAvailable = false;
	bool m_LargeCrateAvailable = false;

	bool m_Deserialised = false;

	bool m_CratesSpawnedThisSession = false;
	
	private DailyRewardsManager(){

		
	}
	
	
	//call by other global classes
	public void Update()
	{
		// Nothing runs until save data has been applied, otherwise defaults would be treated as a
		// fresh streak and overwrite loaded progress.
		if(!m_Deserialised)
			return;
		// No need to update when not in a gameworld
		if(GameWorld.GetInstance() != null){
			

			if(GameWorld.GetInstance().IsFullyLoaded())
			{

				int gameday = PlayerProfile.Instance().GetGameDay();
				int dayInterval = gameday - m_GameDayOfLastUpdate;

				// Runs once per game day at most; the last-update day is stored even when the XP
				// level is too low, so that day is consumed without a reward.
				if(dayInterval > 0)
				{

					//No reward below the minimum xp level, if you need to test please 
					// change DAILY_REWARD_MIN_XP_LEVEL to 1
					if(Economy.Instance().XpLevelTruncated >= SettingsDatabase.Instance().GetIntSetting("DAILY_REWARD_MIN_XP_LEVEL"))
					{
						 m_TodaysRewardAvailable = true;


						// Crates granted earlier but not spawned this session are dropped when the
						// next day starts.
						if(!m_CratesSpawnedThisSession)
						{
							// If we missed crates in game last night, player can lose them completely.	
							
							m_SmallCrateAvailable = false;
							m_LargeCrateAvailable = false;
						}
						
						// Return to day one if reward day is not found. 
						if(m_RewardDay < 0)
						{
							m_RewardDay = 0;
							// Set to false so a player does not expect to be rewarded for returning 
							// but having not played for a period of time.
							m_TodaysRewardAvailable = false;
						}
						else{
							// SET THIS TO 1 IF THE DAY INTERVAL IS GREATER THEN 1
							if(dayInterval > 1)
								m_RewardDay = 1;
							else
								 m_RewardDay ++;
						}
						
					}
					m_GameDayOfLastUpdate = gameday;
				} else if(dayInterval < 0)	// clock potentially moved backward; ignore any login rewards already given
				{
					// Moving the day back only resets the reference, so the next reward needs a
					// day after the new value.
					m_GameDayOfLastUpdate = gameday;
				}
			}

			// Show popup when:
			// - Reward already available
			// - Game is not calculating seasonal change 
			// - Another loading screen is not showing, best to check MenuLayerLoadScreen
			// - There is no other popup showing
			// - We are at the HUD screen.
			if(m_TodaysRewardAvailable && !WeatherManager.Instance().HasSeasonChangePopupPending()
				&& GameWorld.GetInstance().ShouldShowLoading() == false
				&& MenuLayerLoadScreen.GetInstance().IsFullyHidden()
				&& MenuRoot.Instance().IsPopupShown(null) == false 
				&& MenuRoot.Instance().GetCurrentMenuName() == "HUD")
			{
				// Reward stays available until OnDailyRewardSeen clears it, so this can fire again
				// on later frames while conditions hold.
				MenuRoot.Instance().ShowPopup("MenuLayerDailyRewardsPopup");
			}
		}
	}

	public void OnDailyRewardSeen()
	{
		m_TodaysRewardAvailable = false;
	}

	/// <summary>
	/// Clears both crates first so only the crates granted by this claim remain available.
	/// </summary>
	public void OnClaimDailyReward(DailyRewardDatabase.DailyRewardData data, bool advertReward)
	{
		m_SmallCrateAvailable = false;
		m_LargeCrateAvailable = false;

		if(advertReward)
		{
			// An advert-backed claim of either crate type grants both crates.
			if(data.m_Crate == DailyRewardDatabase.DailyRewardDataType.eSmallCrate || data.m_Crate == DailyRewardDatabase.DailyRewardDataType.eLargeCrate)
			{
				m_LargeCrateAvailable = true;
				m_SmallCrateAvailable = true;	
				m_CratesSpawnedThisSession = true;
					return;
			}
		}
			if(data.m_Crate == DailyRewardDatabase.DailyRewardDataType.eSmallCrate)
			{
				m_SmallCrateAvailable = true;
				m_CratesSpawnedThisSession = true;
			}
			
			else if(data.m_Crate == DailyRewardDatabase.DailyRewardDataType.eLargeCrate)
			{
				m_LargeCrateAvailable = true;
				m_CratesSpawnedThisSession = true;
			}
	}

	// For world reference of daily crates
	public void ClaimCrate(RewardCrate.CrateType crate)
	{
		// Claims only when the requested type is currently available; otherwise data stays null
		// and nothing is granted.
		DailyRewardDatabase.DailyRewardData data = null;

		if(m_LargeCrateAvailable && (crate == RewardCrate.CrateType.eRewardLarge)){
			// The running claim count picks the crate contents, so each claim of the same type
			// advances to the next entry.
			data = DailyRewardDatabase.Instance().GetLargeCrate(m_LargeCratesClaimed);
			m_LargeCratesClaimed ++;
			m_LargeCrateAvailable = false;
		}
		else if(m_SmallCrateAvailable && (crate == RewardCrate.CrateType.eRewardSmall))
		{
			data = DailyRewardDatabase.Instance().GetSmallCrate(m_SmallCratesClaimed);
			m_SmallCratesClaimed ++;
			m_SmallCrateAvailable = false;
		}
		if(data != null)
		{
			ResourceBundle rb = new ResourceBundle();
			rb.m_Coins = data.GetCoins();
			rb.m_Premium = data.GetPremium();
			rb.SetResource(data.m_Item1, data.m_Item1Amount); 
			MenuLayerScavengePopup.SetData(rb);
			MenuRoot.Instance().QueuePopup("MenuLayerScavengePopup");
		}
		
		
	}
	//other global classes done.
	public bool IsSmallCrateAvailable()
	{
		return m_SmallCrateAvailable;
	}
	
	public bool IsLargeCrateAvailable()
	{
		return m_LargeCrateAvailable;
	}
	
	// Save game manager needs to serialise daily login rewards
    public void Serialize(ref JObject data)
    {
        if (data != null)
        {
			data["RewardDay"] = m_RewardDay;
            data["LastUpdate"] = m_GameDayOfLastUpdate;

			data["TAvail"] = m_TodaysRewardAvailable;   // Today's reward is available
			
			data["SmCrClaimed"] = m_SmallCratesClaimed;     // Small crates claimed
            data["LgCrClaimed"] = m_LargeCratesClaimed;     // Large crates claimed
			
			data["SmCrAvail"] = m_SmallCrateAvailable;   // Small crate available
            data["LgCrAvail"] = m_LargeCrateAvailable;   // Large crate available

        }
    }
	
	// Save game manager needs to deserialise daily login rewards
	public virtual void DeSerialize(JToken data)
    {
        // Keys absent from the save keep their current values; m_Deserialised is set even for null
        // data so updates can start.
        if (data != null)
        {
			if (data["RewardDay"] != null)
				m_RewardDay = (int)data["RewardDay"];
			
			if (data["LastUpdate"] != null)
				m_GameDayOfLastUpdate = (int)data["LastUpdate"];
			
			if (data["TAvail"] != null)
				m_TodaysRewardAvailable = (bool)data["TAvail"];
			
			if (data["SmCrClaimed"] != null)
				m_SmallCratesClaimed = (int)data["SmCrClaimed"];
			
			if (data["LgCrClaimed"] != null)
				m_LargeCratesClaimed = (int)data["LgCrClaimed"];
			
			if (data["SmCrAvail"] != null)
				m_SmallCrateAvailable = (bool)data["SmCrAvail"];
			
			if (data["LgCrAvail"] != null)
				m_LargeCrateAvailable = (bool)data["LgCrAvail"];
			
        }
		m_Deserialised = true;

    }

	public int GetRewardDay()
	{
		return m_RewardDay;
	}
	
	public bool RewardIsAvailable()
	{
		return m_TodaysRewardAvailable;
	}

}
