// Stand-in for the Unity engine's GameObject: components, activation, lookup by name and tag, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;      // a template (prefab or placeholder) kept out of the live scene: no callbacks, not found by Find
        readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }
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
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }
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
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            { Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because it doesn't allow multiple instances"); return null; }
            var c = CreateComponent(type);
            if (InScene) { Frame.Register(c); if (activeInHierarchy) c.Wake(); }
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) { foreach (var c in m_Components) if (c.GetType().Name == type || c.GetType().FullName == type) return c; return null; }
        public Component[] GetComponents(Type type) => m_Components.FindAll(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => ConvertAll<T>(GetComponents(typeof(T)));
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var child in m_Transform.m_Children) { c = child.gameObject.GetComponentInChildren(type, includeInactive); if (c != null) return c; }
            return null;
        }
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { var l = new List<Component>(); Collect(type, includeInactive, l); return l.ToArray(); }
        void Collect(Type type, bool includeInactive, List<Component> l)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) l.Add(c);
            foreach (var child in m_Transform.m_Children) child.gameObject.Collect(type, includeInactive, l);
        }
        public T[] GetComponentsInChildren<T>() => ConvertAll<T>(GetComponentsInChildren(typeof(T), false));
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ConvertAll<T>(GetComponentsInChildren(typeof(T), includeInactive));
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public Component GetComponentInParent(Type type)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent) { if (!t.gameObject.activeInHierarchy) continue; var c = t.gameObject.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            for (var t = m_Transform; t != null; t = t.m_Parent) if (includeInactive || t.gameObject.activeInHierarchy) l.AddRange(t.gameObject.GetComponents(type));
            return l.ToArray();
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => ConvertAll<T>(GetComponentsInParent(typeof(T), includeInactive));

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
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) { foreach (var go in Frame.s_Objects) if (!go.m_Destroyed && go.activeInHierarchy && go.tag == tag) return go; return null; }
        public static GameObject[] FindGameObjectsWithTag(string tag) => Frame.s_Objects.FindAll(go => !go.m_Destroyed && go.activeInHierarchy && go.tag == tag).ToArray();

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                var mi = Magic.Find(c.GetType(), methodName, new[] { value?.GetType() ?? typeof(object) }) ?? Magic.Find(c.GetType(), methodName);
                if (mi == null) continue;
                any = true;
                Frame.Call(c, mi, mi.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            foreach (var child in m_Transform.m_Children.ToArray()) child.gameObject.BroadcastMessage(methodName, value, options);
        }
    }
}
