/*
 * Shows a menu of up to five option buttons and a name label over whichever building the game
 * world has selected, opening and closing it with the "Open" and "Close" sub-animations. Each
 * frame Process detects selection changes and may fire a building's only option at once instead of
 * opening. It also redraws the label when the building, level or build state changes, and refills
 * the buttons from the building's context list. LateProcess pins the menu to the building's screen
 * position, and HandleMenuActions maps button events back to that list.
 */
using System.Collections.Generic;

using Jet.Menus;
using Jet.SVG;

public class MenuLayerHUDContext : MenuLayerHUDBase
{
	/// <summary>
	/// Wraps the SVG nodes "Option{n}", "Option{n}Image" and "Option{n}Label" for one button slot,
	/// which starts hidden.
	/// </summary>
	public class SVGContextButton
	{
		public SVGImage m_Root = null;
		private SVGImage m_Icon = null;
		public SVGText m_Label = null;

		private bool m_Enabled = true;

		public SVGContextButton(int index, SVGResource svgResource)
		{
			m_Root = svgResource.FindImage(string.Format("Option{0}", index));
			m_Icon = svgResource.FindImage(string.Format("Option{0}Image", index));
			m_Label = svgResource.FindText(string.Format("Option{0}Label", index));

			m_Root.SetVisible(false);
		}

		/// <summary>
		/// An empty or null icon hides the whole slot; any other value sets the texture and shows
		/// it.
		/// </summary>
		public void SetIcon(string icon)
		{
			if (string.IsNullOrEmpty(icon) == true)
			{
				m_Root.SetVisible(false);
			}
			else
			{
				m_Icon.SetTexture(icon);
				m_Root.SetVisible(true);
			}
		}


		/// <summary>
		/// Only changes the stored flag and the icon's opacity, full or half; HandleMenuActions
		/// makes its own checks on clicks.
		/// </summary>
		public void SetEnabled(bool enabled)
		{
			m_Enabled = enabled;
			m_Icon.SetOpacity(m_Enabled ? 1.0f : 0.5f);
		}

		public bool IsEnabled()
		{
			return m_Enabled;
		}

		public void SetLabel(string text)
		{
			m_Label.SetTextTag(text);
		}
	}

	private bool m_Open = false;
	private SVGEntity m_Root = null;

	private Building m_SelectedBuilding = null;
	/// <summary>
	/// Building, level and build state the label was last drawn for; a change in any redraws it,
	/// and the language event nulls the building to force a redraw.
	/// </summary>
	private Building m_LastRefreshedBuilding = null;

	private UnityEngine.Vector2 m_SVGPostion = new UnityEngine.Vector2();

	private int m_LastRefreshedAtLevel = -1;

	private bool m_ShowBuildingName = true;
	private SVGText m_BuildingName = null;
	private SVGPanel m_BuildingNameBG = null;

	private SVGEntity m_OptionsOffsetNull = null;

	private List<ContextButton> m_ContextButtons = new List<ContextButton>();
	private List<SVGContextButton> m_SvgContextButtons = new List<SVGContextButton>();

	private Building.BuildState m_LastBuildState = Building.BuildState.eBuildState_Count;


	/// <summary>
	/// Building whose single auto-open option was already considered, so it isn't fired again for
	/// the same selection; cleared when the selection changes or is lost.
	/// </summary>
	private Building m_LastAutoContextBuilding = null;

	public MenuLayerHUDContext()
	{

	}

	public override bool Instance()
	{
		bool returnVal = base.Instance();

		m_Root = GetSVGResource().Find("ContextMenu_Root_NULL");
		m_BuildingName = GetSVGResource().FindText("BuildingName");
		m_BuildingNameBG = GetSVGResource().Find("BuildingNameBG") as SVGPanel;

		m_BuildingName.SetVisible(m_ShowBuildingName);

		SVGEntity optionsOffsetNull = GetSVGResource().Find("OptionsOffsetNull");
		m_OptionsOffsetNull = optionsOffsetNull;

		int[] possibleButtons = new int[] { 0, 1, 2, 3, 4 };
		for (int i = 0; i < possibleButtons.Length; i++)
		{
			m_SvgContextButtons.Add(new SVGContextButton(possibleButtons[i], GetSVGResource()));
		}

		EventManager.Instance().RegisterForEvent(OnLanguageSelect, "langSel");

		return returnVal;
	}

	public override void EnterPage()
	{
		base.EnterPage();

		for (int i = 0; i < m_SvgContextButtons.Count; i++)
		{
			m_SvgContextButtons[i].SetIcon(string.Empty);
		}
	}

	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if (!base.ExitPage(action))
		{
			return false;
		}

		// Exit waits until sub-animation 0 has finished.
		if (!GetSubAnimationPlayer(0).Finished())
			return false;

