/*
 * Groups child entities under an internal anchor entity and answers questions about them: it
 * counts and indexes children of one exact runtime type, finds named descendants, reads
 * drop-shadow settings and combines child bounds. Each constructor creates the anchor as the
 * group's first child. The count and index helpers walk the anchor's children, or the group's own
 * children once RemoveAnchor has cleared the anchor. CreatePivot inserts a pivot entity between
 * the group and everything it held, so the anchor then sits under the pivot. The Find methods try
 * SVGHierarchy's name table first when the group is exactly that type, then fall back to
 * FindInternal.
 */
using System;
using UnityEngine;


namespace Jet.SVG
{
    public class SVGGroup : SVGEntity
    {
        /// <summary>
        /// A value struct, so an unset m_Shadow holds all zeros; IsNull treats that all-zero state
        /// as no shadow, and every getter below then returns zero.
        /// </summary>
        public struct SVGGroupShadow
        {
            public int m_DropShadow;
            public float m_ShadowOpacity;
            public float m_ShadowDistance;
            public float m_ShadowAngle;
            public Vector3 m_ShadowOffset;


            public bool IsNull()
            {
                // Every field must be zero, including the length of the offset; a single non-zero
                // value, such as an opacity of 0.5 with all else zero, makes the shadow count as
                // set.
                if (m_DropShadow == 0 && m_ShadowOpacity == 0 && m_ShadowDistance == 0 && m_ShadowAngle == 0 && m_ShadowOffset.magnitude == 0)
                {
                    return true;
                }


                return false;
            }
        }


        /// <summary>
        /// Stays null until CreatePivot runs; GetOffset and SetOffset use it directly, so
        /// CreatePivot must have been called before them.
        /// </summary>
        protected SVGEntity m_Pivot = null;
        /// <summary>
        /// Created by each constructor as a child of the group; RemoveAnchor sets it back to null,
        /// after which GetAnchor returns the group and child lookups use the group's own children.
        /// </summary>
        protected SVGEntity m_Anchor = null;
        public SVGGroupShadow m_Shadow;
        /// <summary>
        /// Adds the anchor before anything else so it is the group's first child; the bounds pair
        /// starts as (0,0),(0,0) until a bounds pass fills it.
        /// </summary>
        public SVGGroup()
        {
            SetSVGEntityType(SVGEntityType.SVGEntityType_Group);
            
            // Create the anchor 
            m_Anchor = new SVGEntity();
            m_Anchor.SetName("Anchor");
            AddChild(m_Anchor);
            m_Bounds = new Vector2[2];
            m_Bounds[0].Set(0, 0);
            m_Bounds[1].Set(0, 0);


        }


        /// <summary>
        /// Builds a fresh anchor the same way as the default constructor, then copies only
        /// position, rotation, scale, opacity and colour from source; its children, shadow and
        /// pivot are not copied.
        /// </summary>
        public SVGGroup( SVGGroup source ){
            SetSVGEntityType(SVGEntityType.SVGEntityType_Group);
            
            // Create the anchor 
            m_Anchor = new SVGEntity();
            m_Anchor.SetName("Anchor");
            AddChild(m_Anchor);
            m_Bounds = new Vector2[2];
            m_Bounds[0].Set(0, 0);
            m_Bounds[1].Set(0, 0);


            SetPosition(source.GetPosition());
            SetRotation(source.GetRotation());
            SetScale(source.GetScale());
            SetOpacity(source.GetOpacity());
            SetColour(source.GetColour());

        }

        /// <summary>
        /// Falls back to the group itself once the anchor has been removed, so the result is never
        /// null.
        /// </summary>
        public SVGEntity GetAnchor()
        {
            if (m_Anchor == null)
            {
                return this;
            }
            return m_Anchor;
        }


        public SVGEntity GetPivot()
        {
            return m_Pivot;
        }


        /// <summary>
        /// The offset is the pivot's position within the group, so moving it shifts every child
        /// that CreatePivot placed under the pivot.
        /// </summary>
        public Vector4 GetOffset()
        {
            return m_Pivot.GetPosition();
        }


        public void SetOffset( Vector4 offset )
        {
            m_Pivot.SetPosition(offset);
        }


        public void SetShadow(float opacity, float distance, float angle)
        {


        }


        public float GetShadowOpacity()
        {
            // Each shadow getter returns zero while the whole struct is zero; once any field is
            // set, it returns the stored field, which may itself still be zero.
            if (m_Shadow.IsNull())
            {
                return 0;
            }


            return m_Shadow.m_ShadowOpacity;
        }


        public float GetShadowDistance()
        {
            if (m_Shadow.IsNull())
            {
                return 0;
            }


            return m_Shadow.m_ShadowDistance;
        }


