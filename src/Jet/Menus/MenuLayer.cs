using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Jet.SVG;

namespace Jet.Menus
{
	/// <summary>
	/// One layer of the menus: an SVG view (the layer's svgfile) with the options and scroll panels
	/// of its markup bound to the view's entities, in and out animations, and sub animation players.
	/// MenuRoot drives the layers of the current page and the shown popups each frame: Process
	/// (touch focus, options, scroll panels), LateProcess, Animate, Render.
	///
	/// The view is a 1024x768 canvas, y down. It is fitted to the screen by height or width, centred,
	/// so on a wider screen the visible canvas runs from m_LeftX to m_RightX (past 0 and 1024) and on
	/// a taller one from m_TopY to m_BotY.
	/// </summary>
	public class MenuLayer : SVGNode
	{
		public enum AnimState
		{
			eAnim_Idle,
			eAnim_In,
			eAnim_Out,
		}

		public const float c_CanvasWidth = 1024f;
		public const float c_CanvasHeight = 768f;

		/// <summary>
		/// The visible edges of the canvas, in SVG space (updated by UpdateScreenEdges).
		/// </summary>
		public static float m_TopY = 0f;
		public static float m_BotY = c_CanvasHeight;
		public static float m_LeftX = 0f;
		public static float m_RightX = c_CanvasWidth;

		public List<MenuOption> m_MenuOptions = new List<MenuOption>();

		public SVGAnimation<SVGAnimationFrame> m_InAnimation = null;
		public SVGAnimation<SVGAnimationFrame> m_OutAnimation = null;

		private List<MenuScrollPanel> m_ScrollPanels = new List<MenuScrollPanel>();
		private List<SVGSubAnimationPlayer> m_SubAnimationPlayers = new List<SVGSubAnimationPlayer>();

		private string m_InAnimationName = "In";
		private string m_OutAnimationName = "Out";

		private AnimState m_AnimState = AnimState.eAnim_Idle;

		/// <summary>
		/// Entered and not yet fully exited.
		/// </summary>
		private bool m_Shown = false;

		private bool m_Visible = true;

		private Menus m_Menus;
		private MenuListResource m_MenuListResource;
		private string m_RenderGroupName = string.Empty;

		public MenuLayer()
		{
			// The in animation is started by EnterPage, not when the view is bound.
			SetAutoPlay(false);
		}

		// -----------------------------------------------------------------------------
		// Set-up from the menu list

		/// <summary>
		/// Loads the view; an animation that comes inside the view file becomes the layer's
		/// animation resource.
		/// </summary>
		public new void SetSVGFile(string fileName)
		{
			base.SetSVGFile(fileName);

			if (GetSVGResource().GetAnimationResource() != null)
			{
				SetAnimationResource(GetSVGResource().GetAnimationResource());
			}
		}

		public new void SetAnimationResource(SVGAnimationResource resource)
		{
			base.SetAnimationResource(resource);
			RefreshInOutAnimations();
		}

		/// <summary>
		/// Reads the optional "in" and "out" attributes of the &lt;menulayer&gt;: the names of the
		/// sequences played when the layer enters and exits (default "In" and "Out").
		/// </summary>
		public void SetExtraData(XmlElement element)
		{
			if (element.HasAttribute("in"))
			{
				m_InAnimationName = element.GetAttribute("in");
			}
			if (element.HasAttribute("out"))
			{
				m_OutAnimationName = element.GetAttribute("out");
			}
			RefreshInOutAnimations();
		}

		public void SetInAnimation(string name)
		{
			m_InAnimationName = name;
			RefreshInOutAnimations();
		}

		public void SetOutAnimation(string name)
		{
			m_OutAnimationName = name;
			RefreshInOutAnimations();
		}

		private void RefreshInOutAnimations()
		{
			m_InAnimation = FindSequence(m_InAnimationName);
			m_OutAnimation = FindSequence(m_OutAnimationName);
		}

		public SVGAnimation<SVGAnimationFrame> FindSequence(string name)
		{
			if (string.IsNullOrEmpty(name) || GetSVGAnimationResource() == null)
			{
				return null;
			}
			return GetSVGAnimationResource().FindSequence(name);
		}

		public void SetMenuListResource(MenuListResource resource)
		{
			m_MenuListResource = resource;
		}

