/*
 * Switches between menu pages held in a static MenuListResource shared by all instances. Instance
 * attaches the list's layers and pages as child nodes, and Initialize deactivates every page and
 * queues the default page. StartMenu only records the next page and enters the changing state;
 * Process then asks the current page and ExitPage to finish leaving, retrying each frame until
 * both agree, then swaps pages and runs the enter hooks. With no next page and termination
 * requested, it counts down a terminate timer instead.
 */
using System.Collections.Generic;
using System.Resources;
using UnityEngine;

using Jet.SVG;
using Jet.Menus;

namespace Jet.Menus
{
	public class Menus : JETNode
	{
	    private enum eMenuState
	    	{
	    		eState_Idle,
	    		eState_Changing,
	    		eState_Terminating
	    	}
	    
		private enum ControllerCount
		{
			/// <summary>
			/// Players 0 to 3; the constructor maps each player to the controller of the same
			/// number.
			/// </summary>
			eMaxControllers = 4
		}
		
		private eMenuState m_State;
		private int m_LastInputPlayer;

		private int[] m_ControllerID = new int[(int)ControllerCount.eMaxControllers];

		private MenuPage m_CurrentMenu = null;
		private MenuPage m_LastMenu = null;
		private MenuPage m_NextMenu = null;
		private eMenuAction m_ExitAction;

		private bool m_TerminateSceneWhenFinished = false;

		private float m_IdleTimer = 0;
		private float m_TerminateTimer = 0;
		private float m_TerminateDelay = 0;
		
		private bool m_InputEnabled = false;
		
		private bool m_HasTouchControl = false;
		private string m_PreviousMenu = string.Empty;

		public static MenuListResource m_MenuList = null;
		
		public Menus ()
		{
			for (int i=0; i < (int)ControllerCount.eMaxControllers; ++i)
			{
				m_ControllerID[i] = i;
			}
		}
		
		public static void SetMenusList(string filename)
		{
			m_MenuList = new MenuListResource (filename);
		}
		
		public static MenuListResource AddToMenuList(string filename, bool spreadOverFrames = false)
		{
			// The first call creates the list from filename, so spreadOverFrames only applies to
			// later loads into the same list.
			if (m_MenuList == null)
			{
				SetMenusList(filename);
			}
			else
			{
				m_MenuList.Load(filename, spreadOverFrames);
			}
			
			return m_MenuList;
		}
		
		public override bool Instance ()
		{
			return base.Instance () && AttatchChildern();
		}
		
		public bool AttatchChildern()
		{
			// Returns false until the list has loaded, which makes Instance fail. An empty page
			// list returns true without attaching layers.
			if(m_MenuList.IsLoaded())
			{
				if(m_MenuList.m_MenuPages.Count == 0){
					return true;	
				}
				
				for(int i=0; i< m_MenuList.m_MenuLayers.Count; ++i)
				{
					// Layers already under this node are logged but still get SetMenus; pages
					// already attached below also skip deactivation and manager setup.
					if(m_MenuList.m_MenuLayers[i].GetParent() == this)
					{
						Debug.Log(string.Format("{0} Already attatched to menus skipping", m_MenuList.m_MenuLayers[i].GetName()));
					}
					else
					{
						AttachNode(m_MenuList.m_MenuLayers[i]);
					}
					m_MenuList.m_MenuLayers[i].SetMenus(this);
				}
				
				for(int i=0; i< m_MenuList.m_MenuPages.Count; ++i)
				{
					if(m_MenuList.m_MenuPages[i].GetParent() == this)
					{
						Debug.Log(string.Format("{0} Already attatched to menus skipping", m_MenuList.m_MenuPages[i].GetName()));
					}
					else
					{
						AttachNode(m_MenuList.m_MenuPages[i]);	
						m_MenuList.m_MenuPages[i].SetPageActive(false);
						m_MenuList.m_MenuPages[i].SetMenuManager(this);
					}
				}
				
				// Re-shows the current page after every page was attached inactive.
				if(null != m_CurrentMenu){
					m_CurrentMenu.SetPageActive(true);
				}
				return true;
			}
			return false;
		}
		