        public float GetShadowAngle()
        {
            if (m_Shadow.IsNull())
            {
                return 0;
            }


            return m_Shadow.m_ShadowAngle;
        }


        public Vector3 GetShadowOffset()
        {
            if (m_Shadow.IsNull())
            {
                return Vector3.zero;
            }


            return m_Shadow.m_ShadowOffset;
        }


        /// <summary>
        /// Folds each direct child's bounds into the caller-seeded tl/br, and each child recurses
        /// in turn, so the whole subtree contributes; the group adds no area of its own.
        /// </summary>
        public override void RecurseCalculateBounds(ref Vector2 tl, ref Vector2 br)
        {
            for( SVGEntity node=FirstChild() ; node!=null; node=node.NextSibling() )
            {
                node.RecurseCalculateBounds(ref tl, ref br);
            }
        }


        /// <summary>
        /// Returns the cached m_Bounds when dirty-flag checks are on and neither the root's clip
        /// sync state nor this group's dirty flag reports a change. Otherwise it rebuilds them from
        /// visible child groups, render-visible images and panels, and all hit boxes and texts,
        /// stores the result and clears the flag.
        /// </summary>
        public void GetBoundsOLD( out Vector2 tl, out Vector2 br )
        {
            Debug.ProfilerBegin("SVGGroup::GetBounds");

            if( USE_BOUNDS_DIRTY_FLAGS && !GetRoot().BoundsDirty(m_ClipSyncState) && m_Flags.m_BoundsDirty==0 )
            {
                tl = m_Bounds[0];
                br = m_Bounds[1];

                Debug.ProfilerEnd();
                return;
            }


            SVGMetrics.BoundsUpdated++;           



            // Vector2 is a struct, so Set changes only the locals; m_Bounds is written back at the
            // end. Seeding at +100000 and -100000 lets the first child's corners replace them, and
            // a group with no contributing child keeps this inverted pair.
            tl = m_Bounds[0];
            br = m_Bounds[1];
            tl.Set(100000,100000);
            br.Set(-100000,-100000);




            Vector2 rtl, rbr;
            int n = GroupCount();
            for( int i=0; i<n; i++ )
            {
                SVGGroup group = GetGroup(i);

                if( !group.IsVisible() )
                {
                    continue;
                }

                group.GetBounds(out rtl, out rbr);

                // A child group's result with an x at or below -100000, such as the untouched
                // inverted pair of an empty group, is skipped so it cannot stretch these bounds.
                if( rtl.x<=-100000 || rbr.x<=-100000 )
                {
                    continue;
                }

                // Taking the min and max of both corners copes with boxes whose corners come back
                // swapped: a child with rtl=(50,10) and rbr=(20,40) pulls tl to at most (20,10)
                // and br to at least (50,40).
                tl.x = Math.Min(tl.x, Math.Min(rtl.x,rbr.x));
                tl.y = Math.Min(tl.y, Math.Min(rtl.y,rbr.y));
                br.x = Math.Max(br.x, Math.Max(rtl.x,rbr.x));
                br.y = Math.Max(br.y, Math.Max(rtl.y,rbr.y));
            }



            n = ImageCount();
            for( int i=0; i<n; i++ )
            {
                SVGImage image = GetImage( i );

                if( !image.VisibleForRender() )
                {
                    continue;
                }

                image.GetBounds(out rtl, out rbr);

                tl.x = Math.Min(tl.x, Math.Min(rtl.x,rbr.x));
                tl.y = Math.Min(tl.y, Math.Min(rtl.y,rbr.y));
                br.x = Math.Max(br.x, Math.Max(rtl.x,rbr.x));
                br.y = Math.Max(br.y, Math.Max(rtl.y,rbr.y));
            }



            n = PanelCount();
            for( int i=0; i<n; i++ )
            {
                SVGPanel panel = GetPanel(i);

                if( !panel.VisibleForRender() )
                {
                    continue;
                }

                panel.GetBounds(out rtl, out rbr);

                tl.x = Math.Min(tl.x, Math.Min(rtl.x,rbr.x));
                tl.y = Math.Min(tl.y, Math.Min(rtl.y,rbr.y));
                br.x = Math.Max(br.x, Math.Max(rtl.x,rbr.x));
                br.y = Math.Max(br.y, Math.Max(rtl.y,rbr.y));


            }



            // Hit boxes and texts are folded in without any visibility check, so hidden ones still
            // widen the result.
            n = HitBoxCount();
            for( int i=0; i<n; i++ )
            {
                SVGHitBox hit_box = GetHitBox( i );
                hit_box.GetBounds(out rtl, out rbr);

                tl.x = Math.Min(tl.x, Math.Min(rtl.x,rbr.x));
                tl.y = Math.Min(tl.y, Math.Min(rtl.y,rbr.y));
                br.x = Math.Max(br.x, Math.Max(rtl.x,rbr.x));
                br.y = Math.Max(br.y, Math.Max(rtl.y,rbr.y));
            }



            n = TextCount();
            for( int i=0; i<n; i++ )
            {
                SVGText text = GetText( i );
                text.GetBounds(out rtl, out rbr);
                
                tl.x = Math.Min(tl.x, Math.Min(rtl.x,rbr.x));
                tl.y = Math.Min(tl.y, Math.Min(rtl.y,rbr.y));
                br.x = Math.Max(br.x, Math.Max(rtl.x,rbr.x));
                br.y = Math.Max(br.y, Math.Max(rtl.y,rbr.y));
            }

            m_Bounds[0] = tl;
            m_Bounds[1] = br;


            // Clearing the flag after m_Bounds is written lets the next call take the cached path
            // at the top.
            m_Flags.m_BoundsDirty = 0;

            
            Debug.ProfilerEnd();
        }


