// Stand-in for the Unity engine's physics queries and colliders: a ray is tested against the world bounds
// (axis-aligned box) of every enabled collider on an active object; there is no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Physics.WorldBounds(transform.localToWorldMatrix, new Bounds(center, size));
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        // Every hit along the ray within maxDistance on the layers of the mask, nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var go in Frame.s_Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
                foreach (var c in go.m_Components)
                    if (c is Collider col && !col.m_Destroyed && col.enabled && col.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        // The world axis-aligned box around a local box seen through a matrix.
        internal static Bounds WorldBounds(Matrix4x4 localToWorld, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            var b = new Bounds(localToWorld.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(localToWorld.MultiplyPoint3x4(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }
}
