/*
 * Turns a named SVG group into a touch-driven list that scrolls along one axis. SetMenuData reads
 * the group, direction, clip box and flags from an XML element, and AddMenuOption collects the
 * MenuOption items, caching the first two items' position and spacing. Each Process call, while
 * the layer has focus and the group is visible, turns a drag of touch 0 into a velocity, moves the
 * group's offset by it, springs the offset back past either end, and decays the velocity. A lock,
 * set by LockScrollOffset or by following a parent panel, replaces free movement with an animated
 * or copied offset. In recycling mode a fixed set of options is moved and refreshed as it leaves
 * the clip area, with m_StartIndex and m_OptionIndex tracking which virtual index the first option
 * shows.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet.SVG;
using System.Xml;
using System.Linq;
using System;

namespace Jet.Menus
{
		public class MenuScrollPanel : SVGNode
		{
				public MenuScrollPanel()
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

				/// <summary>
				/// Reset, LockScrollOffset and the scroll-offset accessors use the layer and group
				/// set here directly, so this runs before them.
				/// </summary>
				public virtual void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
				{
						m_MenuLayer = layer;

						m_SVGGroup = null;

						// get name:
						string mName = string.Empty;
						string name = "name";

						XmlAttribute attrib = element.GetAttributeNode(name);
						if (attrib == null)
						{
								if(svg != null)
								{
										Debug.Assert(false, "MenuScrollPanel::SetMenuData invalid name!");
								}
								
						} else
						{
								mName = element.GetAttribute(name);
								SetName(mName);
						}
						if(svg != null)
						{
								// The group whose offset is scrolled is looked up by this panel's
								// own name.
								m_SVGGroup = svg.FindGroup(mName);
						}

						if (m_SVGGroup != null)
						{
								m_SVGGroup.CreatePivot();
						}
						// get the scrolling velocity mask (is it a horizontal or vertical scroller?)
						m_VelocityMask.Set(1,0,0,0);
						name = "vertical";
						attrib = element.GetAttributeNode(name);
						// Horizontal is the default; "1" or "true" switch to vertical, while "0"
						// or "false" keep horizontal.
						if (attrib != null)
						{
								mName = element.GetAttribute(name);
								int result = 0;
								if (int.TryParse(mName, out result) && (result != 0))
								{
										m_VelocityMask.Set(0,1,0,0);
								}
								else if (!string.IsNullOrEmpty(mName) && Char.ToLower(mName[0]) == 't')
								{
									m_VelocityMask.Set(0,1,0,0);
								}
						}

						name = "clipbox";
						attrib = element.GetAttributeNode(name);
						if (attrib != null)
						{
								mName = element.GetAttribute(name);
								if(svg != null)
								{
										m_ClipBox = svg.Find(mName);
								}
						}

						m_FullScreen = false;
						name = "fullScreen";
						attrib = element.GetAttributeNode(name);
						if (attrib != null)
						{
								mName = element.GetAttribute(name);
								// Only a value starting with 't' or 'T' sets the flag, so "True"
								// turns it on but "1" does not; the recycling flag below follows
								// the same rule.
								if (!string.IsNullOrEmpty(mName) && Char.ToLower(mName[0]) == 't')
								{
									m_FullScreen = true;
								}
						}

						m_Recycling = false;
						name = "recycling";
						attrib = element.GetAttributeNode(name);
						if (attrib != null)
						{
								mName = element.GetAttribute(name);
								if (!string.IsNullOrEmpty(mName) && Char.ToLower(mName[0]) == 't')
								{
									m_Recycling = true;
								}
						}

						// Runs after the clip box and full-screen flag are read, since the scroll
						// area depends on both.
						SetScrollArea();

						// m_Border is the group's leading coordinate on the scroll axis; the far
						// scroll limits subtract it, so the same margin remains at the end.
						if(m_SVGGroup != null)
						{
								Vector2 tl,br;
								m_SVGGroup.GetBounds(out tl,out br);

								if (this.IsHorizontalScroller())
								{
										m_Border = tl.x;
								} else
								{
										m_Border = tl.y;
								}
						}
				}
				/// <summary>
				/// Caches the layout once, as soon as two non-null options exist: the start is the
				/// first option's position and the spacing is the second's position minus the
				/// first's. For example, options at y 0 and 50 with a first option 40 high give
				/// spacing.y 50 and m_SpaceBetweenItems.y 10.
				/// </summary>
				private void GetStartPositionAndSpacing()
				{
						if (!m_GotStartPositionAndSpacing)
						{
								// and the start position and spacing if none was given and we have at least two options
								if(m_MenuOptions.Count>=2 && m_MenuOptions[0] != null && m_MenuOptions[1] != null)
								{
										m_StartPosition = m_MenuOptions[0].GetEntity().GetPosition();

										m_Spacing = m_MenuOptions[1].GetEntity().GetPosition() - m_MenuOptions[0].GetEntity().GetPosition();
										m_GotStartPositionAndSpacing = true;

										// Get bound spacing
										Vector2 optionTL,optionBR;
										m_MenuOptions[0].GetBounds(out optionTL, out optionBR);
										Vector3 optionDiff = new Vector3((optionTL.x - optionBR.x), (optionTL.y - optionBR.y));
										optionDiff = new Vector3(Mathf.Abs(optionDiff.x), Mathf.Abs(optionDiff.y));

										m_SpaceBetweenItems = m_Spacing - optionDiff;
								}
						}
				}
				
				/// <summary>
				/// Each add resets the virtual size to the option count, so SetVirtualSize must
				/// follow the last add.
				/// </summary>
				public void AddMenuOption(MenuOption option)
				{
						m_MenuOptions.Add(option);

						GetStartPositionAndSpacing();
						m_VirtualSize = m_MenuOptions.Count;
				}
				
				/// <summary>
				/// Options whose index is below the smaller of vSize and the count are passed -1,
				/// the rest 0; with five options and vSize 3 the last two get 0.
				/// </summary>
				public void SetVirtualSize(int vSize)
				{
						m_VirtualSize = vSize;
						int numberOfOptions = m_VirtualSize;
						if(m_VirtualSize > m_MenuOptions.Count)
						{
								numberOfOptions = m_MenuOptions.Count;
						}
						for(int i = 0; i < m_MenuOptions.Count; ++i)
						{
								m_MenuOptions[i].GetEntity().SetVisible((i < numberOfOptions) ? -1 : 0);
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

				/// <summary>
				/// Cast throws InvalidCastException if any option is not a T.
				/// </summary>
				public List<T> GetMenuOptions<T>()
				{
						return m_MenuOptions.Cast<T>().ToList();
				}

				/// <summary>
				/// Returns null for an index at or past the count.
				/// </summary>
				public MenuOption GetMenuOption(int index)
				{
						MenuOption result = null;
						if(index < m_MenuOptions.Count)
						{
								result = m_MenuOptions[index];
						}
						return result;
				}

				/// <summary>
				/// Each call runs in order: touch start, drag velocity, release, offset update,
				/// boundary spring, applying the offset, recycling, velocity decay.
				/// </summary>
				public override void Process()
				{
						base.Process();
						if (!GetLayer().HasFocus())
						{
								return;
						}

						if (m_SVGGroup == null || !m_SVGGroup.IsVisible())
						{
								return;
						}

						if(!m_IsProcessEnabled)
						{
							return;
						}

						if(Input.GetKeyDown(KeyCode.R))
						{
							Reset();
						}

						// A touch starting this frame grabs the panel only if its point lies
						// inside the panel's bounds.
						if(MenuControllers.GetTouchData(0).touchThisFrame)
						{
								// see if we landed in our scroll area:
								Vector2 clipTL;
								Vector2 clipBR;

								GetClipBounds(out clipTL, out clipBR);

								// check the entity's bounds are inside the screen space:
								Vector2 tl,br;
								if (GetBounds(out tl, out br) && m_SVGGroup.IsVisible ()) {
										Vector2 svgPos = GetLayer().GetSVGPos(0, false);

										bool pointIntersectsBox = GetLayer().PointInBounds(svgPos, tl, br);
										if(pointIntersectsBox)
										{
												m_Touched = true;
												m_TouchPos = svgPos;
												m_LastPos = svgPos;
										}
								}
								
						}

						// Velocity is the position change per poll interval, masked to the scroll
						// axis. Once the drag is more than 60 units from its start, every option
						// loses focus so the drag is not taken as a press.
						if(MenuControllers.GetTouchData(0).touchDown && m_Touched && !m_Locked)
						{
								Vector2 pos =GetLayer().GetSVGPos(0, false);
								m_Velocity = (Vector4)(pos-m_LastPos)/JETNode.g_PollRate;
								m_Velocity.x*=m_VelocityMask.x;
								m_Velocity.y*=m_VelocityMask.y;
								Vector2 diff  = pos-m_TouchPos;
								if(diff.magnitude > 60)
								{
										for(int i=0,c=m_MenuOptions.Count;i<c;++i)
										{
												m_MenuOptions[i].LoseFocus(true);
										}
								}
								m_LastPos = pos;
						}
						
						if(m_Touched && !(MenuControllers.GetTouchData(0).touchDown))
						{
								m_Touched = false;
						}

						Vector2 btl,bbr;
						m_SVGGroup.GetBounds(out btl,out bbr);

						Vector4 offset = m_SVGGroup.GetOffset();
						// Each frame covers a fraction of the remaining distance: a poll rate of
						// 0.02 moves 0.2 of it. The fraction becomes 1 when it would exceed 1 or
						// the squared distance is under 1, so the offset reaches m_LockedPos
						// exactly and the release check can succeed.
						if(m_Locked && m_AnimateToLockedPos)
						{
								float m_dt = JETNode.g_PollRate*10;
								float epsilon = 1f;
								// animate to locked position:
								Vector4 m_LockedDist = (m_LockedPos-offset);
								if(m_dt > 1 || m_LockedDist.SqrMagnitude() < epsilon)
								{
										m_dt = 1;
								}
								offset += m_LockedDist*m_dt;
								m_Velocity.Set(0,0,0,0);

								if(m_ReleaseLockWhenAnimatedToLockPos && offset==m_LockedPos)
								{
										ClearLock();
								}

						} else if(m_Locked && m_ParentScrollPanel != null)
						{
								offset = m_ParentScrollPanel.GetScrollOffset();
								m_Velocity.Set(0,0,0,0);
						} else
						{
								offset += m_Velocity*JETNode.g_PollRate;
						}

						// boundary:
						if(!m_Locked)
						{
								if(IsHorizontalScroller())
								{
										if(offset.x > 0 && m_Velocity.x >= 0)
										{
												if(m_Touched)
												{
														offset -= m_Velocity*JETNode.g_PollRate * .5f;
												} else
												{
														offset.x *=.8f;
												}
												m_Velocity.Set(0,0,0,0);
										} else
										{
												Vector2 ctl, cbr;
												GetClipBounds(out ctl,out cbr);
												// The far limit is clip width minus group width
												// minus the border; a group 1000 wide, a clip 400
												// wide and a border of 20 give -620.
												float totalx= -(bbr.x-btl.x)+(cbr.x-ctl.x) - m_Border;
												if(offset.x < totalx && m_Velocity.x <= 0)
												{
														if(m_Touched)
														{
																offset -= m_Velocity*JETNode.g_PollRate * .5f;
														} else
														{
																float yOffset = offset.x - totalx;
																yOffset *= .8f;
																offset.x = totalx + yOffset;
														}
														m_Velocity.Set(0,0,0,0);
												}
										}
								}
								if(IsVerticalScroller())
								{
										if(offset.y > 0 && m_Velocity.y >= 0)
										{
												if(m_Touched)
												{
														offset -= m_Velocity*JETNode.g_PollRate * .5f;
												} else
												{
														offset.y *=.8f;
												}
												m_Velocity.Set(0,0,0,0);
										} else
										{
											Vector2 ctl, cbr;
											GetClipBounds(out ctl,out cbr);
												// This is meant to obscure the first item after the list is snapping back
											float totaly= -(m_VirtualSize*m_Spacing.y)+(cbr.y-ctl.y)- (m_Spacing.y * .5f) - m_SpaceBetweenItems.y;
												if(offset.y < totaly && m_Velocity.y <= 0)
												{
														if(m_Touched)
														{
																offset -= m_Velocity*JETNode.g_PollRate * .5f;
														} else
														{
																float yOffset = offset.y - totaly;
																yOffset *= .8f;
																offset.y = totaly + yOffset;
														}
														m_Velocity.Set(0,0,0,0);
												}
										}
								}
						}

						m_SVGGroup.SetOffset(offset);

						// m_OptionIndex is the option showing virtual index m_StartIndex, so it
						// needs at least one option. At most one option moves per frame.
						if(m_Recycling)
						{
							bool verticalScroller = IsVerticalScroller();
							bool horizontalScroller = IsHorizontalScroller();

								Vector2 clipTl; Vector2 clipBr;
								GetClipBounds(out clipTl, out clipBr);
								if (clipBr.y > m_ScreenBottomClamp)
									clipBr.y = m_ScreenBottomClamp;

								Vector2 firstTl; Vector2 firstBr;
								m_MenuOptions[m_OptionIndex].GetEntity().GetBounds(out firstTl, out firstBr);

								Vector3 startPosition, endPosition;

								// When that option has passed fully before the clip's start, it
								// jumps to the slot after the last laid-out item and is refreshed
								// with that index. With six options and a virtual size of 20,
								// m_StartIndex stops at 14, whose last item is 19.
								if( (verticalScroller && firstBr.y < clipTl.y) || 
										(horizontalScroller && firstBr.x < clipTl.x) )
								{
										if(m_StartIndex < m_VirtualSize - m_MenuOptions.Count)
										{
												// move top to bottom:
												startPosition = m_StartPosition + m_Spacing*(m_StartIndex + m_MenuOptions.Count);

												m_StartIndex++;
												m_MenuOptions[m_OptionIndex].GetEntity().SetPosition(startPosition);
												m_MenuOptions[m_OptionIndex].Refresh(m_StartIndex + m_MenuOptions.Count - 1);
												m_OptionIndex++;
												if(m_OptionIndex >= m_MenuOptions.Count)
												{
														m_OptionIndex = 0;
												}
										}
								} else if((verticalScroller && firstTl.y > clipTl.y) ||
										(horizontalScroller && firstTl.x > clipTl.x))
								{
										if(m_StartIndex > 0)
										{
												// move bottom to top:
												m_StartIndex--;
												endPosition = m_StartPosition + m_Spacing*(m_StartIndex);

												m_OptionIndex--;
												if(m_OptionIndex<0)
												{
														m_OptionIndex=m_MenuOptions.Count-1;
												}

												m_MenuOptions[m_OptionIndex].GetEntity().SetPosition(endPosition);
												m_MenuOptions[m_OptionIndex].Refresh(m_StartIndex);
										}
								}
						}
						
						// decay velocity
						m_Velocity += -m_Velocity*(4f*JETNode.g_PollRate);
				}

				/////////////////////////////////////////////////
				// Utils
				/////////////////////////////////////////////////
				public void GetClipBounds(out Vector2 tl, out Vector2 br)
				{
						if (m_ClipBox != null)
						{
								m_ClipBox.GetBoundsExlcudeChildren(out tl, out br);
						} else
						{
								tl = m_ScrollAreaTL;
								br = m_ScrollAreaBR;
						}
				}

				public Vector4 GetScrollOffset()
				{
						return m_SVGGroup.GetOffset();

				}

				public void SetScrollOffset(Vector4 offset)
				{
						m_SVGGroup.SetOffset(offset);
				}

				/// <summary>
				/// Clamps index to 0..virtual size and shifts it by offsetItems spacings; with
				/// start x 10, spacing x 100, index 3 and offsetItems -0.5 the target is -260
				/// before clamping. The offset starts from zero, animates there and the lock is
				/// released on arrival.
				/// </summary>
				public void ScrollToIndex(int index, float offsetItems = 0f)
				{
						SetScrollOffset(new Vector4(0,0,0,0));
						index = Mathf.Clamp(index, 0, m_VirtualSize);

						Vector4 pos = GetItemPositionAtIndex(index);
						pos.x += m_Spacing.x * offsetItems;
						pos.y += m_Spacing.y * offsetItems;

						LockScrollOffset(-pos, true, true);
				}

				/// <summary>
				/// Setting a parent locks the panel to it; null clears the lock.
				/// </summary>
				public void SetParentScrollPanel(MenuScrollPanel panel)
				{
						m_ParentScrollPanel = panel;
						m_Locked = (m_ParentScrollPanel != null);
				
				}

				/// <summary>
				/// The clip box's bounds, or in full screen or without a clip box the screen minus
				/// m_FullScreenScrollAreaBorder on each side, as a fraction of the screen.
				/// </summary>
				private void SetScrollArea()
				{
						// Unlike GetClipBounds, this takes the clip box's bounds including its
						// children.
						if (m_ClipBox != null && !m_FullScreen)
						{
								// get the scroll area
								Vector2 tl,br;
								m_ClipBox.GetBounds(out tl,out br);
								m_ScrollAreaTL = tl;
								m_ScrollAreaBR = br;
						} else
						{
								// use the entire screen as the scroll area
								m_ScrollAreaTL = GetLayer().ScreenSpaceToSVGSpace(new Vector2(m_FullScreenScrollAreaBorder,m_FullScreenScrollAreaBorder));
								m_ScrollAreaBR = GetLayer().ScreenSpaceToSVGSpace(Vector2.one-new Vector2(m_FullScreenScrollAreaBorder,m_FullScreenScrollAreaBorder));

						}
				}

				/// <summary>
				/// Clamps pos on the scroll axis to between the far limit and 0, then locks, which
				/// stops dragging until ClearLock. With recycling the limit moves further by the
				/// items not laid out: a clip 300 high, spacing 50 and virtual size 20 skip 20 - (6
				/// + 2) = 12 items, 600 units.
				/// </summary>
				public void LockScrollOffset(Vector4 pos, bool animateTransition = false, bool releaseLockWhenAnimated = false)
				{
						
						m_AnimateToLockedPos = animateTransition;
						m_ReleaseLockWhenAnimatedToLockPos = releaseLockWhenAnimated;

						SetScrollArea();

						// Makes sure spacing is cached before the limits use it.
						GetStartPositionAndSpacing();

						// validate the offset
						Vector2 tl,br;
						m_SVGGroup.GetBounds(out tl,out br);
					if(IsVerticalScroller()) {
                        Debug.LogWarning("MenuScrollPanel.LockScrollOffset: This code was inaccessible and is considered untested");
						int skippedIndex=0;
						if(m_Recycling)
						{
								skippedIndex = m_VirtualSize - ((int)((m_ScrollAreaBR.y-m_ScrollAreaTL.y)/m_Spacing.y) + 2);
						}
						float y= -(br.y-tl.y)+(m_ScrollAreaBR.y-m_ScrollAreaTL.y)-m_Border -skippedIndex*m_Spacing.y;
						if(pos.y > 0)
						{
								pos.y = 0;
						}
						if(pos.y < y)
						{
								pos.y = y;
						}
				} else
						{
								int skippedIndex=0;
								if(m_Recycling)
								{
										skippedIndex = m_VirtualSize - ((int)((m_ScrollAreaBR.x-m_ScrollAreaTL.x)/m_Spacing.x) + 2);
								}
								float x= -(br.x-tl.x)+(m_ScrollAreaBR.x-m_ScrollAreaTL.x) -m_Border -skippedIndex*m_Spacing.x;
								if(pos.x > 0)
								{
										pos.x = 0;
								}
								if(pos.x < x)
								{
										pos.x = x;
								}
						}

						m_LockedPos = pos;
						// Without animation the offset is applied now; otherwise Process moves
						// toward it.
						if(!animateTransition)
						{
								m_SVGGroup.SetOffset(m_LockedPos);
						}
						m_Velocity.Set(0,0,0,0);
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

				public override bool Animate()
				{
						return true;
				}
				
				public override void Render(float Delta)
				{
						
				}

				public virtual void EnterPage()
				{
						Reset();
				}

				/// <summary>
				/// Clamps the scroll area to the screen bottom and re-lays recycled options in slot
				/// order, matching m_StartIndex 0 and m_OptionIndex 0. The lock is left as it is.
				/// </summary>
				public void Reset()
				{
						m_Touched = false;
						SetScrollArea();
						if (m_ScrollAreaBR.y > m_ScreenBottomClamp)
							m_ScrollAreaBR.y = m_ScreenBottomClamp;

				if(m_Recycling)
						{
								for(int i=0; i < m_MenuOptions.Count ; i++)
								{
										Vector3 startPosition = m_StartPosition + m_Spacing*(i);
										m_MenuOptions[i].GetEntity().SetPosition(startPosition);
								}
						}
						
						m_StartIndex=0;
						m_OptionIndex=0;
						m_Velocity = Vector3.zero;
						m_SVGGroup.SetOffset(Vector3.zero);
				}

				/// <summary>
				/// Walks the ring from the option showing m_StartIndex; with five options and
				/// m_StartIndex 7, option 2 shows 7, options 3 and 4 show 8 and 9, then options 0
				/// and 1 show 10 and 11.
				/// </summary>
				public virtual void RefreshItems()
				{
						int idx = m_StartIndex % m_MenuOptions.Count;
						
						for(int i = 0; i < m_MenuOptions.Count; ++i)
						{
								m_MenuOptions[idx].Refresh(m_StartIndex+i);
								if (++idx >= m_MenuOptions.Count)
								{
										idx = 0;
								}
						}
				}

				public void SetVelocity(Vector3 velocity)
				{
						m_Velocity = velocity;
				}
				
				/// <summary>
				/// Maps an option slot back to its virtual index, the inverse of RefreshItems; with
				/// five options and m_StartIndex 7, slot 0 gives 10. The modulo throws
				/// DivideByZeroException when there are no options.
				/// </summary>
				public int GetVirtualIndex(int itemIndex)
				{
						int idx = m_StartIndex % m_MenuOptions.Count;
						itemIndex -= idx;
						if(itemIndex < 0)
						{
								itemIndex += m_MenuOptions.Count;
						}
						return m_StartIndex + itemIndex;
				}

				/// <summary>
				/// Only the scroll axis is set; the other stays 0.
				/// </summary>
				public Vector4 GetItemPositionAtIndex(int itemIndex)
				{
						Vector4 newPos = new Vector4();
				if(IsVerticalScroller()) {
                    Debug.LogWarning("MenuScrollPanel.GetPositionAtIndex: This code was inaccessible and is considered untested");
					newPos.Set(0,m_StartPosition.y + m_Spacing.y*itemIndex,0,0);
				} else
						{
								newPos.Set(m_StartPosition.x + m_Spacing.x*itemIndex,0,0,0);
						}
						return newPos;
						
				}

				/// <summary>
				/// percent is a fraction of the screen per side, so 0.1 spans 10% to 90%. The next
				/// SetScrollArea call, from Reset or LockScrollOffset, keeps this border only in
				/// full screen or without a clip box.
				/// </summary>
				public void SetFullScreenScrollAreaBorder(float percent)
				{
						m_FullScreenScrollAreaBorder = percent;
						m_ScrollAreaTL = GetLayer().ScreenSpaceToSVGSpace(new Vector2(m_FullScreenScrollAreaBorder,m_FullScreenScrollAreaBorder));
						m_ScrollAreaBR = GetLayer().ScreenSpaceToSVGSpace(Vector2.one-new Vector2(m_FullScreenScrollAreaBorder,m_FullScreenScrollAreaBorder));
				}

				/// <summary>
				/// Limits the scroll area's bottom in Reset and the clip bottom used for recycling.
				/// </summary>
				public void SetScreenBottom(float y)
				{
					m_ScreenBottomClamp = y;
				}

				/// <summary>
				/// Before SetMenuData the mask is zero, so this and IsHorizontalScroller are both
				/// false.
				/// </summary>
				public bool IsVerticalScroller()
				{
					return m_VelocityMask.y != 0;
				}

				public bool IsHorizontalScroller()
				{
					return m_VelocityMask.x != 0;
				}

				public void SetDragCoefficent(float drag)
				{
						m_DragCoefficent = drag;
				}

				public bool IsProcessEnabled()
				{
					return m_IsProcessEnabled;
				}
				public void SetProcessEnabled(bool enabled)
				{
						m_IsProcessEnabled = enabled;
						return;
				}

				public Vector3 GetSpacing()
				{
						return m_Spacing;
				}

    
				private MenuLayer m_MenuLayer;
				private SVGGroup m_SVGGroup;
				private SVGEntity m_ClipBox;        // only the bounding area for this SVG object will be drawn
				private bool m_Touched;
				/// <summary>
				/// Leading margin of the group on the scroll axis, subtracted from the far scroll
				/// limits.
				/// </summary>
				private float m_Border;
				private bool m_Locked;
				private bool m_AnimateToLockedPos;
				private bool m_ReleaseLockWhenAnimatedToLockPos;
				private MenuScrollPanel m_ParentScrollPanel;
				
				private bool m_IsProcessEnabled = true;
				
				private bool m_Vertical;


				private Vector2 m_TouchPos = Vector2.zero;
				private Vector2 m_LastPos = Vector2.zero;
				private Vector4 m_Velocity = Vector4.zero;

				private Vector4 m_VelocityMask = Vector4.zero;// Vector4(1.f,0.f,0.f) for horizontal object and Vector4(0.f,1.f,0.f) for vertical

				protected List<MenuOption> m_MenuOptions = new List<MenuOption>();// this is the actual game data

				private Vector3 m_ScrollAreaTL = Vector3.zero;
				private Vector3 m_ScrollAreaBR = Vector3.zero;

				private float m_DragCoefficent = 4.0f;

				/// <summary>
				/// Target offset while locked, already clamped by LockScrollOffset.
				/// </summary>
				private Vector4 m_LockedPos = Vector4.zero;


				// these values are cached from the SVG data
				private Vector3 m_StartPosition = Vector3.zero;
				private Vector3 m_Spacing = Vector3.zero;
				private Vector3 m_SpaceBetweenItems = Vector3.zero;
				private bool m_GotStartPositionAndSpacing;


				/// <summary>
				/// Option slot that shows m_StartIndex; it moves with m_StartIndex and wraps, so it
				/// equals m_StartIndex modulo the option count.
				/// </summary>
				private int m_OptionIndex;
				/// <summary>
				/// Virtual index of the first laid-out item in recycling mode.
				/// </summary>
				private int m_StartIndex;
				private int m_VirtualSize;  // this is the total size of items in the list

				private bool m_Recycling;   // if this is true, the menu options will loop around on each other

				private bool m_FullScreen;  // this is an indication that the scroll area is the entire screen:
				private float m_FullScreenScrollAreaBorder;

				// Screen Bottom position (Used to limit the recycling when screen is in portrait)
				private float m_ScreenBottomClamp = 100000.0f; 

		}

}
