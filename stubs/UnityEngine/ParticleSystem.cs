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
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public float playbackSpeed { get; set; } = 1f;
        public int maxParticles { get; set; } = 1000;
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get => m_EmissionEnabled; set => m_EmissionEnabled = value; }
        bool m_EmissionEnabled = true;

        [NonSerialized] bool m_Playing, m_Paused, m_Emitted;
        [NonSerialized] float m_Time, m_StoppedAt;

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
        }
        public EmissionModule emission => new EmissionModule(this);

        public float time { get => m_Time; set => m_Time = value; }
        public bool isPlaying => m_Playing && !m_Paused;
        public bool isPaused => m_Paused;
        public bool isStopped => !m_Playing && !IsAlive(false);
        public bool isEmitting => isPlaying && m_EmissionEnabled;
        public int particleCount => 0;

        // ---- control (withChildren also acts on the systems below this one) ----
        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, p => { if (!p.m_Playing) p.m_Time = 0f; p.m_Playing = true; p.m_Paused = false; p.m_Emitted = true; });
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Each(withChildren, p => { if (p.m_Playing) p.m_StoppedAt = Time.time; p.m_Playing = false; p.m_Paused = false; });
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) => Each(withChildren, p => p.m_Paused = true);
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) => Each(withChildren, p => p.m_Emitted = p.m_Playing);
        public void Emit(int count) { m_Emitted = true; if (!m_Playing) m_StoppedAt = Time.time; }
        public void Simulate(float t) { }

        public bool IsAlive() => IsAlive(true);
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
