// Stand-in for the Unity engine's rendering components and calls: Renderer (MeshRenderer), MeshFilter, Light,
// RenderTexture and Graphics. They keep their state; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        [NonSerialized] bool m_Instanced;   // `material(s)` made this renderer's own copies (a copy of the object makes its own again)

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Instanced = false; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
        }
        // Reading `material` or `materials` first gives the renderer its own copies of the shared materials, as Unity does.
        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = true; }
        }
        public Material material
        {
            get { Instance(); return m_Materials[0]; }
            set { Instance(); m_Materials[0] = value; }
        }
        void Instance()
        {
            if (m_Instanced && m_Materials.Length > 0) return;
            if (m_Materials.Length == 0) m_Materials = new Material[] { new Material("Default-Material") };
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Instanced = true;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] bool m_Instanced;   // `mesh` made this filter's own copy
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }
        // Reading `mesh` first gives the filter its own copy of the shared mesh (a new empty mesh if there is none), as Unity does.
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Mesh = m_Mesh == null ? new Mesh() : (Mesh)Object.Instantiate(m_Mesh);
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; }
        public int antiAliasing { get; set; } = 1;
        public static RenderTexture active { get; set; }
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void Blit(Texture source, Material mat) { }
    }
}
