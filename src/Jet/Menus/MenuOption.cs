/*
 * Defines a menu option node that reads its settings from a markup element, binds to a drawn
 * entity in an SVG resource, and turns touches and focus changes into menu actions. SetMenuData
 * parses attributes and the child input, gotfocus and losefocus elements into flags, a map from
 * input kind to action, and two action lists. Process runs each poll and tests the first touch
 * against the bounds and clip box, then passes a select to RunAction. GotFocus and LoseFocus run
 * the focus action lists, start the select or deselect sequence, and refresh scale, tint and the
 * up/down images; EnterPage sets up the same state when a page opens. A static flag, shared by
 * every option, is set by an option that blocks on select and stops RunAction in all options while
 * it stays set.
 */
using System.Xml;
using Jet.SVG;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

namespace Jet.Menus
{
	/// <summary>
	/// Process and Animate override the base node's per-poll hooks and call the base version first.
	/// Render is left empty.
	/// </summary>
	public class MenuOption : JETNode
	{
	    /// <summary>
	    /// Values index m_ClickSequence: HOLD is 0, RELEASE is 1 and FLASH is 2. The TOTAL value,
	    /// 3, matches the array's length.
	    /// </summary>
	    private enum ClickSequence
	    {
	        MENUOPTION_ANIM_HOLD,
	        MENUOPTION_ANIM_RELEASE,
	        MENUOPTION_ANIM_FLASH,
	        MENUOPTION_ANIM_CLICK_TOTAL
	    };

	    /// <summary>
	    /// Values index m_Sequence: SELECT is 0 and DESELECT is 1. EnterPage and Animate use the
	    /// literal 1 for the deselect slot.
	    /// </summary>
	    public enum Sequence
	    {
	        MENUOPTION_ANIM_SELECT,
	        MENUOPTION_ANIM_DESELECT,
	        MENUOPTION_ANIM_TOTAL
	    };

	    /// <summary>
	    /// Keys of m_Input. eInputNone (-1) marks a type string that matched nothing. eInputUp is
	    /// an alias of eInputFirst (0), so the values run from 0 to 12, and eMaxInputs is 13.
	    /// </summary>
	    public enum eInput
	    {
	        eInputNone = -1,

	        eInputFirst,
	        eInputUp = eInputFirst,
	        eInputDown,
	        eInputLeft,
	        eInputRight,
	        eInputStart,
	        eInputSelect,
	        eInputCancel,
	        eInputSelect_x,
	        eInputSelect_y,
	        // Optonal shoulder button support
	        eInputLTrigger,
	        eInputRTrigger,
	        eInputLBumper,
	        eInputRBumper,

	        eMaxInputs
	    };

	    /// <summary>
	    /// Holds the select and deselect sequences, looked up by name in SetAnimationResource. Both
	    /// stay null unless the markup names an animation.
	    /// </summary>
	    public SVGAnimation<SVGAnimationFrame>[] m_Sequence = new SVGAnimation<SVGAnimationFrame>[2];

	    /// <summary>
	    /// Three slots indexed by ClickSequence. The constructor sets each slot to null.
	    /// </summary>
	    public SVGAnimation<SVGAnimationFrame>[] m_ClickSequence = new SVGAnimation<SVGAnimationFrame>[3];

	    /// <summary>
	    /// The drawn entity, found by the option's name and narrowed by subentity when that
	    /// attribute is given. It stays null when SetMenuData receives no SVG resource.
	    /// </summary>
	    public SVGEntity m_SVGEntity;

	    /// <summary>
	    /// Created only in SetAnimationResource. Every use checks it for null first, so an option
	    /// without an animation skips all sequence playback.
	    /// </summary>
	    public SVGAnimationPlayer m_AnimationPlayer;

	    public SVGAnimationPlayer m_ClickAnimationPlayer;

	    /// <summary>
	    /// The group that both animation players bind to. SetAnimationResource chooses it.
	    /// </summary>
	    private SVGGroup m_AnimationRootNode;

	    /// <summary>
	    /// Gates all touch handling in Process. For a menu button it is set in EnterPage and kept
	    /// through LoseFocus.
	    /// </summary>
	    public bool m_HasFocus;

	    /// <summary>
	    /// When true, the option fires on touch down and auto-repeats. When false, it fires once on
	    /// release.
	    /// </summary>
	    public bool m_InputOnEdgeDown;

	    /// <summary>
	    /// Set by GotFocus and cleared after a release fires or by LoseFocus. Release mode
	    /// therefore fires at most once per GotFocus.
	    /// </summary>
	    public bool m_TouchInitInBounds;

	    private string m_BannerText;

	    /// <summary>
	    /// Default sequence name. The select attribute replaces it, and it is read before the
	    /// animation attribute is handled.
	    /// </summary>
	    private string m_SelectAnim = "Item_Select";

	    private string m_DeselectAnim = "Item_Deselect";

	    private MenuLayer m_MenuLayer;

	    private string m_UserTag;

	    /// <summary>
	    /// Parsed with int.Parse from the group attribute, which throws FormatException on text
	    /// that is not an integer.
	    /// </summary>
	    private int m_GroupNum;

	    /// <summary>
	    /// Starts true. An audio attribute whose first character is f, F, n, N or 0 clears it.
	    /// </summary>
	    public bool m_SendSoundEvent;

	    public bool m_QuadrantAction;

	    /// <summary>
	    /// A menu button gains focus in EnterPage and keeps it in LoseFocus.
	    /// </summary>
	    private bool m_MenuButton;

	    /// <summary>
	    /// Multiplied component by component with m_DefaultTint. For example, a white default of
	    /// (1,1,1,1) gives (0.9,0.9,0.9,0.8) while focused.
	    /// </summary>
	    private Color m_FocusTint = new Color(0.9f, 0.9f, 0.9f, 0.8f);

	    private Color m_DefaultTint = Color.white;

	    /// <summary>
	    /// Factor applied to m_DefaultScale while focused. For example, (1,1,1,1) becomes
	    /// (0.9,0.9,0.9,0.9).
	    /// </summary>
	    private float m_FocusScale = 0.9f;

	    private Vector4 m_DefaultScale = new Vector4(1f, 1f, 1f, 1f);

