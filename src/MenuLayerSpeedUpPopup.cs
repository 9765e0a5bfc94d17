/*
 * Offers to finish a timed action early, either by paying premium currency or by watching an
 * advert. The caller supplies a confirm callback, a time-left callback and a message tag through
 * SetData, which must run before the page is entered. Each focused Process polls the time left and
 * converts it to a premium cost. It refreshes the labels and advert button only when that cost
 * changes, then handles exit, confirm and advert events. Both payment paths end in
 * TriggerConfirmation, which runs the confirm callback and records an analytics event.
 */
using UnityEngine;
using Jet;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerSpeedUpPopup : MenuLayerMessageBox
{
	public delegate void SpeedUpConfirmDelegate();
	public delegate int SpeedUpActionTimeLeftDelegate();

	SpeedUpConfirmDelegate m_SpeedUpConfirmDelegate;
	SpeedUpActionTimeLeftDelegate m_SpeedUpActionTimeLeftDelegate;

	private SVGText m_Body;
	private string m_MessageLocTag = string.Empty;

	private SVGText m_ButtonText;
	private SVGText m_timeLeftText;

	private SVGText m_PremiumCostText;
	
	/// <summary>
	/// -1 marks a cost not yet computed for this opening; EnterPage resets it so the labels are
	/// rebuilt.
	/// </summary>
	private int m_Cost = -1;
	
	private SVGEntity m_SpeedUpButton;
	private SVGEntity m_AdvertButton;
	
	private bool m_AdvertOptionEnabled = true;

	public void SetData(SpeedUpConfirmDelegate callback, SpeedUpActionTimeLeftDelegate timeLeftUpdate, string messageLocTag)
	{
		m_SpeedUpConfirmDelegate = callback;
		m_SpeedUpActionTimeLeftDelegate = timeLeftUpdate;
		m_MessageLocTag = messageLocTag;
	}

	public override bool Instance()
	{
		bool Ret = base.Instance();

		m_Body = GetSVGResource().FindText(@"Body");
		m_ButtonText = GetSVGResource().FindText(@"SpeedUpLabel");
		m_timeLeftText = GetSVGResource().FindText(@"timeLeftText");
		m_PremiumCostText = GetSVGResource().FindText(@"PremiumCost");
		m_SpeedUpButton = GetSVGResource().Find(@"SpeedUpButton");
		m_AdvertButton = GetSVGResource().Find(@"AdvertButton");
		
		m_ButtonText.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);

		SVGText AdvertButtonLabel = GetSVGResource().FindText(@"AdvertButtonLabel");
		AdvertButtonLabel.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
		
		return Ret;
	}

	public override void EnterPage()
	{
		base.EnterPage();
		
		// Clears rewards left over from earlier adverts, so only an advert watched while this
		// popup is open can pay for the speed-up.
		Singleton<AdvertisingManager>.Instance().ResetUnclaimedRewards();
		EventManager.Instance().TriggerEvent(@"openspd");
		m_Cost = -1;

		m_Body.SetTextTag(m_MessageLocTag);
	}

	private void InitAdvertOption()
	{
		m_AdvertOptionEnabled = Singleton<AdvertisingManager>.Instance().CanAdvertBeUsedToSpeedUp(m_Cost);
		
		m_AdvertButton.SetVisible(m_AdvertOptionEnabled);
		
		if(m_AdvertOptionEnabled)
		{
			// Mirrors the speed-up button across x = 0 from the advert button; with the advert
			// button at x = 120 the speed-up button goes to x = -120.
			m_SpeedUpButton.SetPositionX(-m_AdvertButton.GetPosition().x);		
		}
		else
		{
			m_SpeedUpButton.SetPositionX(0.0f);		
		}
	}
	
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action)) return false;

		return true;
	}
	
	public override bool Animate()
	{
		bool Ret = base.Animate();
		return Ret;
	}

	void TriggerConfirmation(bool advert)
	{
		int timeToComplete = 0;
		if (m_SpeedUpActionTimeLeftDelegate != null)
		{
			// Time left is read before the confirm callback runs, so the analytics event records
			// the time that was skipped.
			timeToComplete = m_SpeedUpActionTimeLeftDelegate();
		}
		m_SpeedUpConfirmDelegate();

		AnalyticsEvent actionSkipped = new AnalyticsEvent("actionSkipped");
		actionSkipped.SetParameter("action", m_MessageLocTag);
		actionSkipped.SetParameter("adWatched", advert);
		actionSkipped.SetParameter("premiumCurrencyCost", m_Cost);
		actionSkipped.SetParameter("timeToComplete", timeToComplete);
		Analytics.Instance().RecordEvent(actionSkipped);
	}
	
	private enum MenuAction
	{
		eExit = 10000,
		eConfirm,
		eAdvert,
	}

	public override void Process()
	{
		base.Process();
		
		// Stays visible during the exit animation so the popup can animate out after losing focus.
		SetVisible(HasFocus() || GetAnimState() == AnimState.eAnim_Out);
		
		if(!HasFocus()) return;
		
		if(Singleton<AdvertisingManager>.Instance().IsShowingAdvert())
		{
			return;
		}

		// An advert reward that arrives while the popup has focus completes the action with no
		// premium spent, and analytics records adWatched as true.
		if(m_AdvertOptionEnabled && Singleton<AdvertisingManager>.Instance().GetNumUnclaimedRewards() > 0)
		{
			Singleton<AdvertisingManager>.Instance().ResetUnclaimedRewards();
			TriggerConfirmation(true);
			MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuEvent.eEvent_None;
			Dismiss();
			return;
		}

		int timeLeft = 0;
		if (m_SpeedUpActionTimeLeftDelegate != null)
		{
			timeLeft = m_SpeedUpActionTimeLeftDelegate();
		}

		// With the action already finished, or no time-left callback at all, timeLeft stays at or
		// below zero and the popup closes.
		if(timeLeft <= 0)
		{
			Dismiss();
			return;
		}

		if(m_SpeedUpConfirmDelegate == null)
		{
			Dismiss();
			return;
		}
		
		m_timeLeftText.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

		int Cost = Singleton<Economy>.Instance().ConvertTimeToPremium(timeLeft);
		// Labels and the advert option are rebuilt only when the converted cost changes, not every
		// frame.
		if(Cost != m_Cost)
		{
			m_Cost = Cost;

			if(m_Cost <= Singleton<Economy>.Instance().Premium)
			{
				m_ButtonText.SetText(string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase(@"ExchangeForPremium"), m_Cost));
			}
			else
			{
				m_ButtonText.SetTextTag(@"GoToStore");
			}

			m_PremiumCostText.SetText(m_Cost.ToString());
			InitAdvertOption();
				
		}
		
		int Event = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if(Event != (int)eMenuEvent.eEvent_None)
		{
			switch((MenuAction)Event)
			{
				case MenuAction.eExit:
					Dismiss();
					break;
				case MenuAction.eConfirm:
					if(m_Cost <= Singleton<Economy>.Instance().Premium)
					{
						Economy.Instance().Premium -= m_Cost;
						TriggerConfirmation(false);
						Dismiss();
					}
					else
					{
						// Without enough premium this opens the store menu and keeps the popup;
						// the event is still cleared so the store is not opened again next frame.
						MenuRoot.Instance().StartMenu(@"IAP");
					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuEvent.eEvent_None;
					break;
				case MenuAction.eAdvert:
					if(m_AdvertOptionEnabled)
					{
						Singleton<AdvertisingManager>.Instance().AttemptToShowAdvert(true, 0);
					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuEvent.eEvent_None;
					break;
			}
		}
	}
	
	public void Dismiss()
	{
		MenuRoot.Instance().RemovePopup(@"MenuLayerSpeedUpPopup");
		MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuEvent.eEvent_None;
	}
	
	public int GetCost()
	{
		return m_Cost;
	}
	
	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
