using System;
using System.Collections.Generic;
using UnityEngine;
using Jet;
using Jet.Menus;
using Jet.SVG;

/// <summary>
/// The game's menus. Made once by the game's start code (new MenuRoot()), it loads the menu list
/// (every layer with its view, options and scroll panels, and the pages), then each frame (Update)
/// polls the touches, changes page when asked, shows the popups and the two overlays (the load
/// screen and the tutorial messages) and runs every shown layer: Process, LateProcess, Animate,
/// Render; after the frame's updates (LateUpdate) the removed popups play out.
/// </summary>
public class MenuRoot
{
	public const string c_MenuListFile = "Menus/MenuList.xml";

	/// <summary>
	/// Render groups in drawing order; a layer with no group (or an unknown one) draws as "".
	/// </summary>
	private static readonly string[] s_RenderGroups = { "vignette", "", "top1", "top2", "top3", "top4", "top5" };

	private static MenuRoot s_Instance = null;

	private Menus m_Menus;
	private MenuVars m_MenuVars = new MenuVars();
	private Keyboard m_Keyboard = new Keyboard();
	private SDSSpriteRenderer m_SpriteRenderer;
	private TexturePageLoader m_TexturePages;

	/// <summary>
	/// Shown popups, bottom to top; the top one has focus.
	/// </summary>
	private List<MenuLayer> m_Popups = new List<MenuLayer>();
	private List<string> m_QueuedPopups = new List<string>();
	private List<MenuLayer> m_ExitingPopups = new List<MenuLayer>();

	/// <summary>
	/// Layers shown over every page and popup (the tutorial messages and the load screen).
	/// </summary>
	private List<MenuLayer> m_Overlays = new List<MenuLayer>();

	/// <summary>
	/// The page that TextureLoadTransition starts once the load screen has gone.
	/// </summary>
	private string m_TransitionMenu = null;

	public static MenuRoot Instance()
	{
		return s_Instance;
	}

	public MenuRoot() : this(c_MenuListFile)
	{
	}

	public MenuRoot(string menuListFile)
	{
		s_Instance = this;

		m_SpriteRenderer = new SDSSpriteRenderer();
		// The texture page loader is a component, as the world's managers have theirs.
		m_TexturePages = new GameObject("MenuRoot").AddComponent<TexturePageLoader>();
		m_TexturePages.LoadTexturePages();

		MenuLayer.UpdateScreenEdges();
		MenuControllers.ResetTouchData();
		GameActions.RegisterActions();

		// Builds every layer (by reflection, from its class attribute) and page of the list.
		Menus.SetMenusList(menuListFile);
		m_Menus = new Menus();

		List<MenuLayer> layers = Menus.m_MenuList.m_MenuLayers;
		for (int i = 0; i < layers.Count; i++)
		{
			layers[i].SetMenus(m_Menus);
			if (layers[i] is MenuLayerMessage || layers[i] is MenuLayerLoadScreen)
			{
				m_Overlays.Add(layers[i]);
			}
		}
		// The load screen draws over the messages.
		m_Overlays.Sort((a, b) => (a is MenuLayerLoadScreen ? 1 : 0) - (b is MenuLayerLoadScreen ? 1 : 0));

		List<MenuPage> pages = Menus.m_MenuList.m_MenuPages;
		for (int i = 0; i < pages.Count; i++)
		{
			pages[i].SetMenuManager(m_Menus);
			pages[i].SetPageActive(false);
		}

		for (int i = 0; i < layers.Count; i++)
		{
			MenuLayer layer = layers[i];
			Call(() => layer.Instance());
		}
		for (int i = 0; i < layers.Count; i++)
		{
			MenuLayer layer = layers[i];
			Call(() => layer.Initialize());
		}

		// Initialises the options' actions and starts the default page, if the list has one.
		m_Menus.Initialize();

		for (int i = 0; i < m_Overlays.Count; i++)
		{
			m_Overlays[i].EnterPage();
		}
	}

	/// <summary>
	/// One frame of the menus; the game calls it once per frame.
	/// </summary>
	public void Update()
	{
		JETNode.g_PollRate = Time.deltaTime;
		MenuLayer.UpdateScreenEdges();

		// Polls the touches, then moves to the next page once the current one has exited.
		Call(() => m_Menus.Process());

		if (m_TransitionMenu != null && MenuLayerLoadScreen.GetInstance() != null && MenuLayerLoadScreen.GetInstance().IsFullyHidden())
		{
			if (m_Menus.FindMenu(m_TransitionMenu) != null)
			{
				StartMenu(m_TransitionMenu, false);
			}
			m_TransitionMenu = null;
		}

		List<MenuLayer> layers = GetLayersToRun();

		// Removed popups only play out: they take no part in the menu logic (a popup's Process
		// acts on MenuEvent, which by then belongs to the layers still up).
		List<MenuLayer> processed = layers.FindAll(layer => !m_ExitingPopups.Contains(layer));
		for (int i = 0; i < processed.Count; i++)
		{
			MenuLayer layer = processed[i];
			Call(() => layer.Process());
		}
		for (int i = 0; i < processed.Count; i++)
		{
			MenuLayer layer = processed[i];
			Call(() => layer.LateProcess());
		}

		for (int i = 0; i < layers.Count; i++)
		{
			MenuLayer layer = layers[i];
			Call(() => layer.Animate());
		}

		Render(layers);
	}