        public override void Render()
        {
            base.Render();
        }


        /// <summary>
        /// Returns the raw m_DropShadow value rather than a bool; SVGHierarchy draws a shadow pass
        /// only when it equals exactly 1.
        /// </summary>
        public int HasShadow()
        {
            if (m_Shadow.IsNull())
            {
                return 0;
            }


            return m_Shadow.m_DropShadow;
        }


        /// <summary>
        /// Counts only direct children of the anchor, or of the group once the anchor is gone,
        /// whose runtime type equals myType exactly, so subclasses are not counted: an SVGHierarchy
        /// child does not add to GroupCount.
        /// </summary>
        int GetNumChildren(Type myType)
        {
            int numEntities = 0;
            SVGEntity node = m_Anchor==null?FirstChild():m_Anchor.FirstChild();
            while (node != null)
            {
                if (node.GetType().Equals(myType))
                {
                    numEntities++;
                }
                node = node.NextSibling();
            }
            return numEntities;
        }


        /// <summary>
        /// count starts at -1 and rises on each exact-type match, so the zero-based i-th match is
        /// returned; with children Image, Group, Image and i=1, the second image comes back. A
        /// negative i, or one past the last match, yields null.
        /// </summary>
        SVGEntity GetEntity(int i, Type myType)
        {
            int count = -1;
            SVGEntity node = m_Anchor==null?FirstChild():m_Anchor.FirstChild();
            while (node != null && count < i )
            {
                if (node.GetType().Equals(myType))
                {
                    count++;
                    if (count == i )
                    {
                        return node;
                    }
                }
                node = node.NextSibling();
            }
            return null;
        }

        /// <summary>
        /// Because FastFind compares exact types, the table lookup here can only hit plain
        /// SVGEntity nodes; groups and other subclasses fall through to FindInternal. The find
        /// timer is stopped on both return paths.
        /// </summary>
        public SVGEntity Find(string name)
        {
            SVGMetrics.BeginFindTimer();
            SVGMetrics.FindCalls++;


            SVGEntity entity = null;
            if (GetType().Equals(typeof(SVGHierarchy)))
            {
                SVGHierarchy hier = (SVGHierarchy)this;
                entity = hier.FastFind(entity, name, typeof(SVGEntity));
                if (entity != null)
                {
                    SVGMetrics.EndFindTimer();
                    return entity;
                }
            }



            entity = FindInternal(this, name, typeof(SVGEntity));
            SVGMetrics.EndFindTimer();
            return entity;
        }


        /// <summary>
        /// FindGroup, FindText, FindHitBox and FindImage follow the same two-stage lookup as Find
        /// with their own exact type, and cast the result, which is that type or null.
        /// </summary>
        public SVGGroup FindGroup(string name)
        {
            SVGMetrics.BeginFindTimer();
            SVGMetrics.FindCalls++;


            SVGGroup group = null;
            if (GetType().Equals(typeof(SVGHierarchy)))
            {
                SVGHierarchy hier = (SVGHierarchy)this;
                group = (SVGGroup)hier.FastFind(group, name, typeof(SVGGroup));
                if (group != null)
                {
                    SVGMetrics.EndFindTimer();
                    return group;
                }
            }



            group = (SVGGroup)FindInternal(this, name, typeof(SVGGroup));
            SVGMetrics.EndFindTimer();
            return group;
        }


