/*
 * Draws a textured polyline. Control points can first be smoothed by a spline into render points,
 * and each segment between consecutive render points becomes a quad of the set line width, stored
 * as a sprite. Texture setup always ends in SetTextureInternal, which stores the mapping and
 * copies its UV rectangle into the corner UVs. The mapping comes either from the menu root's
 * texture pages or is built around a loaded Texture2D with its own material. Render rebuilds the
 * sprite list when its dirty checks pass and at least two points exist, and submits the cached
 * sprites on every visible call. The point mutators raise the spline flag so the next rebuild
 * resamples.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Jet.SVG
{
    public class SVGPath : SVGEntity
    {
        //The texture this Image uses
        private TexturePageLoader.TextureMapping m_TextureMapping;

        //Uv coords for the current texture
        protected Vector2[] m_TexCoord;

        /// <summary>
        /// Starts true so the first Render with two or more points builds sprites. The rebuild
        /// clears it, and SetTexture(string) sets it again.
        /// </summary>
        protected bool m_ImageDirty = true;
        /// <summary>
        /// Raised by SetPoints, ClearPoints, AddPoint and the copy constructor, and cleared by
        /// Render after resampling m_RenderPoints. Edits made through the list from GetPoints don't
        /// raise it.
        /// </summary>
        private bool m_SplineDirty;

        //The renderered Sprites.
        private List<SDSSpriteRenderer.Sprite> m_Sprite = new List<SDSSpriteRenderer.Sprite>();

        //Control points for the path
        private List<Vector3> m_Points = new List<Vector3>();

        //Interpolated Points for the path
        private List<Vector3> m_RenderPoints = new List<Vector3>();

        //Width of the line
        private float m_LineWidth = 100.0f;
        /// <summary>
        /// One spline object is reused for every resample and is given the current control points
        /// each time the spline flag is set.
        /// </summary>
        private Spline m_Spline = new Spline();

        /// <summary>
        /// Samples per control point requested from the spline. With the default 4, five control
        /// points ask Approximate for 20 render points. A value of 1 or less skips smoothing and
        /// draws straight segments between the control points.
        /// </summary>
        private int m_SplineFactor = 4;
        /// <summary>
        /// Texture repeats per segment. At 1.0 each segment quad shows the whole UV rectangle once.
        /// </summary>
        private float m_TileRate = 1.0f;

        /// <summary>
        /// Corner UVs start as the full unit square until a texture mapping replaces them.
        /// </summary>
        public SVGPath() : base()
        {
            SetSVGEntityType(SVGEntity.SVGEntityType.SVGEntityType_Path);

            m_TexCoord = new Vector2[2];
            m_TexCoord[0] = new Vector2(0, 0);
            m_TexCoord[1] = new Vector2(1.0f, 1.0f);

        }
        /// <summary>
        /// Takes the template's size, qs, line width and position, plus its own new list of the
        /// template's control points. It raises the spline flag so the copy resamples on its first
        /// render. The texture mapping isn't carried over.
        /// </summary>
        public SVGPath(SVGPath pTemplate) : base()
        {
            SetSVGEntityType(SVGEntity.SVGEntityType.SVGEntityType_Path);
            m_Size = pTemplate.m_Size;
            qs = pTemplate.qs;
            m_LineWidth = pTemplate.GetLineWidth();
            m_SplineDirty = true;
            m_Points = new List<Vector3>(pTemplate.GetPoints());
            SetPosition(pTemplate.GetPosition());

        }

        /// <summary>
        /// Static, so every SVGPath shares this one four-corner buffer. It is overwritten for each
        /// quad before being handed to a sprite.
        /// </summary>
        static Vector3[] m_TmpCoords = new Vector3[4];

        /// <summary>
        /// Takes effect at the next resample. It doesn't raise the spline flag by itself.
        /// </summary>
        public void SetSplineFactor(int sf) { m_SplineFactor = sf; }
        public int GetSplineFactor() { return m_SplineFactor; }

        /// <summary>
        /// Raises no dirty flag, so a new width shows only when the next rebuild runs.
        /// </summary>
        public void SetLineWidth(float w) { m_LineWidth = w; }
        public float GetLineWidth() { return m_LineWidth; }
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<Vector3> GetPoints() { return m_Points; }
        /// <summary>
        /// Keeps the caller's list itself, so later changes the caller makes to that list are seen
        /// here without a dirty flag.
        /// </summary>
        public void SetPoints(List<Vector3> points) { m_Points = points; m_SplineDirty = true; }
        public void ClearPoints() { m_Points = new List<Vector3>(); m_SplineDirty = true; }
        public void AddPoint(Vector3 p) { m_Points.Add(p); m_SplineDirty = true; }
        ~SVGPath() { }

        /// <summary>
        /// Reduces a file path to a texture page name. For "art/ui/line.png", di is 7 (just past
        /// the last slash) and ei is 11, so the name is "line". That name is looked up in the menu
        /// root's texture pages, with a direct file load as the fallback.
        /// </summary>
        public void SetTexture(string textureFile)
        {
            m_ImageDirty = true;
            int ei = textureFile.LastIndexOf(".png");

            int di = 0;
            if (textureFile.Contains("/"))
            {
                di = textureFile.LastIndexOf("/") + 1;
            }
            // ".png" must occur after the last slash. Without it ei is -1 and Substring throws.
            string tpName = textureFile.Substring(di, ei - di);
            TexturePageLoader.TextureMapping tp = MenuRoot.Instance().GetTexturePages().GetTextureMapping(tpName);

            if (tp != null)
            {
                SetTextureInternal(tp);
            }
            else
            {
                // The fallback path uses the bare name, without the ".png" extension.
                SetTextureFromPath("SVG/PNG/" + tpName);
            }
        }

        public void SetTextureFromPath(string path)
        {
            // The path is taken relative to the asset manager root. A null texture leaves the
            // current mapping unchanged.
            Texture2D texture = PlatformUtils.LoadTexture(EngineConfig.ASSET_MANAGER_ROOT + path, true);
            if (texture != null)
            {

                SetTexture(texture, "Custom/SpriteShader");
            }
        }

        /// <summary>
        /// Wraps a texture in a mapping of its own instead of looking one up in a texture page, and
        /// gives it a fresh material each call.
        /// </summary>
        public void SetTexture(Texture2D texture, string shaderToUse, bool resize = false, Vector2 resizeScale = default(Vector2))
        {
            var tp = new TexturePageLoader.TextureMapping();
            tp.m_ImageSourceSize = texture.texelSize;
            tp.m_Name = texture.name;
            // The range is stored as offset plus size, so (0,0,1,1) covers the whole texture.
            tp.m_UVRange = new Vector4(0, 0, 1.0f, 1.0f);
            tp.m_TexturePageRef = new TexturePageLoader.TexturePage();
            tp.m_TexturePageRef.m_Name = texture.name;
            tp.m_TexturePageRef.m_Texture = texture;
            // The shader is looked up by name, and the texture is bound as the material's main
            // texture.
            tp.m_TexturePageRef.m_Material = new Material(Shader.Find(shaderToUse));
            tp.m_TexturePageRef.m_Material.SetTexture("_MainTex", texture);

            SetTextureInternal(tp);
        }
        /// <summary>
        /// Turns the mapping's offset-and-size UV range into the min and max corners used for
        /// sprites.
        /// </summary>
        private void SetTextureInternal(TexturePageLoader.TextureMapping mapping)
        {
            m_TextureMapping = mapping;
            if (m_TextureMapping != null)
            {
                Material texMat = m_TextureMapping.m_TexturePageRef.m_Material;

                // For a range (0.25, 0.5, 0.25, 0.25) the corners become (0.25, 0.5) and (0.5,
                // 0.75).
                Vector4 uvs = m_TextureMapping.m_UVRange;
                m_TexCoord[0].x = uvs.x;
                m_TexCoord[0].y = uvs.y;
                m_TexCoord[1].x = uvs.x + uvs.z;
                m_TexCoord[1].y = uvs.y + uvs.w;

            }
            else
            {
                // With a null mapping the stored mapping is now null, so Render draws and submits
                // nothing until a texture is set.
                Debug.Assert(false, "Texture not found for SVGImage");
            }
        }

        public override void RefreshAssets()
        {
            RefreshTextureMapping();
        }

        /// <summary>
        /// Re-resolves the mapping by name when its texture page is missing or flagged unloaded.
        /// </summary>
        public void RefreshTextureMapping()
        {
            if (m_TextureMapping != null)
            {
                if (m_TextureMapping.m_TexturePageRef == null || m_TextureMapping.m_TexturePageRef.m_IsUnloaded)
                {
                    TexturePageLoader.TextureMapping newMapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(m_TextureMapping.m_Name);

                    // It switches only when the lookup returns a different mapping; a null result
                    // or the same object keeps the current one.
                    if (newMapping != null && newMapping != m_TextureMapping)
                    {
                        SetTextureInternal(newMapping);
                    }
                }
            }

        }

        public override void Render()
        {
            base.Render();
            float colAlpha = GetRenderColour().a;
            // An alpha at or below 0.01 skips both the rebuild and the submission.
            if (colAlpha > 0.01f)
            {
                Matrix4x4 worldMatrix = GetWorldMatrix();
                Vector3 worldPos = worldMatrix.GetRow(3);

                if (m_TextureMapping != null)
                {
                    Vector4 uvs = m_TextureMapping.m_UVRange;
                    if (m_ImageDirty || m_SplineDirty || m_Flags.m_MetricsDirty == 0)
                    {
                        // With fewer than two points the dirty flags stay set and the previous
                        // sprite list is kept, and that list is still submitted below.
                        if (m_Points.Count >= 2)
                        {
                            m_ImageDirty = false;
                            m_Flags.m_MetricsDirty =0 ;

                            if (m_SplineDirty)
                            {
                                if (m_SplineFactor > 1)
                                {
                                    m_Spline.SetPoints(m_Points);
                                    m_Spline.Approximate(m_Points.Count * m_SplineFactor, ref m_RenderPoints);
                                }
                                else
                                {
                                    // A copy, so that later changes to m_Points don't reach the
                                    // render points until the next resample.
                                    m_RenderPoints = new List<Vector3>(m_Points);
                                }
                                m_SplineDirty = false;
                            }

                            Material material = m_TextureMapping.m_TexturePageRef.m_Material;

                            // Sprites are rebuilt from scratch, one per segment while the tile
                            // rate is 1.
                            m_Sprite.Clear();

                            Vector3 p0 = new Vector3(), p1 = new Vector3(), p2 = new Vector3(), p3 = new Vector3();
                            // startRot and rot hold the UV span of the current segment in tile
                            // units. With a tile rate of 1 each segment runs from 0 to 1.
                            float startRot = 0;
                            float rot = m_TileRate;
                            for (int i = 0; i < m_RenderPoints.Count - 1; i++)
                            {
                                Vector3 start = m_RenderPoints[i];
                                Vector3 end = m_RenderPoints[i + 1];

                                // The direction runs from end to start, and crossing +Z with it
                                // gives a perpendicular in the XY plane. For start (0,0) and end
                                // (10,0), lineDir is (-1,0,0) and the normal is (0,-1,0). A width
                                // of 100 then gives p0 = (0,-50) and p2 = (0,50).
                                Vector3 lineDir = (start - end).normalized;

                                Vector3 normal = Vector3.Cross(new Vector3(0, 0, 1.0f), lineDir);
                                Vector3 widthDir = normal.normalized * (m_LineWidth * 0.5f);


                                float x = qs.x;
                                float y = qs.y;
                                float x1 = x + m_Size.x;
                                float y1 = y + m_Size.y;

                                // Only the first segment computes its own start edge. Later
                                // segments reuse the previous end edge, so neighbouring quads
                                // share corners and leave no gaps.
                                if (i == 0)
                                {
                                    p0 = start + widthDir;
                                    p2 = start - widthDir;
                                }
                                else
                                {
                                    p0 = p1;
                                    p2 = p3;
                                }
                                p1 = end + widthDir;
                                p3 = end - widthDir;

                                // When another segment follows, the end edge is turned to point
                                // halfway between this segment's normal and the next one (Slerp at
                                // 0.5). The offset keeps half the line width, and the next quad
                                // starts from the same two corners.
                                if (i < m_RenderPoints.Count - 2)
                                {
                                    // This is the same point as end, seen as the start of the
                                    // following segment.
                                    Vector3 next = m_RenderPoints[i + 1];
                                    Vector3 next1 = m_RenderPoints[i + 2];

                                    Vector3 nextLineDir = (next - next1).normalized;
                                    nextLineDir = Vector3.Cross(new Vector3(0, 0, 1.0f), nextLineDir);
                                    nextLineDir = Vector3.Slerp(nextLineDir, normal, 0.5f);
                                    Vector3 join = nextLineDir.normalized * (m_LineWidth * 0.5f);

                                    Vector3 p1a = next + join;
                                    Vector3 p3a = next - join;

                                    p1 = p1a;
                                    p3 = p3a;

                                }

                                if (m_TileRate == 1.0f)
                                {
                                    //no tile
                                    m_TmpCoords[0] = p0; //TL
                                    m_TmpCoords[1] = p1; //TR
                                    m_TmpCoords[2] = p2; //BL
                                    m_TmpCoords[3] = p3; //BR

                                    // The full UV rectangle is reset for each segment.
                                    m_TexCoord[0].x = uvs.x;
                                    m_TexCoord[0].y = uvs.y;
                                    m_TexCoord[1].x = uvs.x + uvs.z;
                                    m_TexCoord[1].y = uvs.y + uvs.w;

                                    for (int t = 0; t < 4; t++)
                                    {
                                        // Each corner goes through the world matrix, and then the
                                        // x and y of the matrix's row 3 are added.
                                        m_TmpCoords[t] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[t]);
                                        m_TmpCoords[t].x += worldPos.x;
                                        m_TmpCoords[t].y += worldPos.y;
                                    }
                                    {
                                        //sprite image
                                        SDSSpriteRenderer.Sprite sprite = new SDSSpriteRenderer.Sprite();
                                        // The material and colour are captured when the sprite is
                                        // built, so a later colour change appears only after a
                                        // rebuild.
                                        sprite.SetMaterial(material);
                                        sprite.SetTextureUV(m_TexCoord);
                                        sprite.SetVerts(m_TmpCoords);
                                        sprite.SetTextureUV(m_TexCoord);
                                        sprite.SetColor(GetRenderColour());
                                        m_Sprite.Add(sprite);

                                    }

                                }
                                else
                                {
                                    float endTile = Mathf.Ceil(rot);
                                    float startMax = startRot;
                                    float endMax = rot;
                                    float r = endMax - startMax;


                                    Vector3 start0 = p0;
                                    Vector3 start1 = p2;


                                    float startT = startMax;
                                    float endT = endMax;

                                    if (endT > 1.0f)
                                    {
                                        endT = 1.0f;
                                    }

                                    float nextEndT = endT;
                                    float nextEndMax = 0.0f;

                                    do
                                    {
                                        float t = nextEndT / r;

                                        m_TmpCoords[0] = start0;                            //TL
                                        m_TmpCoords[1] = Vector3.Lerp(p0, p1, t);           //TR
                                        m_TmpCoords[2] = start1;                            //BL
                                        m_TmpCoords[3] = Vector3.Lerp(p2, p3, t);           //BR

                                        start0 = m_TmpCoords[1];
                                        start1 = m_TmpCoords[3];

                                        for (int t2 = 0; t2 < 4; t2++)
                                        {
                                            m_TmpCoords[t2] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[t2]);
                                            m_TmpCoords[t2].x += worldPos.x;
                                            m_TmpCoords[t2].y += worldPos.y;

                                        }



                                        m_TexCoord[0].x = uvs.x + (uvs.z * startT);
                                        m_TexCoord[0].y = uvs.y;
                                        m_TexCoord[1].x = uvs.x + (uvs.z * endT);
                                        m_TexCoord[1].y = uvs.y + uvs.w;



                                        //sprite image

                                        SDSSpriteRenderer.Sprite sprite = new SDSSpriteRenderer.Sprite();
                                        sprite.SetMaterial(material);
                                        sprite.SetTextureUV(m_TexCoord);
                                        sprite.SetVerts(m_TmpCoords);
                                        sprite.SetTextureUV(m_TexCoord);
                                        sprite.SetColor(GetRenderColour());
                                        m_Sprite.Add(sprite);


                                        startT = 0.0f;
                                        nextEndMax = r - nextEndT;

                                        if (nextEndMax > 0.0f)
                                        {
                                            endT = nextEndMax;
                                            if (endT > 1.0f)
                                            {
                                                endT = 1.0f;
                                            }
                                            nextEndT += endT;
                                        }

                                    } while (nextEndMax > 0.0f);

                                    rot = endT;
                                }



                                // With a tile rate of 1, rot is always 1 here and wraps to 0, so
                                // the next segment's span is again 0 to 1.
                                if (rot == 1.0f)
                                {
                                    rot = 0;
                                }

                                startRot = rot;
                                rot = startRot + m_TileRate;
                            }
                        }
                    }

                    // The cached sprites are submitted on every call that passes the alpha and
                    // mapping checks, whether or not a rebuild happened.
                    for (int i = 0; i < m_Sprite.Count; i++)
                    {
                        MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_Sprite[i]);
                    }
                }
            }

        }
        private void TransformCoords(ref Vector4 worldMatRow3, ref Matrix4x4 worldMatrix)
        {
            for (int t = 0; t < 4; t++)
            {
                m_TmpCoords[t] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[t]);
                m_TmpCoords[t].x += worldMatRow3.x;
                m_TmpCoords[t].y += worldMatRow3.y;

            }
        }
    }
}
