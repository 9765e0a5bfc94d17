/*
 * Draws a ring of up to 32 quads around the entity's origin, covering the set fraction of a full
 * turn. SetFillPercent stores the fraction. Each Render call recomputes every quad from that
 * fraction and the entity's world matrix, then submits them to the menu sprite renderer. Sprite
 * objects are kept between frames and reused by index. The texture is looked up on the first
 * render that needs it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// A ring around the entity's origin, filled clockwise from the top for a fraction (0..1) of
	/// the full turn, as a hold timer shows progress.
	/// </summary>
	public class SVGDonut : SVGEntity
	{
		private const int SEGMENTS = 32;
		private const float INNER_RADIUS = 30.0f;
		private const float OUTER_RADIUS = 50.0f;
		private const string TEXTURE = "Fill_32";

		private float m_FillPercent = 0.0f;
		private TexturePageLoader.TextureMapping m_TextureMapping;
		private List<SDSSpriteRenderer.Sprite> m_Sprites = new List<SDSSpriteRenderer.Sprite>();
		private static Vector3[] m_TmpCoords = new Vector3[4];
		private static Vector2[] m_TmpUV = new Vector2[2];

		public SVGDonut()
		{
			// Both sides span the outer diameter, 100 units.
			m_Size.Set(OUTER_RADIUS * 2.0f, OUTER_RADIUS * 2.0f);
			qs.Set(-OUTER_RADIUS, -OUTER_RADIUS);
		}

		public void SetFillPercent(float fill)
		{
			// Out-of-range input is clamped, so 1.5 draws a full ring and -0.2 draws nothing.
			m_FillPercent = Mathf.Clamp01(fill);
		}

		public float GetFillPercent()
		{
			return m_FillPercent;
		}

		public override void Render()
		{
			base.Render();

			Color colour = GetRenderColour();
			if (m_FillPercent <= 0.0f || colour.a <= 0.01f)
			{
				return;
			}

			if (m_TextureMapping == null)
			{
				// If the texture is missing, nothing is drawn, and the lookup is tried again on
				// the next render.
				m_TextureMapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(TEXTURE);
				if (m_TextureMapping == null)
				{
					return;
				}
			}

			Vector4 uv = m_TextureMapping.m_UVRange;
			m_TmpUV[0].Set(uv.x, uv.y);
			m_TmpUV[1].Set(uv.x + uv.z, uv.y + uv.w);

			Matrix4x4 world = GetWorldMatrix();
			Vector4 row3 = world.GetRow(3);
			SDSSpriteRenderer renderer = MenuRoot.Instance().GetSpriteRenderer();

			// Each quad covers an equal share of the filled angle. For fill 0.1, this gives
			// ceil(3.2) = 4 quads over 0.2π, each 0.05π wide.
			int segments = Mathf.CeilToInt(SEGMENTS * m_FillPercent);
			float endAngle = m_FillPercent * Mathf.PI * 2.0f;
			for (int s = 0; s < segments; s++)
			{
				// Angle 0 is straight up (negative y on the page), turning clockwise.
				float a0 = endAngle * s / segments;
				float a1 = endAngle * (s + 1) / segments;
				Vector3 d0 = new Vector3(Mathf.Sin(a0), -Mathf.Cos(a0), 0);
				Vector3 d1 = new Vector3(Mathf.Sin(a1), -Mathf.Cos(a1), 0);

				// The two outer corners come first, then the two inner ones, each at the start and
				// end angle of the segment.
				m_TmpCoords[0] = d0 * OUTER_RADIUS;
				m_TmpCoords[1] = d1 * OUTER_RADIUS;
				m_TmpCoords[2] = d0 * INNER_RADIUS;
				m_TmpCoords[3] = d1 * INNER_RADIUS;
				for (int c = 0; c < 4; c++)
				{
					m_TmpCoords[c] = world.MultiplyPoint3x4(m_TmpCoords[c]);
					m_TmpCoords[c].x += row3.x;
					m_TmpCoords[c].y += row3.y;
				}

				// The list only grows, one sprite per segment index, so a later smaller fill
				// leaves the extra sprites unused.
				if (s == m_Sprites.Count)
				{
					m_Sprites.Add(new SDSSpriteRenderer.Sprite());
				}
				SDSSpriteRenderer.Sprite sprite = m_Sprites[s];
				sprite.SetMaterial(m_TextureMapping.m_TexturePageRef.m_Material);
				sprite.SetVerts(m_TmpCoords);
				sprite.SetTextureUV(m_TmpUV);
				sprite.SetColor(colour);
				renderer.SubmitSprite(sprite);
				SVGMetrics.QuadsRendered += 1;
			}
		}
	}
}