	    /// <summary>
	    /// Starts at -1, which differs from the 0 that Animate computes without a player. The first
	    /// Animate call therefore always updates text colours.
	    /// </summary>
	    private float m_LastInterp = 0f - 1f;

		private bool m_Default;

		/// <summary>
		/// Shared by every option. While it is true, RunAction returns before running any mapped
		/// action.
		/// </summary>
		public static bool s_ActionsConsumed;

	    private bool m_BlockInputWhenSelected = false;


		// Auto repeat
	    private float m_AutoRepeatFirst;

	    /// <summary>
	    /// Both repeat delays default to 1e7 in SetMenuData. That is large enough that a held touch
	    /// effectively fires only once unless the markup sets them.
	    /// </summary>
	    private float m_AutoRepeat;

	    /// <summary>
	    /// Counts down by g_PollRate on each poll that the touch stays down inside the bounds.
	    /// GotFocus and EnterPage set it to 0, so the first poll drives it negative and the option
	    /// fires at once.
	    /// </summary>
	    private float m_AutoRepeatTimer;

	    /// <summary>
	    /// Chooses the delay after each edge-down fire: the first fire loads autorepeatfirst and
	    /// later fires load autorepeat. GotFocus resets it.
	    /// </summary>
	    private int m_RepeatCount;

	    private bool m_PerformFocusScale = true;

	    private bool m_PerformFocusTint = true;

	    /// <summary>
	    /// Focus scale and tint targets are the option's entity unless FocusScaleTintTarget names
	    /// another entity in the resource.
	    /// </summary>
	    private SVGEntity m_FocusScaleTarget;

	    private SVGEntity m_FocusTintTarget;

	    /// <summary>
	    /// Run in order with player 0 and controller 0 each time the option gains or loses focus.
	    /// Duplicates are kept.
	    /// </summary>
	    public List<MenuAction> m_GotFocusActions = new List<MenuAction>();

	    public List<MenuAction> m_LoseFocusActions = new List<MenuAction>();


	    /// <summary>
	    /// When set, a touch must also fall inside this entity's own bounds, excluding its
	    /// children, before it counts.
	    /// </summary>
	    private SVGEntity m_clipBox;

	    /// <summary>
	    /// When NodeSwap is on, RefreshTouchUpDown shows the down image while focused and the up
	    /// image otherwise.
	    /// </summary>
	    private SVGEntity m_UpImage;

	    private SVGEntity m_DownImage;

	    /// <summary>
	    /// Dictionary.Add is used to fill this map, so two input entries with the same type make
	    /// SetMenuData throw ArgumentException.
	    /// </summary>
	    private Dictionary<eInput, MenuAction> m_Input = new Dictionary<eInput, MenuAction>();

	    /// <summary>
	    /// Per-option sounds copied from the static defaults in SetMenuData. Changing a default
	    /// affects only options set up afterwards.
	    /// </summary>
	    private string m_ButtonTouchDownSFX = "SFX_ButtonTouchDown";

	    private string m_ButtonPressSFX = "SFX_ButtonPress";
	    private static string m_DefaultButtonTouchDownSFX = "SFX_ButtonTouchDown";

	    private static string m_DefaultButtonPressSFX = "SFX_ButtonPress";

        private bool m_CanBeFocused = true;

        /// <summary>
        /// Set only from the hitbox attribute. GetBounds prefers it over the entity.
        /// </summary>
        private SVGEntity m_HitBox;

        private bool m_Active = true;

		/// <summary>
		/// Set to the option's name just before its select action runs in Process.
		/// </summary>
		public static string s_LastMenuOptionPressedName = string.Empty;

		/// <summary>
		/// Mirrors the field initializers. The real configuration comes from one of the SetMenuData
		/// overloads.
		/// </summary>
		public MenuOption()
		{
			m_HasFocus = false;
			m_GroupNum = 0;
			m_MenuButton = false;
			m_QuadrantAction = false;
			m_LastInterp = -1f;
			m_Default = false;
			m_SendSoundEvent = true;
			m_InputOnEdgeDown = false;
            m_BlockInputWhenSelected = false;
			m_TouchInitInBounds = false;
			m_Sequence[0] = null;
			m_Sequence[1] = null;
			m_ClickSequence[0] = null;
			m_ClickSequence[1] = null;
			m_ClickSequence[2] = null;
		}

	    public bool CanHaveFocus()
	    {
	        return m_CanBeFocused;
	    }

	    /// <summary>
	    /// An inactive option takes no touches and does not fire.
	    /// </summary>
	    public void SetActive(bool active)
	    {
	        m_Active = active;
	    }

	    public bool IsActive()
	    {
	        return m_Active;
	    }

	    /// <summary>
	    /// The touch area: the hit box named by the markup if the view has it, else the option's
	    /// entity.
	    /// </summary>
	    public override bool GetBounds(out Vector2 tl, out Vector2 br)
	    {
	        SVGEntity area = (m_HitBox != null) ? m_HitBox : m_SVGEntity;
	        if (area == null)
	        {
	            return base.GetBounds(out tl, out br);
	        }
	        area.GetBounds(out tl, out br);
	        return true;
	    }

		public MenuLayer GetLayer()
		{
			return m_MenuLayer;
		}

		public static void SetDefaultButtonPressSFX(string name)
		{
			m_DefaultButtonPressSFX = name;
		}

		public static string GetDefaultButtonPressSFX()
		{
			return m_DefaultButtonPressSFX;
		}

		public static void SetDefaultButtonTouchDownSFX(string name)
		{
			m_DefaultButtonTouchDownSFX = name;
		}

		public static string GetDefaultButtonTouchDownSFX()
		{
			return m_DefaultButtonTouchDownSFX;
		}