		public override bool Initialize ()
		{
			MenuPage startPage = GetStartPage();
			
			m_State = eMenuState.eState_Idle;
			
			//dynamic menu content
			InitializeNewContent();
			
			for(int i=0; i< m_MenuList.m_MenuPages.Count; ++i)
			{
				m_MenuList.m_MenuPages[i].SetPageActive(false);
			}

			if(startPage != null)
			{
				// m_ExitAction still holds its default here; the switch completes on the next
				// Process.
				StartMenu(startPage, m_ExitAction);
			}

			return base.Initialize ();
		}
		
		
		public void InitializeNewContent()
		{
			for(int i = 0; i< m_MenuList.m_MenuActions.Count; ++i)
			{
				m_MenuList.m_MenuActions[i].Initialize();
			}
		}
		
		public virtual MenuPage GetStartPage()
		{
			for(int c = 0; c < m_MenuList.m_MenuPages.Count; c++){
				if(m_MenuList.m_MenuPages[c].IsDefault()){
					return m_MenuList.m_MenuPages[c];
				}
			}
			
			return null;
		}
		
		
		public void StartMenu(string menuName, eMenuAction action = eMenuAction.eAction_Select, bool forceReEnter = false)
		{
			MenuPage menuPage = FindMenu(menuName);
			StartMenu(menuPage, action, forceReEnter);
		}
		
		public bool IsChangingMenu()
		{
			if (null == m_NextMenu)
			{
				return false;	
			}
			else
			{
				return (m_CurrentMenu != m_NextMenu);	
			}
		}
		
		public void StartMenu(MenuPage page, eMenuAction action = eMenuAction.eAction_Select, bool forceReEnter = false)
		{
			// Requesting the current page does nothing unless forceReEnter. The current page loses
			// focus now but stays active until Process finishes its exit; a second call before
			// then replaces the queued page and action.
			if (page == m_CurrentMenu && !forceReEnter)
			{
				return;
			}

			if(m_CurrentMenu != null)
			{
				m_CurrentMenu.SetFocus(false);
				
				// Unnamed pages are not recorded, so GetPreviousMenu keeps the last named page.
				if (m_CurrentMenu.GetName().Length > 0)
				{
					m_PreviousMenu = m_CurrentMenu.GetName();	
				}
			}
			
			m_NextMenu = page;
			
			m_ExitAction = action;
			m_IdleTimer = 0;
			m_State = eMenuState.eState_Changing;
			if(false == m_InputEnabled)
			{
				EnableInput(true);
			}

		}

		public MenuPage FindMenu(string menuName)
		{
			for(int i=0; i< m_MenuList.m_MenuPages.Count; ++i)
			{
				// Returns the first page whose name compares equal, or null.
				if(0 == menuName.CompareTo(m_MenuList.m_MenuPages[i].GetName()))
				{
					return m_MenuList.m_MenuPages[i];
				}
			}
			
			return null;
		}
		
		public MenuLayer FindMenuLayer(string menuLayerName)
		{	
			for(int i=0; i< m_MenuList.m_MenuLayers.Count; ++i)
			{
				if(0 == menuLayerName.CompareTo(m_MenuList.m_MenuLayers[i].GetName()))
				{
					return m_MenuList.m_MenuLayers[i];
				}
			}
			
			return null;
		}
		
		public List<MenuLayer> GetMenuLayers()
		{
			List<MenuLayer> menus = null;
			
			if(m_MenuList != null)
			{
				menus = m_MenuList.m_MenuLayers;
			}
			
			return menus;
		}

