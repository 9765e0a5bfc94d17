using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// One key of an animation track: position, anchor and scale (x and y used), rotation in
	/// radians about z, and colour, whose alpha is the opacity.
	/// </summary>
	public class SVGAnimationFrame
	{
		public Vector3 m_Position;
		public Vector3 m_Anchor;
		public Vector3 m_Scale;
		public Color m_Colour;
		public float m_Rotation;

		public SVGAnimationFrame()
		{
		}

		public SVGAnimationFrame(SVGAnimationFrame source)
		{
			m_Position = source.m_Position;
			m_Anchor = source.m_Anchor;
			m_Scale = source.m_Scale;
			m_Colour = source.m_Colour;
			m_Rotation = source.m_Rotation;
		}

		/// <summary>
		/// No offset, no rotation, unit scale, opaque white.
		/// </summary>
		public void SetIdentity()
		{
			m_Position = Vector3.zero;
			m_Anchor = Vector3.zero;
			m_Scale = new Vector3(1, 1, 1);
			m_Colour = new Color(1, 1, 1, 1);
			m_Rotation = 0.0f;
		}

		public void SetPosition(float x, float y, float z)
		{
			m_Position.Set(x, y, z);
		}

		public void SetAnchor(float x, float y, float z)
		{
			m_Anchor.Set(x, y, z);
		}

		public void SetScale(float x, float y, float z)
		{
			m_Scale.Set(x, y, z);
		}

		public void SetRotation(float rotation)
		{
			m_Rotation = rotation;
		}

		public void SetOpacity(float opacity)
		{
			m_Colour.a = opacity;
		}

		public void SetColour(Color colour)
		{
			m_Colour = colour;
		}
	}
}
