/*
 * Shows the level-up reward screen with up to three reward slots, a sparkle burst and fanfare, an
 * optional share button, and an offer to watch a rewarded advert for extra coins. Callers must
 * pass the rewards to the static SetRewards before the page is entered, since EnterPage asserts
 * they are set and ExitPage clears them. Process keeps the camera on the camp fire, redraws the
 * level text and handles menu events. Sub animation player 1 runs the advert popup and gates every
 * button. IsShowing reports a static flag that is set on entry and cleared on exit.
 */
using Jet;
using Jet.Menus;
using Jet.SVG;
using System.Collections.Generic;
using UnityEngine;

public class MenuLayerHUDLevelUp : MenuLayerHUDBase
{
	private enum MenuAction
	{
		eClose = 701,
		eShare,
		eAdvertNoThanks,
		eAdvertYes
	}

	private SVGParticleSystem m_ParticleSystem;

	private SVGText m_LevelText;

	private List<SVGImage> m_RewardImages = new List<SVGImage>();

	private List<SVGEntity> m_RewardObjects = new List<SVGEntity>();

	private List<SVGText> m_RewardAmounts = new List<SVGText>();

	private List<SVGText> m_RewardTitles = new List<SVGText>();

	private SVGEntity m_FBShare;

	private SVGEntity m_RewardsNull;

	private static ResourceBundle m_Rewards;

	private static bool m_IsShowing;

	/// <summary>
	/// Set once an advert reward is claimed; RefreshRewards then shows double coins, and closing
	/// adds the coins once more.
	/// </summary>
	private bool m_AdvertAwardToApply;

	/// <summary>
	/// True while the advert popup is shown; it blocks close and share and enables the advert
	/// buttons.
	/// </summary>
	private bool m_AdvertBoxOpen;

	/// <summary>
	/// True once the advert was rewarded or declined, so the popup is not offered again during this
	/// showing.
	/// </summary>
	private bool m_AdvertBoxUsed;

	private bool m_ShouldClose;

	public override bool Instance()
	{
		bool ret = base.Instance();
		m_LevelText = GetSVGResource().FindText("LevelDisplay");
		GetSVGResource().Find("AdvertPopupNull").SetShouldFlushText(bFlushText: true);
		m_RewardsNull = GetSVGResource().Find("Rewards_NULL");
		m_RewardImages.Add(GetSVGResource().FindImage("Rewards_Icon1"));
		m_RewardImages.Add(GetSVGResource().FindImage("Rewards_Icon2"));
		m_RewardImages.Add(GetSVGResource().FindImage("Rewards_Icon3"));
		m_RewardObjects.Add(GetSVGResource().Find("Reward1_NULL"));
		m_RewardObjects.Add(GetSVGResource().Find("Reward2_NULL"));
		m_RewardObjects.Add(GetSVGResource().Find("Reward3_NULL"));
		m_RewardAmounts.Add(GetSVGResource().FindText("VAR:Rewards1"));
		m_RewardAmounts.Add(GetSVGResource().FindText("VAR:Rewards2"));
		m_RewardAmounts.Add(GetSVGResource().FindText("VAR:Rewards3"));
		m_RewardTitles.Add(GetSVGResource().FindText("Reward1_Title"));
		m_RewardTitles.Add(GetSVGResource().FindText("Reward2_Title"));
		m_RewardTitles.Add(GetSVGResource().FindText("Reward3_Title"));
		m_FBShare = GetSVGResource().Find("FB_Share");
		m_ParticleSystem = new SVGParticleSystem();
		// The particle system sits under the explosion node; EnterPage loads and triggers it.
		GetSVGResource().Find("VFX_SparkleExplosion_NULL").AddChild(m_ParticleSystem);
		GetSVGResource().FindText("SHARE").SetFontSize(50f);
		return ret;
	}

