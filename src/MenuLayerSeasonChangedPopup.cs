/*
 * Shows a popup for the season that WeatherManager reports as current. When the page is entered it
 * picks an icon texture plus intro and perk text tags for spring, summer, autumn or winter. While
 * it has focus it waits for the confirm event and then removes itself. The three SVG elements are
 * looked up once in Instance and must exist before EnterPage runs.
 */
using UnityEngine;
using Jet;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerSeasonChangedPopup : MenuLayerMessageBox
{
	private SVGText m_Message;
	private SVGText m_Perk;
	private SVGImage m_Icon;

	public override bool Instance()
	{
		bool Ret = base.Instance();
		m_Message = GetSVGResource().FindText(@"Var:Message");
		m_Perk = GetSVGResource().FindText(@"Var:Perk");
		m_Icon = GetSVGResource().FindImage(@"Icon");
		return Ret;
	}

	public override void EnterPage()
	{
		base.EnterPage();
		// A season outside the four cases leaves the icon and texts as they were last set.
		switch(Singleton<WeatherManager>.Instance().GetCurrentSeason())
        {
        case WeatherManager.Season.eSpring:
        	m_Icon.SetTexture(@"SVG/PNG/SeasonIcon_Spring");
			m_Message.SetTextTag(@"NewSeasonSpringIntro");
			m_Perk.SetTextTag(@"NewSeasonSpringPerk");
            break;
        case WeatherManager.Season.eSummer:
        	m_Icon.SetTexture(@"SVG/PNG/SeasonIcon_Summer");
			m_Message.SetTextTag(@"NewSeasonSummerIntro");
			m_Perk.SetTextTag(@"NewSeasonSummerPerk");
			break;
        case WeatherManager.Season.eAutumn:
        	m_Icon.SetTexture(@"SVG/PNG/SeasonIcon_Autumn");
            m_Message.SetTextTag(@"NewSeasonAutumnIntro");
			m_Perk.SetTextTag(@"NewSeasonAutumnPerk");
			break;
        case WeatherManager.Season.eWinter:
        	m_Icon.SetTexture(@"SVG/PNG/SeasonIcon_Winter");
            m_Message.SetTextTag(@"NewSeasonWinterIntro");
			m_Perk.SetTextTag(@"NewSeasonWinterPerk");
            break;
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

	public override void Process()
	{
		base.Process();
		if(!HasFocus()) return;
	
		CameraController.GetInstance().SetMenusHasTouch();
	
		int Event = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if(Event != (int)eMenuEvent.eEvent_None)
		{
			switch((MenuAction)Event)
			{
				case MenuAction.eConfirm:
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuEvent.eEvent_None;
					Dismiss();
					break;
			}
		}
	}

	private enum MenuAction
	{
		/// <summary>
		/// Process casts MenuEvent to this enum and handles only 10000; any other non-empty code is
		/// left in MenuEvent unconsumed.
		/// </summary>
		eConfirm = 10000,
	}

	public void Dismiss()
	{
		// Removal is by name string, so it must match the name the popup was added under.
		MenuRoot.Instance().RemovePopup("MenuLayerSeasonChangedPopup");
		MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuEvent.eEvent_None;
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
