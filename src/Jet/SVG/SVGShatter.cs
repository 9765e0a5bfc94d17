/*
 * Draws a textured rectangle as a 5 by 5 grid of separate sprite pieces that can be pushed outward
 * from the centre so the image looks shattered. The default constructor builds a grid of
 * normalised vertices whose border is fixed and whose interior lines are randomly jittered. Render
 * maps that grid into the entity's bounds (qs to qs + m_Size), moves each piece away from the
 * centre by an amount scaled by m_ShatterDistance, and derives each piece's UVs from the same grid
 * before submitting the sprites. One of the SetTexture overloads must run before Render, because
 * Render reads m_TextureMapping without a null check and the sprites only get their material in
 * SetTextureInternal.
 */
using Jet.SVG;
using UnityEngine;

namespace Jet.SVG
{
    /// <summary>
    /// Shatter Configurable Settings.
    ///
    /// Created : 2016-06-23
    /// </summary>
    public class SVGShatter : SVGEntity
    {
        /// <summary>
        /// Grid dimensions in pieces; the vertex grid needs one more point than pieces on each
        /// axis.
        /// </summary>
        private const int SHATTER_WIDTH  = 5;
        private const int SHATTER_HEIGHT = 5;
        /// <summary>
        /// 25 pieces, one sprite each.
        /// </summary>
        private const int MAX_SPRITES    = SHATTER_WIDTH * SHATTER_HEIGHT;

        /// <summary>
        /// Corner settings are copied by the template constructor, and their setters mirror a
        /// negative x to positive and mark the image dirty.
        /// </summary>
        protected Vector2 m_CornerTexCoord;
        protected Vector2 m_CornerSize;

        private TexturePageLoader.TextureMapping m_TextureMapping;
        /// <summary>
        /// Multiplier for the outward push in Render; at 0 every piece stays in place and the
        /// pieces tile the rectangle.
        /// </summary>
        private float m_ShatterDistance;

        /// <summary>
        /// Set by the texture and corner setters and cleared by each Render that gets past the
        /// transparency check.
        /// </summary>
        protected bool m_ImageDirty = true;
        /// <summary>
        /// Stays (0, 0) until the first SetTexture(string) call copies m_Size into it.
        /// </summary>
        protected Vector2 m_SourceSize = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// Normalised (0..1) vertex positions indexed [x, y]; neighbouring pieces share vertices,
        /// so their edges meet while the shatter distance is 0.
        /// </summary>
        private Vector2[,] m_NormalisedVetices = new Vector2[SHATTER_WIDTH + 1, SHATTER_HEIGHT + 1];
        /// <summary>
        /// One reusable sprite per piece, refilled on every Render.
        /// </summary>
        private SDSSpriteRenderer.Sprite[] m_Sprite = new SDSSpriteRenderer.Sprite[MAX_SPRITES];