	    /// <summary>
	    /// Sets up an option from code rather than markup. The entity becomes both focus targets,
	    /// focus scale and tint are turned on, and the sounds are reset to the defaults. A
	    /// non-empty action string becomes the select action; it is stored in the layer's action
	    /// list and initialized. Calling this twice with an action throws, because the select key
	    /// is already mapped.
	    /// </summary>
	    public void SetMenuData(MenuLayer layer, SVGEntity entity, string onSelectAction)
	    {
	        m_MenuLayer = layer;
	        m_SVGEntity = entity;
	        m_ButtonTouchDownSFX = m_DefaultButtonTouchDownSFX;
	        m_ButtonPressSFX = m_DefaultButtonPressSFX;
	        m_PerformFocusScale = true;
	        m_PerformFocusTint = true;
	        m_FocusTintTarget = m_SVGEntity;
	        m_FocusScaleTarget = m_SVGEntity;
	        m_CanBeFocused = true;
	        if (!string.IsNullOrEmpty(onSelectAction))
	        {
	            MenuAction menuAction = null;
	            if (onSelectAction.Length != 0)
	            {
	                // Unlike the markup overload, this path calls Initialize on the new action.
	                menuAction = MenuAction.CreateMenuAction(onSelectAction, layer);
	                layer.GetMenuListResource().m_MenuActions.Add(menuAction);
	                menuAction.Initialize();
	            }
	            if (menuAction != null)
	            {
	                m_Input.Add(eInput.eInputSelect, menuAction);
	            }
	        }
	    }

