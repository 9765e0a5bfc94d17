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
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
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
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public Vector2 texelSize => new Vector2(m_Width == 0 ? 0 : 1f / m_Width, m_Height == 0 ? 0 : 1f / m_Height);
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;   // allocated on first use; a fresh texture is clear
        public TextureFormat format { get; }
        public int mipmapCount => 1;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = Math.Max(1, width); m_Height = Math.Max(1, height); this.format = format; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }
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
        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public void SetPixels(Color[] colors) { if (colors != null && colors.Length == m_Width * m_Height) m_Pixels = (Color[])colors.Clone(); }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = null; return true; }
        // Nothing is ever drawn, so the screen read back is black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++) for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) => ReadPixels(source, destX, destY);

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
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); for (int i = 0; i < 16; i++) t.SetPixel(i % 4, i / 4, Color.white); return t; } }
        public static Texture2D blackTexture { get { var t = new Texture2D(4, 4); for (int i = 0; i < 16; i++) t.SetPixel(i % 4, i / 4, Color.black); return t; } }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        Shader(string name) { this.name = name; }
        public int renderQueue { get; set; } = 2000;
        public bool isSupported => true;
        public static Shader Find(string name) { if (name == null) return null; lock (s_Shaders) { if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader(name); return s; } }
        public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
        public static float GetGlobalFloat(string name) => s_Globals.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public static void SetGlobalInt(string name, int value) => s_Globals[name] = (float)value;
        public static void SetGlobalColor(string name, Color value) => s_Globals[name] = value;
        public static Color GetGlobalColor(string name) => s_Globals.TryGetValue(name, out var v) && v is Color c ? c : default;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[name] = value;
        public static Vector4 GetGlobalVector(string name) => s_Globals.TryGetValue(name, out var v) && v is Vector4 c ? c : default;
        public static void SetGlobalTexture(string name, Texture value) => s_Globals[name] = value;
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Props = new Dictionary<string, object>();
        HashSet<string> m_Keywords = new HashSet<string>();
        int m_RenderQueue = -1;
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; m_RenderQueue = source.m_RenderQueue; name = source.name; }
        internal Material(string name) { this.name = name; shader = Shader.Find("Standard"); }
        internal override Object CloneAsset() { var m = (Material)base.CloneAsset(); m.m_Props = new Dictionary<string, object>(m_Props); m.m_Keywords = new HashSet<string>(m_Keywords); return m; }

        public Shader shader { get; set; }
        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : shader != null ? shader.renderQueue : 2000; set => m_RenderQueue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public string[] shaderKeywords { get { var a = new string[m_Keywords.Count]; m_Keywords.CopyTo(a); return a; } set { m_Keywords = new HashSet<string>(value ?? new string[0]); } }

        T Get<T>(string key, T def) => m_Props.TryGetValue(key, out var v) && v is T t ? t : def;
        public bool HasProperty(string name) => m_Props.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => m_Props[name] = (float)value;
        public int GetInt(string name) => (int)Get(name, 0f);
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public void SetMatrix(string name, Matrix4x4 value) => m_Props[name] = value;
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);
        public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST_Offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_Offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST_Scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_Scale", Vector2.one);
        public void EnableKeyword(string k) => m_Keywords.Add(k);
        public void DisableKeyword(string k) => m_Keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => m_Keywords.Contains(k);
        public void CopyPropertiesFromMaterial(Material m) { m_Props = new Dictionary<string, object>(m.m_Props); m_Keywords = new HashSet<string>(m.m_Keywords); }
        public void SetPass(int pass) { }
    }

    public class AudioClip : Object
    {
        internal AudioClip(string name, float length) { this.name = name; this.length = length; }
        public float length { get; }
        public int frequency => 44100;
        public int channels => 1;
        public int samples => (int)(length * frequency);
        public bool LoadAudioData() => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip(name, (float)lengthSamples / Math.Max(1, frequency));
    }

    public class Mesh : Object
    {
        // Arrays are copied in and out, as Unity's are.
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_Uv = new Vector2[0], m_Uv2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];
        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        public Mesh() { name = ""; }
        public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => Copy(m_Tangents); set => m_Tangents = Copy(value); }
        public Vector2[] uv { get => Copy(m_Uv); set => m_Uv = Copy(value); }
        public Vector2[] uv2 { get => Copy(m_Uv2); set => m_Uv2 = Copy(value); }
        public Color[] colors { get => Copy(m_Colors); set => m_Colors = Copy(value); }
        public int[] triangles { get => Copy(m_Triangles); set => m_Triangles = Copy(value); }
        public Bounds bounds { get; set; }
        public int vertexCount => m_Vertices.Length;
        public int subMeshCount { get; set; } = 1;
        internal override Object CloneAsset()
        {
            var m = (Mesh)base.CloneAsset();
            m.m_Vertices = Copy(m_Vertices); m.m_Normals = Copy(m_Normals); m.m_Tangents = Copy(m_Tangents);
            m.m_Uv = Copy(m_Uv); m.m_Uv2 = Copy(m_Uv2); m.m_Colors = Copy(m_Colors); m.m_Triangles = Copy(m_Triangles);
            return m;
        }
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0];
            m_Colors = new Color[0]; m_Triangles = new int[0]; bounds = default;
        }
        public void MarkDynamic() { }
        public void SetTriangles(int[] tris, int submesh) => triangles = tris;
        public void SetVertices(List<Vector3> v) => m_Vertices = v.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) m_Uv = uvs.ToArray(); else m_Uv2 = uvs.ToArray(); }
        public void SetColors(List<Color> c) => m_Colors = c.ToArray();
        public int[] GetTriangles(int submesh) => triangles;
        public void RecalculateBounds()
        {
            var v = m_Vertices;
            if (v.Length == 0) { bounds = default; return; }
            Vector3 lo = v[0], hi = v[0];
            foreach (var p in v) { lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p); }
            var b = new Bounds(); b.SetMinMax(lo, hi); bounds = b;
        }
        public void RecalculateNormals()
        {
            var v = m_Vertices; var t = m_Triangles;
            var n = new Vector3[v.Length];
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                int a = t[i], b = t[i + 1], c = t[i + 2];
                if (a >= v.Length || b >= v.Length || c >= v.Length) continue;
                var f = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
        public void RecalculateTangents() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }
}