		public MenuListResource GetMenuListResource()
		{
			return m_MenuListResource;
		}

		public void SetMenus(Menus menus)
		{
			m_Menus = menus;
		}

		public Menus GetMenus()
		{
			return m_Menus;
		}

		public void SetRenderGroupName(string name)
		{
			m_RenderGroupName = name;
		}

		public string GetRenderGroupName()
		{
			return m_RenderGroupName;
		}

		/// <summary>
		/// An &lt;option&gt; of the markup, attached as a child node of the layer. Its "type" attribute names a MenuOption subclass
		/// (default MenuOption). An option whose entity is not in the view is left out.
		/// </summary>
		public MenuOption AddOption(SVGResource svg, XmlElement element)
		{
			string name = element.GetAttribute("name");
			if (svg == null || svg.GetHierarchy() == null || svg.Find(name) == null)
			{
				Debug.LogWarning("MenuLayer " + GetName() + ": option " + name + " is not in the view, skipped");
				return null;
			}

			MenuOption option = null;
			string type = element.GetAttribute("type");
			if (type.Length > 0)
			{
				option = Assembly.GetExecutingAssembly().CreateInstance(type) as MenuOption;
				Debug.Assert(option != null, "MenuLayer::AddOption - Unknown MenuOption class type " + type);
			}
			if (option == null)
			{
				option = new MenuOption();
			}

			option.SetMenuData(this, svg, element);
			m_MenuOptions.Add(option);
			AttachNode(option);
			return option;
		}

		/// <summary>
		/// An option made by code on an entity of the view, pressed to run the given action.
		/// </summary>
		public MenuOption AddOption(SVGEntity entity, string action)
		{
			MenuOption option = new MenuOption();
			option.SetMenuData(this, entity, action);
			m_MenuOptions.Add(option);
			AttachNode(option);
			return option;
		}

		/// <summary>
		/// A &lt;scrollpanel&gt; of the markup (its options follow in it), attached as a child node.
		/// None when the view did not load.
		/// </summary>
		public MenuScrollPanel AddScrollPanel(SVGResource svg, XmlElement element)
		{
			if (svg == null || svg.GetHierarchy() == null)
			{
				return null;
			}

			MenuScrollPanel panel = new MenuScrollPanel();
			panel.SetMenuData(this, svg, element);
			m_ScrollPanels.Add(panel);
			AttachNode(panel);
			return panel;
		}

		public MenuScrollPanel FindScrollPanel(string name)
		{
			for (int i = 0; i < m_ScrollPanels.Count; i++)
			{
				if (m_ScrollPanels[i].GetName() == name)
				{
					return m_ScrollPanels[i];
				}
			}
			return null;
		}

		// -----------------------------------------------------------------------------
		// Page flow

		public override bool Instance()
		{
			return base.Instance();
		}

		public override bool Initialize()
		{
			return base.Initialize();
		}

		/// <summary>
		/// A layer that is already up (it was on the previous page too) carries on as it is;
		/// otherwise its options are reset and its in animation starts.
		/// </summary>
		public virtual void EnterPage()
		{
			if (m_Shown && m_AnimState != AnimState.eAnim_Out)
			{
				return;
			}

			m_Shown = true;
			m_Visible = true;

			for (int i = 0; i < m_ScrollPanels.Count; i++)
			{
				m_ScrollPanels[i].EnterPage();
			}
			for (int i = 0; i < m_MenuOptions.Count; i++)
			{
				m_MenuOptions[i].EnterPage();
			}

			if (m_InAnimation != null)
			{
				m_AnimState = AnimState.eAnim_In;
				GetAnimationPlayer().Reset();
				PlaySequence(m_InAnimation, false);
			}
			else
			{
				m_AnimState = AnimState.eAnim_Idle;
			}
		}

		/// <summary>
		/// Called every frame until it returns true. A layer that the next page also has stays up
		/// at once; any other plays its out animation and returns true when it has finished.
		/// </summary>
		public virtual bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
		{
			MenuPage nextPage = MenuRoot.Instance().GetNextMenu();
			if (m_AnimState != AnimState.eAnim_Out && nextPage != null && nextPage.HasMenuLayer(this))
			{
				return true;
			}

			if (m_AnimState != AnimState.eAnim_Out)
			{
				m_AnimState = AnimState.eAnim_Out;
				LoseAllFocus();
				if (m_OutAnimation != null)
				{
					GetAnimationPlayer().Reset();
					PlaySequence(m_OutAnimation, false);
				}
			}

			if (m_OutAnimation != null && !GetAnimationPlayer().IsComplete())
			{
				return false;
			}

			m_Shown = false;
			return true;
		}