	    /// <summary>
	    /// Reads every option setting from one markup element. Attribute order matters: select and
	    /// deselect names and focus targets are parsed before the animation attribute, because
	    /// SetAnimationResource reads them. Child elements add input mappings and focus actions.
	    /// Default tint and scale are captured last from the final entity.
	    /// </summary>
	    public virtual void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
		{
			m_MenuLayer = layer;

		    // Cleared first so that, without an SVG resource, the entity stays null and later null
		    // checks skip it.
		    m_SVGEntity = null;
			m_ButtonTouchDownSFX = m_DefaultButtonTouchDownSFX;
			m_ButtonPressSFX = m_DefaultButtonPressSFX;

			var str = string.Empty;
			var attribName = "name";

			// A missing name is asserted only when an SVG resource is given. Otherwise the name
			// stays empty and no entity is looked up.
			var nodeWithAttrib = element.GetAttributeNode(attribName);
			if (null == nodeWithAttrib)
			{
				if(null != svg)
				{
					Debug.Assert(false, "MenuOption::SetMenuData invalid name!");
				}
			}
			else
			{
				str = element.GetAttribute(attribName);
			    SetName(str);
			}

			if (svg != null)
			{
				m_SVGEntity = svg.Find(str);
			}

			// The sub-entity is searched for under the entity found by name, so it needs that
			// entity to exist.
			if (true == element.HasAttribute("subentity"))
			{
				m_SVGEntity = m_SVGEntity.Find(m_SVGEntity, element.GetAttribute("subentity"), typeof(SVGEntity));
			}

			m_HitBox = null;

		    string hitbox;
            if (true == element.HasAttribute("hitbox"))
            {
                hitbox = element.GetAttribute("hitbox");
                // The hit box is searched for under the option's entity, not from the resource
                // root.
                m_HitBox = m_SVGEntity.Find(m_SVGEntity, hitbox, typeof(SVGEntity));
            }

            string cbName = string.Empty;
			attribName = "clipbox";
			nodeWithAttrib = element.GetAttributeNode(attribName);
            if (null != nodeWithAttrib)
            {
                cbName = element.GetAttribute(attribName);
            }

            // Unlike the hit box, the clip box is looked up from the SVG resource's root.
            if (null != cbName && cbName.Length > 0)
            {
                m_clipBox = svg.Find(cbName);
            }
            else
            {
                m_clipBox = null;
            }

            attribName = "bannertext";
			nodeWithAttrib = element.GetAttributeNode(attribName);
			if (null != nodeWithAttrib)
			{
				m_BannerText = element.GetAttribute(attribName);
			}

			m_MenuButton = false;
			var str1 = string.Empty;

			attribName = "menubutton";
			nodeWithAttrib = element.GetAttributeNode(attribName);

		    if (null != nodeWithAttrib)
		    {
		        str1 = element.GetAttribute(attribName);
		    }

		    // Only the first character is tested, case-insensitively for t or y. For example,
		    // "Yes" and "true" turn it on, while "1" and "no" leave it off.
		    if (str1.Length != 0 && (str1[0] == 't' || str1[0] == 'T' || str1[0] == 'y' || str1[0] == 'Y'))
		    {
                m_MenuButton = true;
		    }

		    var str2 = string.Empty;
		    attribName = "quadrantaction";
		    nodeWithAttrib = element.GetAttributeNode(attribName);

		    if (null != nodeWithAttrib)
		    {
		        str2 = element.GetAttribute(attribName);
		    }

		    // Only ever set to true here. A false value leaves the field as it was.
		    if (str2.Length != 0 && (str2[0] == 't' || str2[0] == 'y' || str2[0] == 'T' || str2[0] == 'Y'))
		    {
                m_QuadrantAction = true;
		    }

		    attribName = "usertag";
			nodeWithAttrib = element.GetAttributeNode(attribName);

		    if (null != nodeWithAttrib)
		    {
		        m_UserTag = element.GetAttribute(attribName);
		    }

		    var str3 = string.Empty;
			attribName = "default";
			nodeWithAttrib = element.GetAttributeNode(attribName);

		    if (null != nodeWithAttrib)
		    {
		        str3 = element.GetAttribute(attribName);
		    }

		    if (str3.Length != 0 )
		    {
		        // Same test as menubutton, except that a leading 1 also counts as true.
		        if (str3[0] == 't' || str3[0] == 'T' || str3[0] == 'y' || str3[0] == 'Y' || str3[0] == '1')
		        {
                    m_Default = true;
                }
		    }

		    var str4 = string.Empty;
			attribName = "audio";
			nodeWithAttrib = element.GetAttributeNode(attribName);

		    if (null != nodeWithAttrib)
		    {
		        str4 = element.GetAttribute(attribName);
		    }

		    if (str4.Length != 0)
		    {
		        // Only values that look false clear the flag. For example, "no" and "0" mute the
		        // option, while "off" leaves sound on because its first character is o.
		        if (str4[0] == 'f' || str4[0] == 'F' || str4[0] == 'n' || str4[0] == 'N' || str4[0] == '0')
		        {
                    m_SendSoundEvent = false;
                }
		    }

		    var strType = string.Empty;
			attribName = "touch";
			nodeWithAttrib = element.GetAttributeNode(attribName);

		    if (null != nodeWithAttrib)
		    {
		        strType = element.GetAttribute(attribName);
		    }

		    if (strType.Length != 0 )
		    {
		        // Any value starting with d or D, such as "down", selects touch-down firing. Other
		        // values leave release mode.
		        if (strType[0] == 'd' || strType[0] == 'D')
		        {
                    m_InputOnEdgeDown = true;
                }
		    }

		    attribName = "autorepeatfirst";
		    m_AutoRepeatFirst = 1e+07f;
			nodeWithAttrib = element.GetAttributeNode(attribName);

		    if (null != nodeWithAttrib)
		    {
		        // Convert.ToSingle uses the invariant culture and throws FormatException on text
		        // that is not a number.
		        m_AutoRepeatFirst = System.Convert.ToSingle(element.GetAttribute(attribName).ToString(), CultureInfo.InvariantCulture);
		    }

		    attribName = "autorepeat";
		    m_AutoRepeat = 1e+07f;
			nodeWithAttrib = element.GetAttributeNode(attribName);

		    if (null != nodeWithAttrib)
		    {
		        m_AutoRepeat = System.Convert.ToSingle(element.GetAttribute(attribName).ToString(), CultureInfo.InvariantCulture);
		    }

			// Block Input When Selected
			var strBlock = string.Empty;
			attribName = "blockOnSelect";
			nodeWithAttrib = element.GetAttributeNode(attribName);

			if (null != nodeWithAttrib)
			{
				strBlock = element.GetAttribute(attribName);
			}

			// Accepts a leading t, T, y, Y or 1. When on, firing this option's mapped action sets
			// the shared s_ActionsConsumed flag.
			if (strBlock.Length != 0 && (strBlock[0] == 't' || strBlock[0] == 'T' || strBlock[0] == 'y' || strBlock[0] == 'Y' || strBlock[0] == '1') )
			{
				m_BlockInputWhenSelected = true;
			}

		    m_GroupNum = 0;
			var str5 = string.Empty;
			attribName = "group";
			nodeWithAttrib = element.GetAttributeNode(attribName);

		    if (null != nodeWithAttrib)
		    {
		        str5 = element.GetAttribute(attribName);
		    }

		    if (str5.Length != 0)
		    {
		        m_GroupNum = int.Parse(str5);
		    }

		    // XmlElement.GetAttribute returns an empty string when the attribute is absent. The
		    // value is passed on as the root node name for SetAnimationResource.
		    var anim = element.GetAttribute("animationRoot");
			if (true == element.HasAttribute("select"))
			{
				m_SelectAnim = element.GetAttribute("select");
			}
			if (true == element.HasAttribute("deselect"))
			{
				m_DeselectAnim = element.GetAttribute("deselect");
			}

            m_CanBeFocused = true;
            string strCanHaveFocus;
		    // The value is lowercased, and only a leading t or 1 keeps focus allowed. For example,
		    // "True" keeps it, while "false", "no" or an empty value forbids it.
		    if (true == element.HasAttribute("canHaveFocus"))
		    {
		        strCanHaveFocus = element.GetAttribute("canHaveFocus").ToLower();
		        if (strCanHaveFocus.Length > 0)
		        {
		            if (strCanHaveFocus[0] == 't' || strCanHaveFocus[0] == '1')
		            {
		                m_CanBeFocused = true;
		            }
		            else
		            {
		                m_CanBeFocused = false;
		            }
		        }
		        else
		        {
		            m_CanBeFocused = false;
		        }
		    }

		    // Both focus targets default to the option's entity. The same flag turns scale and
		    // tint on or off together.
		    m_FocusTintTarget = m_SVGEntity;
		    m_FocusScaleTarget = m_SVGEntity;
		    if (true == element.HasAttribute("FocusScaleTint"))
		    {
		        string strFocusScaleTint = element.GetAttribute("FocusScaleTint").ToLower();
		        if (strFocusScaleTint.Length > 0)
		        {
		            // A leading t or 1 keeps both effects on. Any other value, including an empty
		            // one, turns both off.
		            if (strFocusScaleTint[0] == 't' || strFocusScaleTint[0] == '1')
		            {
		                m_PerformFocusScale = true;
		                m_PerformFocusTint = true;
		            }
		            else
		            {
		                m_PerformFocusScale = false;
		                m_PerformFocusTint = false;
		            }
		        }
		        else
		        {
		            m_PerformFocusScale = false;
		            m_PerformFocusTint = false;
		        }

		        m_FocusTintTarget = m_SVGEntity;
		        m_FocusScaleTarget = m_SVGEntity;

		        string strFocusScaleTintTarget;
		        if (true == element.HasAttribute("FocusScaleTintTarget"))
		        {
		            strFocusScaleTintTarget = element.GetAttribute("FocusScaleTintTarget");
		            if (strFocusScaleTintTarget.Length > 0)
		            {
		                // The target is looked up from the resource root. If either lookup fails,
		                // an error is logged and both targets fall back to the option's entity.
		                m_FocusTintTarget = svg.Find(strFocusScaleTintTarget);
		                m_FocusScaleTarget = svg.Find(strFocusScaleTintTarget);

                        if (null == m_FocusTintTarget || null == m_FocusScaleTarget)
                        {
                            Debug.LogError("Could not find FocusScaleHintTarget " + strFocusScaleTintTarget);
                            m_FocusTintTarget = m_SVGEntity;
                            m_FocusScaleTarget = m_SVGEntity;
                        }
                    }
		        }
            }

		    var animRes = element.GetAttribute("animation");

		    if (null != animRes && animRes.Length > 0)
		    {
		        // The animation resource is fetched from the layer's menu list resource by name. A
		        // missing name only logs an error, leaving the option without an animation player.
		        var sanim = m_MenuLayer.GetMenuListResource().GetAnimation(animRes);

		        if (sanim != null)
		        {
		            SetAnimationResource(anim, sanim);
		        }
		        else
		        {
		            Debug.LogError("MenuOption::SetMenuData pAnimation is null\n");
		        }
		    }

		    if (true == element.HasAttribute("NodeSwap") && null != m_SVGEntity)
		    {
		        string strSwapNode = element.GetAttribute("NodeSwap").ToLower();
		        if (strSwapNode.Length > 0)
		        {
		            // A leading t or 1 enables the swap. Up and down images are searched for under
		            // the option's entity, and either may be left null.
		            if (strSwapNode[0] == 't' || strSwapNode[0] == '1')
		            {
		                if (true == element.HasAttribute("DownNode"))
		                {
		                    string downNodeName = element.GetAttribute("DownNode");
		                    m_DownImage = m_SVGEntity.Find(m_SVGEntity, downNodeName, typeof(SVGEntity));
		                }

		                if (true == element.HasAttribute("UpNode"))
		                {
		                    string upNodeName = element.GetAttribute("UpNode");
		                    m_UpImage = m_SVGEntity.Find(m_SVGEntity, upNodeName, typeof(SVGEntity));
		                }
		            }
		        }
		    }

		    // Walks only the direct child elements. Element names are compared in lowercase, and
		    // other names are ignored.
		    for (var xmlElement = XMLHelper.FirstChildElement(element); null != xmlElement; xmlElement = XMLHelper.NextSiblingElement(xmlElement))
		    {
		        if (xmlElement.Name.ToLower() == "input")
		        {
		            // Input
		            var inputType = eInput.eInputNone;
		            var stringInput = string.Empty;
		            attribName = "type";
		            nodeWithAttrib = xmlElement.GetAttributeNode(attribName);

		            if (null != nodeWithAttrib)
		            {
		                stringInput = xmlElement.GetAttribute(attribName);
		            }

		            if (stringInput.Length != 0)
		            {
		                // Every comparison lowercases the type again, and the strings are
		                // distinct, so at most one matches. "up" maps to eInputFirst, the same
		                // value as eInputUp. "secondary2" is accepted as a second name for
		                // select_y. An unknown type leaves eInputNone, and the entry is skipped.
		                if (stringInput.ToLower() == "up") inputType = eInput.eInputFirst;
		                if (stringInput.ToLower() == "down") inputType = eInput.eInputDown;
		                if (stringInput.ToLower() == "left") inputType = eInput.eInputLeft;
		                if (stringInput.ToLower() == "right") inputType = eInput.eInputRight;
		                if (stringInput.ToLower() == "select") inputType = eInput.eInputSelect;
		                if (stringInput.ToLower() == "start") inputType = eInput.eInputStart;
		                if (stringInput.ToLower() == "cancel") inputType = eInput.eInputCancel;
		                if (stringInput.ToLower() == "select_x") inputType = eInput.eInputSelect_x;
		                if (stringInput.ToLower() == "secondary2" || stringInput.ToLower() == "select_y") inputType = eInput.eInputSelect_y;
		                if (stringInput.ToLower() == "ltrigger") inputType = eInput.eInputLTrigger;
		                if (stringInput.ToLower() == "rtrigger") inputType = eInput.eInputRTrigger;
		                if (stringInput.ToLower() == "lbumper") inputType = eInput.eInputLBumper;
		                if (stringInput.ToLower() == "rbumper") inputType = eInput.eInputRBumper;
		            }

		            if (inputType != eInput.eInputNone)
		            {
		                MenuAction menuAction = null;
		                var asd = string.Empty;
		                attribName = "action";
		                nodeWithAttrib = xmlElement.GetAttributeNode(attribName);

		                if (null != nodeWithAttrib)
		                {
		                    asd = xmlElement.GetAttribute(attribName);
		                }

		                // A non-empty action attribute wins: a new action is created and stored in
		                // the layer's list. Otherwise actionlist looks up an existing action by
		                // name, which may return nothing, in which case no mapping is added.
		                if (asd.Length != 0)
		                {
		                    menuAction = MenuAction.CreateMenuAction(asd, layer);
		                    layer.GetMenuListResource().m_MenuActions.Add(menuAction);
		                }
		                else
		                {
		                    var asd1 = string.Empty;
		                    attribName = "actionlist";
		                    nodeWithAttrib = xmlElement.GetAttributeNode(attribName);

		                    if (null != nodeWithAttrib)
		                    {
		                        asd1 = xmlElement.GetAttribute(attribName);
		                    }

		                    if (asd1.Length != 0)
		                    {
		                        menuAction = layer.GetMenuListResource().FindMenuAction(asd1);
		                    }
		                }
		                if (menuAction != null)
		                {
		                    m_Input.Add(inputType, menuAction);
		                }
		            }
		        }
		        else if (xmlElement.Name.ToLower() == "gotfocus")
		        {
		            // Got Focus
		            MenuAction menuAction = null;
		            var asd2 = string.Empty;
		            attribName = "action";
		            nodeWithAttrib = xmlElement.GetAttributeNode(attribName);

		            if (null != nodeWithAttrib)
		            {
		                asd2 = xmlElement.GetAttribute(attribName);
		            }

		            if (asd2.Length != 0)
		            {
		                // Same lookup rules as input entries. A matching action is appended to the
		                // got-focus list.
		                menuAction = MenuAction.CreateMenuAction(asd2, layer);
		                layer.GetMenuListResource().m_MenuActions.Add(menuAction);
		            }
		            else
		            {
		                var asd3 = string.Empty;
		                attribName = "actionlist";
		                nodeWithAttrib = xmlElement.GetAttributeNode(attribName);

		                if (null != nodeWithAttrib)
		                {
		                    asd3 = xmlElement.GetAttribute(attribName);
		                }

		                if (asd3.Length != 0)
		                {
		                    menuAction = layer.GetMenuListResource().FindMenuAction(asd3);
		                }
		            }
		            if (menuAction != null)
		            {
		                m_GotFocusActions.Add(menuAction);
		            }
		        }
		        else if (xmlElement.Name.ToLower() == "losefocus")
		        {
		            // Lose Focus
		            MenuAction menuAction1 = null;
		            var asd4 = string.Empty;
		            attribName = "action";
		            nodeWithAttrib = xmlElement.GetAttributeNode(attribName);

		            if (null != nodeWithAttrib)
		            {
		                asd4 = xmlElement.GetAttribute(attribName);
		            }

		            if (asd4.Length != 0)
		            {
		                // Same lookup rules as input entries. A matching action is appended to the
		                // lose-focus list.
		                menuAction1 = MenuAction.CreateMenuAction(asd4, layer);
		                layer.GetMenuListResource().m_MenuActions.Add(menuAction1);
		            }
		            else
		            {
		                var asd5 = string.Empty;
		                attribName = "actionlist";
		                nodeWithAttrib = xmlElement.GetAttributeNode(attribName);

		                if (null != nodeWithAttrib)
		                {
		                    asd5 = xmlElement.GetAttribute(attribName);
		                }

		                if (asd5.Length != 0)
		                {
		                    menuAction1 = layer.GetMenuListResource().FindMenuAction(asd5);
		                }
		            }
		            if (menuAction1 != null)
		            {
		                m_LoseFocusActions.Add(menuAction1);
		            }
		        }
		    }

		    // Captured after all parsing, so focus changes scale and tint relative to the entity's
		    // state at setup time.
		    if (null != m_SVGEntity)
		    {
		        m_DefaultTint = m_SVGEntity.GetColour();
		        m_DefaultScale = m_SVGEntity.GetScale();
		    }
		}

