using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// The transform frame of one GeNode. Matrices keep the scale and rotation in the upper 3x3 and
	/// the translation in row 3, as GeNode.GetLTM builds them.
	/// </summary>
	public class TransformFrame
	{
		private GeNode m_Node;

		public TransformFrame(GeNode node)
		{
			m_Node = node;
		}

		/// <summary>
		/// The node's local matrix composed with every parent's, so a point p maps to
		/// parent(local(p)).
		/// </summary>
		public Matrix4x4 GetWorldMatrix()
		{
			Matrix4x4 local = m_Node.GetLTM();
			GeNode parent = m_Node.Parent();
			if (parent == null)
			{
				return local;
			}

			return Combine(parent.GetPivot().GetWorldMatrix(), local);
		}

		private static Matrix4x4 Combine(Matrix4x4 parent, Matrix4x4 local)
		{
			Vector3 parentTranslation = parent.GetRow(3);
			Vector3 localTranslation = local.GetRow(3);

			parent.SetRow(3, new Vector4(0, 0, 0, 1));
			local.SetRow(3, new Vector4(0, 0, 0, 1));

			Matrix4x4 world = parent * local;
			Vector3 translation = parent.MultiplyPoint3x4(localTranslation) + parentTranslation;
			world.SetRow(3, new Vector4(translation.x, translation.y, translation.z, 1));
			return world;
		}
	}
}