		public bool IsShown()
		{
			return m_Shown;
		}

		public AnimState GetAnimState()
		{
			return m_AnimState;
		}

		/// <summary>
		/// True for the layer that takes touches: the top popup, or else the layers of the current
		/// page once it has settled, and none while the load screen shows.
		/// </summary>
		public bool HasFocus()
		{
			return MenuRoot.Instance() != null && MenuRoot.Instance().LayerHasFocus(this);
		}

		// -----------------------------------------------------------------------------
		// Per frame

		/// <summary>
		/// Gives the touch to an option, then runs the scroll panels and options (the layer's child
		/// nodes).
		/// </summary>
		public override void Process()
		{
			UpdateOptionFocus();

			base.Process();

			// A touch ends the focus of whatever it pressed, once the options have seen the release.
			if (MenuControllers.GetTouchData(0).releaseThisFrame)
			{
				LoseAllFocus();
			}
		}

		public virtual void LateProcess()
		{
		}

		/// <summary>
		/// A new touch gives focus to the option under it (the last one declared, when they overlap)
		/// and takes it from the others; the option then fires when the touch is released inside it.
		/// </summary>
		private void UpdateOptionFocus()
		{
			if (!HasFocus() || MenuControllers.IsMenuInputBlocked())
			{
				LoseAllFocus();
				return;
			}

			if (!MenuControllers.GetTouchData(0).touchThisFrame)
			{
				return;
			}

			Vector2 pos = GetSVGPos(0);
			MenuOption touched = null;
			for (int i = m_MenuOptions.Count - 1; i >= 0 && touched == null; i--)
			{
				MenuOption option = m_MenuOptions[i];
				Vector2 tl;
				Vector2 br;
				if (option.CanHaveFocus() && option.IsActive() && option.GetEntity() != null && option.GetEntity().IsVisible()
					&& option.GetBounds(out tl, out br) && PointInBounds(pos, tl, br) && option.ClipBoxOK(pos))
				{
					touched = option;
				}
			}

			for (int i = 0; i < m_MenuOptions.Count; i++)
			{
				if (m_MenuOptions[i] != touched && m_MenuOptions[i].m_HasFocus)
				{
					m_MenuOptions[i].LoseFocus(true);
				}
			}

			if (touched != null && !touched.m_HasFocus)
			{
				touched.GotFocus(true);
			}
		}

		private void LoseAllFocus()
		{
			for (int i = 0; i < m_MenuOptions.Count; i++)
			{
				if (m_MenuOptions[i].m_HasFocus)
				{
					m_MenuOptions[i].LoseFocus(true);
				}
			}
		}

		public bool HasAMenuOptionGotFocus()
		{
			for (int i = 0; i < m_MenuOptions.Count; i++)
			{
				if (m_MenuOptions[i].m_HasFocus)
				{
					return true;
				}
			}
			return false;
		}

		public override bool Animate()
		{
			bool animated = base.Animate();

			if (m_AnimState == AnimState.eAnim_In && (m_InAnimation == null || GetAnimationPlayer().IsComplete()))
			{
				m_AnimState = AnimState.eAnim_Idle;
			}

			for (int i = 0; i < m_SubAnimationPlayers.Count; i++)
			{
				m_SubAnimationPlayers[i].Animate(Time.deltaTime);
				m_SubAnimationPlayers[i].UpdateHierarchy();
			}

			return animated;
		}

		public override void Render(float Delta)
		{
			if (m_Visible)
			{
				base.Render(Delta);
			}
		}

		public void SetVisible(bool visible)
		{
			m_Visible = visible;
		}

		public bool IsVisible()
		{
			return m_Visible;
		}

		public void SetShouldFlushText(bool flush)
		{
			if (GetHierarchy() != null)
			{
				GetHierarchy().SetShouldFlushText(flush);
			}
		}

		// -----------------------------------------------------------------------------
		// Animation players