        public SVGShatter()
        {
            SetSVGEntityType(SVGEntityType.SVGEntityType_Shatter);

            m_CornerTexCoord = new Vector2(0.33f, 0.33f);
            m_CornerSize = new Vector2(0.0f, 0.0f);

            
            {
                for (int i = 0; i < MAX_SPRITES; i++)
                {
                    m_Sprite[i] = new SDSSpriteRenderer.Sprite();

                }

                // init vertices 
                // Y first
                for (int x = 0; x <= SHATTER_WIDTH; x++)
                {
                    // Only a temporary; it is reset for each column and overwritten before use.
                    float lastY = 0.0f;
                    for (int y = 0; y <= SHATTER_HEIGHT; y++)
                    {
                        // The outer border is pinned to 0 and 1 so the outline stays the full
                        // rectangle.
                        if (y == 0)
                        {
                            m_NormalisedVetices[x, y].y = 0.0f;
                        }
                        else if (y == SHATTER_HEIGHT)
                        {
                            m_NormalisedVetices[x, y].y = 1.0f;
                        }
                        else
                        {
                            // Worked example: offset = 0.5 / 5 * 0.8 = 0.08, so for y = 1 the
                            // value is 0.2 ± 0.08, in [0.12, 0.28], and for y = 2 it is in [0.32,
                            // 0.48]; neighbouring lines stay at least 0.04 apart and never cross.
                            // Each column x draws its own values, so horizontal seams zigzag.
                            lastY = y / (float)SHATTER_HEIGHT;
                            
                            float offset =  0.5f / SHATTER_HEIGHT * 0.8f;
                            lastY += Random.Range(-offset, offset);
                            m_NormalisedVetices[x, y].y = lastY;

                        }
                    }    
                }

                // Then X
                for (int y = 0; y <= SHATTER_HEIGHT; y++)
                {
                    // Same jitter for the x components, drawn separately for each row; the two
                    // passes write different components, so their order does not matter.
                    float lastX = 0.0f;
                    for (int x = 0; x <= SHATTER_WIDTH; x++)
                    {
                        if (x == 0)
                        {
                            m_NormalisedVetices[x, y].x = 0.0f;
                        }
                        else if (x == SHATTER_WIDTH)
                        {
                            m_NormalisedVetices[x, y].x = 1.0f;
                        }
                        else
                        {

                            lastX = x / (float)SHATTER_WIDTH;

                            float offset =  0.5f / SHATTER_WIDTH * 0.8f;
                            lastX += Random.Range(-offset, offset);

                            m_NormalisedVetices[x, y].x = lastX;
                        }
                    }  
                }

                // Logs the finished grid to the Unity console, one row of vertices per line.
                string dbgStr = string.Empty;

                for(int y = 0; y <= SHATTER_HEIGHT; y++)
                {
                    for(int x = 0; x <= SHATTER_WIDTH; x++)
                    {
                        dbgStr = dbgStr + m_NormalisedVetices[x, y].ToString() + "|";
                    }
                    dbgStr = dbgStr + "\n";
                }
                Debug.Log(dbgStr);
            }
        }

        /// <summary>
        /// Copies size, qs, corner settings and position from the template; the texture mapping and
        /// shatter distance are not carried over, so SetTexture must be called on the copy before
        /// it renders.
        /// </summary>
        public SVGShatter(SVGShatter pTemplate)
        {
            SetSVGEntityType(SVGEntityType.SVGEntityType_Shatter);

            for (int i = 0; i < MAX_SPRITES; i++)
            {
                m_Sprite[i] = new SDSSpriteRenderer.Sprite();
            }

            m_Size = pTemplate.m_Size;
            qs = pTemplate.qs;

            m_CornerTexCoord = pTemplate.m_CornerTexCoord;
            m_CornerSize = pTemplate.m_CornerSize;

            SetPosition(pTemplate.GetPosition());
        }

        /// <summary>
        /// Scratch buffer shared by every instance, holding the four corners of the piece being
        /// built and overwritten for each piece.
        /// </summary>
        static private Vector3[] m_TmpCoords = new Vector3[4];


        public void SetShatterDist(float d)
        {
            m_ShatterDistance = d;
        }

        public float GetShatterDist()
        {
            return m_ShatterDistance;
        }


        ~SVGShatter()
        {
        }

       
        /// <summary>
        /// Resolves a file path to a texture by its bare name, trying the loaded texture pages
        /// first and the SVG/PNG folder second.
        /// </summary>
        public void SetTexture(string textureFile)
        {
            m_ImageDirty = true;

            // Only the first call records a source size, taken from the current m_Size.
            if (m_SourceSize.x == 0.0f && m_SourceSize.y == 0.0f)
            {
                m_SourceSize.x = m_Size.x;
                m_SourceSize.y = m_Size.y;
            }

            // Remove the file extension using internal knowledge for quicker conversion..
            int extPos         = textureFile.LastIndexOf(".png");
            int slashPos       = 0;
            if (textureFile.Contains("/"))
            {
                slashPos = textureFile.LastIndexOf("/") + 1;
            }
            // Example: "UI/Icons/star.png" gives slashPos 9 and extPos 13, so fileName is "star".
            // The name must contain ".png", otherwise extPos is -1 and Substring throws.
            string fileName    = textureFile.Substring(slashPos, extPos - slashPos);
            // See if the asset manager knows it first..
            TexturePageLoader.TextureMapping mapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(fileName);
            // A mapping from the texture pages may point into an atlas through its UV range.
            if (mapping != null)
            {
                SetTextureInternal(mapping);
            }
            else
            {
                // else try loading it from the path.
                SetTextureFromPath("SVG/PNG/" + fileName);
            }
        }        