	/// <summary>
	/// Removed popups play out before they go; the game calls this after the frame's updates, so
	/// the answer a popup gives as it goes (its ExitPage) reaches objects that have updated, and
	/// one it removes is gone before it updates again.
	/// </summary>
	public void LateUpdate()
	{
		MenuLayer[] exiting = m_ExitingPopups.ToArray();
		for (int i = 0; i < exiting.Length; i++)
		{
			MenuLayer layer = exiting[i];
			bool exited = true;
			Call(() => exited = layer.ExitPage(eMenuAction.eAction_Select));
			if (exited)
			{
				m_ExitingPopups.Remove(layer);
			}
		}
	}

	/// <summary>
	/// The current page's layers, then the popups (leaving ones first), then the overlays.
	/// </summary>
	private List<MenuLayer> GetLayersToRun()
	{
		List<MenuLayer> layers = new List<MenuLayer>();
		MenuPage page = m_Menus.GetCurrentMenu();
		if (page != null)
		{
			layers.AddRange(page.GetLayers());
		}
		layers.AddRange(m_ExitingPopups);
		layers.AddRange(m_Popups);
		layers.AddRange(m_Overlays);
		return layers;
	}

	private void Render(List<MenuLayer> layers)
	{
		List<MenuLayer> ordered = new List<MenuLayer>();
		for (int group = 0; group < s_RenderGroups.Length; group++)
		{
			for (int i = 0; i < layers.Count; i++)
			{
				int layerGroup = Array.IndexOf(s_RenderGroups, layers[i].GetRenderGroupName() ?? string.Empty);
				if ((layerGroup < 0 ? 1 : layerGroup) == group)
				{
					ordered.Add(layers[i]);
				}
			}
		}

		for (int i = 0; i < ordered.Count; i++)
		{
			MenuLayer layer = ordered[i];
			Call(() => layer.Render(Time.deltaTime));
		}
		Call(() => m_SpriteRenderer.FlushQueuedSprites());
	}