	    /// <summary>
	    /// Runs each poll. It does nothing unless the option is active, its layer has focus and the
	    /// option itself has focus. Only touch 0 and player 0 are read. A touch fires a select when
	    /// it falls strictly inside the bounds and clip box, the entity is visible, and the mode's
	    /// own rule is met. Firing plays the press sound, records the name, consumes the input and
	    /// runs the select action.
	    /// </summary>
	    public override void Process()
	    {
	        base.Process();

	        if (!m_Active || !GetLayer().HasFocus())
	        {
	            return;
	        }
            if (m_HasFocus)
            {
                eInput inputReceived = eInput.eInputNone;
                int playerNum = 0;

                // poll select (touch)
                if (!MenuControllers.IsMenuInputBlocked())
                {
                    // Release mode reacts to the frame a touch is released. Edge-down mode reacts
                    // on every frame the touch is down, and the repeat timer then spaces out the
                    // fires.
                    if (((MenuControllers.GetTouchData(0).releaseThisFrame && !m_InputOnEdgeDown) || (MenuControllers.GetTouchData(0).touchDown && m_InputOnEdgeDown) ))
                    {
                        Vector2 lowerBounds;
                        Vector2 upperBounds;
                        if ((GetBounds(out lowerBounds, out upperBounds)) && m_SVGEntity.IsVisible())
                        {
                            Vector2 pos = GetLayer().GetSVGPos(playerNum, false);
                            // Strict comparisons: a touch exactly on an edge of the bounds is
                            // outside.
                            if (pos.x > lowerBounds.x && pos.x < upperBounds.x && pos.y > lowerBounds.y && pos.y < upperBounds.y)
                            {
                                bool cbOK = ClipBoxOK(pos);
                                if (cbOK)
                                {
                                    // The timer counts down only while it is zero or above, so it
                                    // stops at its first negative value until a fire reloads it.
                                    // For example, with delays of 0.5 and 0.1, a held touch fires
                                    // on the first poll, again after about 0.5 of accumulated poll
                                    // time, then about every 0.1.
                                    if (m_AutoRepeatTimer >= 0f)
                                    {
                                        m_AutoRepeatTimer -= JETNode.g_PollRate;
                                    }

                                    // Release mode also needs m_TouchInitInBounds, which GotFocus
                                    // sets and this branch clears. A second release without a new
                                    // GotFocus is therefore ignored.
                                    if ((!m_InputOnEdgeDown && m_TouchInitInBounds) || (m_InputOnEdgeDown && m_AutoRepeatTimer < 0))
                                    {
                                        if (m_InputOnEdgeDown)
                                        {
                                            ++m_RepeatCount;
                                            if (m_RepeatCount == 1)
                                            {
                                                m_AutoRepeatTimer = m_AutoRepeatFirst;
                                            }
                                            else
                                            {
                                                m_AutoRepeatTimer = m_AutoRepeat;
                                            }
                                        }

                                        m_TouchInitInBounds = false;
                                        inputReceived = eInput.eInputSelect;
                                    }
                                }
                            }
                        }
                    }
                }

                if (inputReceived != eInput.eInputNone)
                {
                    if (m_SendSoundEvent)
                        AudioManager.Instance().PlaySFX(m_ButtonPressSFX, 1f, false);
					s_LastMenuOptionPressedName = GetName();
					// The input is consumed before the action runs, so the action sees it already
					// taken.
					InputManager.Instance().ConsumeInput();
                    RunAction(playerNum, inputReceived);
                }
            }
	    }