	public override void EnterPage()
	{
		base.EnterPage();
		// Advert flags are per showing, so each level-up can offer the advert again.
		m_AdvertAwardToApply = false;
		m_AdvertBoxOpen = false;
		m_AdvertBoxUsed = false;
		m_ShouldClose = false;
		AnalyticsEvent analyticsEvent = new AnalyticsEvent("levelUp");
		analyticsEvent.SetParameter("levelUpName", "LEVEL " + Singleton<Economy>.Instance().XpLevelTruncated);
		Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
		AICharacter.SetGlobalCelebration(bFlag: true);
		if (CampFireVFX.s_CampFireVFX != null)
		{
			CampFireVFX.s_CampFireVFX.TriggerBoostVFX();
		}
		m_IsShowing = true;
		Jet.Debug.Assert(m_Rewards != null, "LevelUp: Rewards are null! Did you call SetRewards?");
		Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eLevelUp);
		RefreshRewards();
		m_FBShare.SetVisible(GameConfig.FB_ENABLED);
		m_ParticleSystem.LoadSystem("2DVFX/LevelUpExplosion");
		AudioManager.Instance().PlaySFX("SFX_LevelUpFanfare");
		GetSubAnimationPlayer(0).PlaySequence("In");
		m_ParticleSystem.Trigger();
		MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20f);
	}

	private void RefreshRewards()
	{
		// Slots are filled in the order coins, premium, people, then each positive resource;
		// anything past the third slot is dropped.
		for (int i = 0; i < m_RewardObjects.Count; i++)
		{
			m_RewardObjects[i].SetVisible(visible: false);
		}
		int filledSlots = 0;
		if (m_Rewards.m_Coins > 0 && filledSlots < m_RewardObjects.Count)
		{
			m_RewardObjects[filledSlots].SetVisible(visible: true);
			m_RewardImages[filledSlots].SetTexture("HUD_Icon_Currency.png");
			if (m_AdvertAwardToApply)
			{
				// After an advert reward the coin slot shows twice the amount, e.g. 50 becomes
				// 100.
				m_RewardAmounts[filledSlots].SetText((m_Rewards.m_Coins * 2).ToString());
			}
			else
			{
				m_RewardAmounts[filledSlots].SetText(m_Rewards.m_Coins.ToString());
			}
			m_RewardTitles[filledSlots].SetTextTag("Coins");
			filledSlots++;
		}
		if (m_Rewards.m_Premium > 0 && filledSlots < m_RewardObjects.Count)
		{
			m_RewardObjects[filledSlots].SetVisible(visible: true);
			m_RewardImages[filledSlots].SetTexture("HUD_Icon_PremiumCurrency.png");
			m_RewardAmounts[filledSlots].SetText(m_Rewards.m_Premium.ToString());
			m_RewardTitles[filledSlots].SetTextTag("Premium");
			filledSlots++;
		}
		if (m_Rewards.m_People > 0 && filledSlots < m_RewardObjects.Count)
		{
			m_RewardObjects[filledSlots].SetVisible(visible: true);
			m_RewardImages[filledSlots].SetTexture("HUDResourceIcon_People.png");
			m_RewardAmounts[filledSlots].SetText(m_Rewards.m_People.ToString());
			// The singular title is used only for exactly one person.
			if (m_Rewards.m_People == 1)
			{
				m_RewardTitles[filledSlots].SetTextTag("Person");
			}
			else
			{
				m_RewardTitles[filledSlots].SetTextTag("People");
			}
			filledSlots++;
		}
		{
			foreach (KeyValuePair<string, int> resource in m_Rewards.m_Resources)
			{
				if (resource.Value > 0)
				{
					if (filledSlots < m_RewardObjects.Count)
					{
						m_RewardObjects[filledSlots].SetVisible(visible: true);
						Singleton<Economy>.Instance().SetResourceIcon(m_RewardImages[filledSlots], resource.Key);
						m_RewardAmounts[filledSlots].SetText(resource.Value.ToString());
						m_RewardTitles[filledSlots].SetTextTag(resource.Key);
						filledSlots++;
					}
				}
			}
		}
		// Centres the row by slot count: e.g. coins and premium fill two slots and shift the row
		// to -198, while zero or three slots use -397.
		switch (filledSlots)
		{
		case 1:
			m_RewardsNull.SetPositionX(0f);
			break;
		case 2:
			m_RewardsNull.SetPositionX(-198f);
			break;
		default:
			m_RewardsNull.SetPositionX(-397f);
			break;
		}
	}

	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if (!base.ExitPage(action))
		{
			return false;
		}
		// Cleared so that the next showing needs a fresh SetRewards call.
		m_Rewards = null;
		m_IsShowing = false;
		m_AdvertBoxOpen = false;
		m_AdvertBoxUsed = false;
		AICharacter.SetGlobalCelebration(bFlag: false);
		EventManager.Instance().TriggerEvent("lvlClose");
		MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20f);
		return true;
	}

	public override void Process()
	{
		base.Process();
		if (!HasFocus())
		{
			return;
		}
		if (CameraController.GetInstance() != null && CampFire.GetInstance() != null)
		{
			CameraController.GetInstance().ScrollTowardsWorldPoint(CampFire.GetInstance().transform.position);
			CameraController.GetInstance().SetMenusHasTouch();
		}
		string phrase = DictionaryManager.Instance().GetDictionary().GetPhrase("LevelDisplay");
		// The dictionary phrase is a format string, and the level is cut to an int before it is
		// inserted.
		m_LevelText.SetText(string.Format(phrase, ((int)Singleton<Economy>.Instance().XpLevel).ToString()));
		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if (menuEvent != 0)
		{
			switch ((MenuAction)menuEvent)
			{
			case MenuAction.eClose:
				// Ignored while the popup is open or its animation is still playing.
				if (!m_AdvertBoxOpen && GetSubAnimationPlayer(1).Finished())
				{
					// With coins to reward, an unused advert and adverts available, the popup is
					// shown instead of closing; a later close then takes the else branch.
					if (m_Rewards.m_Coins > 0 && !m_AdvertBoxUsed && Singleton<AdvertisingManager>.Instance().AreRewardedAdvertsAvailable())
					{
						GetSubAnimationPlayer(1).PlaySequence("AdvertIn");
						m_AdvertBoxOpen = true;
					}
					else if (GetSubAnimationPlayer(1).Finished())
					{
						if (m_AdvertAwardToApply)
						{
							// Adds the reward coins once more to match the doubled amount shown.
							Singleton<Economy>.Instance().Coins += m_Rewards.m_Coins;
						}
						GameWorld.GetInstance().RequestAutoSave();
						MenuRoot.Instance().StartMenu("HUD", bHistory: false);
					}
				}
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eShare:
				if (!m_AdvertBoxOpen && GetSubAnimationPlayer(1).Finished())
				{
					// The event is cleared only when share runs, so a press during the popup
					// animation stays pending and is retried next frame.
					FacebookManager.Instance().Share();
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				}
				break;
			case MenuAction.eAdvertNoThanks:
				if (m_AdvertBoxOpen && GetSubAnimationPlayer(1).Finished())
				{
					m_AdvertBoxUsed = true;
					m_AdvertBoxOpen = false;
					GetSubAnimationPlayer(1).PlaySequence("AdvertOut");
					GameWorld.GetInstance().RequestAutoSave();
					MenuRoot.Instance().StartMenu("HUD", bHistory: false);
				}
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eAdvertYes:
				if (m_AdvertBoxOpen && GetSubAnimationPlayer(1).Finished())
				{
					// The reward is not applied here; Process polls the advertising manager's
					// unclaimed rewards below.
					Singleton<AdvertisingManager>.Instance().AttemptToShowAdvert();
				}
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			}
		}
		// An advert reward was claimed, so it is consumed from the manager and the slots are
		// redrawn with doubled coins.
		if (m_AdvertBoxOpen && GetSubAnimationPlayer(1).Finished() && Singleton<AdvertisingManager>.Instance().GetNumUnclaimedRewards() > 0)
		{
			Singleton<AdvertisingManager>.Instance().ResetUnclaimedRewards();
			m_AdvertAwardToApply = true;
			m_AdvertBoxUsed = true;
			RefreshRewards();
		}
		// Closes the popup once it is used and its animation has finished, replaying the fanfare
		// and effect if the reward was earned; the player then leaves with another close event.
		if (m_AdvertBoxUsed && GetSubAnimationPlayer(1).Finished() && m_AdvertBoxOpen)
		{
			m_AdvertBoxOpen = false;
			GetSubAnimationPlayer(1).PlaySequence("AdvertOut");
			if (m_AdvertAwardToApply)
			{
				m_ParticleSystem.LoadSystem("2DVFX/LevelUpExplosion");
				AudioManager.Instance().PlaySFX("SFX_LevelUpFanfare");
			}
		}
	}

	public static void SetRewards(ResourceBundle rewards)
	{
		m_Rewards = rewards;
	}

	public static bool IsShowing()
	{
		return m_IsShowing;
	}
}