	/// <summary>
	/// An exception in one layer is logged and the frame goes on with the others, as Unity does
	/// for each behaviour.
	/// </summary>
	private static void Call(Action call)
	{
		try
		{
			call();
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	// -----------------------------------------------------------------------------
	// Pages

	/// <summary>
	/// Starts the named page: the current page's layers play out (those the new page shares stay)
	/// and the new page's layers enter. bHistory: whether the page left is worth going back to;
	/// Menus keeps the last named page either way (Menus.GetPreviousMenu).
	/// </summary>
	public void StartMenu(string name, bool bHistory = true)
	{
		MenuPage page = m_Menus.FindMenu(name);
		if (page == null)
		{
			UnityEngine.Debug.LogError("MenuRoot.StartMenu: no menu named " + name);
			return;
		}
		m_Menus.StartMenu(page);
	}

	public MenuPage GetCurrentMenu()
	{
		return m_Menus.GetCurrentMenu();
	}

	public MenuPage GetNextMenu()
	{
		return m_Menus.GetNextMenu();
	}

	public string GetCurrentMenuName()
	{
		MenuPage page = m_Menus.GetCurrentMenu();
		return page != null ? page.GetName() : string.Empty;
	}

	public string GetNextMenuName()
	{
		MenuPage page = m_Menus.GetNextMenu();
		return page != null ? page.GetName() : string.Empty;
	}

	public bool IsChangingMenu()
	{
		return m_Menus.IsChangingMenu();
	}

	public Menus GetMenuHierarchy()
	{
		return m_Menus;
	}

	public MenuLayer GetMenuLayer(string name)
	{
		return m_Menus.FindMenuLayer(name);
	}

	/// <summary>
	/// Input goes to the top popup if there is one, else to the layers of the current page once it
	/// has settled; nothing takes input while the load screen is up. The progress indicators lie
	/// under the panel of every page but the HUD, so there a tap is the panel's.
	/// </summary>
	public bool LayerHasFocus(MenuLayer layer)
	{
		if (MenuLayerLoadScreen.GetInstance() != null && !MenuLayerLoadScreen.GetInstance().IsFullyHidden())
		{
			return false;
		}
		if (m_Popups.Count > 0)
		{
			return layer == m_Popups[m_Popups.Count - 1];
		}
		MenuPage page = m_Menus.GetCurrentMenu();
		return page != null && page.HasFocus() && page.HasMenuLayer(layer) && (!(layer is MenuLayerHUDProgressIndicators) || page.GetName() == "HUD");
	}

	/// <summary>
	/// Shows the load screen while the given texture groups load, then starts nextMenu (if the
	/// list has such a page) once the load screen has gone. loadingTextTag, if not empty, is the
	/// phrase the load screen shows.
	/// </summary>
	public void TextureLoadTransition(string[] textureGroups, string nextMenu, string loadingTextTag)
	{
		if (!m_TexturePages.AreAnyTexturePagesLoaded())
		{
			m_TexturePages.LoadTexturePages();
		}
		m_TransitionMenu = string.IsNullOrEmpty(nextMenu) ? null : nextMenu;
		if (MenuLayerLoadScreen.GetInstance() != null)
		{
			MenuLayerLoadScreen.GetInstance().Show(loadingTextTag);
		}
	}

	// -----------------------------------------------------------------------------
	// Popups

	/// <summary>
	/// Shows the named layer as a popup on top of everything (entering it) and returns it, or null
	/// if there is no such layer. A popup already shown is just returned.
	/// </summary>
	public MenuLayer ShowPopup(string name)
	{
		MenuLayer layer = GetMenuLayer(name);
		if (layer == null)
		{
			UnityEngine.Debug.LogError("MenuRoot.ShowPopup: no menu layer named " + name);
			return null;
		}

		m_QueuedPopups.Remove(name);
		if (!m_Popups.Contains(layer))
		{
			m_ExitingPopups.Remove(layer);
			m_Popups.Add(layer);
			layer.EnterPage();
		}
		return layer;
	}

	/// <summary>
	/// Shows the popup now if none is shown, else after the shown ones have been removed.
	/// </summary>
	public void QueuePopup(string name)
	{
		if (m_Popups.Count == 0)
		{
			ShowPopup(name);
		}
		else if (!m_QueuedPopups.Contains(name))
		{
			m_QueuedPopups.Add(name);
		}
	}

	/// <summary>
	/// Takes the popup down (it plays out over the next frames) or out of the queue, then shows
	/// the next queued popup if no other is up.
	/// </summary>
	public void RemovePopup(string name)
	{
		m_QueuedPopups.Remove(name);

		MenuLayer layer = m_Popups.Find(popup => popup.GetName() == name);
		if (layer != null)
		{
			m_Popups.Remove(layer);
			m_ExitingPopups.Add(layer);
		}

		if (m_Popups.Count == 0 && m_QueuedPopups.Count > 0)
		{
			ShowPopup(m_QueuedPopups[0]);
		}
	}

	/// <summary>
	/// Whether the named popup is up, or with no name, whether any popup is.
	/// </summary>
	public bool IsPopupShown(string name = null)
	{
		if (name == null)
		{
			return m_Popups.Count > 0;
		}
		return m_Popups.Exists(popup => popup.GetName() == name);
	}

	public bool IsPopupQueued()
	{
		return m_QueuedPopups.Count > 0;
	}

	// -----------------------------------------------------------------------------
	// Services

	public MenuVars GetMenuVars()
	{
		return m_MenuVars;
	}

	public Keyboard GetKeyboard()
	{
		return m_Keyboard;
	}

	public SDSSpriteRenderer GetSpriteRenderer()
	{
		return m_SpriteRenderer;
	}

	public TexturePageLoader GetTexturePages()
	{
		return m_TexturePages;
	}

	public Vector2 GetCanvasSize()
	{
		return new Vector2(MenuLayer.c_CanvasWidth, MenuLayer.c_CanvasHeight);
	}

	/// <summary>
	/// The menus are on view once the load screen has gone.
	/// </summary>
	public bool IsVisible()
	{
		return MenuLayerLoadScreen.GetInstance() == null || MenuLayerLoadScreen.GetInstance().IsFullyHidden();
	}

	private static bool IsAspect(float aspect)
	{
		float screen = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
		return Mathf.Abs(screen - aspect) < 0.01f;
	}

	/// <summary>
	/// 4:3, as the iPad's screen.
	/// </summary>
	public bool IsIPadAspect()
	{
		return IsAspect(4f / 3f);
	}

	/// <summary>
	/// 3:2, as the iPhone 4's screen.
	/// </summary>
	public bool IsIPhone4Aspect()
	{
		return IsAspect(3f / 2f);
	}

	/// <summary>
	/// 2560x1800, as the Pixel C's screen.
	/// </summary>
	public bool IsPixelCAspect()
	{
		return IsAspect(2560f / 1800f);
	}
}