		/// <summary>
		/// Extra players over the layer's view and animation resource, made on first use; each plays
		/// its own queue of sequences.
		/// </summary>
		public SVGSubAnimationPlayer GetSubAnimationPlayer(int index = 0)
		{
			while (m_SubAnimationPlayers.Count <= index)
			{
				SVGAnimationResource resource = GetSVGAnimationResource() != null ? GetSVGAnimationResource() : new SVGAnimationResource();
				m_SubAnimationPlayers.Add(new SVGSubAnimationPlayer(resource, GetHierarchy()));
			}
			return m_SubAnimationPlayers[index];
		}

		/// <summary>
		/// Plays (or queues) a sequence on sub animation player playerID, looping or not, holding its
		/// last frame or not, backwards when reverse.
		/// </summary>
		public void PlayLayerSequence(SVGAnimation<SVGAnimationFrame> sequence, bool loop, bool hold, bool queue, bool reverse, int playerID)
		{
			SVGSubAnimationPlayer player = GetSubAnimationPlayer(playerID);
			int loopCount = loop ? -1 : 0;
			float rate = reverse ? -1f : 1f;
			if (queue)
			{
				player.QueueSequence(sequence, loopCount, rate, hold);
			}
			else
			{
				player.PlaySequence(sequence, loopCount, rate, hold);
			}
		}

		// -----------------------------------------------------------------------------
		// Coordinates

		/// <summary>
		/// Fits the canvas to the screen (whole canvas shown, centred) and sets the visible edges.
		/// </summary>
		public static void UpdateScreenEdges()
		{
			float width = Mathf.Max(1, Screen.width);
			float height = Mathf.Max(1, Screen.height);
			float scale = Mathf.Min(width / c_CanvasWidth, height / c_CanvasHeight);
			float halfWidth = width * 0.5f / scale;
			float halfHeight = height * 0.5f / scale;

			m_LeftX = c_CanvasWidth * 0.5f - halfWidth;
			m_RightX = c_CanvasWidth * 0.5f + halfWidth;
			m_TopY = c_CanvasHeight * 0.5f - halfHeight;
			m_BotY = c_CanvasHeight * 0.5f + halfHeight;
		}

		/// <summary>
		/// From normalised screen space (0..1, y up) to SVG space.
		/// </summary>
		public Vector3 ScreenSpaceToSVGSpace(Vector2 screenPos)
		{
			UpdateScreenEdges();
			return new Vector3(m_LeftX + screenPos.x * (m_RightX - m_LeftX), m_BotY - screenPos.y * (m_BotY - m_TopY), 0f);
		}

		/// <summary>
		/// From SVG space to normalised screen space (0..1, y up).
		/// </summary>
		public Vector3 SVGSpaceToScreenSpace(Vector2 svgPos)
		{
			UpdateScreenEdges();
			return new Vector3((svgPos.x - m_LeftX) / (m_RightX - m_LeftX), (m_BotY - svgPos.y) / (m_BotY - m_TopY), 0f);
		}

		/// <summary>
		/// Where a world position shows on the canvas through the camera.
		/// </summary>
		public Vector2 WorldSpaceToSVGSpace(Vector3 worldPos, Camera camera)
		{
			Vector3 viewport = camera.WorldToViewportPoint(worldPos);
			return ScreenSpaceToSVGSpace(new Vector2(viewport.x, viewport.y));
		}

		/// <summary>
		/// The SVG position of a player's touch (the mouse for player 0 without touches), optionally
		/// clamped to the visible canvas.
		/// </summary>
		public Vector2 GetSVGPos(int playerNum = 0, bool clampToScreen = false)
		{
			Vector3 pixels = MenuControllers.GetTouchData(playerNum).position;
			Vector2 pos = ScreenSpaceToSVGSpace(new Vector2(pixels.x / Mathf.Max(1, Screen.width), pixels.y / Mathf.Max(1, Screen.height)));
			if (clampToScreen)
			{
				pos.x = Mathf.Clamp(pos.x, m_LeftX, m_RightX);
				pos.y = Mathf.Clamp(pos.y, m_TopY, m_BotY);
			}
			return pos;
		}

		/// <summary>
		/// Strictly inside the box from tl (top left) to br (bottom right).
		/// </summary>
		public bool PointInBounds(Vector2 point, Vector2 tl, Vector2 br)
		{
			return point.x > tl.x && point.x < br.x && point.y > tl.y && point.y < br.y;
		}
	}
}
