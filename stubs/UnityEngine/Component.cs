// Stand-in for the Unity engine's Component, Behaviour and Collider (lifecycle state shared by every component).
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_Started, m_On;  // Awake ran; Start ran; OnEnable ran without a matching OnDisable
        internal List<FieldInfo> m_PrefabFields;  // fields a prefab file set (serialised data, copied by Instantiate)

        public Component() { m_GameObject = GameObject.s_Constructing; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }

        internal virtual bool CallbacksEnabled => true;

        // The object became (or is) active in the scene: Awake once, then OnEnable if enabled.
        internal void Wake()
        {
            if (m_Destroyed || m_GameObject == null || !m_GameObject.InScene) return;
            var mg = Magic.Of(GetType());
            if (!m_Awoken)
            {
                m_Awoken = true;
                Frame.Call(this, mg.Awake);
                if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
            }
            if (CallbacksEnabled && !m_On) { m_On = true; Frame.Call(this, mg.OnEnable); }
        }
        internal void Sleep()
        {
            if (!m_On) return;
            m_On = false;
            Frame.Call(this, Magic.Of(GetType()).OnDisable);
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal override bool CallbacksEnabled => m_Enabled;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject == null || !m_GameObject.InScene || !m_GameObject.activeInHierarchy) return;
                if (value) Wake(); else Sleep();
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    // Base of the colliders. Physics tests a ray against `bounds` (world space); subclasses give their shape.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!bounds.IntersectRay(ray, out float d) || d < 0 || d > maxDistance) return false;
            hitInfo = new RaycastHit { collider = this, distance = d, point = ray.GetPoint(d) };
            return true;
        }
    }
}
