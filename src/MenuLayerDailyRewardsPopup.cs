using System.Collections.Generic;
using Jet;
using Jet.Menus;
using Jet.SVG;
using UnityEngine;

/////////////////////////////////// DAILY REWARDS POPUP ////////////////////////////////////
public class MenuLayerDailyRewardsPopup : MenuLayerMessageBox
{
	SVGParticleSystem m_ParticleSystem;
	SVGImage m_RewardIconExitAnim;
	DailyRewardDatabase.DailyRewardData m_Prize = null;
	int m_PeopleToAward = 0; // for giving people as a reward
	bool m_AdvertAwardToApply = false; // should the following award be increased
	bool m_AdvertBoxOpen = false; // has the advert box been requested to open
	bool m_AdvertBoxUsed = false; // has the advert button been hit
	// aspect fixes
	SVGEntity m_AspectScaleNull = null;
	
	// shows the claimed reward count
	SVGText m_ClaimedRewardCountText;

	//Details for each day
	List<DailyRewardItem> m_DailyRewardItems = new List<DailyRewardItem>();

	class DailyRewardItem
	{
		public SVGText m_DayCount;
		public SVGText m_Amount;
		public SVGImage m_Icon;
		public SVGEntity m_Tick;
		public SVGEntity m_ClaimButton;
		public SVGEntity m_Claimed_NULL;
		public SVGEntity m_RewardFrame;

		public DailyRewardItem(SVGEntity root)
		{
			m_DayCount = root.Find(root, "DayCount", typeof(SVGText)) as SVGText;
			m_Amount = root.Find(root, "VAR:RewardAmount", typeof(SVGText)) as SVGText;
			m_Icon = root.Find(root, "RewardIcon01", typeof(SVGImage)) as SVGImage;
			m_Tick = root.Find(root, "Icon_Tick", typeof(SVGEntity));
			m_ClaimButton = root.Find(root, "ClaimButton_NULL", typeof(SVGEntity));
			m_Claimed_NULL = root.Find(root, "Claimed_NULL", typeof(SVGEntity));
			m_RewardFrame = root.Find<SVGEntity>("HUD_MedMeterFrame");
		}
	}
	public override bool Instance()
	{
		bool res = base.Instance();

		m_AspectScaleNull = GetSVGResource().Find("AspectScaleNull");

		// scale it on weird aspect ratios
		if (MenuRoot.Instance().IsIPadAspect())
			m_AspectScaleNull.SetScale(0.8f);
		else if (MenuRoot.Instance().IsIPhone4Aspect())
			m_AspectScaleNull.SetScale(0.7f);
		else
			m_AspectScaleNull.SetScale(0.9f);

		// to get the text to fit
		GetSVGResource().Find("AdvertPopupNull").SetShouldFlushText(true);

		m_ParticleSystem = new SVGParticleSystem();
		GetSVGResource().Find("FX_Burst").AddChild(m_ParticleSystem);

		GetSVGResource().Find("Close_NULL").SetVisible(false);
		m_RewardIconExitAnim = GetSVGResource().FindImage("ResourceIcon_Blank");

		m_ClaimedRewardCountText = GetSVGResource().FindText("ClaimedRewardCount");
		m_ClaimedRewardCountText.SetText(string.Empty);

		m_DailyRewardItems.Add(new DailyRewardItem(GetSVGResource().Find("Slot1_NULL")));
		m_DailyRewardItems.Add(new DailyRewardItem(GetSVGResource().Find("Slot2_NULL")));
		m_DailyRewardItems.Add(new DailyRewardItem(GetSVGResource().Find("Slot3_NULL")));
		m_DailyRewardItems.Add(new DailyRewardItem(GetSVGResource().Find("Slot4_NULL")));
		m_DailyRewardItems.Add(new DailyRewardItem(GetSVGResource().Find("Slot5_NULL")));
		m_DailyRewardItems.Add(new DailyRewardItem(GetSVGResource().Find("Slot6_NULL")));
		m_DailyRewardItems.Add(new DailyRewardItem(GetSVGResource().Find("Slot7_NULL")));
		return res;
	}

