/*
 * Scrolls a group of menu options inside an SVG menu layer by touch drag, with momentum, springy
 * edges and optional reuse of a few option entities for a longer virtual list. SetMenuData reads
 * the XML element and finds the group and clip box; options are then added, and Process runs each
 * frame to turn touch movement into the group's offset. A lock, set by LockScrollOffset or a
 * parent panel, replaces drag movement with a fixed, animated or parent-driven offset. When a clip
 * box exists, Process moves the option that has left the clip box to the other end of the list and
 * refreshes it with a new virtual index.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Jet.SVG;

namespace Jet.Menus
{
	public class MenuScrollPanelOLD : JETNode
	{
		private MenuLayer m_MenuLayer = null;
		
		private SVGGroup m_SVGGroup = null;
		private SVGEntity m_ClipBox = null;
		
		private Vector2 m_TouchPos;
		private Vector2 m_LastPos;
		private bool m_Touched = false;
		/// <summary>
		/// Drag distance per g_PollRate unit; only the component selected by m_VelocityMask is
		/// kept, and Process damps it by 0.9 each frame.
		/// </summary>
		private Vector4 m_Velocity;
		/// <summary>
		/// (1,0,0,0) for horizontal scrolling or (0,1,0,0) for vertical; multiplying velocity by it
		/// confines movement to one axis.
		/// </summary>
		private Vector4 m_VelocityMask;
		private Vector3 m_ScrollAreaTL;
		private Vector3 m_ScrollAreaBR;
		/// <summary>
		/// The group's lowest bound along the scroll axis at setup, subtracted from the far scroll
		/// limit.
		/// </summary>
		private float m_Border = 0;
		
		private bool m_Locked = false;
		private bool m_AnimateToLockedPos = false;
		private bool m_ReleaseLockWhenAnimatedToLockPos = false;
		private MenuScrollPanel m_ParentScrollPanel = null;
		/// <summary>
		/// Target offset, already clamped by LockScrollOffset to the scrollable range.
		/// </summary>
		private Vector4 m_LockedPos;
		
		private bool m_Vertical = false;
		private bool m_GotStartPositionAndSpacing = false;
		/// <summary>
		/// Together with m_Spacing this places slot n at m_StartPosition + m_Spacing * n, so
		/// options are taken to be evenly spaced.
		/// </summary>
		private Vector3 m_StartPosition;
		private Vector3 m_Spacing;	
		/// <summary>
		/// Ring index of the option holding virtual index m_StartIndex; rolling moves both
		/// together, so m_OptionIndex equals m_StartIndex % option count.
		/// </summary>
		private int m_OptionIndex = 0;
		private int m_StartIndex = 0;
		/// <summary>
		/// Number of virtual list items; AddMenuOption resets it to the option count, so
		/// SetVirtualSize must follow the last AddMenuOption.
		/// </summary>
		private int m_VirtualSize = 0;
		/// <summary>
		/// Set when a clip box is found; enables entity reuse in Process and widens the lock range
		/// in LockScrollOffset.
		/// </summary>
		private bool m_Recycling = false;
		private bool m_FullScreen = false;
		private float m_FullScreenScrollAreaBorder;
		
		protected List<MenuOption> m_MenuOptions = new List<MenuOption>();
		
		/// <summary>
		/// Cap on the clip box and scroll area bottom; until SetScreenBottom is called only bounds
		/// above 100000 are cut.
		/// </summary>
		float m_ScreenBottomClamp = 100000;
		
		public MenuScrollPanelOLD()
		{
			m_Locked = false;
		}

		public MenuLayer GetLayer()
		{
			return m_MenuLayer;
		}

		public SVGEntity GetSVGEntity()
		{
			return m_SVGGroup;
		}
		
		public virtual void SetMenuData( MenuLayer layer, SVGResource svg, System.Xml.XmlElement element)
		{
			// The layer must be set first because SetScrollArea below may call GetLayer.
			m_MenuLayer = layer;
			m_SVGGroup = null;
			
			{	//Setup name
				string name = string.Empty;
				string attributename = "name";
				XmlAttribute attribute = element.GetAttributeNode(attributename);
				// A missing name asserts only when svg is given; without a group, Process returns
				// at once every frame.
				if(null == attribute)
				{
					if(null != svg)
					{
						Debug.Assert(false, "MenuScrollPanel::SetMenuData invalid name!");
					}
				}
				else
				{
					name = element.GetAttribute(attributename);
					SetName(name);
				}
				
				if(null != svg)
				{   
					m_SVGGroup = svg.FindGroup(name);
				}
				
				if(null != m_SVGGroup)
				{
					m_SVGGroup.CreatePivot();
				}
			}
			
			m_VelocityMask.Set(1.0f, 0.0f,0.0f,0.0f);
			{	//Setup vertical
				string attributename = "vertical";
				XmlAttribute attribute = element.GetAttributeNode(attributename);
				if(attribute != null )
				{
					// Any non-zero integer switches to vertical; Convert.ToInt32 throws if the
					// text is not a number.
					int value = System.Convert.ToInt32(element.GetAttribute(attributename));
					if(0 != value)
					{
						m_VelocityMask.Set(0.0f, 1.0f,0.0f,0.0f);
						m_Vertical = true;
					}
				}
			}
			
			{	//Setup clipbox
				string name = string.Empty;
				string attributename = "clipbox";
				XmlAttribute attribute = element.GetAttributeNode(attributename);
				if(null != attribute)
				{
					name = element.GetAttribute(attributename);
					if(null != svg){
						m_ClipBox = svg.Find(name);	
					}
				}
			}
			{	
				m_FullScreen = false;
				string attributename = "fullScreen";
				XmlAttribute attribute = element.GetAttributeNode(attributename);
				if(null != attribute)
				{
					string value = element.GetAttribute(attributename);
					// Only the exact lower-case text "true" enables full screen.
					if(value == "true"){
						m_FullScreen = true;
					}
				}	
			}	
			if(null != m_ClipBox){
				m_Recycling = true;
			}
			// Runs after the clip box and full-screen flags are read because both choose where the
			// area comes from.
			SetScrollArea();
			
			if(null != m_SVGGroup)
			{
				Vector2 result1, result2;
				m_SVGGroup.GetBounds(out result1, out result2);
				if( m_VelocityMask.x != 0.0f )
				{
					m_Border = result1.x;
				}
				else
				{
					m_Border = result1.y;
				}
			}
		}

		/// <summary>
		/// Captures start and spacing once, the first time two non-null options exist; options at y
		/// 100 and 180 give spacing 80, and later recycling moves don't change it.
		/// </summary>
		void GetStartPositionAndSpacing()
		{
			if(false == m_GotStartPositionAndSpacing
					&& 2 <= m_MenuOptions.Count
					&& null != m_MenuOptions[0]
					&& null != m_MenuOptions[1])
			{
				m_StartPosition  = m_MenuOptions[0].GetEntity().GetPosition();
				m_Spacing = m_MenuOptions[1].GetEntity().GetPosition() - m_MenuOptions[0].GetEntity().GetPosition();
				m_GotStartPositionAndSpacing = true;
			}
		}
		
		public void AddMenuOption(MenuOption option)
		{
			m_MenuOptions.Add(option);
			GetStartPositionAndSpacing();
			m_VirtualSize = m_MenuOptions.Count;
		}
		
		/// <summary>
		/// With 5 options and vSize 3, options 3 and 4 get SetVisible(0) and options 0 to 2 get
		/// SetVisible(-1); a vSize of 5 or more leaves all at -1.
		/// </summary>
		public void SetVirtualSize(int vSize)
		{
			m_VirtualSize = vSize;
			int count = m_VirtualSize;
			if(m_VirtualSize > m_MenuOptions.Count)
			{
				count = m_MenuOptions.Count;
			}
			
			for(int i=0; i< m_MenuOptions.Count; ++i)
			{
				m_MenuOptions[i].GetEntity().SetVisible(i >= count ? 0 : -1);
			}
		}
		
		public bool IsTouched()
		{
			return m_Touched;
		}

		public int GetNumMenuOptions()
		{
			return m_MenuOptions.Count;
		}

		public MenuOption GetMenuOption(int index)
		{
			MenuOption option = null;
			// Returns null for an index past the end.
			if(index < m_MenuOptions.Count){
				option = m_MenuOptions[index];	
			}
			
			return option;
		}

		public override void Process ()
		{
			base.Process ();
			
			// Does nothing while the layer lacks focus or the group is missing or hidden, so
			// velocity and offset freeze.
			if(false == GetLayer().HasFocus())
			{
				return;
			}
			
			if(null == m_SVGGroup || false == m_SVGGroup.IsVisible()){
				return;
			}

            if (Input.GetKeyDown(KeyCode.R))
            {
                Reset();
            }
			// A touch starting inside the panel's bounds this frame begins a drag; touches
			// starting elsewhere are ignored until release.
			if(MenuControllers.GetTouchData().touchThisFrame){
				Vector2 lb, rt;
				if(GetBounds(out lb,out rt) && m_SVGGroup.IsVisible()){
					Vector2 touchPos = GetLayer().GetSVGPos();
					if(GetLayer().PointInBounds(touchPos, lb, rt))
					{
						m_Touched = true;
						m_TouchPos = touchPos;
						m_LastPos = touchPos;
					}
				}
			}
			
			if(MenuControllers.GetTouchData().touchDown && m_Touched && !m_Locked)
			{
				Vector2 curPos = GetLayer().GetSVGPos();
				Vector4 direction = curPos - m_LastPos; 
				// Dividing by g_PollRate means adding m_Velocity * g_PollRate below moves the
				// group by exactly the finger's movement this frame.
				m_Velocity = direction / g_PollRate;
				m_Velocity.x *=  m_VelocityMask.x;
				m_Velocity.y *=  m_VelocityMask.y;
				Vector2 dragDifference = curPos - m_TouchPos;
			
				// Once the finger is more than 60 SVG units from where it landed, every option
				// loses focus so the drag isn't taken as a selection.
				if( dragDifference.magnitude > 60 ){ //LOSE FOCUS IF DRAGGED TOO FAR
					for(int i=0; i< m_MenuOptions.Count; ++i){
						m_MenuOptions[i].LoseFocus(true);
					}
				}
				
				m_LastPos = curPos;
			}
			
			// Release ends the drag but keeps the velocity, so the list coasts.
			if(false == MenuControllers.GetTouchData().touchDown)
			{
				m_Touched = false;
			}
			
			Vector2 lb2, rt2;
			m_SVGGroup.GetBounds(out lb2, out rt2);
			
			Vector4 lctm = m_SVGGroup.GetOffset();
			if(m_Locked && m_AnimateToLockedPos)
			{
				// Each frame covers g_PollRate * 10 of the remaining gap, capped at all of it, and
				// snaps when the squared distance is under 1; at a g_PollRate of 1/60 that is
				// about a sixth per frame. The snap makes the exact equality test below reachable.
				float animationRate = g_PollRate * 10.0f;
				const float closeEpsilon = 1.0f;
				float animatedLinearVelocity = animationRate;
				Vector4 animativeVector = m_LockedPos - lctm;
				
				if(animatedLinearVelocity > 1.0f || animativeVector.SqrMagnitude() < closeEpsilon)
				{
					animatedLinearVelocity = 1.0f;
				}
				
				lctm += (m_LockedPos - lctm) * animatedLinearVelocity;
				m_Velocity.Set(0.0f, 0.0f, 0.0f, 0.0f);
				
				if (m_ReleaseLockWhenAnimatedToLockPos && lctm == m_LockedPos)
				{
					ClearLock();
				}
				
			}
			else if(m_Locked && null != m_ParentScrollPanel )
			{
				// A parent-locked panel mirrors the parent's offset exactly.
				lctm = m_ParentScrollPanel.GetScrollOffset();
				m_Velocity.Set(0.0f, 0.0f, 0.0f, 0.0f);
			}
			else
			{
				lctm += m_Velocity * g_PollRate;
			}
			
			if(!m_Locked)
			{
				if(m_VelocityMask.x != 0)
				{
					// Past the start edge while moving forward: during a drag half of this frame's
					// step is undone, so the list moves at half speed; after release the overshoot
					// shrinks by 20% per frame toward 0.
					if( lctm.x > 0 && m_Velocity.x >= 0f )
					{
						if(m_Touched)
						{
							lctm -= m_Velocity * g_PollRate * 0.5f;
						}
						else
						{
							lctm.x *= 0.8f;
						}
						m_Velocity.Set(0,0,0,0);
					}
					else
					{
						// Far edge: content 1000 wide, area 400 and border 20 give clamp -620; a
						// released offset of -700 becomes -620 + (-80 * 0.8) = -684.
						float clamp = -(rt2.x - lb2.x) + (m_ScrollAreaBR.x - m_ScrollAreaTL.x) - m_Border;
						if( lctm.x < clamp && m_Velocity.x <= 0f)
						{
							if(m_Touched)
							{
								lctm -= m_Velocity * g_PollRate * 0.5f;
							}
							else
							{
								float ofs = lctm.x - clamp;
								ofs *= 0.8f;
								lctm.x = clamp + ofs;
							}
							m_Velocity.Set(0,0,0,0);
						}
					}
				}
				if(m_VelocityMask.y != 0)
				{
					
					if( lctm.y > 0 && m_Velocity.y >= 0f )
					{
						if(m_Touched)
						{
							lctm -= m_Velocity * g_PollRate * 0.5f;
						}
						else
						{
							lctm.y *= 0.8f;
						}
						m_Velocity.Set(0,0,0,0);
					}
					else
					{
						// The vertical far edge comes from the virtual size, not the group's
						// bounds, so recycled lists scroll their full length: 50 items of spacing
						// 80 in a 600 high area give -4000 + 600 + 40 = -3360.
						float vClamp = -((float)m_VirtualSize) * m_Spacing.y + (m_ScrollAreaBR.y - m_ScrollAreaTL.y) + m_Spacing.y/2;
						
						if(lctm.y < vClamp && m_Velocity.y <= 0f){
							if(m_Touched)
							{
								lctm -= m_Velocity * g_PollRate * 0.5f;
							}
							else
							{
								float ofs = lctm.y - vClamp;
								ofs *= 0.8f;
								lctm.y = vClamp + ofs;
							}
							m_Velocity.Set(0,0,0,0);
						}
					}
				}
			}
			m_SVGGroup.SetOffset(lctm);
			
			
			// At most one option moves per frame, so very fast scrolling catches up over several
			// frames.
			if(m_Recycling && m_ClipBox != null)
			{
				Vector2 lbNew, rtNew;
				m_ClipBox.GetBounds(out lbNew, out rtNew);	
				if(rtNew.y > m_ScreenBottomClamp){
					rtNew.y = m_ScreenBottomClamp;
				}
				
				bool useY = (0.0f != m_VelocityMask.y);
				//Rolling up
				{	
					Vector2 lb, rt;
					// The option at m_OptionIndex holds the lowest virtual index; recycling
					// expects at least one option.
					m_MenuOptions[m_OptionIndex].GetEntity().GetBounds(out lb, out rt);
					
					// When that option lies wholly before the clip box it moves past the last one:
					// with 5 options, 20 items and m_StartIndex 0, option 0 goes to slot 5, shows
					// index 5, and start and ring index both become 1. It stops once the last
					// virtual item is placed.
					if((useY && rt.y < lbNew.y) || (!useY && rt.x < lbNew.x) )
					{		
						if(m_StartIndex < m_VirtualSize - m_MenuOptions.Count)
						{
							Vector3 position = m_StartPosition + m_Spacing * (m_StartIndex+m_MenuOptions.Count);
							
							++m_StartIndex;
							
							m_MenuOptions[m_OptionIndex].GetEntity().SetPosition(position);
							m_MenuOptions[m_OptionIndex].Refresh(m_StartIndex + m_MenuOptions.Count -1);
							
							if(++m_OptionIndex >= m_MenuOptions.Count)
							{
								m_OptionIndex = 0;	
							}
						}
					}
					//Rolling down
					else if((useY && lb.y > lbNew.y)  || (!useY && lb.x > lbNew.x) )
					{
						if(m_StartIndex > 0)
						{
							--m_StartIndex;
							Vector3 position = m_StartPosition + m_Spacing * m_StartIndex;
							if(--m_OptionIndex < 0)
							{
								m_OptionIndex = m_MenuOptions.Count - 1;	
							}
							
							m_MenuOptions[m_OptionIndex].GetEntity().SetPosition(position);
							m_MenuOptions[m_OptionIndex].Refresh(m_StartIndex);
						}
					}
				}
				
				
			}
			
			// Friction: velocity falls 10% per frame, 100 to 90 to 81.
			m_Velocity *= 0.9f;
		}

		public Vector4 GetScrollOffset()
		{
			return m_SVGGroup.GetOffset();
		}
		
		public void SetScrollOffset(Vector4 offset)
		{
			m_SVGGroup.SetOffset(offset);
		}
		
		public void SetParentScrollPanel(MenuScrollPanel panel)
		{
			m_ParentScrollPanel = panel;
			// A non-null parent locks this panel so Process follows the parent; passing null
			// unlocks it.
			m_Locked = (null != m_ParentScrollPanel);
		}
		
		/// <summary>
		/// The clip box's bounds, or in full screen or without a clip box the screen minus
		/// m_FullScreenScrollAreaBorder on each side.
		/// </summary>
		private void SetScrollArea()
		{
			if(null != m_ClipBox && false == m_FullScreen){
				Vector2 ouput1, ouput2;
				m_ClipBox.GetBounds(out ouput1, out ouput2);
				m_ScrollAreaTL = ouput1;
				m_ScrollAreaBR = ouput2;
			}else{
				m_ScrollAreaTL = GetLayer().ScreenSpaceToSVGSpace(new Vector2(m_FullScreenScrollAreaBorder,m_FullScreenScrollAreaBorder) );
				m_ScrollAreaBR = GetLayer().ScreenSpaceToSVGSpace(Vector2.one - new Vector2(m_FullScreenScrollAreaBorder,m_FullScreenScrollAreaBorder));
			}
		}
		
		/// <summary>
		/// Refreshes area and spacing first because the clamp uses both, then clamps pos between 0
		/// and a far limit on the panel's axis.
		/// </summary>
		public void LockScrollOffset(Vector4 pos, bool animateTransition = false, bool releaseLockWhenAnimated = false)
		{
			m_AnimateToLockedPos = animateTransition;
			m_ReleaseLockWhenAnimatedToLockPos = releaseLockWhenAnimated;
			SetScrollArea();
			
            GetStartPositionAndSpacing();

            Vector2 lb, rt;
			m_SVGGroup.GetBounds(out lb, out rt);
			if(m_Vertical)
			{
				int maxItemsVisible = 0;
				if(m_Recycling){
					// With recycling the range grows by one spacing per virtual item beyond what
					// fits: 50 items, area 600 and spacing 80 give 50 - (7 + 2) = 41 extra slots,
					// or 3280 units.
					maxItemsVisible = m_VirtualSize - ( (int)((m_ScrollAreaBR.y - m_ScrollAreaTL.y) / m_Spacing.y) + 2 );
				}
				
				float result = -(rt.y - lb.y) + (m_ScrollAreaBR.y - m_ScrollAreaTL.y) - m_Border - (maxItemsVisible*m_Spacing.y);
				if(pos.y > 0)
				{
					pos.y = 0;
				}
				if( pos.y < result)
				{
					pos.y = result;	
				}
			}
			else
			{
				int maxItemsVisible = 0;
				if(m_Recycling){
					maxItemsVisible = m_VirtualSize - ( (int)((m_ScrollAreaBR.x - m_ScrollAreaTL.x) / m_Spacing.x) + 2 );
				}
				
				float result = -(rt.x - lb.x) + (m_ScrollAreaBR.x - m_ScrollAreaTL.x) - m_Border - (maxItemsVisible*m_Spacing.x);
				if(pos.x > 0)
				{
					pos.x = 0;
				}
				if( pos.x < result)
				{
					pos.x = result;	
				}
			}
			
			m_LockedPos = pos;	
			// Without animation the offset jumps now; otherwise Process moves toward m_LockedPos.
			// The panel stays locked until ClearLock unless releaseLockWhenAnimated is set.
			if(false == animateTransition)
			{
				m_SVGGroup.SetOffset(m_LockedPos);
			}
			m_Velocity.Set(0.0f, 0.0f, 0.0f, 0.0f);
			m_Locked = true;		
		}

		public void ClearLock()
		{
			m_Locked = false;
		}

		public bool IsLocked()
		{
			return m_Locked;
		}

		public override bool Animate ()
		{
			return true;
		}

		public override void Render (float Delta)
		{
		}

		public virtual void EnterPage()
		{
			Reset();
		}
		
		public void Reset()
		{
			m_Touched = false;
			
						
			SetScrollArea();
			
			if(m_ScrollAreaBR.y > m_ScreenBottomClamp){
				m_ScrollAreaBR.y = m_ScreenBottomClamp;
			}
			
			
			// Recycled entities go back to slots 0 to count-1 to match the start and ring index
			// reset below; their content is not refreshed here, RefreshItems does that.
			if(m_Recycling)
			{
				for(int i=0; i< m_MenuOptions.Count; ++i){
					Vector3 position = m_StartPosition + m_Spacing * i;
					m_MenuOptions[i].GetEntity().SetPosition(position);
				}
				
			}
			
			m_StartIndex = 0;
			m_OptionIndex = 0;
			
			m_Velocity = Vector3.zero;
			// Vector3.zero converts to a Vector4 with w 0.
			m_SVGGroup.SetOffset(Vector3.zero);
		}

		public virtual void RefreshItems()
		{
			// Starts at the ring slot holding m_StartIndex and gives each option the next virtual
			// index in ring order.
			int index = m_StartIndex % m_MenuOptions.Count;

			for(int i=0; i< m_MenuOptions.Count; ++i)
			{
				m_MenuOptions[index].Refresh(m_StartIndex + i);
				if(++index >= m_MenuOptions.Count){
					index = 0;	
				}
			}
		}
		
		/// <summary>
		/// Gets the index value as if every item had been processed, as opposed to the recycled value
		/// </summary>
		public int GetVirtualIndex(int itemIndex)
		{
			// With 5 options and m_StartIndex 7, slot 2 holds 7, so slots 2,3,4,0,1 hold 7 to 11
			// and item 1 maps to 1 - 2 + 5 = 4, giving 11.
			int index = (m_StartIndex % m_MenuOptions.Count);
			itemIndex -= index;
			if(itemIndex < 0)
			{
				itemIndex += m_MenuOptions.Count;
			}
			
			return (m_StartIndex + itemIndex);
		}
		
		public Vector4 GetItemPositionAtIndex(int itemIndex)
		{
			Vector4 postion = new Vector4();
			if(m_Vertical)
			{
				// Only the scroll-axis component is set; the others stay 0.
				postion.Set(0.0f, m_StartPosition.y + m_Spacing.y * itemIndex, 0.0f,0.0f);
			}
			else
			{
				postion.Set(m_StartPosition.x + m_Spacing.x * itemIndex , 0.0f,0.0f,0.0f);
			}
			
			return postion;
		}
		
		public void SetFullScreenScrollAreaBorder(float percent)
		{
			// Applies the inset at once, even when a clip box exists; the next SetScrollArea puts
			// the clip box bounds back.
			m_FullScreenScrollAreaBorder = percent;
			m_ScrollAreaTL = GetLayer().ScreenSpaceToSVGSpace(new Vector2(m_FullScreenScrollAreaBorder,m_FullScreenScrollAreaBorder) );
			m_ScrollAreaBR = GetLayer().ScreenSpaceToSVGSpace(Vector2.one - new Vector2(m_FullScreenScrollAreaBorder,m_FullScreenScrollAreaBorder));
		}
		
		public void SetScreenBottom(float y){
			// Process also uses this cap on the clip box bottom.
			m_ScreenBottomClamp = y;
		}
	}
}
