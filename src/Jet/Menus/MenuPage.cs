using System;
using System.Collections.Generic;

namespace Jet.Menus
{
	/// <summary>
	/// A named page of the menus (a &lt;menu&gt; of the menu list): the layers shown together.
	/// Entering the page enters each layer; leaving it asks every layer to exit each frame until all
	/// agree. A layer may belong to several pages; MenuLayer.ExitPage keeps it up when the next page
	/// has it too.
	/// </summary>
	public class MenuPage : JETNode
	{
		private List<MenuLayer> m_Layers = new List<MenuLayer>();

		private Menus m_MenuManager;

		private bool m_Default = false;

		private bool m_PageActive = false;

		private bool m_Focus = false;

		public MenuPage()
		{
		}

		public void AddLayer(MenuLayer layer)
		{
			m_Layers.Add(layer);
		}

		public List<MenuLayer> GetLayers()
		{
			return m_Layers;
		}

		public bool HasMenuLayer(MenuLayer layer)
		{
			return m_Layers.Contains(layer);
		}

		/// <summary>
		/// Popups are shown over whichever page is current, so this asks whether that popup is up.
		/// </summary>
		public bool HasLayerMessageBoxWithName(string name)
		{
			return MenuRoot.Instance().IsPopupShown(name);
		}

		public void SetDefault(bool isDefault)
		{
			m_Default = isDefault;
		}

		public bool IsDefault()
		{
			return m_Default;
		}

		public void SetMenuManager(Menus menus)
		{
			m_MenuManager = menus;
		}

		public void SetPageActive(bool active)
		{
			m_PageActive = active;
		}

		public void SetFocus(bool focus)
		{
			m_Focus = focus;
		}

		public bool HasFocus()
		{
			return m_Focus;
		}

		public void EnterPage()
		{
			for (int i = 0; i < m_Layers.Count; i++)
			{
				try
				{
					m_Layers[i].EnterPage();
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Every layer is asked on every call (no short cut), so all of them run their out
		/// animations at the same time.
		/// </summary>
		public bool ExitPage(eMenuAction action)
		{
			bool exited = true;
			for (int i = 0; i < m_Layers.Count; i++)
			{
				try
				{
					exited &= m_Layers[i].ExitPage(action);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}
			return exited;
		}
	}
}