	public override void EnterPage()
	{
		base.EnterPage();

		m_ClaimedRewardCountText.SetText(string.Empty);

		// reset advert bools
		m_AdvertAwardToApply = false;
		m_AdvertBoxOpen = false;
		m_AdvertBoxUsed = false;
		m_PeopleToAward = 0;

		// stick information into the right reward places
		int rewardDay = Singleton<DailyRewardsManager>.Instance().GetRewardDay();
		for(int i = 0; i < m_DailyRewardItems.Count; i++)
		{
			DailyRewardItem rewardItem = m_DailyRewardItems[i];
			// Slot i shows the reward for day rewardDay + i, so slot 0 is always today's claimable
			// prize; with rewardDay 3 the slots show days 3 to 9.
			DailyRewardDatabase.DailyRewardData data = DailyRewardDatabase.Instance().GetDataForDay(rewardDay +i);

			string dayLocalised = DictionaryManager.GetPhraseFromDefultDictionary("DayN");
			rewardItem.m_DayCount.SetText(string.Format(dayLocalised, rewardDay+i));
			rewardItem.m_Amount.SetText("1");
			rewardItem.m_RewardFrame.SetVisible(true);

			// decide whether people is the reward we give - must be less than 35 people
			int population = GameWorld.GetInstance().GetPeopleManager().GetPopulationCount();
			bool okPopulation = (population < 35);
			// People are offered only while the population is under 35; otherwise a day that has
			// people falls through to the crate, coin or premium checks below.
			if(data.m_People > 0 && okPopulation != false)
			{
				rewardItem.m_Icon.SetTexture("SVG/PNG/ResourceIcon_People.png");
				// give people, yo
				if(i == 0)
				{
					// Only one person is awarded for today's slot whatever m_People holds, and
					// this value is what makes AwardPrize take the people branch instead of paying
					// m_Prize.
					m_PeopleToAward = 1;
					m_RewardIconExitAnim.SetTexture("SVG/PNG/ResourceIcon_People.png");
				}
			}
			else if(data.m_Crate == DailyRewardDatabase.DailyRewardDataType.eSmallCrate)
			{
				if(i == 0)
				{
					m_RewardIconExitAnim.SetTexture("SVG/PNG/ResourceIcon_LargeCrate.png");
				}
				rewardItem.m_Icon.SetTexture("SVG/PNG/ResourceIcon_LargeCrate.png");
			}
			else if(data.m_Crate == DailyRewardDatabase.DailyRewardDataType.eLargeCrate)
			{
				if(i == 0)
				{
					m_RewardIconExitAnim.SetTexture("SVG/PNG/ResourceIcon_LargeCrate.png");
				}
				rewardItem.m_Icon.SetTexture("SVG/PNG/ResourceIcon_LargeCrate.png");
			}
			else if(data.GetCoins() > 0)
			{
				if(i == 0)
				{
					m_RewardIconExitAnim.SetTexture("SVG/PNG/ResourceIcon_Coins.png");
				}
				rewardItem.m_Icon.SetTexture("SVG/PNG/ResourceIcon_Coins.png");
				rewardItem.m_Amount.SetText(data.GetCoins().ToString());
				rewardItem.m_RewardFrame.SetVisible(true);
			}
			else if(data.GetPremium() > 0)
			{
				if(i == 0)
				{
					m_RewardIconExitAnim.SetTexture("SVG/PNG/ResourceIcon_Premium.png");
				}
				rewardItem.m_Icon.SetTexture("SVG/PNG/ResourceIcon_Premium.png");
				rewardItem.m_Amount.SetText(data.GetPremium().ToString());
				rewardItem.m_RewardFrame.SetVisible(true);
			}
			else
			{
				Jet.Debug.LogError("Daily reward data is not a crate and has no coins or premium");
				if(i == 0)
				{
					m_RewardIconExitAnim.SetTexture("SVG/PNG/ResourceIcon_Coins.png");
				}
				// A day with no usable reward is given 10 coins so the slot still shows an amount;
				// this writes to the object handed back by the database, so it also changes what
				// AwardPrize pays for it.
				data.m_Coins = 10;
				rewardItem.m_Icon.SetTexture("SVG/PNG/ResourceIcon_Coins.png");
				rewardItem.m_Amount.SetText(data.GetCoins().ToString());
				rewardItem.m_RewardFrame.SetVisible(true);
			}

			//Refresh the buy buttons
			if (i == 0)
			{
				rewardItem.m_ClaimButton.SetVisible(true);
				rewardItem.m_Tick.SetVisible(false);
				rewardItem.m_Claimed_NULL.SetOpacity(1.0f);

				//Update stored Prize if this is the one to claim
				m_Prize = data;
			}
			else
			{
				rewardItem.m_ClaimButton.SetVisible(false);
				rewardItem.m_Tick.SetVisible(false);
				rewardItem.m_Claimed_NULL.SetOpacity(1.0f);
			}
		}
	}

