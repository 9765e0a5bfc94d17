/*
 * Scene-graph node for a vector UI tree built on GeNode. Each entity holds a colour, an anchor
 * offset and size, visibility and a clip-box setting, and derives its render colour, visibility
 * and world bounds from its ancestors and descendants. Derived values are cached behind dirty bits
 * in m_Flags: the Touch methods set those bits and push them down the subtree (bounds also up),
 * and the getters recompute lazily and clear them. Bounds come from projecting the
 * anchor-plus-size rectangle through the world matrix and merging the result with the children's,
 * which feeds hit tests and clipping. Copying, lookup by name and the parent/child wrappers all
 * walk the tree through FirstChild and NextSibling.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

using Jet.Generator;
using Jet;

namespace Jet.SVG
{		
	public partial class SVGEntity : GeNode
	{
		/// <summary>
		/// Packed state for the entity; each field is tagged with a bit width but is an ordinary
		/// int here. m_Type holds an SVGEntityType, m_Visible an SVGVisibility (including -1 for
		/// inherit), m_VisibleState the resolved 0/1 visibility, and each Dirty field is 1 while
		/// its cached value must be recomputed.
		/// </summary>
		protected struct Flags
		{
			[BitfieldLengthAttribute(4)] public int m_Type;
			[BitfieldLengthAttribute(2)] public int m_Visible;
			[BitfieldLengthAttribute(1)] public int m_VisibleDirty;
			[BitfieldLengthAttribute(1)] public int m_VisibleState;
			[BitfieldLengthAttribute(1)] public int m_ZeroScale;
			[BitfieldLengthAttribute(1)] public int m_MetricsDirty;
			[BitfieldLengthAttribute(1)] public int m_BoundsDirty;
			[BitfieldLengthAttribute(1)] public int m_ColourDirty;
		};

		public enum SVGEntityType
		{
			SVGEntityType_Entity,
			SVGEntityType_HitBox,
			SVGEntityType_Image,
			SVGEntityType_Panel,
			SVGEntityType_Shatter,
			SVGEntityType_Wave,
			SVGEntityType_Path,
			SVGEntityType_Text,
			SVGEntityType_Group,
			SVGEntityType_Total
		}
		;

		public enum SVGVisibility
		{
			/// <summary>
			/// Inherit takes the parent's visibility; Hidden is 0 and Visible is 1, the same values
			/// IsVisible stores as the resolved state.
			/// </summary>
			SVGVisibility_Inherit = -1,
			SVGVisibility_Hidden,
			SVGVisibility_Visible
		}
		;

        protected SVGEntity.Flags m_Flags;
		/// <summary>
		/// Cached world bounds: [0] is the minimum (top-left) corner and [1] the maximum
		/// (bottom-right), written by GetBounds.
		/// </summary>
		protected Vector2[] m_Bounds;
		protected Vector2 m_Size;

        /// <summary>
        /// Anchor offset in local space: the entity's rectangle spans qs to qs + m_Size before the
        /// world matrix is applied.
        /// </summary>
        protected Vector2 qs = new Vector2(0, 0);

		/// <summary>
		/// m_Colour is the entity's own tint; m_RenderColour caches it multiplied by every
		/// ancestor's colour and is valid while m_ColourDirty is 0.
		/// </summary>
		Color m_Colour = new Color(1, 1, 1, 1), m_RenderColour = new Color(1, 1, 1, 1);
		/// <summary>
		/// Scratch corners shared by every entity; their contents hold only until the next
		/// SetWorldQuad call from any entity.
		/// </summary>
		private static Vector3[] m_TmpCoords = new Vector3[4];

		SVGSourceFormat m_SVGSourceFormat;

        /// <summary>
        /// Reused by every GetOutline call on this entity, so a caller that keeps the returned list
        /// sees it change on the next call.
        /// </summary>
        private List<Vector2> m_Outline = new List<Vector2>();
        /// <summary>
        /// Global switch for bounds caching: while false, TouchBounds does nothing and GetBounds
        /// recomputes on every call.
        /// </summary>
        public static bool USE_BOUNDS_DIRTY_FLAGS = false;

		/// <summary>
		/// When set, Render flushes queued sprites before drawing.
		/// </summary>
		bool m_ShouldFlushText = false;

		int m_AnimationId = -1;

        protected bool m_ClipBox;
        protected bool m_ClipBoxSuppressesRender;
        protected GeSyncState m_ClipSyncState = new GeSyncState();

	public SVGEntity()
	{
		m_Flags.m_Type = (int) SVGEntityType.SVGEntityType_Entity;
		m_Flags.m_Visible = (int) SVGVisibility.SVGVisibility_Inherit;
		// Every cached value starts dirty, so the first read computes it from the tree.
		m_Flags.m_VisibleDirty = 1;
		m_Flags.m_VisibleState = 1;
		m_Flags.m_ColourDirty = 1;
		m_Flags.m_BoundsDirty = 1;
		m_Flags.m_MetricsDirty = 1;
		m_Flags.m_ZeroScale = 0;
		m_SVGSourceFormat = SVGSourceFormat.eSVG;
	
		m_Bounds = new Vector2[2];
		m_Bounds[0] = new Vector2(0, 0);
		m_Bounds[1] = new Vector2(0, 0);

	}

	/// <summary>
	/// Copies only the transform and colour of source; size, anchor, visibility, name and children
	/// are not copied here, and RecurseCopy sets the name and children. SetColour runs after
	/// SetOpacity and carries the same alpha, because GetOpacity reads the colour's alpha.
	/// </summary>
	public SVGEntity( SVGEntity source)
	{
		
		m_Flags.m_Type = (int) SVGEntityType.SVGEntityType_Entity;
		m_Flags.m_Visible = (int) SVGVisibility.SVGVisibility_Inherit;
		m_Flags.m_VisibleDirty = 1;
		m_Flags.m_VisibleState = 1;
		m_Flags.m_ColourDirty = 1;
		m_Flags.m_BoundsDirty = 1;
		m_Flags.m_MetricsDirty = 1;
		m_Flags.m_ZeroScale = 0;
		
		m_SVGSourceFormat = SVGSourceFormat.eSVG;
		
		m_Bounds = new Vector2[2];
		m_Bounds[0] = new Vector2(0, 0);
		m_Bounds[1] = new Vector2(0, 0);

		SetPosition( source.GetPosition() );
		SetRotation( source.GetRotation() );
		SetScale( source.GetScale() );
		SetOpacity( source.GetOpacity() );
		SetColour( source.GetColour() );
	}

    /// <summary>
    /// With dontRenderClipBox true, Render pushes the clip region and then skips base.Render for
    /// this entity.
    /// </summary>
    public void SetClipBox(bool b = true, bool dontRenderClipBox = true)
    {
        m_ClipBox = b;
        m_ClipBoxSuppressesRender = dontRenderClipBox;
    }

    public bool IsClipBox()
    {
        return m_ClipBox;
    }
	
	~SVGEntity()
	{

	}
	
	#region children

	public void CopyChildren( SVGEntity source )
	{
		if( source == null )
		{
			return;
		}
		
		// Copies only the descendants of source into this entity, not source itself.
		RecurseCopy( source, this );
	}
	
	/// <summary>
	/// Depth-first: each child of source is copied, given the same name, attached to target, and
	/// then its own children are copied under the copy. When CopyEntity returns null for an
	/// unhandled type, that child and its whole subtree are left out, but its siblings are still
	/// copied.
	/// </summary>
	private void RecurseCopy( SVGEntity source, SVGEntity target )
	{
		SVGEntity cur = source.FirstChild();
		while( cur != null )
		{
			SVGEntity targetEntity = CopyEntity( cur );
			if( targetEntity != null )
			{
				targetEntity.SetName( cur.GetName() );
				target.AddChild( targetEntity );
				RecurseCopy( cur, targetEntity );
			}
			
			cur = cur.NextSibling();
		}
	}

	
	/// <summary>
	/// Picks the copy constructor from the type stored in the flags, not from the runtime class, so
	/// the cast throws InvalidCastException if the two disagree. Only Entity, Group, Image, Text
	/// and Panel are handled; HitBox, Shatter, Wave, Path and any other value log an error and give
	/// null.
	/// </summary>
	public static SVGEntity CopyEntity(SVGEntity source)
	{
		SVGEntity.SVGEntityType type = source.GetSVGEntityType();
		switch( type )
		{
		case SVGEntity.SVGEntityType.SVGEntityType_Entity:
			return new SVGEntity( source );
		case SVGEntity.SVGEntityType.SVGEntityType_Group:
			return new SVGGroup( (SVGGroup)source );
		case SVGEntity.SVGEntityType.SVGEntityType_Image:
			return new SVGImage( (SVGImage)source );
		case SVGEntity.SVGEntityType.SVGEntityType_Text:
			return new SVGText( (SVGText)source, 0 );
		case SVGEntity.SVGEntityType.SVGEntityType_Panel:
			return new SVGPanel( (SVGPanel)source );
		default:
			Debug.LogError( "SVG EntityType " + type + " CopyEntity not supported" );
			break;
		}
		
		return null;
	}
	#endregion
	
	#region meta data properties
	
	
	#region colour/opacity
	
	public Color GetColour()
	{
		return m_Colour;
	}
	
	/// <summary>
	/// Dirties colour only on an actual change, which invalidates the cached render colour of this
	/// entity and its subtree.
	/// </summary>
	public void SetColour( Color colour )
	{
		if( colour != m_Colour )
		{
			TouchColour();
			m_Colour = colour;
		}
	}
	
	public float GetOpacity()
	{
		return GetColour().a;
	}
	
	public void SetOpacity( float opacity )
	{
		Color col = m_Colour;
		col.a = opacity;
		if( col != m_Colour )
		{
			TouchColour();
			m_Colour = col;
		}
	}
	
	/// <summary>
	/// Recurses up the parent chain, so reading a dirty entity also refreshes every dirty ancestor.
	/// Each channel is this entity's colour times the parent's render colour, and a root uses
	/// white. Example: alpha 0.5 under a parent whose render alpha is 0.5 gives 0.25.
	/// </summary>
	public Color GetRenderColour()
	{
		if( m_Flags.m_ColourDirty != 0 )
		{
			SVGEntity parent = Parent();
			
			
			Color parentColour = parent == null ? Color.white : parent.GetRenderColour();
			m_RenderColour.r = m_Colour.r * parentColour.r;
			m_RenderColour.g = m_Colour.g * parentColour.g;
			m_RenderColour.b = m_Colour.b * parentColour.b;
			m_RenderColour.a = m_Colour.a * parentColour.a;
			m_Flags.m_ColourDirty = 0;
		}
		
		return m_RenderColour;
	}
	
	#endregion
	#region size/offset
	
	public Vector2 GetAnchor()
	{
        return this.qs;
	}

    /// <summary>
    /// Changing the anchor moves the rectangle, so bounds are touched.
    /// </summary>
    public void SetAnchor(Vector2 anchor)
    {
        this.qs = anchor;
        TouchBounds();
    }

    public void ApplyAnchorOffset(Vector2 offset)
    {
        SetAnchor(offset);
    }
	
	public Vector2 GetSize()
	{
		return m_Size;
	}
	
	public void SetSize( Vector2 size )
	{
		m_Size = size;
		TouchBounds();
	}
	
	public void SetWidth( float width )
	{
		m_Size.x = width;
	}
	
	public void SetHeight( float height )
	{
		m_Size.y = height;
	}

	/// <summary>
	/// Reads the type stored by SetSVGEntityType; CopyEntity and GetParentGroup dispatch on this
	/// value.
	/// </summary>
	public SVGEntityType GetSVGEntityType()
	{
		return (SVGEntityType)m_Flags.m_Type;
	}
	
	public void SetSVGEntityType( SVGEntity.SVGEntityType type )
	{
		m_Flags.m_Type = (int)type;
	}

	public void SetShouldFlushText(bool bFlushText)
	{
		m_ShouldFlushText = bFlushText;
	}
	
	#endregion
	#endregion
	
    /// <summary>
    /// The comparisons are strict, so a point exactly on an edge of the world bounds misses. The
    /// bounds include children, so a point over a child lying outside this rectangle still hits.
    /// </summary>
    public bool HitTest(Vector2 svgWorldPos)
    {
        Vector2 tl;
        Vector2 br;
        GetBounds(out tl, out br);

        if (svgWorldPos.x > tl.x
            && svgWorldPos.y > tl.y
            && svgWorldPos.x < br.x
            && svgWorldPos.y < br.y)
        {
            return true;
        }

        return false;
    }

	/// <summary>
	/// Tests overlap of the two axis-aligned world bounds, children included; boxes that only touch
	/// at an edge still count as a hit. With allowForRotation, overlapping boxes are checked again
	/// with a separating-axis test on the two rotated outlines, which leave children out.
	/// </summary>
	public bool HitTest(SVGEntity other, bool allowForRotation=false)
	{
        if (other == null)
        {
            return false;
        }

        Vector2 myTl;
        Vector2 myBr;
        GetBounds(out myTl, out myBr);

        Vector2 otherTl;
        Vector2 otherBr;
        other.GetBounds(out otherTl, out otherBr);

        if (myTl.x > otherBr.x)
        {
            return false;
        }
        
        if (myBr.x < otherTl.x)
        {
            return false;
        }
        
        if (myTl.y > otherBr.y)
        {
            return false;
        }
        
        if (myBr.y < otherTl.y)
        {
            return false;
        }

        if (allowForRotation && !MathUtils.SeperatingAxisHitTest(GetOutline(), other.GetOutline())) // then check again, accounting for rotations
        {
            return false;
        }

		return true;
	}

    /// <summary>
    /// Removes and re-adds this entity under the same parent, so it takes whatever place AddChild
    /// gives a new child; the re-add also dirties its colour and visibility.
    /// </summary>
    public void MoveToForegroud()
    {
        SVGEntity parent = Parent();
        if (parent != null)
        {
            parent.RemoveChild(this);
            parent.AddChild(this);   
        }
    }

	public virtual void RefreshAssets()
	{
	}
	#region find
	
	/// <summary>
	/// The fast path runs only when the entity's exact runtime type is SVGHierarchy. If FastFind
	/// gives null, a full depth-first search follows, and both exits stop the find timer.
	/// </summary>
	public SVGEntity Find(SVGEntity entity, string name, Type myType = null )
	{
		myType = myType ?? typeof(SVGEntity);
		SVGMetrics.BeginFindTimer();
		SVGMetrics.FindCalls++;
		
		SVGEntity skeleton = null;
		if( entity.GetType() == typeof(SVGHierarchy) )
		{
			SVGHierarchy hierarchy = (SVGHierarchy) entity;
			skeleton = hierarchy.FastFind( entity, name, myType );
		}
		
		if( skeleton != null )
		{
			SVGMetrics.EndFindTimer();
			return skeleton;
		}
		
		SVGEntity found = FindInternal( entity, name, myType );
		SVGMetrics.EndFindTimer();
		return found;
	}
	
	/// <summary>
	/// Searches from this entity, itself included; the as cast gives null when nothing matches.
	/// </summary>
	public T Find<T>( string name ) where T : SVGEntity
	{
		SVGEntity found = Find( this, name, typeof(T) );
		
		return found as T;
	}
	
	/// <summary>
	/// Preorder depth-first: the entity is checked before its children, and the first match in
	/// sibling order wins. A type matches if it equals myType or derives from it, so the default
	/// SVGEntity matches every entity.
	/// </summary>
	protected SVGEntity FindInternal( SVGEntity entity, string name, Type myType )
	{
		SVGMetrics.FindTraversals++;
		
		bool typeMatches = entity.GetType() == myType || entity.GetType().IsSubclassOf( myType );
		if( typeMatches && entity.GetName() == name )
		{
			return entity;
		}

		
		SVGEntity entityChild = entity.FirstChild();
		while( entityChild != null )
		{
			SVGEntity child = FindInternal( entityChild, name, myType );
			if( child != null )
			{
				return child;
			}
			entityChild = entityChild.NextSibling();
		}
	
		return null;
	}
	
	/// <summary>
	/// Walks to the top-most ancestor and casts it; the cast throws if that root is not an
	/// SVGHierarchy.
	/// </summary>
	public SVGHierarchy GetRoot()
	{
		SVGEntity r = this;
		while( r.Parent() != null)
		{
			r = r.Parent();
		}
		
		return (SVGHierarchy) r;
	}
	
	/// <summary>
	/// Starts at this entity, so a group returns itself; gives null when no entity on the way to
	/// the root is typed Group.
	/// </summary>
	public SVGGroup GetParentGroup()
	{
		SVGEntity parent = this;
		while( parent != null && parent.GetSVGEntityType() != SVGEntity.SVGEntityType.SVGEntityType_Group )
		{
			parent = parent.Parent();
		}
		
		return (SVGGroup)parent;
	}
    /// <summary>
    /// Shared by all entities and rewritten by every nested call; the recursion depends on this
    /// sharing, because clearing it deep in the tree is seen by the outer loops.
    /// </summary>
    private static SVGEntity m_SearchPreviousChild = null;
    /// <summary>
    /// Returns the next entity below this one named name, in preorder after PreviousChildFound, or
    /// the first such entity when none is given. While the previous entity is pending, names are
    /// ignored; on reaching it the shared field is cleared, so its descendants and the rest of the
    /// walk can match. It is never returned again, since the name check runs before the clearing.
    /// Gives null when nothing follows.
    /// </summary>
    public SVGEntity FindNextChildByNameRecursive( string name, SVGEntity PreviousChildFound = null )
    {
        SVGEntity entityChild = this.FirstChild();

        m_SearchPreviousChild = PreviousChildFound;

        while(entityChild != null)
        {
            if( m_SearchPreviousChild == null && entityChild.GetName()==name)
            {
                return entityChild;
            }

            if(m_SearchPreviousChild != null && entityChild == m_SearchPreviousChild)
            {
                m_SearchPreviousChild = null;
            }

            SVGEntity ch = entityChild.FindNextChildByNameRecursive(name, m_SearchPreviousChild);

			// An inner call returns a match only when the shared field is null, and it is still
			// null here, so the match is passed straight up.
			if( ch != null )
			{
                if (m_SearchPreviousChild == null)
				    return ch;
                else
                    m_SearchPreviousChild = null;
			}
			
            entityChild = entityChild.NextSibling();
        }

        return null;
    }
	#endregion
	
	#region transforms/properties
	
	public Vector4 GetPosition()
	{
		return GetPos();
	}
	
	/// <summary>
	/// Compares first so an unchanged position does not touch bounds; SetPositionX, Y and Z also
	/// skip unchanged components.
	/// </summary>
	public void SetPosition( Vector4 pos )
	{
        if (pos != GetPosition())
        {
            TouchBounds();

            SetPos(pos);
        }
	}

    public void SetPositionX(float x)
    {
        Vector4 p = GetPosition();

        if (x != p.x)
        {
            p.x = x;
            SetPosition(p);
        }
    }

    public void SetPositionY(float y)
    {
        Vector4 p = GetPosition();

        if (y != p.y)
        {
            p.y = y;
            SetPosition(p);
        }
    }

    public void SetPositionZ(float z)
    {
        Vector4 p = GetPosition();
		
		if( z != p.z )
		{
			p.z = z;
			SetPosition( p );
		}
	}
	
	public Quaternion GetRotation()
	{
		return GetRot();
	}
	
	public void SetRotation( Quaternion rot )
	{
        if (rot != GetRotation())
        {
			TouchBounds();
            SetRot(rot);
		}
	}
	
	public Vector4 GetScale()
	{
		return base.GetScale();
	}
	
	/// <summary>
	/// A zero x or y scale marks this entity and its whole subtree as zero-scale, which
	/// VisibleForRender treats as not drawn. A later SetScale on a descendant resets that
	/// descendant's subtree, and z plays no part in the test.
	/// </summary>
	public void SetScale( Vector4 scale )
	{
		if( scale != GetScale() )
		{
			TouchBounds();
            bool zeroScale = scale.x == 0 || scale.y == 0;
			TouchZeroScale( zeroScale );
			base.SetScale( scale );
		}
	}

	/// <summary>
	/// The corners of the quad (x0,y0)-(x1,y1), row by row, taken into the world as every quad of a
	/// view is: through the world matrix, plus its translation row.
	/// </summary>
	protected static void SetWorldQuad( Vector3[] coords, Matrix4x4 world, float x0, float y0, float x1, float y1 )
	{
		Vector4 row3 = world.GetRow(3);
		coords[0].Set(x0, y0, 0);
		coords[1].Set(x1, y0, 0);
		coords[2].Set(x0, y1, 0);
		coords[3].Set(x1, y1, 0);
		for (int c = 0; c < 4; c++)
		{
			coords[c] = world.MultiplyPoint3x4(coords[c]);
			coords[c].x += row3.x;
			coords[c].y += row3.y;
		}
	}

	/// <summary>
	/// The same scale on x and y; z stays 1.
	/// </summary>
	public void SetScale( float scale )
	{
		SetScale( new Vector4( scale, scale, 1, 1 ) );
	}

	/// <summary>
	/// z is an angle in radians about the Z axis, converted to degrees for Quaternion.Euler: pi/2
	/// gives 90. Unlike the Quaternion overload, it touches bounds even when the rotation is
	/// unchanged.
	/// </summary>
	public void SetRotation(float z)
	{
		TouchBounds();

		Quaternion rot = Quaternion.Euler(0, 0, z * Mathf.Rad2Deg);
		SetRot(rot);
	}
	#endregion
	#region manual transforms
		
	public TransformFrame GetTransform()
	{
		return GetPivot();
	}

    public Matrix4x4 GetWorldMatrix()
	{
        return GetPivot().GetWorldMatrix();
	}

	/// <summary>
	/// Reads the translation from row 3, the same row SetWorldQuad adds to its corners.
	/// </summary>
	public Vector4 GetWorldPosition()
	{
		Matrix4x4 matrixLocal = GetPivot().GetWorldMatrix();
        return matrixLocal.GetRow(3);
	}
	#endregion
		
	#region Visibility
	
	/// <summary>
	/// Gives the raw setting, which may be -1 for inherit; IsVisible gives the resolved answer.
	/// </summary>
	public int GetVisible()
	{
		return m_Flags.m_Visible;
	}
	
	/// <summary>
	/// Takes an SVGVisibility value as an int, so passing -1 puts the entity back to inheriting.
	/// </summary>
	public void SetVisible( int vis )
	{
		TouchVisible();
		m_Flags.m_Visible = vis;
	}
	
	public void SetVisible( bool visible )
	{
		TouchVisible();
        m_Flags.m_Visible = !visible ? (int)SVGVisibility.SVGVisibility_Hidden : (int)SVGVisibility.SVGVisibility_Visible;
	}
	
	/// <summary>
	/// Resolves and caches visibility: an explicit setting wins, inherit follows the parent
	/// (resolved recursively), and a root set to inherit counts as visible. The result stays cached
	/// until TouchVisible marks it dirty, which SetVisible and AddChild both do.
	/// </summary>
	public bool IsVisible()
	{
		if( m_Flags.m_VisibleDirty == 1 )
		{
            if (m_Flags.m_Visible == (int)SVGVisibility.SVGVisibility_Visible)
                m_Flags.m_VisibleState = (int)SVGVisibility.SVGVisibility_Visible;
            else if (m_Flags.m_Visible == (int)SVGVisibility.SVGVisibility_Hidden)
                m_Flags.m_VisibleState = (int)SVGVisibility.SVGVisibility_Hidden;
            else
			{
                SVGEntity parent = Parent();
                m_Flags.m_VisibleState = (parent == null ? (int)SVGVisibility.SVGVisibility_Visible : parent.IsVisible() == false ? (int)SVGVisibility.SVGVisibility_Hidden : (int)SVGVisibility.SVGVisibility_Visible);
			}
			m_Flags.m_VisibleDirty = 0;
		}
		
        return m_Flags.m_VisibleState != 0;
	}
	
	#endregion
	
	#region bounds
	
	/// <summary>
	/// Covers this entity and all its descendants. The ±100000 seed is always overwritten, because
	/// RecurseCalculateBounds always adds this entity's own four corners.
	/// </summary>
	public virtual void GetBounds( out Vector2 tl, out Vector2 br )
	{
        tl = m_Bounds[0];
        br = m_Bounds[1];

        if (USE_BOUNDS_DIRTY_FLAGS && !(m_Flags.m_BoundsDirty != 0) )
		{
            return;
		}
				
        tl.Set(100000, 100000);
        br.Set(-100000, -100000);

		RecurseCalculateBounds( ref tl, ref br );

        m_Bounds[0] = tl;
        m_Bounds[1] = br;

		SVGMetrics.BoundsUpdated++;
		
		m_Flags.m_BoundsDirty = 0;
	}


    /// <summary>
    /// Grows tl and br to take in the four world corners of this rectangle, then recurses into each
    /// child, so one call gives the union over the subtree. Example: anchor (-10,-5) and size
    /// (20,10) under an identity world matrix span (-10,-5) to (10,5).
    /// </summary>
    public virtual void RecurseCalculateBounds( ref Vector2 tl, ref Vector2 br )
    {
        Debug.ProfilerBegin("SVGEntity::GetBounds");

        float sx = qs.x;
        float sy = qs.y;
        float ex = sx + m_Size.x;
        float ey = sy + m_Size.y;

        SetWorldQuad(m_TmpCoords, GetWorldMatrix(), sx, sy, ex, ey);

        for (int i = 0; i < 4; i++)
        {
            tl.x = System.Math.Min(tl.x, m_TmpCoords[i].x);
            tl.y = System.Math.Min(tl.y, m_TmpCoords[i].y);
            br.x = System.Math.Max(br.x, m_TmpCoords[i].x);
            br.y = System.Math.Max(br.y, m_TmpCoords[i].y);
        }

        SVGEntity child = FirstChild();
        while (child != null)
        {
            child.RecurseCalculateBounds(ref tl, ref br);
            child = child.NextSibling();
        }
        
        
        Debug.ProfilerEnd();
    }

    /// <summary>
    /// World bounds of this entity's own rectangle (anchor to anchor plus size), children left out.
    /// </summary>
    public void GetBoundsExlcudeChildren( out Vector2 tl, out Vector2 br )
    {
        // GetOutline always gives four points, so outline[0] is a valid seed.
        List<Vector2> outline = GetOutline();

        tl = outline[0];
        br = outline[0];
        for (int i = 1; i < outline.Count; i++)
        {
            tl.x = System.Math.Min(tl.x, outline[i].x);
            tl.y = System.Math.Min(tl.y, outline[i].y);
            br.x = System.Math.Max(br.x, outline[i].x);
            br.y = System.Math.Max(br.y, outline[i].y);
        }
    }

    /// <summary>
    /// Stores the corners in loop order (x0,y0), (x1,y0), (x1,y1), (x0,y1) rather than the row
    /// order of SetWorldQuad, so consecutive points form edges of the polygon for the
    /// separating-axis test.
    /// </summary>
    public List<Vector2> GetOutline()
    {
		
        float sx = qs.x;
        float sy = qs.y;
        float ex = sx + m_Size.x;
        float ey = sy + m_Size.y;
		 

        SetWorldQuad(m_TmpCoords, GetWorldMatrix(), sx, sy, ex, ey);

        // Grows the reused list to four entries once; later calls overwrite them in place.
        while (m_Outline.Count < 4)
        {
            m_Outline.Add(new Vector2());
        }

        m_Outline[0] = (Vector2)m_TmpCoords[0];
        m_Outline[1] = (Vector2)m_TmpCoords[1];
        m_Outline[2] = (Vector2)m_TmpCoords[3];
        m_Outline[3] = (Vector2)m_TmpCoords[2];

        return m_Outline;
	}

    #endregion

	#region drawing


	/// <summary>
	/// The flush must come first so pending sprites keep their vertex indices when text updates.
	/// Bounds are touched on every render.
	/// </summary>
	public override void Render()
	{
		if( m_ShouldFlushText && MenuRoot.Instance() != null )
		{
			MenuRoot.Instance().GetSpriteRenderer().FlushQueuedSprites(); // need to flush sprites touch sorting becores before we update text, otherwise we lose references to old vertex indices
		}

		TouchBounds();

        if (m_ClipBox)
        {
			// Pushes this entity as a clip region on the hierarchy root; with suppression on, the
			// method returns before base.Render.
			SVGHierarchy root = GetRoot();
			root.PushClipRegion( this );

            if (m_ClipBoxSuppressesRender)
                return;
        }

		base.Render();
	}


	public virtual void OnGUIRender()
	{
	}

	#endregion


	#region container
	
	/// <summary>
	/// A newly attached child inherits colour and visibility from its new parent, so both caches
	/// are dirtied on it and its subtree; this entity's bounds change too.
	/// </summary>
	public SVGEntity AddChild( SVGEntity addThis )
	{
		SVGEntity added = base.AddChild( addThis ) as SVGEntity;
		addThis.TouchColour();
		addThis.TouchVisible();
		TouchBounds(null);
		
		return added;
	}
	
	bool RemoveChild( SVGEntity removeThis )
	{
		bool removed = base.RemoveChild( removeThis );
		TouchBounds(null);
		
		return removed;
	}
	
	public SVGEntity Parent()
	{
        return ( SVGEntity ) base.Parent();
	}
	
	public SVGEntity FirstChild()
	{
        return ( SVGEntity ) base.FirstChild();
	}
	
	public SVGEntity NextSibling()
	{
        return ( SVGEntity ) base.NextSibling();
	}
	#endregion
	#region serialisation

	public void SetSVGSourceFormat( SVGSourceFormat fmt )
	{
		m_SVGSourceFormat = fmt;
	}
	
	public SVGSourceFormat GetSVGSourceFormat()
	{
		return m_SVGSourceFormat;
	}

	/// <summary>
	/// Binding index given by SVGResource.BindHierarchyToAnimation; -1 when unbound.
	/// </summary>
	public void SetAnimationId( int id )
	{
		m_AnimationId = id;
	}
	#endregion
	#region updating

	/// <summary>
	/// Marks this entity dirty and walks down, but stops at any child already marked dirty and
	/// leaves that child's subtree as it is.
	/// </summary>
	protected void TouchVisible()
	{
		SVGMetrics.NodesTouched++;
		
		m_Flags.m_VisibleDirty = 1;
		SVGEntity child = FirstChild();
		while( child != null )
		{
			if( child.m_Flags.m_VisibleDirty == 0 )
			{
				child.TouchVisible();
			}
			
			child = child.NextSibling();
		}
	}

	/// <summary>
	/// Has no early stop: every descendant is overwritten with the same state, whatever its own
	/// scale.
	/// </summary>
	protected void TouchZeroScale( bool state )
	{
		SVGMetrics.NodesTouched++;

		m_Flags.m_ZeroScale = state == false ? 0 : 1;
		SVGEntity child = FirstChild();
		while( child != null )
		{
			child.TouchZeroScale(state);
			child = child.NextSibling();
		}
	}
	
	/// <summary>
	/// Walks down like TouchVisible and stops at children already dirty; GetRenderColour on a child
	/// always refreshes the parent chain first.
	/// </summary>
	protected void TouchColour()
	{
		SVGMetrics.NodesTouched++;
		
		m_Flags.m_ColourDirty = 1;
		SVGEntity child = FirstChild();
		while( child != null )
		{
			if( child.m_Flags.m_ColourDirty == 0 )
			{
				child.TouchColour();
			}
			
			child = child.NextSibling();
		}
	}
	
    /// <summary>
    /// An entity is drawn only if it resolves as visible, its render alpha (ancestors' alpha
    /// included) is above 0.03, and neither it nor an ancestor set it to zero scale.
    /// </summary>
    public bool VisibleForRender()
    {
		if( IsVisible() == false )
		{
			return false;
		}

		if( GetRenderColour().a <= 0.03f )
		{
			return false;
		}

		if( m_Flags.m_ZeroScale == 1 )
		{
			return false;
		}

		return true;
    }

	/// <summary>
	/// Active only while USE_BOUNDS_DIRTY_FLAGS is set. It marks this entity and every descendant
	/// except ignore, then passes itself as ignore to a clean parent, so the walk up does not come
	/// back down this subtree; marking stops at a parent already dirty.
	/// </summary>
	protected void TouchBounds( SVGEntity ignore = null )
	{
		if( USE_BOUNDS_DIRTY_FLAGS )
		{
		
		SVGMetrics.NodesTouched++;
		
		m_Flags.m_BoundsDirty = 1;
		SVGEntity child = FirstChild();
		while( child != null )
		{
			if( child != ignore )
			{
				child.TouchBounds(null);
			}
			child = child.NextSibling();
		}
		
		SVGEntity parent = Parent();
		if( parent != null && parent.m_Flags.m_BoundsDirty == 0 )
		{
			parent.TouchBounds(this);
		}
		}
	}

    /// <summary>
    /// Maps this entity's own rectangle from canvas units, centred on the origin, to the -1..1
    /// range and passes it to the sprite renderer as (x0, y0, x1, y1). Example: on a 1920x1080
    /// canvas, tl (-960,-540) becomes (0,0) after the offset, then (-1,-1) after scaling by 2/1920
    /// and 2/1080 and subtracting 1.
    /// </summary>
    public virtual void ApplyClip()
    {
        Vector2 cs = MenuRoot.Instance().GetCanvasSize();

        Vector2 tl;
        Vector2 br;
        GetBoundsExlcudeChildren(out tl, out br);

        if (tl.x > br.x
            && tl.y > br.y) // default value, no bounds, take full screen
        {
            tl.Set(0, 0);
            br = cs;
        }

        // xRatio corrects x when the screen's aspect differs from the canvas's; it is 1 when they
        // match, as with a 1920x1080 screen on a 1920x1080 canvas.
        float screenRatio = (float)Screen.height / (float)Screen.width;
        float xRatio = (screenRatio) / (cs.y / cs.x);

        Vector2 pixelToTexel = new Vector2 ();
        pixelToTexel.Set(2.0f / cs.x, 2.0f / cs.y);

        tl.x += cs.x * 0.5f;
        tl.y += cs.y * 0.5f;
        br.x += cs.x * 0.5f;
        br.y += cs.y * 0.5f;

        tl.x = (tl.x * pixelToTexel.x) - 1.0f;
        tl.y = (tl.y * pixelToTexel.y) - 1.0f;
        br.x = (br.x * pixelToTexel.x) - 1.0f;
        br.y = (br.y * pixelToTexel.y) - 1.0f;

        tl.x *= xRatio;
        br.x *= xRatio;

        // Clamps each edge so a rectangle lying partly off the canvas clips at the screen edge.
        if (tl.x < -1.0f) tl.x = -1.0f;
        if (tl.x >  1.0f) tl.x =  1.0f;
        if (tl.y < -1.0f) tl.y = -1.0f;
        if (tl.y >  1.0f) tl.y =  1.0f;
        if (br.x < -1.0f) br.x = -1.0f;
        if (br.x >  1.0f) br.x =  1.0f;
        if (br.y < -1.0f) br.y = -1.0f;
        if (br.y >  1.0f) br.y =  1.0f;

        Vector4 clip = new Vector4(tl.x, tl.y, br.x, br.y);

        MenuRoot.Instance().GetSpriteRenderer().ApplyClip(clip);
    }

	#endregion

	public virtual void LiveEditorCallback()
	{
	}
	}
}//end of namespace
