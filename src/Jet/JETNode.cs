using System.Collections.Generic;
using UnityEngine;

using Jet.SVG;

namespace Jet
{
	/// <summary>
	/// Node of the engine's update tree (Menus, menu layers and pages, options, scroll panels, SVG
	/// nodes). A node is attached to one parent with AttachNode.
	///
	/// Life cycle: Instance() is called until it returns true (it may wait for data), then
	/// Initialize() once; the base versions do no work and return true, and they do not walk the
	/// children, whose owner drives them. Every frame Process(), Animate() and Render(delta) are
	/// called on the root, and the base versions run the same call on every child in attach order,
	/// so an override calls the base to reach its children.
	/// </summary>
	public class JETNode
	{
		/// <summary>
		/// Seconds covered by one Process/Animate poll; whoever pumps the tree sets it to the frame
		/// time before each poll.
		/// </summary>
		public static float g_PollRate = 1.0f / 30.0f;

		private string m_Name = string.Empty;
		private JETNode m_Parent = null;
		private List<JETNode> m_Children = new List<JETNode>();

		public JETNode()
		{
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
		// tree

		/// <summary>
		/// Makes node the last child of this one, taking it from its previous parent first.
		/// </summary>
		public void AttachNode(JETNode node)
		{
			if (node == null || node == this)
			{
				return;
			}

			if (node.m_Parent != null)
			{
				node.m_Parent.DetachNode(node);
			}

			m_Children.Add(node);
			node.m_Parent = this;
		}

		public bool DetachNode(JETNode node)
		{
			if (m_Children.Remove(node))
			{
				node.m_Parent = null;
				return true;
			}
			return false;
		}

		public JETNode GetParent()
		{
			return m_Parent;
		}

		// ---------------------------------------------------------------------------------------
		// bounds

		/// <summary>
		/// Bounds of the SVG entity that carries this node's name, looked up in the hierarchy of
		/// the nearest SVG node at or above this one (the layer that owns an option or a scroll
		/// panel). False, with zero bounds, when there is no such entity.
		/// </summary>
		public virtual bool GetBounds(out Vector2 tl, out Vector2 br)
		{
			tl = Vector2.zero;
			br = Vector2.zero;

			if (string.IsNullOrEmpty(m_Name))
			{
				return false;
			}

			for (JETNode node = this; node != null; node = node.m_Parent)
			{
				SVGNode svgNode = node as SVGNode;
				if (svgNode == null)
				{
					continue;
				}

				SVGHierarchy hierarchy = svgNode.GetHierarchy();
				if (hierarchy == null)
				{
					continue;
				}

				SVGEntity entity = hierarchy.Find(m_Name);
				if (entity != null)
				{
					entity.GetBounds(out tl, out br);
					return true;
				}
			}

			return false;
		}

		// ---------------------------------------------------------------------------------------
		// life cycle

		public virtual bool Instance()
		{
			return true;
		}

		public virtual bool Initialize()
		{
			return true;
		}

		public virtual void Process()
		{
			// A copy, so a child may attach or detach nodes while it runs.
			JETNode[] children = m_Children.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				children[i].Process();
			}
		}

		public virtual bool Animate()
		{
			JETNode[] children = m_Children.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				children[i].Animate();
			}
			return true;
		}

		public virtual void Render(float Delta)
		{
			JETNode[] children = m_Children.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				children[i].Render(Delta);
			}
		}
	}
}