	// some code happens when the popup exits
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action))
		{
			return false;
		}

		//Ensure everything gets ticked off
		Singleton<DailyRewardsManager>.Instance().OnDailyRewardSeen();
		return true;
	}

	public override bool Animate()
	{
		bool res = base.Animate();
		return res;	
	}

	// process the player clicking on the popup buttons
	public override void Process()
	{
        base.Process();

        // don't accept user input if goes out
        if (!HasFocus())
            return;

        // camera ignore zoom and shift if there is a menu up
        CameraController.GetInstance().SetMenusHasTouch();

        // MenuEvent is shared menu state; each handled case resets it to eDRNull so one button
        // press is not handled again on the next frame.
        eMenuActionExt menuAction = (eMenuActionExt)MenuRoot.Instance().GetMenuVars().MenuEvent;
        switch (menuAction)
        {
            case eMenuActionExt.eDRExit:
                // clear the queue
                MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuActionExt.eDRNull;
                Dismiss();
                break;

            case eMenuActionExt.eHitClaimButton:
                {
                    // With rewarded adverts available the claim opens the advert box instead of
                    // paying straight away; the prize is then paid once the box has closed.
                    if (Singleton<AdvertisingManager>.Instance().AreRewardedAdvertsAvailable())
                    {
                        // play the animation to open the advert box
                        GetSubAnimationPlayer(0).PlaySequence("AdvertIn", 0, 1.0f, false, 0.0f);
                        m_AdvertBoxOpen = true;
                    }
                    else
                    {
                        AwardPrize();
                    }
                    // clear the queue
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuActionExt.eDRNull;
                    break;
                }

            case eMenuActionExt.eAdvertPopUp:
                {
                    // if the advert box was opened and the animation has finished, enable the use click
                    if (m_AdvertBoxOpen && GetSubAnimationPlayer(0).Finished())
                    {
                        m_AdvertBoxUsed = true;
                    }
                    // clear the queue
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuActionExt.eDRNull;
                    break;
                }

            case eMenuActionExt.eAdvertShow:
                {
                    // clear the queue
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuActionExt.eDRNull;
                    // show the advert
                    Singleton<AdvertisingManager>.Instance().AttemptToShowAdvert();
                    break;
                }

            default:
                break;
        }
     
        //if the advert reward has come in react asap
        if(m_AdvertBoxOpen && GetSubAnimationPlayer(0).Finished() && Singleton<AdvertisingManager>.Instance().GetNumUnclaimedRewards() > 0)
        {
            Singleton<AdvertisingManager>.Instance().ResetUnclaimedRewards();
            m_AdvertAwardToApply = true;
            m_AdvertBoxUsed = true;
        }

        // only allow the crate to be awarded if the advert box has been used and the 'OUT' animation is playing
        if(m_AdvertBoxUsed && GetSubAnimationPlayer(0).Finished())
        {
            // play the closing animation and prevent more hits
            if(m_AdvertBoxOpen)
            {
                m_AdvertBoxOpen = false;
                GetSubAnimationPlayer(0).PlaySequence("AdvertOut", 0, 1.0f, false, 0.0f);
            }
            else // close the popup and give the player a prize
            {
                AwardPrize();
            }
        }
	}

	// calculate the player's prize and give it to them
	public void AwardPrize()
	{
		// The popup is removed before paying, so a claim can't come back through Process and be
		// paid twice.
		Dismiss();
		AudioManager.Instance().PlaySFX("SFX_PositiveSmall");

		// play a little VFX
		m_ParticleSystem.LoadSystem("2DVFX/LevelUpExplosion");
		m_ParticleSystem.Trigger();

		//Analytics - Record a Reward has been claimed
		AnalyticsEvent rewardClaimed = new AnalyticsEvent("dailyRewardClaimed");
		// The day is read before OnClaimDailyReward is called further down, so analytics records
		// the day that was claimed.
		rewardClaimed.SetParameter("dailyRewardDay", Singleton<DailyRewardsManager>.Instance().GetRewardDay().ToString());
		rewardClaimed.SetParameter("adWatched", m_AdvertAwardToApply);
		Singleton<Analytics>.Instance().RecordEvent(rewardClaimed);
		
		//Now award stored rewards as appropriate, as well as visual feedback to advert watched
		int rewardTextCount;
		// is this a people reward?
		if(m_PeopleToAward > 0)
		{
			// multiple by 2
			if(m_AdvertAwardToApply)
			{
				// A people reward skips OnClaimDailyReward, so the manager is not told about the
				// claim on this path.
				m_PeopleToAward *= 2;
				m_ClaimedRewardCountText.SetText("2");
			}
			// People are added as unclaimed rewards for the economy to hand out later, not placed
			// in the town directly.
			Singleton<Economy>.Instance().UnclaimedPeopleRewards += m_PeopleToAward;
			m_PeopleToAward = 0; 
		} 
		else if(m_Prize != null) 
		{ 
			Singleton<DailyRewardsManager>.Instance().OnClaimDailyReward(m_Prize, m_AdvertAwardToApply);
			switch(m_Prize.m_Crate)
			{
				case DailyRewardDatabase.DailyRewardDataType.eDayData:
				case DailyRewardDatabase.DailyRewardDataType.eNone:
				{
					// work out the reward
					rewardTextCount = 0;
					Singleton<Economy>.Instance().Coins += m_Prize.GetCoins();
					Singleton<Economy>.Instance().Premium += m_Prize.GetPremium();
					// The text shows the larger of coins and premium; with 50 coins and 0 premium
					// it shows 50, and after an advert 100.
					if(m_Prize.GetCoins() > m_Prize.GetPremium())
					{
						rewardTextCount = m_Prize.GetCoins();
					}
					else
					{
						rewardTextCount = m_Prize.GetPremium();
					}
					// multiple by 2 if the advert was watched
					if(m_AdvertAwardToApply)
					{
						// The advert doubles the reward by paying the same amounts a second time.
						Singleton<Economy>.Instance().Coins += m_Prize.GetCoins();
						Singleton<Economy>.Instance().Premium += m_Prize.GetPremium();						
						rewardTextCount *= 2;
					}
					// display it
					m_ClaimedRewardCountText.SetText(rewardTextCount.ToString());
					break;
				}

				// Crates give nothing here; the grant is left to OnClaimDailyReward, and the text
				// only shows "2" after an advert.
				case DailyRewardDatabase.DailyRewardDataType.eSmallCrate:
				{
					// +1 and possibly +2 coloured feedback
					if(m_AdvertAwardToApply)
					{
						m_ClaimedRewardCountText.SetText("2");
					}
					break;
				}
				case DailyRewardDatabase.DailyRewardDataType.eLargeCrate:
				{
					// +1 and possibly +2 coloured feedback
					if(m_AdvertAwardToApply)
					{
						m_ClaimedRewardCountText.SetText("2");
					}
					break;
				}
			}
		}		
	}

	// leave the popup
	public void Dismiss()
	{
		MenuRoot.Instance().RemovePopup("MenuLayerDailyRewardsPopup");
		MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuActionExt.eDRNull;
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
