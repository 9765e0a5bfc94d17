using UnityEngine;
using Jet.SVG;

using Jet.Menus;

public class MenuVars 
{

	/// <summary>
	/// The hud menu event.
	/// </summary>
	private int m_HUDMenuEvent = 0;
	
	private int m_MenuEvent = 0;
	
	private bool m_Paused = false;
	
	private bool m_BackButton = false;
	
	public MenuVars()
	{
	}
	
	
	/// <summary>
	/// Refers what the player wants to do in the current menu . More often than not it will refer to what level to start.
	/// DO NOT Use this as a determiner of the current menu state!!!
	/// </summary>
    public int MenuEvent
	{
		get
		{
			return m_MenuEvent;
		}
		
		set
		{
			m_MenuEvent = value;
		}
	}
	
	/// <summary>
	/// Refers what the player has selected in the hud. More often than not it will refer to reseting the game state.
	/// </summary>
	public int HUDMenuEvent
	{
		get
		{
			return m_HUDMenuEvent;
		}
		
		set
		{
			m_HUDMenuEvent = value;
		}
	}
	
	
	/// <summary>
	/// Indicates whether the game was paused through the menus and is therefore operated by them alone so should not
	/// be overridden by the main game.
	/// </summary>
	public bool Paused{
		get{
			return m_Paused;
		}
		set{
			m_Paused = value;
		}
	}
	
	public bool BackButton{
		get{
			return m_BackButton;
		}
		set{
			m_BackButton = value;
		}
	}

	/// <summary>
	/// Auto-property starting at 0.
	/// </summary>
	public int StoreSubMenu
	{
		get;
		set;
	}
	
	/// <summary>
	/// Writes are discarded and reads always return 0.
	/// </summary>
	public int CoalitionBadge
	{
		set
		{
		}
		get
		{
			int badgeId = 0;
			return badgeId;
		}
	}
}
