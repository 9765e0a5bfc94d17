// Stand-in for the Unity engine's ParticleSystem (pre-5.5 properties plus the emission module): a system plays
// for its duration (or loops), and is alive while it plays and for its particles' lifetime after; nothing is drawn.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float startLifetime { get; set; } = 5f;
        public float playbackSpeed { get; set; } = 1f;
        bool m_EmissionEnabled = true;

        [NonSerialized] bool m_Playing, m_Emitted;
        [NonSerialized] float m_Time, m_StoppedAt;

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
        }
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => m_Playing;

        // ---- control (withChildren also acts on the systems below this one) ----
        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, p => { if (!p.m_Playing) p.m_Time = 0f; p.m_Playing = true; p.m_Emitted = true; });
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Each(withChildren, p => { if (p.m_Playing) p.m_StoppedAt = Time.time; p.m_Playing = false; });

        public bool IsAlive(bool withChildren)
        {
            if (m_Playing || (m_Emitted && Time.time < m_StoppedAt + startLifetime)) return true;
            if (withChildren)
                foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this && p.IsAlive(false)) return true;
            return false;
        }

        void Each(bool withChildren, Action<ParticleSystem> act)
        {
            if (!withChildren) { act(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }

        void OnEnable() { if (playOnAwake && !m_Playing) Play(false); }

        void Update()
        {
            if (!isPlaying) return;
            m_Time += Time.deltaTime * playbackSpeed;
            if (!loop && m_Time >= duration) { m_Playing = false; m_StoppedAt = Time.time; }
        }
    }
}
