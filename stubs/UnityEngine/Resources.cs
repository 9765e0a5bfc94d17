// Stand-in for the Unity engine's Resources: loads Resources/<path>.<ext> from the program's folder (text, plain JSON prefabs, placeholders for art).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction { }

    public static class Resources
    {
        static readonly string[] s_TextExt = { ".txt", ".csv", ".json", ".xml", ".svg", ".uit", ".bytes", ".aeb", ".html", ".htm", ".fnt" };
        static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };
        static readonly string[] s_AudioExt = { ".wav", ".ogg", ".mp3" };
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        /// <summary>Folder the assets are read from: Resources/ beside the program (stand-in only: settable for tests).</summary>
        public static string RootFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type want = systemTypeInstance ?? typeof(Object);
            path = path.Replace('\\', '/').Trim().Trim('/');
            if (typeof(Component).IsAssignableFrom(want))
                return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(want);
            string file = FindFile(path, want);
            string kind = KindOf(want, file, path);
            if (kind == null) return null;
            string key = path.ToLowerInvariant() + "|" + kind;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out var cached) && cached) return cached;
                var obj = Create(kind, path, file);
                if (obj != null) s_Cache[key] = obj;
                return obj;
            }
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            lock (s_Cache) foreach (var k in s_Cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToList()) s_Cache.Remove(k);
        }
        /// <summary>
        /// Returns an operation that is already finished and frees nothing; Unity's call unloads
        /// the assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        internal static void ClearCache() { lock (s_Cache) s_Cache.Clear(); }

        // ---- files ----
        static string FindDir(string relDir)
        {
            string dir = RootFolder;
            if (!Directory.Exists(dir)) return null;
            foreach (var part in relDir.Split('/'))
            {
                if (part.Length == 0) continue;
                string exact = Path.Combine(dir, part);
                if (Directory.Exists(exact)) { dir = exact; continue; }
                dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }
        static string FindFile(string path, Type want)
        {
            int slash = path.LastIndexOf('/');
            string dir = FindDir(slash < 0 ? "" : path.Substring(0, slash)), name = path.Substring(slash + 1);
            if (dir == null) return null;
            var candidates = Directory.GetFiles(dir).Where(f => KindOfFile(f) != null && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileNameWithoutExtension(f) == name ? 0 : 1).ThenBy(f => f, StringComparer.Ordinal).ToList();
            string wanted = WantedKind(want);
            return candidates.FirstOrDefault(f => KindOfFile(f) == wanted) ?? candidates.FirstOrDefault();
        }
        static string KindOfFile(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (s_TextExt.Contains(ext)) return "TextAsset";
            if (ext == ".prefab") return "GameObject";
            if (s_ImageExt.Contains(ext)) return "Texture2D";
            if (s_AudioExt.Contains(ext)) return "AudioClip";
            if (ext == ".mat") return "Material";
            if (ext == ".shader") return "Shader";
            if (ext == ".fbx" || ext == ".obj" || ext == ".mesh") return "Mesh";
            return null;
        }
        static string WantedKind(Type want) => want == typeof(Object) ? null : want == typeof(Texture) ? "Texture2D" : want.Name;
        // Which asset class to produce: the file's kind if it fits the asked type, else a placeholder for art, else none.
        static string KindOf(Type want, string file, string path)
        {
            string fileKind = file == null ? null : KindOfFile(file), wanted = WantedKind(want);
            // An untyped Load of a missing file can still give a placeholder here when GuessKind
            // matches the path, where Unity returns null for an asset it cannot find.
            if (wanted == null) return fileKind ?? GuessKind(path);
            if (fileKind == wanted) return wanted;
            // A typed request for one of these kinds gets an empty placeholder even when no
            // matching file exists, where Unity returns null; other types, such as TextAsset,
            // still give null.
            switch (wanted) { case "GameObject": case "Texture2D": case "Material": case "AudioClip": case "Mesh": case "Shader": case "AnimationClip": return wanted; }
            return null;
        }
        // For an untyped Load of a missing file: a placeholder whose kind the path suggests, or null.
        static string GuessKind(string path)
        {
            string p = path.ToLowerInvariant(), n = p.Substring(p.LastIndexOf('/') + 1);
            if (n.StartsWith("mat_") || p.Contains("material")) return "Material";
            if (p.Contains("prefab") || n.StartsWith("fx_") || n.StartsWith("vfx")) return "GameObject";
            if (p.Contains("texture") || p.Contains("worldeffects") || n.StartsWith("tex_") || n.StartsWith("t_")) return "Texture2D";
            if (p.Contains("sound") || p.Contains("audio") || p.Contains("music") || n.StartsWith("sfx")) return "AudioClip";
            return null;
        }

        static Object Create(string kind, string path, string file)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            switch (kind)
            {
                case "TextAsset": return file == null ? null : new TextAsset(name, File.ReadAllBytes(file));
                case "GameObject":
                    if (file == null) return new GameObject(true, name);
                    // Prefabs are read in this stub's JSON format, described above PrefabLoader,
                    // not as Unity's serialized prefab files; a file that fails to parse logs an
                    // error and gives null.
                    try { return PrefabLoader.Build(JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }).RootElement, name); }
                    catch (Exception e) { Debug.LogError("Prefab " + path + " could not be read: " + e.Message); return null; }
                case "Texture2D":
                    var t = new Texture2D(256, 256) { name = name };
                    if (file != null) t.LoadImage(File.ReadAllBytes(file));
                    return t;
                // Material, audio, mesh and animation files are never read: the object takes only
                // its name from the path, and clips get a fixed one-second length, whereas Unity
                // loads the asset's content.
                case "Material": return new Material(name);
                case "AudioClip": return new AudioClip(name, 1f);
                case "Mesh": return new Mesh { name = name };
                case "Shader": return Shader.Find(name);
                case "AnimationClip": return new AnimationClip(name, 1f);
            }
            return null;
        }

        // A type by full or short name across the loaded assemblies (the game's types first).
        internal static Type FindType(string name)
        {
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out var t)) return t;
                var asms = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == typeof(Object).Assembly ? 1 : 0).ToList();
                t = asms.Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);
                if (t == null)
                    foreach (var a in asms)
                    {
                        Type[] types;
                        try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                        t = types.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x)) ?? types.FirstOrDefault(x => x.Name == name);
                        if (t != null) break;
                    }
                if (t != null) s_Types[name] = t;
                return t;
            }
        }
    }

    // The stand-in's plain prefab format (JSON):
    // {"name":"X", "active":true, "layer":0, "tag":"Untagged", "position":[x,y,z], "rotation":[ex,ey,ez], "scale":[x,y,z],
    //  "components":[{"type":"TypeName", "enabled":true, "fields":{"m_X":value, ...}}], "children":[ ...same shape... ]}
    // position/rotation(Euler degrees)/scale are local. Field values: numbers, bools, strings, enums by name, [x,y(,z(,w))] for vectors,
    // [r,g,b(,a)] or "#RRGGBB(AA)" for Color, arrays/lists, nested objects for [Serializable] classes; for a UnityEngine.Object field
    // a string is a Resources path, or "./Child/Path" for an object inside this prefab (a component field gets that object's component).
    internal static class PrefabLoader
    {
        internal static GameObject Build(JsonElement root, string fallbackName)
        {
            var deferred = new List<Action<GameObject>>();
            var go = BuildNode(root, fallbackName, null, deferred);
            foreach (var d in deferred) d(go);
            return go;
        }

        static GameObject BuildNode(JsonElement e, string fallbackName, Transform parent, List<Action<GameObject>> deferred)
        {
            var go = new GameObject(true, e.TryGetProperty("name", out var n) ? n.GetString() : fallbackName);
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.TryGetProperty("active", out var a)) go.m_ActiveSelf = a.GetBoolean();
            if (e.TryGetProperty("layer", out var l)) go.layer = l.GetInt32();
            if (e.TryGetProperty("tag", out var tg)) go.tag = tg.GetString();
            if (e.TryGetProperty("position", out var p)) go.transform.m_LocalPosition = (Vector3)Convert(p, typeof(Vector3), null, deferred);
            if (e.TryGetProperty("rotation", out var r)) go.transform.m_LocalRotation = (Quaternion)Convert(r, typeof(Quaternion), null, deferred);
            if (e.TryGetProperty("scale", out var s)) go.transform.m_LocalScale = (Vector3)Convert(s, typeof(Vector3), null, deferred);
            var listed = new HashSet<Component>();
            if (e.TryGetProperty("components", out var comps))
                foreach (var ce in comps.EnumerateArray())
                {
                    string typeName = ce.GetProperty("type").GetString();
                    var type = Resources.FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("Prefab " + go.name + ": unknown component type " + typeName); continue; }
                    // a component that RequireComponent already added is reused rather than doubled
                    var existing = go.m_Components.FirstOrDefault(x => x.GetType() == type && !listed.Contains(x));
                    var c = type == typeof(Transform) ? go.transform : existing ?? go.AddComponent(type);
                    if (c == null) continue;
                    listed.Add(c);
                    if (ce.TryGetProperty("enabled", out var en) && c is Behaviour b) b.m_Enabled = en.GetBoolean();
                    if (ce.TryGetProperty("fields", out var fields))
                        foreach (var f in fields.EnumerateObject()) SetMember(c, f.Name, f.Value, deferred);
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray()) BuildNode(ch, "GameObject", go.transform, deferred);
            return go;
        }

        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static void SetMember(object target, string name, JsonElement value, List<Action<GameObject>> deferred)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    SetLater(value, f.FieldType, deferred, v => f.SetValue(target, v));
                    if (target is Component c && !Object.IsSerialized(f)) (c.m_PrefabFields ??= new List<FieldInfo>()).Add(f);
                    return;
                }
                var p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { SetLater(value, p.PropertyType, deferred, v => p.SetValue(target, v)); return; }
            }
            Debug.LogWarning("Prefab: " + target.GetType().Name + " has no field or property " + name);
        }

        // Object references inside the prefab ("./path") are set once the whole prefab exists.
        static void SetLater(JsonElement value, Type type, List<Action<GameObject>> deferred, Action<object> set)
        {
            if (typeof(Object).IsAssignableFrom(type) && value.ValueKind == JsonValueKind.String && value.GetString().StartsWith("./"))
                deferred.Add(root => set(Local(root, value.GetString(), type)));
            else set(Convert(value, type, null, deferred));
        }
        static Object Local(GameObject root, string path, Type type)
        {
            var t = path == "./" || path == "." ? root.transform : root.transform.Find(path.Substring(2));
            if (t == null) { Debug.LogWarning("Prefab " + root.name + ": no object at " + path); return null; }
            if (type.IsAssignableFrom(typeof(GameObject))) return t.gameObject;
            return t.gameObject.GetComponent(type);
        }

        static float F(JsonElement e, int i) => e.GetArrayLength() > i ? e[i].GetSingle() : 0f;
        internal static object Convert(JsonElement e, Type type, object unused, List<Action<GameObject>> deferred)
        {
            if (e.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            var u = Nullable.GetUnderlyingType(type);
            if (u != null) return Convert(e, u, null, deferred);
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(object)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Number ? (object)e.GetDouble() : e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False ? (object)e.GetBoolean() : e.GetRawText();
            if (type.IsEnum)
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString().Replace('|', ','), true) : Enum.ToObject(type, e.GetInt64());
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean();
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText(), type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2)) return new Vector2(F(e, 0), F(e, 1));
            if (type == typeof(Vector3)) return new Vector3(F(e, 0), F(e, 1), F(e, 2));
            if (type == typeof(Vector4)) return new Vector4(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
            if (type == typeof(Rect)) return new Rect(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
            if (type == typeof(Quaternion)) return e.GetArrayLength() == 4 ? new Quaternion(F(e, 0), F(e, 1), F(e, 2), F(e, 3)) : Quaternion.Euler(F(e, 0), F(e, 1), F(e, 2));
            if (type == typeof(Color))
            {
                if (e.ValueKind == JsonValueKind.String)
                {
                    string h = e.GetString().TrimStart('#');
                    float Hx(int i) => i + 2 <= h.Length ? int.Parse(h.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
                    return new Color(Hx(0), Hx(2), Hx(4), Hx(6));
                }
                return new Color(F(e, 0), F(e, 1), F(e, 2), e.GetArrayLength() > 3 ? F(e, 3) : 1f);
            }
            if (type == typeof(Bounds)) return new Bounds((Vector3)Convert(e.GetProperty("center"), typeof(Vector3), null, deferred), (Vector3)Convert(e.GetProperty("size"), typeof(Vector3), null, deferred));
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (e.ValueKind != JsonValueKind.String) return null;
                return Resources.Load(e.GetString(), type);
            }
            if (type.IsArray)
            {
                var et = type.GetElementType();
                var arr = Array.CreateInstance(et, e.GetArrayLength());
                int i = 0;
                foreach (var x in e.EnumerateArray()) arr.SetValue(Convert(x, et, null, deferred), i++);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in e.EnumerateArray()) list.Add(Convert(x, et, null, deferred));
                return list;
            }
            if (e.ValueKind == JsonValueKind.Object)
            {
                object o = Activator.CreateInstance(type, true);
                foreach (var f in e.EnumerateObject())
                {
                    var fi = type.GetField(f.Name, All);
                    if (fi != null) fi.SetValue(o, Convert(f.Value, fi.FieldType, null, deferred));
                    else { var pi = type.GetProperty(f.Name, All); if (pi != null && pi.CanWrite) pi.SetValue(o, Convert(f.Value, pi.PropertyType, null, deferred)); }
                }
                return o;
            }
            throw new FormatException("cannot convert " + e.GetRawText() + " to " + type.Name);
        }
    }
}
