using UnityEngine;
using Newtonsoft.Json.Linq;
using Jet;
using Debug = Jet.Debug;

/// <summary>
/// The game's side of the rewarded video and offer wall service (Fyber). A watched advert leaves an
/// unclaimed reward that the menu which offered it takes with ResetUnclaimedRewards; unclaimed
/// rewards are saved. The service here is a stand-in that never has an advert or an offer wall.
/// </summary>
public class AdvertisingManager : Singleton<AdvertisingManager>
{
	private int m_NumUnclaimedRewards = 0;
	private bool m_RewardedVideoReady = false;

	private AdvertisingManager()
	{
	}

	/// <summary>
	/// Asks the service to get a rewarded video ready. The stand-in service never has one.
	/// </summary>
	public void PrepareFyberForRewardedVideo()
	{
		m_RewardedVideoReady = false;
		Debug.Log("AdvertisingManager: no rewarded video available");
	}

	public bool AreRewardedAdvertsAvailable()
	{
		return m_RewardedVideoReady;
	}

	public bool IsShowingAdvert()
	{
		return false;
	}

	/// <summary>
	/// A speed up can be paid with an advert when there is a cost to cover and an advert to show.
	/// </summary>
	public bool CanAdvertBeUsedToSpeedUp(int premiumCost)
	{
		return premiumCost > 0 && AreRewardedAdvertsAvailable();
	}

	public void AttemptToShowAdvert(bool rewarded = true, int placementID = 0)
	{
		if (AreRewardedAdvertsAvailable() == false)
		{
			Debug.Log("AdvertisingManager: no advert to show");
			return;
		}
	}

	public int GetNumUnclaimedRewards()
	{
		return m_NumUnclaimedRewards;
	}

	public void ResetUnclaimedRewards()
	{
		m_NumUnclaimedRewards = 0;
	}

	// -------------------------------------------------------------------------
	// Offer wall
	public bool IsOfferWallAvailable()
	{
		return false;
	}

	public void ShowOfferWall()
	{
		if (IsOfferWallAvailable() == false)
		{
			Debug.Log("AdvertisingManager: offer wall not available");
			return;
		}
	}

	/// <summary>
	/// Collects the currency earned on the offer wall. The stand-in service reports none.
	/// </summary>
	public void PollOfferWallRewards(bool force)
	{
	}

	// -------------------------------------------------------------------------
	// Save
	public void Serialize(ref JObject data)
	{
		data[SaveGameFormat.GetOptimisedID("UnclaimedRewards")] = m_NumUnclaimedRewards;
	}

	public void DeSerialize(JToken data)
	{
		// Older saves have no advertising block.
		if (data == null)
		{
			return;
		}

		JToken unclaimed = SaveGameFormat.GetProperty(data, "UnclaimedRewards");
		if (unclaimed != null)
		{
			m_NumUnclaimedRewards = (int)unclaimed;
		}
	}
}
