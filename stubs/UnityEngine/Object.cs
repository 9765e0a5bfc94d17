// Stand-in for the Unity engine's object model base: Object (identity, destroyed-equals-null, Destroy, Instantiate, FindObjectsOfType).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal bool m_Destroyed;
        readonly int m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
        string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value; }
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_InstanceID;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Frame.s_PendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go, true);
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); return; }
                c.Sleep();
                if (c.m_Awoken) Frame.Call(c, Magic.Of(c.GetType()).OnDestroy);
                c.m_Destroyed = true;
                c.m_GameObject?.m_Components.Remove(c);
                Frame.Forget(c);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.m_Destroyed) return;
            if (detach && go.transform.m_Parent != null) { go.transform.m_Parent.m_Children.Remove(go.transform); go.transform.m_Parent = null; }
            foreach (var c in go.m_Components.ToArray()) c.Sleep();
            foreach (var c in go.m_Components.ToArray())
                if (c.m_Awoken && !c.m_Destroyed) Frame.Call(c, Magic.Of(c.GetType()).OnDestroy);
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyGameObject(child.gameObject, false);
            go.transform.m_Children.Clear();
            foreach (var c in go.m_Components) { c.m_Destroyed = true; Frame.Forget(c); }
            go.m_Destroyed = true;
        }

        // ---- lookup ----
        public static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>();
            foreach (var go in Frame.s_Objects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                else foreach (var c in go.m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c);
            }
            // As in Unity, the array is of the type asked for, so it can be cast to that type's array.
            var result = (Object[])Array.CreateInstance(type, list.Count);
            list.CopyTo(result);
            return result;
        }
        public static T[] FindObjectsOfType<T>() where T : Object { var a = FindObjectsOfType(typeof(T)); var r = new T[a.Length]; for (int i = 0; i < a.Length; i++) r[i] = (T)a[i]; return r; }

        // ---- instantiation ----
        public static Object Instantiate(Object original) => Clone(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        // Copy of a non-GameObject asset (Material, ScriptableObject...). Subclasses with mutable containers override.
        internal virtual Object CloneAsset() { var o = (Object)MemberwiseClone(); o.m_Destroyed = false; return o; }

        static Object Clone(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) { var o = original.CloneAsset(); o.name = original.name + "(Clone)"; return o; }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject copy = CopyStructure(src, map, pairs);
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            copy.name = src.name + "(Clone)";
            var t = copy.transform;
            t.m_LocalPosition = src.transform.position; t.m_LocalRotation = src.transform.rotation;
            if (parent != null) t.SetParent(parent, worldStays);
            if (hasPose) { t.position = pos; t.rotation = rot; }
            if (parent == null || !parent.gameObject.m_IsAsset) Frame.AddToScene(copy);
            return original is Component c ? (Object)map[c] : copy;
        }

        static GameObject CopyStructure(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(true, src.name) { m_ActiveSelf = src.m_ActiveSelf, layer = src.layer, tag = src.tag };
            map[src] = g;
            Transform st = src.transform, dt = g.transform;
            map[st] = dt;
            dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var d = g.CreateComponent(c.GetType());
                map[c] = d; pairs.Add((c, d));
            }
            foreach (var child in st.m_Children)
            {
                var cg = CopyStructure(child.gameObject, map, pairs);
                cg.transform.m_Parent = dt; dt.m_Children.Add(cg.transform);
            }
            return g;
        }

        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);

        // Copies what Unity serialises: public or [SerializeField] fields of the game's types (plus the fields a prefab file set),
        // and every field of the stand-in's own engine components but their [NonSerialized] run-time state. References into the copied hierarchy are remapped.
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            dst.m_PrefabFields = src.m_PrefabFields;
            for (var t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == s_EngineAssembly;
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    bool ser = (engine && !f.IsDefined(typeof(NonSerializedAttribute), false)) || IsSerialized(f) || (src.m_PrefabFields != null && src.m_PrefabFields.Contains(f));
                    if (ser && TryCopyValue(f.GetValue(src), f.FieldType, map, 0, engine, out var v)) f.SetValue(dst, v);
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsStatic && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static bool TryCopyValue(object v, Type ft, Dictionary<object, object> map, int depth, bool shallow, out object result)
        {
            result = v;
            if (typeof(Delegate).IsAssignableFrom(ft)) return false;
            // A null string, array, List or [Serializable] class field stays null in the copy
            // here; Unity's serialiser instead gives the copy an empty string, an empty array or
            // list, or a new instance of the class.
            if (v == null) return shallow || typeof(Object).IsAssignableFrom(ft) || ft == typeof(string) || ft.IsArray || IsList(ft) || IsSerializableClass(ft);
            if (v is Object uo) { if (map.TryGetValue(uo, out var m)) result = m; return true; }
            Type vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string || vt.IsValueType) return true;
            if (depth > 10) return false;
            if (v is Array arr)
            {
                var et = vt.GetElementType();
                var copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) { if (!TryCopyValue(arr.GetValue(i), et, map, depth + 1, shallow, out var e)) return false; copy.SetValue(e, i); }
                result = copy; return true;
            }
            if (IsList(vt))
            {
                var et = vt.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(vt);
                foreach (var item in (IList)v) { if (!TryCopyValue(item, et, map, depth + 1, shallow, out var e)) return false; copy.Add(e); }
                result = copy; return true;
            }
            if (shallow && v is IDictionary dict && vt.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(vt);
                foreach (DictionaryEntry e in dict) copy[e.Key] = e.Value is Object eo && map.TryGetValue(eo, out var m) ? m : e.Value;
                result = copy; return true;
            }
            if (!shallow && IsSerializableClass(vt))
            {
                object copy;
                try { copy = Activator.CreateInstance(vt, true); } catch { return false; }
                for (var t = vt; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!f.IsInitOnly && IsSerialized(f) && TryCopyValue(f.GetValue(v), f.FieldType, map, depth + 1, false, out var fv)) f.SetValue(copy, fv);
                result = copy; return true;
            }
            return shallow;
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsSerializableClass(Type t) => t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract;
    }

    // Magic methods found by name at any access level (walking the base types), cached per type, as Unity does.
    internal sealed class Magic
    {
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
        public bool PerFrame => Start != null || Update != null || LateUpdate != null || OnGUI != null;
        static readonly Dictionary<Type, Magic> s_Cache = new Dictionary<Type, Magic>();
        public static Magic Of(Type t)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(t, out var m)) return m;
                m = new Magic();
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    m.Awake = Find(t, "Awake"); m.OnEnable = Find(t, "OnEnable"); m.Start = Find(t, "Start"); m.Update = Find(t, "Update");
                    m.LateUpdate = Find(t, "LateUpdate"); m.OnGUI = Find(t, "OnGUI"); m.OnDisable = Find(t, "OnDisable"); m.OnDestroy = Find(t, "OnDestroy");
                }
                return s_Cache[t] = m;
            }
        }
        internal static MethodInfo Find(Type t, string name)
        {
            for (var k = t; k != null && k != typeof(Component) && k != typeof(Behaviour) && k != typeof(MonoBehaviour) && k != typeof(ScriptableObject) && k != typeof(Object); k = k.BaseType)
            {
                var mi = k.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (mi != null) return mi;
            }
            return null;
        }
    }
}