		public override void Process ()
		{
			// Input updates every frame before the state step, whatever the state.
			MenuControllers.UpdateInput();
			switch(m_State)
			{
			case eMenuState.eState_Idle:
				m_IdleTimer += g_PollRate;
				break;
			case eMenuState.eState_Changing:
			{
				bool exit = true;
				if(m_CurrentMenu != null)
				{
					// The page's ExitPage runs first; this manager's ExitPage is asked only once
					// the page agrees. If either returns false the state stays Changing and both
					// are asked again next frame.
					exit = m_CurrentMenu.ExitPage(m_ExitAction) && ExitPage();
					
					if(exit)
					{
						m_CurrentMenu.SetPageActive(false);
					}
				}
				
				if(exit)
				{
					m_State = eMenuState.eState_Idle;
					m_LastMenu = m_CurrentMenu;
					m_CurrentMenu = m_NextMenu;
					m_NextMenu = null;
					m_State = eMenuState.eState_Idle;
					if(m_CurrentMenu != null)
					{
						
						m_CurrentMenu.SetPageActive(true);
						m_CurrentMenu.SetFocus(true);
						// The enter hook brackets the page's own EnterPage: true before it, false
						// after.
						EnterPage(true);
						m_CurrentMenu.EnterPage();
						EnterPage(false);
					}
					else if(m_TerminateSceneWhenFinished)
					{
						SceneWillTerminate();
						m_State = eMenuState.eState_Terminating;
						m_TerminateTimer = m_TerminateDelay;
					}
				}
			}
			break;
			case eMenuState.eState_Terminating:
				// Counts down from m_TerminateDelay and may go below zero; nothing here leaves
				// this state.
				m_TerminateTimer -= g_PollRate;
				break;
			}
			base.Process ();
		}

		void EnableInput(bool enable)
		{
			m_InputEnabled = enable;
		}
		
		void ClearInput()
		{
		}

		public virtual void EnterPage(bool beforeMenuPage)
		{
		}

		public virtual bool ExitPage()
		{
			return true;
		}
		
		public virtual void SceneWillTerminate()
		{
		}
		
		void SetTerminateDelay(float t)
		{
			m_TerminateDelay = t;
		}

		MenuListResource GetMenuList()
		{
			return m_MenuList;
		}
		
		public void SetTouchControl(bool b)
		{
			m_HasTouchControl = b;
		}
		
		public bool HasTouchControl()
		{
			return m_HasTouchControl;
		}
		
		public void SetControllerForPlayer(int playerNum, int controllerID)
		{
			// playerNum must be 0 to 3, the size of m_ControllerID.
			m_ControllerID[playerNum] = controllerID;
		}
		
		public int GetControllerForPlayer(int playerNum)
		{
			return m_ControllerID[playerNum];
		}
		
		public void SetLastInputPlayer(int playerNum)
		{
			m_LastInputPlayer = playerNum;
		}
		
		public int GetLastInputPlayer()
		{
			return m_LastInputPlayer;
		}
		
		public bool IsIdle()
		{
			return m_State == eMenuState.eState_Idle;
		}
		
		public void ResetIdleTimer()
		{
			m_IdleTimer = 0;
		}
		
		public bool PageChanging()
		{
			// Same test as IsChangingMenu.
			return m_NextMenu != null && m_CurrentMenu != m_NextMenu;
		}
		
		public bool PageExiting()
		{
			// True for the whole exit, which may span several frames.
			return m_State == eMenuState.eState_Changing;	
		}
		
		public bool MenuFinished()
		{
			// True after a switch to a null page, once no further page is queued.
			return m_CurrentMenu == null && m_NextMenu == null && m_State == eMenuState.eState_Idle;
		}
		
		void TerminateSceneWhenFinished()
		{
			m_TerminateSceneWhenFinished = true;	
		}
		
		public MenuPage GetCurrentMenu()
		{
			return m_CurrentMenu;	
		}
		
		public MenuPage GetNextMenu()
		{
			return m_NextMenu;	
		}
		
		public MenuPage GetLastMenu()
		{
			return m_LastMenu;
		}
		
		public string GetPreviousMenu()
		{
			return m_PreviousMenu;
		}
	}
}
