using System.Collections.Generic;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// A nine-slice panel: the texture's corners keep their size (the corner size, in the panel's
	/// units) while its edges and middle stretch over the rest of the panel, anchor to anchor plus
	/// size. A horizontal fill crop shows only the left part of the panel, as progress bars do.
	/// </summary>
	public class SVGPanel : SVGEntity
	{
		private TexturePageLoader.TextureMapping m_TextureMapping;
		private Vector2 m_CornerSize = Vector2.zero;
		private float m_HorizontalFillCrop = 1.0f;

		private SDSSpriteRenderer.Sprite[] m_Sprites = new SDSSpriteRenderer.Sprite[9];
		private static Vector3[] m_TmpCoords = new Vector3[4];
		private static Vector2[] m_TmpUV = new Vector2[2];
		private static float[] m_X = new float[4];
		private static float[] m_Y = new float[4];
		private static float[] m_U = new float[4];
		private static float[] m_V = new float[4];

		public SVGPanel()
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Panel);
			for (int i = 0; i < m_Sprites.Length; i++)
			{
				m_Sprites[i] = new SDSSpriteRenderer.Sprite();
			}
		}

		public SVGPanel(SVGPanel source) : this()
		{
			m_Size = source.m_Size;
			qs = source.qs;
			SetPosition(source.GetPosition());
			SetRotation(source.GetRotation());
			SetScale(source.GetScale());
			SetColour(source.GetColour());

			m_TextureMapping = source.m_TextureMapping;
			m_CornerSize = source.m_CornerSize;
			m_HorizontalFillCrop = source.m_HorizontalFillCrop;
		}

		/// <summary>
		/// Takes the image name from a path such as "SVG/PNG/Frame.png" and looks it up in the
		/// menu texture pages.
		/// </summary>
		public void SetTexture(string textureFile)
		{
			string name = textureFile;
			int slash = name.LastIndexOf('/');
			if (slash >= 0)
			{
				name = name.Substring(slash + 1);
			}
			int dot = name.LastIndexOf('.');
			if (dot > 0)
			{
				name = name.Substring(0, dot);
			}

			TexturePageLoader.TextureMapping mapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(name);
			if (mapping == null)
			{
				Debug.LogWarning("SVGPanel: texture not found " + textureFile);
				return;
			}
			m_TextureMapping = mapping;
		}

		/// <summary>
		/// Size of the texture image in pixels, zero without one.
		/// </summary>
		public Vector2 GetTextureSize()
		{
			return m_TextureMapping != null ? m_TextureMapping.m_ImageSourceSize : Vector2.zero;
		}

		public void SetCornerSize(Vector2 size)
		{
			m_CornerSize.Set(Mathf.Abs(size.x), Mathf.Abs(size.y));
		}

		/// <summary>
		/// Shows the left fraction (0..1) of the panel; the texture is cut, not squeezed.
		/// </summary>
		public void SetHorizontalFillCrop(float fraction)
		{
			m_HorizontalFillCrop = Mathf.Clamp01(fraction);
		}

		public override void RefreshAssets()
		{
			if (m_TextureMapping != null && (m_TextureMapping.m_TexturePageRef == null || m_TextureMapping.m_TexturePageRef.m_IsUnloaded))
			{
				TexturePageLoader.TextureMapping mapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(m_TextureMapping.m_Name);
				if (mapping != null)
				{
					m_TextureMapping = mapping;
				}
			}
		}

		public override void Render()
		{
			base.Render();
			if (m_ClipBox && m_ClipBoxSuppressesRender)
			{
				return;
			}

			Color colour = GetRenderColour();
			if (colour.a <= 0.01f || m_TextureMapping == null || m_HorizontalFillCrop <= 0.0f)
			{
				return;
			}

			// Corners never take more than half the panel.
			float cornerX = Mathf.Min(m_CornerSize.x, Mathf.Abs(m_Size.x) * 0.5f);
			float cornerY = Mathf.Min(m_CornerSize.y, Mathf.Abs(m_Size.y) * 0.5f);
			m_X[0] = qs.x;
			m_X[1] = qs.x + cornerX;
			m_X[2] = qs.x + m_Size.x - cornerX;
			m_X[3] = qs.x + m_Size.x;
			m_Y[0] = qs.y;
			m_Y[1] = qs.y + cornerY;
			m_Y[2] = qs.y + m_Size.y - cornerY;
			m_Y[3] = qs.y + m_Size.y;

			// The part of the texture a corner covers, at most half of it.
			Vector2 source = m_TextureMapping.m_ImageSourceSize;
			float cornerU = source.x > 0.0f ? Mathf.Min(m_CornerSize.x / source.x, 0.5f) : 0.33f;
			float cornerV = source.y > 0.0f ? Mathf.Min(m_CornerSize.y / source.y, 0.5f) : 0.33f;
			Vector4 uv = m_TextureMapping.m_UVRange;
			m_U[0] = uv.x;
			m_U[1] = uv.x + uv.z * cornerU;
			m_U[2] = uv.x + uv.z * (1.0f - cornerU);
			m_U[3] = uv.x + uv.z;
			m_V[0] = uv.y;
			m_V[1] = uv.y + uv.w * cornerV;
			m_V[2] = uv.y + uv.w * (1.0f - cornerV);
			m_V[3] = uv.y + uv.w;

			float cropX = m_X[0] + m_Size.x * m_HorizontalFillCrop;

			Matrix4x4 world = GetWorldMatrix();
			Material material = m_TextureMapping.m_TexturePageRef.m_Material;
			SDSSpriteRenderer renderer = MenuRoot.Instance().GetSpriteRenderer();

			int index = 0;
			for (int row = 0; row < 3; row++)
			{
				for (int col = 0; col < 3; col++)
				{
					float x0 = m_X[col], x1 = m_X[col + 1];
					float u0 = m_U[col], u1 = m_U[col + 1];
					if (x1 <= x0 || x0 >= cropX)
					{
						continue;
					}
					if (x1 > cropX)
					{
						u1 = u0 + (u1 - u0) * (cropX - x0) / (x1 - x0);
						x1 = cropX;
					}

					float y0 = m_Y[row], y1 = m_Y[row + 1];
					if (y1 <= y0)
					{
						continue;
					}

					SetWorldQuad(m_TmpCoords, world, x0, y0, x1, y1);
					m_TmpUV[0].Set(u0, m_V[row]);
					m_TmpUV[1].Set(u1, m_V[row + 1]);

					SDSSpriteRenderer.Sprite sprite = m_Sprites[index++];
					sprite.SetMaterial(material);
					sprite.SetVerts(m_TmpCoords);
					sprite.SetTextureUV(m_TmpUV);
					sprite.SetColor(colour);
					renderer.SubmitSprite(sprite);
					SVGMetrics.QuadsRendered += 1;
				}
			}
		}
	}
}