		return true;
	}

	public override bool Animate()
	{
		bool returnVal = base.Animate();
		return returnVal;
	}

	public override void Process()
	{
		base.Process();

		Building selectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();
		if (selectedBuilding != null)
		{
			bool refreshContextOptions = false;
			bool openContext = false;
			// A first selection while closed shows the root and opens; when already open,
			// selecting a different building reopens for it. Both wait for the sub-animation, and
			// button events are read only in the already-open case.
			if (m_Open == false && GetSubAnimationPlayer(0).Finished())
			{
				m_Root.SetVisible(true);
				openContext = true;
				m_Open = true;
				refreshContextOptions = true;
			}
			else if(GetSubAnimationPlayer(0).Finished())
			{
				if (m_SelectedBuilding != selectedBuilding)
				{
					m_SelectedBuilding = selectedBuilding;
					m_LastAutoContextBuilding = null;
					openContext = true;
					refreshContextOptions = true;
				}

				HandleMenuActions();
			}

			if (refreshContextOptions)
			{
				List<ContextButton> contextButtons = selectedBuilding.GetContextButtons();

				// When the building's only option is flagged m_AutoOpenIfOnlyOption and no menu
				// change or "Upgrade" menu is under way, that option runs and the menu is marked
				// closed instead of opening; a sub-animation under 1% through is stopped and the
				// root hidden.
				if(m_Open && selectedBuilding != m_LastAutoContextBuilding && 
					contextButtons.Count == 1 && 
					contextButtons[0].m_AutoOpenIfOnlyOption &&
					!MenuRoot.Instance().IsChangingMenu() &&
					MenuRoot.Instance().GetCurrentMenuName() != "Upgrade")
				{
					m_LastAutoContextBuilding = selectedBuilding;
					selectedBuilding.OnContextButton(contextButtons[0]);
					if (GetSubAnimationPlayer(0).GetNormalizedAnimFrame() < 0.01f)
					{
						GetSubAnimationPlayer(0).Stop();
						m_Root.SetVisible(false);
					}
					m_Open = false;
					openContext = false;
				}
				else
				{
					m_LastAutoContextBuilding = selectedBuilding;
				}
			}

			if (openContext)
			{
				// Force close context menu if we've opened a menu from taking to character
				if(MenuRoot.Instance().IsChangingMenu() || MenuRoot.Instance().GetCurrentMenuName() == "Upgrade")
				{
					m_Open = false;
					openContext = false;
				}
			}

			if (openContext)
			{
				GetSubAnimationPlayer(0).QueueSequence("Open", 0, 1.0f, false, 0.0f);
				m_OptionsOffsetNull.SetPositionY(selectedBuilding.GetContextMenuYOffset());
			}
		}
		else
		{
			// An open menu plays "Close" once its animation is done; on a later frame, with that
			// finished too, the root is hidden.
			if (m_Open == true && GetSubAnimationPlayer(0).Finished())
			{
				m_LastAutoContextBuilding = null;
				m_Open = false;
				GetSubAnimationPlayer(0).QueueSequence("Close", 0, 1.0f, false, 0.0f);
			}
			else if (m_Open == false && GetSubAnimationPlayer(0).Finished())
			{
				m_Root.SetVisible(false);
				m_LastAutoContextBuilding = null;
			}
		}

		m_SelectedBuilding = selectedBuilding;
		if (m_Open && m_SelectedBuilding != null)
		{
			// Redraws when the building, its level or its build state changed; the name falls back
			// to the raw tag when the dictionary gives null or empty.
			if (m_LastRefreshedBuilding != m_SelectedBuilding || (m_LastRefreshedBuilding != null && 
					m_LastRefreshedAtLevel != m_SelectedBuilding.GetLevel() ||
					m_LastBuildState != m_SelectedBuilding.GetBuildState()))
			{
				string message = DictionaryManager.Instance().GetDictionary().GetPhrase(selectedBuilding.GetNameTag());
				if (message == null || message == string.Empty)
				{
					message = selectedBuilding.GetNameTag();
				}

				if (m_ShowBuildingName)
				{
					m_BuildingName.SetText(message);
				}
				RefreshBG(m_BuildingName, m_BuildingNameBG);

				m_LastBuildState = m_SelectedBuilding.GetBuildState();
				m_LastRefreshedBuilding = m_SelectedBuilding;
				m_LastRefreshedAtLevel = m_SelectedBuilding.GetLevel();
			}

			List<ContextButton> contextButtons = selectedBuilding.GetContextButtons();
			SetContextButtons(contextButtons);

		}
		// Fades at 3.5 per second while a popup shows (1 to 0 in about 0.29 s) and rises at 3.0
		// per second while open; otherwise opacity holds.
		float opacity = m_Root.GetOpacity();
		if (MenuRoot.Instance().IsPopupShown() == true)
		{
			opacity -= UnityEngine.Time.deltaTime * 3.5f;
		}
		else if (m_Open == true)
		{
			opacity += UnityEngine.Time.deltaTime * 3.0f;
		}
		opacity = UnityEngine.Mathf.Clamp(opacity, 0.0f, 1.0f);
		m_Root.SetOpacity(opacity);
	}


	private static void RefreshBG(SVGText label, SVGPanel bg)
	{
		MenuLayerHUDProgressIndicators.HarvestItem.RefreshBG(label, bg);
	}

	/// <summary>
	/// Moves the option row 92.5 units per button, centred at three: 185 for zero or one, 0 for
	/// three, -185 for five; other counts leave it in place.
	/// </summary>
	private void SetOptionsXOffset()
	{
		switch (m_ContextButtons.Count)
		{
			case 0:
				m_OptionsOffsetNull.SetPositionX(185);
				break;
			case 1:
				m_OptionsOffsetNull.SetPositionX(185);
				break;
			case 2:
				m_OptionsOffsetNull.SetPositionX(92.5f);
				break;
			case 3:
				m_OptionsOffsetNull.SetPositionX(0);
				break;
			case 4:
				m_OptionsOffsetNull.SetPositionX(-92.5f);
				break;
			case 5:
				m_OptionsOffsetNull.SetPositionX(-185);
				break;
		}
	}

	public override void LateProcess()
	{
		base.LateProcess();

		// Until a building has been refreshed, the root stays at the last computed position,
		// starting at (0,0).
		if (m_LastRefreshedBuilding != null)
		{
			UnityEngine.Camera camera = CameraController.GetInstance().GetCamera();
			m_SVGPostion = WorldSpaceToSVGSpace(m_LastRefreshedBuilding.transform.position, camera);
		}

		m_Root.SetPosition(m_SVGPostion);
	}
	private void HandleMenuActions()
	{
		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if (menuEvent != (int)MenuInputHandler.eMenuEvents.eNothing)
		{
			// Events 301–305 become slots 0–4. Event 310 becomes slot 0 only when there is exactly
			// one option and is cleared either way. Other events are left uncleared.
			int bottonIndex = menuEvent - 301;

			if (menuEvent == 310)
			{
				if (m_ContextButtons.Count == 1)
					bottonIndex = 0;
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuInputHandler.eMenuEvents.eNothing;
			}

			if( bottonIndex >= 0 && bottonIndex < m_SvgContextButtons.Count)
			{
				// A slot with no option still clears the event. On a destroyed building, an option
				// that can't run on damage attempts a repair and keeps the menu open; otherwise
				// the option runs and the menu closes.
				if(bottonIndex < m_ContextButtons.Count)
				{
					if(m_ContextButtons[bottonIndex].m_CanPerformOnDamagedBuilding == false && m_SelectedBuilding.IsDestroyed() == true)
					{
						m_SelectedBuilding.AttemptRepair();
					}
					else
					{
						m_SelectedBuilding.OnContextButton(m_ContextButtons[bottonIndex]);
						m_Open = false;
						GetSubAnimationPlayer(0).QueueSequence("Close", 0, 1.0f, false, 0.0f);
					}
				}
				
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuInputHandler.eMenuEvents.eNothing;
			}
		}
	}

	private void SetContextButtons(List<ContextButton> contextButtons)
	{
		SetOptionsXOffset();

		m_ContextButtons = contextButtons;
		for(int i = 0; i < m_SvgContextButtons.Count; i++)
		{
			if(i >= contextButtons.Count)
			{
				m_SvgContextButtons[i].SetIcon(string.Empty);
				m_SvgContextButtons[i].SetLabel(string.Empty);
			}
			else
			{
				// A slot is dimmed when its option can't run on the destroyed building or is
				// forced grey; the label is the title, or the option ID when the title is empty.
				m_SvgContextButtons[i].SetEnabled((contextButtons[i].m_CanPerformOnDamagedBuilding || !m_SelectedBuilding.IsDestroyed()) && !contextButtons[i].m_ForceShowGreyedOut);
				m_SvgContextButtons[i].SetIcon(contextButtons[i].m_Icon);
				if(string.IsNullOrEmpty(contextButtons[i].m_Title))
				{
					m_SvgContextButtons[i].SetLabel(contextButtons[i].m_ID);
				}
				else
				{
					m_SvgContextButtons[i].SetLabel(contextButtons[i].m_Title);
				}
			}
		}
	}

	/// <summary>
	/// Returns the first slot whose label text equals title exactly, or null.
	/// </summary>
	public Jet.SVG.SVGEntity FindContextButton(string title)
	{
		for(int i = 0; i < m_SvgContextButtons.Count; i++)
		{
			if(m_SvgContextButtons[i].m_Label.GetText() == title)
			{
				return m_SvgContextButtons[i].m_Root;
			}
		}

		return null;
	}

	public bool IsFullyOpen()
	{
		return m_Open && GetSubAnimationPlayer(0).Finished();
	}

    private void OnLanguageSelect(object data)
    {
        m_LastRefreshedBuilding = null;
    }
}
