// Stand-in for the Unity engine's navigation (pre-5.5 location, UnityEngine.*): there is no baked mesh; an agent
// moves in a straight line toward its destination at its speed each frame, and SamplePosition gives the point back.
using System;

namespace UnityEngine
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        // Everywhere is on the mesh: the nearest point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;

        [NonSerialized] Vector3 m_Destination;
        [NonSerialized] bool m_HasPath;

        public bool pathPending => false;   // paths are straight lines, ready at once

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            m_Destination = target;
            m_HasPath = true;
            return true;
        }
        public void ResetPath() { m_HasPath = false; }

        void OnDisable() { m_HasPath = false; }

        void Update()
        {
            if (!m_HasPath) return;
            float dt = Time.deltaTime;
            Vector3 pos = transform.position, to = m_Destination - pos;
            float dist = to.magnitude;
            if (dist <= Mathf.Max(stoppingDistance, 1e-4f)) { m_HasPath = false; return; }
            float step = Mathf.Min(speed * dt, dist - stoppingDistance);
            Vector3 dir = to / dist;
            if (updatePosition) transform.position = pos + dir * step;
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            if (dist - step <= Mathf.Max(stoppingDistance, 1e-4f)) m_HasPath = false;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
    }
}