	    /// <summary>
	    /// Returns true when there is no clip box. Otherwise it returns true only for a point
	    /// strictly inside the clip box's bounds, excluding its children.
	    /// </summary>
	    public bool ClipBoxOK(Vector2 pos)
	    {
	        var isOK = false;

	        if (null != m_clipBox)
	        {
	            Vector2 lowerBounds;
	            Vector2 upperBounds;
	            m_clipBox.GetBoundsExlcudeChildren(out lowerBounds, out upperBounds);

	            if (pos.x > lowerBounds.x && pos.x < upperBounds.x && pos.y > lowerBounds.y && pos.y < upperBounds.y)
	            {
	                isOK = true;
	            }
	        }
	        else
	        {
	            isOK = true;
	        }

	        return isOK;
	    }

	    /// <summary>
	    /// Records the player as the last input player even when nothing runs. It then returns
	    /// early if the shared consumed flag is set. An input with no mapping does nothing. For a
	    /// blocking option, the flag is set before the action runs, so any option's later RunAction
	    /// returns early while it stays set.
	    /// </summary>
	    public void RunAction(int playerNum, eInput input)
		{
		    var progNum = GetLayer().GetMenus().GetControllerForPlayer(playerNum);
		    GetLayer().GetMenus().SetLastInputPlayer(playerNum);

		    if (s_ActionsConsumed)
		    {
		        return;
		    }

			if (m_Input.ContainsKey(input))
			{
				MenuAction menuAction = m_Input[input];
				if (null != menuAction)
				{
					if (m_BlockInputWhenSelected)
					{
						s_ActionsConsumed = true;
					}
		            
					menuAction.RunAction(playerNum, progNum);
				}
			}
		}

