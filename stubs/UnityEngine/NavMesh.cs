// Stand-in for the Unity engine's navigation (pre-5.5 location, UnityEngine.*): there is no baked mesh; an agent
// moves in a straight line toward its destination at its speed each frame, and SamplePosition gives the point back.
using System;

namespace UnityEngine
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        // Everywhere is on the mesh: the nearest point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = areaMask, hit = true };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public bool autoBraking { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public int areaMask { get; set; } = NavMesh.AllAreas;

        [NonSerialized] Vector3 m_Destination;
        [NonSerialized] bool m_HasPath, m_Stopped, m_HasDestination;
        [NonSerialized] Vector3 m_Velocity;

        public bool isOnNavMesh => isActiveAndEnabled;
        public bool pathPending => false;   // paths are straight lines, ready at once
        public bool hasPath => m_HasPath;
        public bool isStopped { get => m_Stopped; set => m_Stopped = value; }
        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public Vector3 desiredVelocity => m_HasPath && !m_Stopped ? (m_Destination - transform.position).normalized * speed : Vector3.zero;
        public Vector3 nextPosition { get => transform.position; set { if (updatePosition) transform.position = value; } }
        public Vector3 steeringTarget => m_HasPath ? m_Destination : transform.position;
        public Vector3 destination { get => m_HasDestination ? m_Destination : transform.position; set => SetDestination(value); }
        // Straight-line distance to the destination (0 when none was set).
        public float remainingDistance => m_HasDestination ? Vector3.Distance(transform.position, m_Destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            m_Destination = target;
            m_HasDestination = true;
            m_HasPath = true;
            return true;
        }
        public void ResetPath() { m_HasPath = false; m_HasDestination = false; m_Velocity = Vector3.zero; }
        public void Stop() { m_Stopped = true; m_Velocity = Vector3.zero; }
        public void Resume() { m_Stopped = false; }
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_HasPath = false; m_HasDestination = false; m_Velocity = Vector3.zero;
            return true;
        }
        public void Move(Vector3 offset) { transform.position += offset; }

        void OnDisable() { m_HasPath = false; m_Velocity = Vector3.zero; }

        void Update()
        {
            if (!m_HasPath || m_Stopped) { m_Velocity = Vector3.zero; return; }
            float dt = Time.deltaTime;
            Vector3 pos = transform.position, to = m_Destination - pos;
            float dist = to.magnitude;
            if (dist <= Mathf.Max(stoppingDistance, 1e-4f)) { m_HasPath = false; m_Velocity = Vector3.zero; return; }
            float step = Mathf.Min(speed * dt, dist - stoppingDistance);
            Vector3 dir = to / dist;
            m_Velocity = dt > 0 ? dir * (step / dt) : Vector3.zero;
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
        public bool carveOnlyStationary { get; set; } = true;
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 1f;
    }
}
