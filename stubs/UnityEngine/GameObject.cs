// Stand-in for the Unity engine's GameObject: components, activation, lookup by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;      // a template (prefab or placeholder) kept out of the live scene: no callbacks, not found by Find
        readonly Transform m_Transform;

        public GameObject(string name) : this(false, name) { }
        public GameObject(string name, params Type[] components) : this(false, name) { foreach (var t in components) AddComponent(t); }
        internal GameObject(bool asset, string name)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = (Transform)CreateComponent(typeof(Transform));
            if (!asset) Frame.s_Objects.Add(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept here; Unity rejects layers outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept here; Unity raises an error for a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
        internal bool InScene => !m_IsAsset && !m_Destroyed;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (InScene && was != now) Propagate(this, now, true);
        }

        // Wakes or puts to sleep every component of the subtree whose activity changed.
        internal static void Propagate(GameObject g, bool on, bool root)
        {
            if (!root && !g.m_ActiveSelf) return;
            foreach (var c in g.m_Components.ToArray())
            {
                if (on) { if (!g.activeInHierarchy) return; c.Wake(); }
                else { c.Sleep(); (c as MonoBehaviour)?.StopAllCoroutines(); }
            }
            foreach (var child in g.m_Transform.m_Children.ToArray()) Propagate(child.gameObject, on, false);
        }

        // A component instance created without any callback.
        internal Component CreateComponent(Type type)
        {
            var prev = s_Constructing;
            s_Constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { s_Constructing = prev; }
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("AddComponent asking for invalid type " + type); return null; }
            // Only the first type of each RequireComponent is honoured here; Unity also adds its
            // second and third types.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            { Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because it doesn't allow multiple instances"); return null; }
            var c = CreateComponent(type);
            if (InScene) { Frame.Register(c); if (activeInHierarchy) c.Wake(); }
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var child in m_Transform.m_Children) { c = child.gameObject.GetComponentInChildren(type, includeInactive); if (c != null) return c; }
            return null;
        }
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { var l = new List<Component>(); Collect(type, includeInactive, l); return l.ToArray(); }
        void Collect(Type type, bool includeInactive, List<Component> l)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) l.Add(c);
            foreach (var child in m_Transform.m_Children) child.gameObject.Collect(type, includeInactive, l);
        }
        public T[] GetComponentsInChildren<T>() => ConvertAll<T>(GetComponentsInChildren(typeof(T), false));
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ConvertAll<T>(GetComponentsInChildren(typeof(T), includeInactive));

        internal static T[] ConvertAll<T>(Component[] a) { var r = new T[a.Length]; for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i]; return r; }

        // ---- lookup in the live scene ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in Frame.s_Objects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (slash < 0) { if (go.name == first && (!name.StartsWith("/") || go.transform.m_Parent == null)) return go; }
                else if (go.transform.m_Parent == null && go.name == first)
                {
                    var t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            return null;
        }
    }
}