	    /// <summary>
	    /// Advances the select/deselect player and the click player by g_PollRate, then blends the
	    /// fill colour of the group's texts by how far the option is selected. Always returns true.
	    /// </summary>
	    public override bool Animate()
	    {
	        base.Animate();

	        var interp = 0f;
	        if (null != m_AnimationPlayer)
	        {
	            m_AnimationPlayer.SetDirty();
	            m_AnimationPlayer.Animate(JETNode.g_PollRate);
	            m_AnimationPlayer.UpdateHierarchy();

	            // Fraction of the current sequence played, from 0 to 1. In the deselect sequence
	            // it is inverted, so it always measures how selected the option looks. For
	            // example, a quarter of the way through deselect gives 0.75.
	            interp = m_AnimationPlayer.GetSequenceTime() / m_AnimationPlayer.GetSequenceLength();
	            if (m_AnimationPlayer.GetCurrentSequence() == m_Sequence[1])
	            {
	                interp = 1f - interp;
	            }
	        }

	        if (null != m_ClickAnimationPlayer)
	        {
	            m_ClickAnimationPlayer.Animate(JETNode.g_PollRate);
	            m_ClickAnimationPlayer.UpdateHierarchy();
	        }

	        if ( !GetLayer().GetSVGResource().IsUIT() && m_Input.Count > 0 && (null != m_SVGEntity))
	        {
	            // The type must be exactly SVGGroup, not a subclass. Texts are recoloured only
	            // when the fraction changed since the last call.
	            if((typeof(SVGGroup) == m_SVGEntity.GetType() &&
	            interp != m_LastInterp))
	            {
					SVGGroup grp = (SVGGroup) m_SVGEntity;
					if(grp != null)
					{
					    for(int i=0;i<grp.TextCount();i++)
					    {
					        SVGText text = grp.GetText(i);
					        var idle = new Color(0.75f, 0.95f, 1f, 1f);
					        var highlight = new Color(1,1,1,1);
					        // Linear blend from idle to highlight. For example, at 0.5 the colour
					        // is (0.875, 0.975, 1, 1).
					        var colour =  highlight * interp +  idle * (1.0f - interp);
					        text.SetFillColour(colour);
					        text.Touch();
					    }
					}
	            }
	        }

	        m_LastInterp = interp;

	        return true;
	    }

	    public override void Render(float Delta)
		{

		}

	    /// <summary>
	    /// Sets up the option for a page being shown. Focus is cleared except for menu buttons. The
	    /// deselect sequence is restarted, so each option starts at its deselected look. Scale,
	    /// tint and up/down images are then refreshed, and the repeat timer is reset.
	    /// </summary>
	    public virtual void EnterPage()
	    {
			m_HasFocus = false;
	        if (m_MenuButton)
	        {
	            m_HasFocus = true;
	        }

	        if (null != m_AnimationPlayer)
	        {
	            m_AnimationPlayer.Reset();
	            m_AnimationPlayer.Looping(false);
	            m_AnimationPlayer.PlaySequence(m_Sequence[1]);
	        }

	        // The click player is rebound to the animation root only when the entity's type is
	        // exactly SVGGroup, and then starts the release sequence.
	        if (null != m_ClickAnimationPlayer && (typeof(SVGGroup) == m_SVGEntity.GetType()))
	        {
	            m_ClickAnimationPlayer.BindToGroup(m_AnimationRootNode, false);
	            m_ClickAnimationPlayer.Reset();
	            m_ClickAnimationPlayer.Looping(false);
	            m_ClickAnimationPlayer.PlaySequence(m_ClickSequence[1]);
	        }

	        if (null != m_SVGEntity)
	        {
	            m_SVGEntity.SetVisible(-1);
	        }

	        RefreshScaleAndTint();
            RefreshTouchUpDown();
			m_AutoRepeatTimer = 0f;
	    }

	    /// <summary>
	    /// Applies or removes the focus look. Does nothing without an entity. The default scale is
	    /// read from the option's entity but applied to the scale target, and the same holds for
	    /// tint.
	    /// </summary>
	    private void RefreshScaleAndTint()
	    {
	        if (null == m_SVGEntity)
	        {
	            return;
	        }

	        if (m_HasFocus)
	        {
	            // The current scale is read again before shrinking, unless it is already the shrunk
	            // value, so the later restore goes back to the unshrunk scale.
	            if (m_SVGEntity.GetScale() != m_DefaultScale*m_FocusScale)
	            {
	                m_DefaultScale = m_SVGEntity.GetScale();
	            }

	            if (m_PerformFocusTint)
	            {
	                m_FocusTintTarget.SetColour(m_FocusTint*m_DefaultTint);
	            }

	            if (m_PerformFocusScale)
	            {
	                m_FocusScaleTarget.SetScale(m_DefaultScale*m_FocusScale);
	            }
	        }
	        else
	        {
	            if (m_PerformFocusTint)
	            {
	                m_FocusTintTarget.SetColour(m_DefaultTint);
	            }

	            if (m_PerformFocusScale)
	            {
	                m_FocusScaleTarget.SetScale(m_DefaultScale);
	            }
	        }
	    }

	    /// <summary>
	    /// Either image may be null and is then skipped. Showing one image always hides the other.
	    /// </summary>
	    private void RefreshTouchUpDown()
	    {
	        if (m_HasFocus)
	        {
	            if (null != m_UpImage)
	            {
	                m_UpImage.SetVisible(false);
	            }
	            if (null != m_DownImage)
	            {
	                m_DownImage.SetVisible(true);
	            }
	        }
	        else
	        {
	            if (null != m_UpImage)
	            {
	                m_UpImage.SetVisible(true);
	            }
	            if (null != m_DownImage)
	            {
	                m_DownImage.SetVisible(false);
	            }
	        }
	    }

