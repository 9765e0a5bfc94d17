/*
 * Lets the player pick a display language from a row of icons, then return to an earlier menu.
 * Instance looks up the selection ring, the confirm button and one icon per language, and stores
 * the icons in the same order as the language values of MenuAction. While focused, each Process
 * call reads the shared menu event and maps a language action to a list index. It stores that
 * language in the player profile and moves the ring onto its icon. Confirm restarts the menu named
 * by the static previous-menu field, and a successful exit raises the "langSel" event.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerLanguageSelect : MenuLayer
{
	/// <summary>
	/// Static so SetPreviousMenu can set it before this layer is shown; Confirm returns to this
	/// menu, or to "HUD" if it was never set.
	/// </summary>
	private static string m_PreviousMenu = "HUD";

	private SVGEntity m_SelectionHighlight = null;
	private SVGEntity m_ConfirmButton = null;

	public enum MenuAction
	{
		eConfirm = 1801,

		eEnglish = 1810,
		eFrench,
		eItalian,
		eGerman,
		eSpanish,
		ePortugueuse,
		eBrazilian,
		eTurkish,
		eRussian,
		eArabic,
	}

	private class LanguageIcon
	{
		public SVGEntity m_Icon = null;
		public PlayerProfile.Language m_Language = PlayerProfile.Language.eNotSet;

		public LanguageIcon(PlayerProfile.Language lang, SVGEntity icon)
		{
			m_Language = lang;
			m_Icon = icon;
		}
	}

	/// <summary>
	/// Order must match MenuAction from eEnglish onward, because Process indexes this list by an
	/// action's offset from eEnglish.
	/// </summary>
	private List<LanguageIcon> m_LanguageIcons = new List<LanguageIcon>();

	public override bool Instance()
	{
		bool bSuccess = base.Instance();

		m_SelectionHighlight = GetSVGResource().Find("SelectionRing");
		m_ConfirmButton = GetSVGResource().Find("Confirm_Null");
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eEnglish, GetSVGResource().Find("English_Null")));
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eFrench, GetSVGResource().Find("French_Null")));
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eItalian, GetSVGResource().Find("Italian_Null")));
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eGerman, GetSVGResource().Find("German_Null")));
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eSpanish, GetSVGResource().Find("Spanish_Null")));
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.ePortuguese, GetSVGResource().Find("Portuguese_Null")));
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eBrazilianPortuguese, GetSVGResource().Find("BrazilianPortuguese_Null")));
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eTurkish, GetSVGResource().Find("Turkish_Null")));
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eRussian, GetSVGResource().Find("Russian_Null")));
		m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eArabic, GetSVGResource().Find("Arabic_Null")));

		return bSuccess;
	}

	public override void EnterPage()
	{
		base.EnterPage();

		// With no language stored the ring stays hidden; otherwise it is placed on the stored
		// language's icon, and if no icon matches, the ring keeps its previous state.
		if (PlayerProfile.Instance().GetLanguage() == PlayerProfile.Language.eNotSet)
		{
			m_SelectionHighlight.SetVisible(false);
		}
		else
		{
			for (int i = 0; i < m_LanguageIcons.Count; ++i)
			{
				if (m_LanguageIcons[i].m_Language == PlayerProfile.Instance().GetLanguage())
				{
					m_SelectionHighlight.SetVisible(true);
					m_SelectionHighlight.SetPosition(m_LanguageIcons[i].m_Icon.GetWorldPosition());
					break;
				}
			}
		}
	}

	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if (!base.ExitPage(action))
		{
			return false;
		}

		// Raised only after the base exit succeeds.
		EventManager.Instance().TriggerEvent("langSel", null);

		return true;
	}

	public override void Process()
	{
		base.Process();

		if (!HasFocus())
		{
			return;
		}

		// tell the camera the menus are using touch - so hide the aim point
		CameraController.GetInstance().SetMenusHasTouch();

		// Confirm is shown only once a language is stored, so the page cannot be confirmed before
		// a choice is made.
		m_ConfirmButton.SetVisible(PlayerProfile.Instance().GetLanguage() != PlayerProfile.Language.eNotSet);

		int iMenuAction = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if (iMenuAction != 0)
		{
			MenuAction action = (MenuAction)MenuRoot.Instance().GetMenuVars().MenuEvent;
			switch(action)
			{
			case MenuAction.eConfirm:
				MenuRoot.Instance().StartMenu(m_PreviousMenu, false);
				// Clearing the event stops it from being handled again on the next frame; events
				// this switch does not handle are left untouched.
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eEnglish:
			case MenuAction.eFrench:
			case MenuAction.eItalian:
			case MenuAction.eGerman:
			case MenuAction.eSpanish:
			case MenuAction.ePortugueuse:
			case MenuAction.eBrazilian:
			case MenuAction.eTurkish:
			case MenuAction.eRussian:
			case MenuAction.eArabic:
				// Example: eGerman is 1813, so index is 1813 - 1810 = 3, the fourth icon added in
				// Instance, which is German.
				int index = iMenuAction - (int)MenuAction.eEnglish;
				PlayerProfile.Instance().SetLangauge(m_LanguageIcons[index].m_Language);
				m_SelectionHighlight.SetPosition(m_LanguageIcons[index].m_Icon.GetWorldPosition());
				m_SelectionHighlight.SetVisible(true);
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			default:
				break;
			}
		}
	}

	public static void SetPreviousMenu(string name)
	{
		m_PreviousMenu = name;
	}
}
