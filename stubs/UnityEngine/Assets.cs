// Stand-in for the Unity engine's asset classes: TextAsset, Texture, Texture2D, Material, Shader, AudioClip, Mesh (state holders; nothing is drawn or played).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public TextureWrapMode wrapMode { get; set; }
        public Vector2 texelSize => new Vector2(m_Width == 0 ? 0 : 1f / m_Width, m_Height == 0 ? 0 : 1f / m_Height);
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;   // allocated on first use; a fresh texture is clear
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = Math.Max(1, width); m_Height = Math.Max(1, height); }
        Color[] Pixels => m_Pixels ??= new Color[m_Width * m_Height];
        internal override Object CloneAsset() { var t = (Texture2D)base.CloneAsset(); t.m_Pixels = (Color[])m_Pixels?.Clone(); return t; }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % m_Width) + m_Width) % m_Width; y = ((y % m_Height) + m_Height) % m_Height; }
            else { x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1); }
            return y * m_Width + x;
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) Pixels[y * m_Width + x] = c; }
        public Color GetPixel(int x, int y) => Pixels[Index(x, y)];
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            return Color.LerpUnclamped(Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx), ty);
        }
        public void Apply() { }
        // Nothing is ever drawn, so the screen read back is black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++) for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }

        // A real PNG (RGBA, 8 bits per channel).
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)   // PNG rows go top-down, Unity's y goes up
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++)
                {
                    var c = GetPixel(x, y);
                    raw.WriteByte(B(c.r)); raw.WriteByte(B(c.g)); raw.WriteByte(B(c.b)); raw.WriteByte(B(c.a));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BE(ihdr, 0, m_Width); BE(ihdr, 4, m_Height); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static byte B(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
        static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; BE(len, 0, data.Length); s.Write(len);
            var td = new byte[4 + data.Length]; Encoding.ASCII.GetBytes(type, 0, 4, td, 0); data.CopyTo(td, 4);
            s.Write(td);
            uint crc = 0xFFFFFFFF;
            foreach (var b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            var c = new byte[4]; BE(c, 0, (int)~crc); s.Write(c);
        }
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 137 || data[1] != 80) return false;
            m_Width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            m_Height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            m_Pixels = null;
            return true;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        Shader(string name) { this.name = name; }
        public int renderQueue { get; set; } = 2000;
        public static Shader Find(string name) { if (name == null) return null; lock (s_Shaders) { if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader(name); return s; } }
        public static void SetGlobalFloat(string name, float value) { }   // nothing is drawn
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Props = new Dictionary<string, object>();
        int m_RenderQueue = -1;
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; m_RenderQueue = source.m_RenderQueue; name = source.name; }
        internal Material(string name) { this.name = name; shader = Shader.Find("Standard"); }
        internal override Object CloneAsset() { var m = (Material)base.CloneAsset(); m.m_Props = new Dictionary<string, object>(m_Props); return m; }

        public Shader shader { get; set; }
        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : shader != null ? shader.renderQueue : 2000; set => m_RenderQueue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        T Get<T>(string key, T def) => m_Props.TryGetValue(key, out var v) && v is T t ? t : def;
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST_Offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_Offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST_Scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_Scale", Vector2.one);
        public void CopyPropertiesFromMaterial(Material m) => m_Props = new Dictionary<string, object>(m.m_Props);
    }

    public class AudioClip : Object
    {
        internal AudioClip(string name, float length) { this.name = name; this.length = length; }
        public float length { get; }
    }

    public class Mesh : Object
    {
        // Arrays are copied in and out, as Unity's are.
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];
        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        public Mesh() { name = ""; }
        public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
        public Vector2[] uv { get => Copy(m_Uv); set => m_Uv = Copy(value); }
        public Color[] colors { get => Copy(m_Colors); set => m_Colors = Copy(value); }
        public int[] triangles { get => Copy(m_Triangles); set => m_Triangles = Copy(value); }
        public Bounds bounds { get; set; }
        internal override Object CloneAsset()
        {
            var m = (Mesh)base.CloneAsset();
            m.m_Vertices = Copy(m_Vertices); m.m_Normals = Copy(m_Normals);
            m.m_Uv = Copy(m_Uv); m.m_Colors = Copy(m_Colors); m.m_Triangles = Copy(m_Triangles);
            return m;
        }
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Uv = new Vector2[0];
            m_Colors = new Color[0]; m_Triangles = new int[0]; bounds = default;
        }
    }
}