	    /// <summary>
	    /// Resets the touch and repeat state, so a fresh press can fire. The select sequence is
	    /// played only when the selector is visible and a player exists. Got-focus actions then run
	    /// with player 0 and controller 0, followed by the refreshes and the touch-down sound.
	    /// There is no guard against an option that already has focus, so each call reruns the
	    /// actions.
	    /// </summary>
	    public void GotFocus(bool visibleSelector)
	    {
	        m_HasFocus = true;
	        m_TouchInitInBounds = true;
	        m_AutoRepeatTimer = 0f;
	        m_RepeatCount = 0;

	        if (visibleSelector)
	        {
	            if (null != m_AnimationPlayer)
	            {
                    if (m_AnimationPlayer.GetCurrentSequence() != null || m_AnimationPlayer.GetCurrentSequence() != m_Sequence[(int)Sequence.MENUOPTION_ANIM_SELECT])
	                {
	                    m_AnimationPlayer.Reset();
	                    m_AnimationPlayer.Looping(false);
                        m_AnimationPlayer.PlaySequence(m_Sequence[(int)Sequence.MENUOPTION_ANIM_SELECT]);
                    }
	            }
	        }

	        for (var i = 0; i < m_GotFocusActions.Count; i++)
	        {
	            m_GotFocusActions[i].RunAction(0, 0);
	        }

            RefreshScaleAndTint();
            RefreshTouchUpDown();
	        if (m_SendSoundEvent)
	            AudioManager.Instance().PlaySFX(m_ButtonTouchDownSFX, 1f, false);
	    }

	    /// <summary>
	    /// Does nothing if the option has no focus. A menu button keeps its focus, so its focus
	    /// look stays, but the deselect and release sequences still play and the lose-focus actions
	    /// still run. Clearing m_TouchInitInBounds stops a menu button in release mode from firing
	    /// again until the next GotFocus.
	    /// </summary>
	    public void LoseFocus(bool visibleSelector)
	    {
	        if (!m_HasFocus)
	            return;

	        m_TouchInitInBounds = false;

	        if (!m_MenuButton)
	        {
	            m_HasFocus = false;
	        }
	        if (visibleSelector)
	        {
	            if (null != m_AnimationPlayer)
	            {
                    if (m_AnimationPlayer.GetCurrentSequence() != null || m_AnimationPlayer.GetCurrentSequence() != m_Sequence[(int)Sequence.MENUOPTION_ANIM_DESELECT])
	                {
	                    m_AnimationPlayer.Reset();
	                    m_AnimationPlayer.Looping(false);
	                    m_AnimationPlayer.PlaySequence(m_Sequence[(int)Sequence.MENUOPTION_ANIM_DESELECT]);
	                }
	            }

	            if (null != m_ClickAnimationPlayer)
	            {
	                if (m_ClickAnimationPlayer.GetCurrentSequence() != null || m_ClickAnimationPlayer.GetCurrentSequence() != m_ClickSequence[(int)ClickSequence.MENUOPTION_ANIM_RELEASE])
	                {
	                    m_ClickAnimationPlayer.Reset();
	                    m_ClickAnimationPlayer.Looping(false);
	                    m_ClickAnimationPlayer.PlaySequence(m_ClickSequence[(int)ClickSequence.MENUOPTION_ANIM_RELEASE]);
	                }
	            }
	        }

	        for (var i = 0; i < m_LoseFocusActions.Count; i++)
	        {
	            m_LoseFocusActions[i].RunAction(0, 0);
	        }

	        RefreshScaleAndTint();
            RefreshTouchUpDown();
        }

	    /// <summary>
	    /// Restarts the click player on the flash sequence when flash is true, and on the release
	    /// sequence otherwise. Does nothing without a click player.
	    /// </summary>
	    public void FlashOption(bool flash)
	    {
	        if (null != m_ClickAnimationPlayer)
	        {
	            m_ClickAnimationPlayer.Reset();
	            m_ClickAnimationPlayer.PlaySequence(m_ClickSequence[flash ? (int)ClickSequence.MENUOPTION_ANIM_FLASH : (int)ClickSequence.MENUOPTION_ANIM_RELEASE]);
	        }
	    }

	    public SVGEntity GetEntity()
	    {
	        return m_SVGEntity;
	    }

	    /// <summary>
	    /// Creates the select/deselect player for the given animation resource and finds both
	    /// sequences by name. The resource's remaps are cleared first. The bind node starts as the
	    /// focus scale target, or the entity if there is none. A group under the entity with the
	    /// root node's name replaces it. The player is then bound to that node's first child group,
	    /// not to the node itself. The casts throw if the chosen node is not a group.
	    /// </summary>
	    private void SetAnimationResource(string rootNode, SVGAnimationResource anim)
	    {
	        anim.ClearRemaps();
	        m_AnimationPlayer = new SVGAnimationPlayer();
	        m_AnimationPlayer.SetAnimationResource(anim);

	        m_Sequence[0] = anim.FindSequence(m_SelectAnim);
	        m_Sequence[1] = anim.FindSequence(m_DeselectAnim);

	        Debug.Assert(null != m_Sequence[0], "MenuOption failed to find select sequence");
	        Debug.Assert(null != m_Sequence[1], "MenuOption failed to find deselect sequence");

			if (null != m_SVGEntity)
			{
				if (null != m_FocusScaleTarget)
				{
					m_AnimationRootNode = (SVGGroup)m_FocusScaleTarget;
				}
				else
				{
					m_AnimationRootNode = (SVGGroup)m_SVGEntity;
				}
				var inst = m_SVGEntity.FindNextChildByNameRecursive(rootNode, null);
				if(null != inst && inst.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Group)
				{
					m_AnimationRootNode = (SVGGroup)inst;
				}
				// The first child group of the chosen node is what the player binds to, so that
				// node must contain at least one group.
				m_AnimationRootNode = m_AnimationRootNode.GetGroup(0);
				m_AnimationPlayer.BindToGroup(m_AnimationRootNode, false);
			}
			else
			{
				Debug.LogError("MenuOption has no SVG group to bind animation to (Layer: " + GetLayer().GetName() + "(MenuOption: " + GetName() + ") \n");
			}
	    }

	    /// <summary>
	    /// Empty hook that subclasses can override to refresh content for an index.
	    /// </summary>
	    public virtual void Refresh(int index)
	    {
	    }
	}
}