        /// <summary>
        /// If loading returns null, nothing changes and any earlier mapping stays in place.
        /// </summary>
        public void SetTextureFromPath(string path)
        {
            Texture2D texture = PlatformUtils.LoadTexture(EngineConfig.ASSET_MANAGER_ROOT + path, true);
            if (texture != null)
            {
                SetTexture(texture, "Custom/SpriteShader");
            }
        }

        /// <summary>
        /// Wraps a loose texture in a one-off mapping whose UV range (0, 0, 1, 1) covers the whole
        /// texture.
        /// </summary>
        public void SetTexture(Texture2D texture, string shaderToUse, bool resize=false, Vector2 resizeScale=default(Vector2))
        {
            TexturePageLoader.TextureMapping mapping = new TexturePageLoader.TextureMapping();
            mapping.m_ImageSourceSize = texture.texelSize;
            mapping.m_Name = texture.name;
            mapping.m_UVRange = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
            
            // Simulate the TexturePage reference
            mapping.m_TexturePageRef = new TexturePageLoader.TexturePage();
            mapping.m_TexturePageRef.m_Name = texture.name;
            mapping.m_TexturePageRef.m_Texture = texture;
            // Each call creates a new material from the named shader and binds the texture as
            // _MainTex.
            mapping.m_TexturePageRef.m_Material = new Material(Shader.Find(shaderToUse));
            mapping.m_TexturePageRef.m_Material.SetTexture("_MainTex", texture);
			
            SetTextureInternal(mapping);
        }
			

        /// <summary>
        /// Stores the mapping and gives its page material to each of the 25 sprites; a null mapping
        /// only raises an assert and leaves m_TextureMapping null.
        /// </summary>
        private void SetTextureInternal(TexturePageLoader.TextureMapping mapping)
        {
            m_TextureMapping = mapping; // Keep a reference..
            if (m_TextureMapping != null)
            {
                Material textureMaterial = m_TextureMapping.m_TexturePageRef.m_Material;
                Vector4 uvRange          = m_TextureMapping.m_UVRange;

                Vector2[] atlasedUV      = new Vector2[2];
                int index = 0;
                // Walks the sprites in the same row-major order as Render, so index runs 0 to 24.
                for(int p= 0; p < SHATTER_HEIGHT; p++)
                {
                    for(int q = 0; q < SHATTER_WIDTH; q++)
                    {
                        m_Sprite[index].SetMaterial(textureMaterial);
                        index++;
                    }
                }
            }
            else
            {
                Debug.Assert(false, "Texture not found for SVGImage");
            }
        }
			
        public override void RefreshAssets()
        {
            RefreshTextureMapping();
        }

