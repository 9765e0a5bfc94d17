/*
 * Draws a textured quad as an SVG entity. A texture is turned into a texture-page mapping, either
 * looked up by key on the shared texture pages or built around a loaded Texture. The mapping's UV
 * range becomes the two texture corners and its material goes to a private sprite. Render builds a
 * world-space quad from the offset qs and m_Size through the world matrix and submits that sprite
 * to the shared sprite renderer, unless it is clipped or nearly transparent. RefreshTextureMapping
 * looks the mapping up again by name once its page has been unloaded, and the copy constructor
 * rebuilds all this state from a template.
 */
using System;
using System.Xml.Schema;
using Jet.SVG;

using UnityEngine;

namespace Jet.SVG
{
	// =====================================================================================================================
	/// <summary>
	/// Implementation of a simple image wrapper for the SVG library
	/// </summary>
	public class SVGImage : SVGEntity 
	{
		// =====================================================================================================================
		// =====================================================================================================================
		public SVGImage()
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Image);
			// Texture corners default to the whole texture, (0,0) to (1,1), until a mapping
			// overrides them.
			m_TexCoord = new Vector2[2];
			m_TexCoord[0] = new Vector2(0f, 0f);
			m_TexCoord[1] = new Vector2(1f, 1f);
		}
		public new float GetRotation()
		{
			// Hides the base quaternion getter and returns only the Z Euler angle in radians, so
			// 90 degrees gives about 1.5708; the copy constructor passes this value to
			// SetRotation.
			return base.GetRotation().eulerAngles.z * Mathf.Deg2Rad;
		}

		public SVGImage(SVGImage pTemplate)
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Image);
			m_Size = pTemplate.m_Size;
			qs = pTemplate.qs;
			Vector2 position = pTemplate.GetPosition();
			SetPosition(position);

			m_TexCoord = new Vector2[2];
			m_TexCoord[0] = pTemplate.GetTexCoord0();
			m_TexCoord[1] = pTemplate.GetTexCoord1();

			// SetTextureInternal rewrites m_TexCoord from the mapping's UV range, so texture
			// corners copied from a template that has a mapping are replaced by that range.
			if(pTemplate.m_TextureMapping!=null)
			{
				m_TextureMapping = pTemplate.m_TextureMapping;
				SetTextureInternal(m_TextureMapping, false, default(Vector2));
			}
			// If the template's texture page has since been unloaded, this looks the mapping up
			// again by name.
			RefreshTextureMapping();
			Vector2 scale = pTemplate.GetScale();
			SetScale(scale);
			float rotation = pTemplate.GetRotation();
			SetRotation(rotation);
			Color colour = pTemplate.GetColour();
			SetColour(colour);
		}
		// =====================================================================================================================
		// =====================================================================================================================
		~SVGImage()
		{
		}
		public SDSSpriteRenderer.Sprite GetSprite()
		{ 
			return m_Sprite; 
		}
		public void SetTexture(Texture texture, string shaderToUse = "Custom/SpriteShader", bool resize = false, Vector2 resizeScale = default(Vector2))
		{
			// Builds a standalone mapping that covers the whole texture with its own page, and
			// every call creates a new Material from the named shader.
			TexturePageLoader.TextureMapping mapping = new TexturePageLoader.TextureMapping();
			mapping.m_ImageSourceSize = new Vector2(texture.width, texture.height);
			mapping.m_Name = texture.name;
			mapping.m_UVRange = new Vector4(0f, 0f, 1f, 1f); // full texture
			mapping.m_TexturePageRef = new TexturePageLoader.TexturePage();
			mapping.m_TexturePageRef.m_Name = texture.name;
			mapping.m_TexturePageRef.m_Texture = texture;
			mapping.m_TexturePageRef.m_Material = new Material(Shader.Find(shaderToUse));
			mapping.m_TexturePageRef.m_Material.SetTexture("_MainTex", texture);
			SetTextureInternal(mapping, resize, resizeScale);
		}
		public Vector2 GetTextureSourceSize()
		{	
			// Unlike GetTextureName this does not check for null, so a mapping must already be
			// set.
			return m_TextureMapping.m_ImageSourceSize;
		}
		public string GetTextureName()
		{
			if(m_TextureMapping!=null)
			{
				return m_TextureMapping.m_Name;
			}
			return string.Empty;
		}
		public string GetTexturePath()
		{
			if(m_TextureMapping!=null)
			{
				// This is the same folder that SetTexture(string) falls back to;
				// SetTextureFromPath adds the asset root in front.
				return "SVG/PNG/"+m_TextureMapping.m_Name+".png";	
			}
			return string.Empty;	
		}	
		public TexturePageLoader.TextureMapping GetTextureMapping()
		{
			return m_TextureMapping;
		}
		public void SetTextureFromPath(string path, bool resize = false, Vector2 resizeScale = default(Vector2))
		{	
			Texture2D tex = PlatformUtils.LoadTexture(Jet.EngineConfig.ASSET_MANAGER_ROOT + path, true);
			if(tex!=null)
			{
				SetTexture(tex, resize: resize, resizeScale: resizeScale);
			}
			else
			{
				Debug.LogWarning("Could not load texture " + Jet.EngineConfig.ASSET_MANAGER_ROOT + path);
			}
		}
		/// <summary>
		/// Returns true only when the key is found on the texture pages; the fallback file load
		/// returns false even when it succeeds.
		/// </summary>
		public bool SetTexture(string textureFile, bool resize = false, Vector2 resizeScale = default(Vector2))
		{
			m_ImageDirty = true;

			// If ".png" is missing or sits at index 0, the upper-case form is tried, and if
			// neither is found the key runs to the end of the string.
			int dotPos = textureFile.LastIndexOf(".png");
			if(dotPos<=0)
			{
				dotPos = textureFile.LastIndexOf(".PNG");
			}
			if (dotPos < 0)
				dotPos = textureFile.Length;

			int slashPos = 0;
			if (textureFile.Contains("/"))
			{
				slashPos = textureFile.LastIndexOf("/") + 1;
			}

			// The key is the file name without folder or extension, for example
			// "ui/icons/star.png" gives slashPos 9, dotPos 13 and the key "star".
			string texKey = textureFile.Substring(slashPos, dotPos - slashPos);

			// Get the texture mapping from MenuRoot
			TexturePageLoader.TextureMapping mapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(texKey);
			if(mapping != null)
			{
				SetTextureInternal(mapping, resize, resizeScale);
				return true;
			}
			else
			{
				SetTextureFromPath("SVG/PNG/" + texKey, resize, resizeScale);
			}
			return false;
		}
		// =====================================================================================================================
		// =====================================================================================================================
		public void RecalculeAnchor(Vector2 normalized)
		{
			// The anchor is measured in source-image pixels, not m_Size, so (0.5,0.5) on a 128x64
			// source gives (64,32); nothing happens when no mapping is set.
			if(m_TextureMapping!=null)
			{
				Vector2 imagesourcesize = m_TextureMapping.m_ImageSourceSize;
				imagesourcesize.x *= normalized.x;
				imagesourcesize.y *= normalized.y;
				SetAnchor(imagesourcesize);
			}
		}
		// =====================================================================================================================
		// =====================================================================================================================
		void SetTextureInternal(TexturePageLoader.TextureMapping mapping, bool resize, Vector2 resizeScale)
		{
			if(mapping!=null)
			{
				// used this later in case of an texture mapping reload
				m_TextureMapping = mapping;

				Material material = m_TextureMapping.m_TexturePageRef.m_Material;
				// The UV range holds an offset in x,y and an extent in z,w, so
				// (0.25,0.5,0.25,0.25) gives the corners (0.25,0.5) and (0.5,0.75).
				Vector4 uvrange = m_TextureMapping.m_UVRange;
				m_TexCoord[0].x = uvrange.x;
				m_TexCoord[0].y = uvrange.y;
				m_TexCoord[1].x = uvrange.x + uvrange.z;
				m_TexCoord[1].y = uvrange.y + uvrange.w;
				m_Sprite.SetMaterial(material);
				m_Sprite.SetTextureUV(m_TexCoord);

				if (resize)
				{
					// The size resets to the source pixel size, and resizeScale is applied only
					// when both of its parts are positive, so the default (0,0) keeps the source
					// size and 200x100 with (0.5,2) gives 100x200.
					m_Size = mapping.m_ImageSourceSize;
					if (resizeScale.x > 0 && resizeScale.y > 0)
					{
						m_Size.x = (m_Size.x * resizeScale.x);
						m_Size.y = (m_Size.y * resizeScale.y);
					}
				}
				return;
			}
			// A null mapping leaves the previous mapping, material and texture corners in place.
			Debug.Assert(false, "Texture not found for SVGImage");
		}
		// =====================================================================================================================
		// =====================================================================================================================
		public override void RefreshAssets()
		{							
			RefreshTextureMapping();
		}
		// =====================================================================================================================
		// =====================================================================================================================
		public void RefreshTextureMapping()
		{
			// used this later in case of an texture mapping reload
			if(m_TextureMapping != null)
			{
				// The mapping is looked up again only when its page is missing or unloaded; a
				// lookup that returns nothing or the same object changes nothing.
				if(m_TextureMapping.m_TexturePageRef==null || m_TextureMapping.m_TexturePageRef.m_IsUnloaded)
				{
					TexturePageLoader.TextureMapping mapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(m_TextureMapping.m_Name);
					
					if(mapping!=null && mapping!=m_TextureMapping)
					{
						SetTextureInternal(mapping, false, default(Vector2));
					}
				}
			}
		}
		// =====================================================================================================================
		// =====================================================================================================================
		public Vector2 GetTexCoord0()
		{
			return m_TexCoord[0];
		}
		public void SetTexCoord0(Vector2 topLeft)
		{
			m_TexCoord[0] = topLeft;
			// Render pushes m_TexCoord to the sprite every frame, so this change shows on the next
			// render, until a texture change overwrites it.
			m_ImageDirty = true;
		}
		public Vector2 GetTexCoord1()
		{
			return m_TexCoord[1];
		}
		public void SetTexCoord1(Vector2 botRight)
		{
			m_TexCoord[1] = botRight;
			m_ImageDirty = true;
		}
		public void SetTexCoords(Vector2 topLeft, Vector2 botRight)
		{
			m_TexCoord[0] = topLeft;
			m_TexCoord[1] = botRight;
			m_ImageDirty = true;
		}
		// =====================================================================================================================
		// =====================================================================================================================
		protected Vector2[] m_TexCoord;
		protected bool m_ImageDirty = true;

		TexturePageLoader.TextureMapping m_TextureMapping;
		SDSSpriteRenderer.Sprite m_Sprite = new SDSSpriteRenderer.Sprite();
		// =====================================================================================================================
	    // =====================================================================================================================
	    static Vector3[] m_TmpCoords = new Vector3[4];
	    public override void Render()
		{			
	        base.Render();
			// base.Render runs first, even when the clip box then suppresses drawing.
			if(m_ClipBox && m_ClipBoxSuppressesRender)
			{
	            return;
	        }
			Color col = GetRenderColour();
			// At alpha 0.01 or below nothing is submitted, and the dirty flags stay set.
			if(col.a <= 0.01f)
			{
				return;
			}
			Matrix4x4 transform = GetWorldMatrix();

			m_ImageDirty = false;
			m_Flags.m_MetricsDirty = 0;

			// The local quad starts at offset qs and spans m_Size, so qs (-32,-16) with size
			// (64,32) gives corners (-32,-16) and (32,16) before the world transform.
			float x0 = qs.x;
			float y0 = qs.y;

			float x1 = x0 + m_Size.x;
			float y1 = y0 + m_Size.y;

			SetWorldQuad(m_TmpCoords, transform, x0, y0, x1, y1);
			m_Sprite.SetVerts(m_TmpCoords);
			m_Sprite.SetTextureUV(m_TexCoord);
			m_Sprite.SetColor(col);
			MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_Sprite);
			SVGMetrics.QuadsRendered += 1;
		}// END OF Render

	} // END OF SVGImage Class
}
