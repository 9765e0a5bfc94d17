using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// Scene-graph node: a name, a local transform (position, rotation, scale) and links to its
	/// parent, first child and next sibling. Children are kept in order, and later children draw on
	/// top. The pivot frame gives the world matrix through the parent chain.
	/// </summary>
	public class GeNode
	{
		private string m_Name = null;

		private GeNode m_Parent = null;
		private GeNode m_FirstChild = null;
		private GeNode m_NextSibling = null;

		private Vector4 m_Pos = new Vector4(0, 0, 0, 1);
		private Quaternion m_Rot = Quaternion.identity;
		private Vector4 m_Scale = new Vector4(1, 1, 1, 1);

		private TransformFrame m_Pivot;

		public GeNode()
		{
			m_Pivot = new TransformFrame(this);
		}

		// ---------------------------------------------------------------------------------------
		// name

		public string GetName()
		{
			return m_Name;
		}

		public void SetName(string name)
		{
			m_Name = name;
		}

		// ---------------------------------------------------------------------------------------
		// links

		public GeNode Parent()
		{
			return m_Parent;
		}

		public GeNode FirstChild()
		{
			return m_FirstChild;
		}

		public GeNode NextSibling()
		{
			return m_NextSibling;
		}

		/// <summary>
		/// Appends the node as the last child, taking it from its old parent first.
		/// </summary>
		public GeNode AddChild(GeNode addThis)
		{
			if (addThis == null)
			{
				return null;
			}

			if (addThis.m_Parent != null)
			{
				addThis.m_Parent.RemoveChild(addThis);
			}

			addThis.m_Parent = this;
			addThis.m_NextSibling = null;

			if (m_FirstChild == null)
			{
				m_FirstChild = addThis;
			}
			else
			{
				GeNode last = m_FirstChild;
				while (last.m_NextSibling != null)
				{
					last = last.m_NextSibling;
				}
				last.m_NextSibling = addThis;
			}

			return addThis;
		}

		/// <summary>
		/// Inserts the node straight after the child "after"; when "after" is not a child of this
		/// node it is appended.
		/// </summary>
		public GeNode AddChildAfter(GeNode addThis, GeNode after)
		{
			if (after == null || after.m_Parent != this || after == addThis)
			{
				return AddChild(addThis);
			}

			if (addThis.m_Parent != null)
			{
				addThis.m_Parent.RemoveChild(addThis);
			}

			addThis.m_Parent = this;
			addThis.m_NextSibling = after.m_NextSibling;
			after.m_NextSibling = addThis;

			return addThis;
		}

		public bool RemoveChild(GeNode removeThis)
		{
			if (removeThis == null || removeThis.m_Parent != this)
			{
				return false;
			}

			if (m_FirstChild == removeThis)
			{
				m_FirstChild = removeThis.m_NextSibling;
			}
			else
			{
				GeNode prev = m_FirstChild;
				while (prev != null && prev.m_NextSibling != removeThis)
				{
					prev = prev.m_NextSibling;
				}
				if (prev == null)
				{
					return false;
				}
				prev.m_NextSibling = removeThis.m_NextSibling;
			}

			removeThis.m_Parent = null;
			removeThis.m_NextSibling = null;
			return true;
		}

		// ---------------------------------------------------------------------------------------
		// transform

		public Vector4 GetPos()
		{
			return m_Pos;
		}

		public void SetPos(Vector4 pos)
		{
			m_Pos = pos;
		}

		public Quaternion GetRot()
		{
			return m_Rot;
		}

		public void SetRot(Quaternion rot)
		{
			m_Rot = rot;
		}

		public Vector4 GetScale()
		{
			return m_Scale;
		}

		public void SetScale(Vector4 scale)
		{
			m_Scale = scale;
		}

		/// <summary>
		/// The same scale on x and y; z stays 1.
		/// </summary>
		public void SetScale(float scale)
		{
			m_Scale = new Vector4(scale, scale, 1, 1);
		}

		public TransformFrame GetPivot()
		{
			return m_Pivot;
		}

		/// <summary>
		/// Local transform: scale, then rotation, in the upper 3x3 (applied with
		/// MultiplyPoint3x4), and the position in row 3, the row the SVG code adds to every
		/// transformed point. Column 3 stays zero.
		/// </summary>
		public Matrix4x4 GetLTM()
		{
			Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, m_Rot, new Vector3(m_Scale.x, m_Scale.y, m_Scale.z));
			m.SetRow(3, new Vector4(m_Pos.x, m_Pos.y, m_Pos.z, 1));
			return m;
		}

		// ---------------------------------------------------------------------------------------
		// drawing and teardown

		public virtual void Render()
		{
		}

		/// <summary>
		/// Detaches the node from its parent and destroys its whole subtree.
		/// </summary>
		public virtual void Destroy()
		{
			if (m_Parent != null)
			{
				m_Parent.RemoveChild(this);
			}

			while (m_FirstChild != null)
			{
				m_FirstChild.Destroy();
			}
		}
	}
}
