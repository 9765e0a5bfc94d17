/*
 * Runs an achievements menu page that lists achievements in a virtual scroll panel and lets the
 * player claim rewards from five visible slots. Instance finds the panel, Initialize attaches a
 * particle system to the SVG root, and EnterPage sizes the panel to the achievement count. While
 * focused, Process reads the shared menu event, claims the matching achievement, plays a tier
 * effect, saves and clears the event.
 */
using UnityEngine;
using Jet;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerHUDAchievements : MenuLayerYZMenu 
{
	enum MenuAction
	{
		eExit = 1501,
		eClaim0 = 1510,
		eClaim1 = 1511,
		eClaim2 = 1512,
		eClaim3 = 1513,
		eClaim4 = 1514,
	}

	/// <summary>
	/// Found in Instance and dereferenced by EnterPage and Process, so Instance has to run first.
	/// </summary>
	MenuScrollPanel m_ScrollPanel = null;
	/// <summary>
	/// Created once in Initialize and reused for every claim; each successful claim loads a new
	/// effect into it.
	/// </summary>
	SVGParticleSystem m_ParticleSystem = null;

	public MenuLayerHUDAchievements()
	{
	}

	public override bool Instance()
	{
		bool Ret = base.Instance();

		GetSVGResource().FindImage("ScrollArea").SetClipBox(true, true);

		m_ScrollPanel = FindScrollPanel("Scroll_Null");

		return Ret;
	}

	public override bool Initialize()
	{

		m_ParticleSystem = new SVGParticleSystem();
		GetSVGResource().GetHierarchy().GetRoot().AddChild(m_ParticleSystem);

		Singleton<LiveEditor>.Instance().RegisterObject(m_ParticleSystem, "Achievement 2D Particles", m_ParticleSystem.LiveEditorCallback);

		return(base.Initialize());
	}

	public override void EnterPage()
	{
		// Run base functionality
		base.EnterPage();

		AudioManager.Instance().PlaySFX("SFX_MenuSwipe", 1.0f, false);

		m_ScrollPanel.SetVirtualSize(AchievementsDatabase.Instance().GetAchievements().Count);
		m_ScrollPanel.RefreshItems();
	}

	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action)) return(false);
		return(true);
	}
	
	public override bool Animate()
	{
		bool Ret = base.Animate();
		
		return Ret;
	}



	public override void Process()
	{
		base.Process();

		// Can't do anything we don't have focus.
		if(!HasFocus()) return;


		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;

		if( menuEvent != 0 )
		{
			MenuAction action = (MenuAction)menuEvent;
			switch( action )
			{
			
			case MenuAction.eClaim0:
			case MenuAction.eClaim1:
			case MenuAction.eClaim2:
			case MenuAction.eClaim3:
			case MenuAction.eClaim4:
				{
					// The claim actions are consecutive from eClaim0 (1510), so this gives the visible
					// slot 0 to 4; e.g. eClaim2 (1512) maps to slot 2.
					int Index = menuEvent - (int)MenuAction.eClaim0;
					// Index is the on-screen slot; the panel turns it into the achievement shown
					// there after scrolling.
					int virtualIndex = m_ScrollPanel.GetVirtualIndex(Index);

					var achievements = AchievementsDatabase.Instance().GetAchievements();
					// Slots past the end of the list hold no achievement, so a claim on one does
					// nothing.
					if(virtualIndex < achievements.Count)
					{
						MenuOptionAchievementItem item = m_ScrollPanel.GetMenuOptions<MenuOptionAchievementItem>()[Index];
						// The result picks the tier and star: 1 bronze, 2 silver, 3 gold; e.g. 2
						// loads the silver effect at m_Stars[1]. Zero or less plays nothing.
						int claimed = achievements[virtualIndex].Claim();
						if(claimed > 0)
						{
							switch(claimed)
							{
							case 1: m_ParticleSystem.LoadSystem("2DVFX/Achieve_Bronze"); break;
							case 2: m_ParticleSystem.LoadSystem("2DVFX/Achieve_Silver"); break;
							case 3: m_ParticleSystem.LoadSystem("2DVFX/Achieve_Gold"); break;
							default: break;
							}
							m_ParticleSystem.SetPosition(item.m_Stars[claimed-1].GetWorldPosition());
							m_ParticleSystem.Trigger();
							AudioManager.Instance().PlaySFX("SFX_PositiveSmall", 1.0f, false);
						}
						m_ScrollPanel.RefreshItems();
						GameWorld.GetInstance().RequestAutoSave();
					}

					// Cleared whether or not anything was claimed, so the same event is not
					// handled again next frame.
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				}
				break;

			
			case MenuAction.eExit:
				{
					Close();
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				}
				break;
				}
		}
	}

	public void Close()
	{
		MenuRoot.Instance().StartMenu("HUD", false);
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}

}