        public SVGText FindText(string name)
        {
            SVGMetrics.BeginFindTimer();
            SVGMetrics.FindCalls++;


            SVGText text = null;
            if (GetType().Equals(typeof(SVGHierarchy)))
            {
                SVGHierarchy hier = (SVGHierarchy)this;
                text = (SVGText)hier.FastFind(text, name, typeof(SVGText));
                if (text != null)
                {
                    SVGMetrics.EndFindTimer();
                    return text;
                }
            }


            text = (SVGText) FindInternal(this, name, typeof(SVGText));
            SVGMetrics.EndFindTimer();
            return text;
        }


        public SVGHitBox FindHitBox(string name)
        {
            SVGMetrics.BeginFindTimer();
            SVGMetrics.FindCalls++;


            SVGHitBox box = null;
            if (GetType().Equals(typeof(SVGHierarchy)))
            {
                SVGHierarchy hier = (SVGHierarchy)this;
                box = (SVGHitBox)hier.FastFind(box, name, typeof(SVGHitBox));
                if (box != null)
                {
                    SVGMetrics.EndFindTimer();
                    return box;
                }
            }



            box = (SVGHitBox)FindInternal(this, name, typeof(SVGHitBox));
            SVGMetrics.EndFindTimer();
            return box;
        }


        public SVGImage FindImage(string name)
        {
            SVGMetrics.BeginFindTimer();
            SVGMetrics.FindCalls++;


            SVGImage image = null;
            if (GetType().Equals(typeof(SVGHierarchy)))
            {
                SVGHierarchy hier = (SVGHierarchy)this;
                image= (SVGImage)hier.FastFind(image, name, typeof(SVGImage));
                if (image != null)
                {
                    SVGMetrics.EndFindTimer();
                    return image;
                }
            }


            image = (SVGImage)FindInternal(this, name, typeof(SVGImage));
            SVGMetrics.EndFindTimer();
            return image;
        }

        /// <summary>
        /// Each Count and Get call walks the child list from the start, so indexing every child in
        /// a loop rescans the list once per index.
        /// </summary>
        public int GroupCount()
        {
            return GetNumChildren(typeof(SVGGroup));
        }

        public SVGGroup GetGroup(int i)
        {
            SVGGroup group = (SVGGroup)GetEntity(i, typeof(SVGGroup));

            return group;
        }


        public int ImageCount()
        {
            return GetNumChildren(typeof(SVGImage));
        }

        public SVGImage GetImage(int i)
        {
            SVGImage image = (SVGImage)GetEntity(i, typeof(SVGImage));

            return image;
        }


        public int PanelCount()
        {
            return GetNumChildren(typeof(SVGPanel));
        }

        public SVGPanel GetPanel(int i)
        {
            SVGPanel panel = (SVGPanel)GetEntity(i, typeof(SVGPanel));

            return panel;
        }


        public int TextCount()
        {
            return GetNumChildren(typeof(SVGText));
        }

        public SVGText GetText(int i)
        {
            SVGText text = (SVGText)GetEntity(i, typeof(SVGText));

            return text;
        }



        public int HitBoxCount()
        {
            return GetNumChildren(typeof(SVGHitBox));
        }

        public SVGHitBox GetHitBox(int i)
        {
            SVGHitBox box = (SVGHitBox)GetEntity(i, typeof(SVGHitBox));

            return box;
        }


        /// <summary>
        /// Runs its body once; later calls return the existing pivot. The anchor is moved under the
        /// pivot first, then each remaining direct child. FirstChild is re-read after every removal
        /// because RemoveChild changes the list. Finally the pivot is added, leaving it as the
        /// group's only child.
        /// </summary>
        public SVGEntity CreatePivot()
        {
            if (m_Pivot == null)
            {
                m_Pivot = new SVGEntity();
                m_Pivot.SetName("Pivot");


                if (m_Anchor != null)
                {
                    RemoveChild(m_Anchor);
                    m_Pivot.AddChild(m_Anchor);
                }



                SVGEntity child = FirstChild();
                while (child != null)
                {
                    RemoveChild(child);
                    m_Pivot.AddChild(child);
                    child = FirstChild();
                }

                AddChild(m_Pivot);
            }



            return m_Pivot;
        }


        /// <summary>
        /// Splices the anchor out of the tree. It takes only the anchor's first child and detaches
        /// the anchor from its current parent, which is the pivot if one exists and otherwise the
        /// group. It then destroys the anchor and attaches that child to the same parent.
        /// </summary>
        public void RemoveAnchor()
        {
            if (m_Anchor == null)
            {
                return;
            }


            SVGEntity anchorsChild = m_Anchor.FirstChild();
            m_Anchor.RemoveChild(anchorsChild);
            SVGEntity anchorsParent = m_Pivot == null ? (SVGEntity)this : m_Pivot;
            anchorsParent.RemoveChild(m_Anchor);

            m_Anchor.Destroy();
            m_Anchor = null;


            anchorsParent.AddChild(anchorsChild);
        }


    }
}