        public void RefreshTextureMapping()
        {
            if (m_TextureMapping != null)
            {
                // Only re-resolves when the page is gone or unloaded; a still-loaded page is kept
                // as it is.
                if (m_TextureMapping.m_TexturePageRef == null || m_TextureMapping.m_TexturePageRef.m_IsUnloaded)
                {
                    TexturePageLoader.TextureMapping refreshMapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(m_TextureMapping.m_Name);
                    if (refreshMapping != null)
                    {
                        // Reference comparison, so the materials are only reassigned when the
                        // lookup returns a different mapping object.
                        if (refreshMapping != m_TextureMapping) // did it already change?
                        {
                            SetTextureInternal(refreshMapping);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the size captured on the first SetTexture(string) call, not the texture's pixel
        /// size.
        /// </summary>
        public Vector2 GetTextureSize()
        {
            return m_SourceSize;
        }

        /*
         * Gets the location of the box in pixels..
         * 
         */
        private Vector2 GetCornerTexCoord()
        {
            return m_CornerTexCoord;
        }
        /// <summary>
        /// Only a negative x is mirrored; y is stored as given.
        /// </summary>
        private void SetCornerTexCoord(Vector2 topLeft)
        {
            m_CornerTexCoord = topLeft;

            if (m_CornerTexCoord.x < 0)
            {
                m_CornerTexCoord.x = -m_CornerTexCoord.x;
            }
        
            m_ImageDirty = true;
        }
        /*
         * Gets the size of the box in pixels..
         * 
         */
        private Vector2 GetCornerSize() /* named this GetCornerSize because of a weirdness where it thought we where overloading GetBounds */
        {
            return m_CornerSize;
        }

        /*
         * Sets the size of the box in pixels
         */
        public void SetCornerSize(Vector2 size)
        {
            // As with the texture coordinate, a negative width is mirrored and the height is
            // stored as given.
            m_CornerSize = size;

            if (m_CornerSize.x < 0)
            {
                m_CornerSize.x = -m_CornerSize.x;
            }
        
            m_ImageDirty = true;
        }

	
        /*
         * Handles the rendering of the shattered pieces
         * 
         */
        public override void Render()
        {
            // The base entity renders first, then the pieces are built and submitted.
            base.Render();

            Color finalColour = GetRenderColour();

            // Don't bother drawing if we are totally transparent.
            if (finalColour.a <= 0.01f)
            {
                // Returning here skips clearing the dirty flags and submits no sprites this frame.
                return;
            }

            // Get the world transform
            Matrix4x4 worldMatrix      = GetWorldMatrix();
            // Row 3's x and y are added to each transformed corner after MultiplyPoint3x4.
            Vector4 worldMatRow3       = worldMatrix.GetRow(3);


            m_ImageDirty = false;
            m_Flags.m_MetricsDirty = 0;

            // Local bounds run from qs to qs + m_Size; only topLeft and bottomRight feed the
            // interpolation below.
            float minBoundsXPos = qs.x;
            float minBoundsYPos = qs.y;
            float maxBoundsXPos = qs.x + m_Size.x;
            float maxBoundsYPos = qs.y + m_Size.y;

            Vector3 topLeft  = new Vector3(minBoundsXPos, minBoundsYPos, 0.0f );
            Vector3 topRight = new Vector3(maxBoundsXPos, minBoundsYPos, 0.0f );

            Vector3 bottomLeft  = new Vector3(minBoundsXPos, maxBoundsYPos, 0.0f );
            Vector3 bottomRight = new Vector3(maxBoundsXPos, maxBoundsYPos, 0.0f );


            // Render for each piece..
            Vector2[] atlasedUV      = new Vector2[2];
            int index = 0;
            // p indexes the first (x) dimension of the vertex grid and q the second, covering all
            // 25 pieces.
            for(int p= 0; p < SHATTER_HEIGHT; p++)
            {
                for(int q = 0; q < SHATTER_WIDTH; q++)
                {
                    int x, y;
                    x = p;
                    y = q;
                    // Corner order is (p,q), (p+1,q), (p,q+1), (p+1,q+1); each normalised vertex
                    // is lerped into the local bounds.
                    m_TmpCoords[0].Set(Mathf.Lerp(topLeft.x, bottomRight.x, m_NormalisedVetices[x, y].x), Mathf.Lerp(topLeft.y, bottomRight.y, m_NormalisedVetices[x, y].y), 0.0f);
                    x = p + 1;
                    y = q;
                    m_TmpCoords[1].Set(Mathf.Lerp(topLeft.x, bottomRight.x, m_NormalisedVetices[x, y].x), Mathf.Lerp(topLeft.y, bottomRight.y, m_NormalisedVetices[x, y].y), 0.0f);
                    x = p;
                    y = q + 1;
                    m_TmpCoords[2].Set(Mathf.Lerp(topLeft.x, bottomRight.x, m_NormalisedVetices[x, y].x), Mathf.Lerp(topLeft.y, bottomRight.y, m_NormalisedVetices[x, y].y), 0.0f);
                    x = p + 1;
                    y = q + 1;
                    m_TmpCoords[3].Set(Mathf.Lerp(topLeft.x, bottomRight.x, m_NormalisedVetices[x, y].x), Mathf.Lerp(topLeft.y, bottomRight.y, m_NormalisedVetices[x, y].y), 0.0f);
                    
                    Vector2 center = new Vector2(0.5f, 0.5f);
                    // Length of (0.5, 0.5), about 0.7071, which is the largest distance a grid
                    // vertex can lie from the centre.
                    float maxDistanceFromCenter = center.magnitude;
                    
                    Vector2 withOutCenter = new Vector2(0.5f, 0.5f);
                    // The push direction comes from the piece's (p, q) corner, measured from the
                    // grid centre in normalised units.
                    Vector2 distToCenter = m_NormalisedVetices[p, q] - withOutCenter;
                    // Worked example with m_ShatterDistance 1: a corner at (0, 0) gives (-0.5,
                    // -0.5), magnitude 0.7071, factor 1.1 - 1 = 0.1, push (-0.05, -0.05); a corner
                    // at (0.4, 0.4) gives factor 1.1 - 0.2 = 0.9, push (-0.09, -0.09), so inner
                    // pieces move further than outer ones.
                    distToCenter = distToCenter * m_ShatterDistance * ( 1.1f - (distToCenter.magnitude / maxDistanceFromCenter) );
                    
                    for(int r = 0; r < 4; r++)
                    {
                        // All four corners get the same vector, so the piece keeps its shape; the
                        // push is not scaled by m_Size, so m_ShatterDistance alone sets its size
                        // in local units.
                        m_TmpCoords[r] = m_TmpCoords[r] + (Vector3)distToCenter;
                    }
                    
                    // Two UV corners bound the piece; y is flipped with 1 - y, so layout y = 0
                    // maps to V = 1.
                    atlasedUV[0].x = m_NormalisedVetices[p, q].x;
                    atlasedUV[0].y = 1.0f - m_NormalisedVetices[p, q+1].y;
                       

                    atlasedUV[1].x = m_NormalisedVetices[p+1, q+1].x;
                    atlasedUV[1].y = 1.0f - m_NormalisedVetices[p+1, q].y;

                    // Remaps the 0..1 UVs into the mapping's range (x, y, width z, height w); for
                    // example, range x 0.5, width 0.25 turns u 0.2 into 0.55.
                    atlasedUV[0].x = Mathf.Lerp(m_TextureMapping.m_UVRange.x, m_TextureMapping.m_UVRange.x + m_TextureMapping.m_UVRange.z, atlasedUV[0].x);
                    atlasedUV[0].y = Mathf.Lerp(m_TextureMapping.m_UVRange.y, m_TextureMapping.m_UVRange.y + m_TextureMapping.m_UVRange.w, atlasedUV[0].y);


                    atlasedUV[1].x = Mathf.Lerp(m_TextureMapping.m_UVRange.x, m_TextureMapping.m_UVRange.x + m_TextureMapping.m_UVRange.z, atlasedUV[1].x);
                    atlasedUV[1].y = Mathf.Lerp(m_TextureMapping.m_UVRange.y, m_TextureMapping.m_UVRange.y + m_TextureMapping.m_UVRange.w, atlasedUV[1].y);

                    m_Sprite[index].SetTextureUV(atlasedUV);

        
                    for(int k = 0; k < 4; k++)
                    {
                        // Moves the local corners into world space, then adds row 3 as an extra
                        // x/y translation.
                        m_TmpCoords[k] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[k]);
                        m_TmpCoords[k].x += worldMatRow3.x;
                        m_TmpCoords[k].y += worldMatRow3.y;
                    }
                    m_Sprite[index].SetVerts(m_TmpCoords);


                    m_Sprite[index].SetColor(finalColour);

                    index++;

                }
            }

            // Submitting happens only after all pieces are filled, so each sprite carries this
            // frame's verts, UVs and colour.
            for (int x = 0; x < MAX_SPRITES; x++)
            {
                MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_Sprite[x]);
            }
        }


        /// <summary>
        /// Applies the same world transform as the loop inside Render to the four scratch
        /// coordinates.
        /// </summary>
        private void TransformCoords(ref Vector4 worldMatRow3, ref Matrix4x4 worldMatrix)
        {
            for(int u = 0; u < 4; u++)
            {
                m_TmpCoords[u] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[u]);
                m_TmpCoords[u].x += worldMatRow3.x;
                m_TmpCoords[u].y += worldMatRow3.y;
            }
        }


    } // Class End..

} // Namespace End..
