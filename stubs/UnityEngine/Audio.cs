// Stand-in for the Unity engine's AudioSource and AudioListener: a source plays its clip in time (its length,
// pitch and loop) and then stops; no sound is made.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_Time;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        public bool isPlaying => m_Playing;

        public void Play() { if (clip == null) return; m_Playing = true; m_Time = 0f; }
        public void Stop() { m_Playing = false; m_Time = 0f; }

        void OnEnable() { if (playOnAwake && !m_Playing) Play(); }
        void OnDisable() { Stop(); }

        void Update()
        {
            if (!isPlaying || clip == null) return;
            m_Time += Time.deltaTime * Mathf.Abs(pitch);
            if (m_Time < clip.length) return;
            if (loop && clip.length > 0) m_Time %= clip.length;
            else Stop();
        }
    }

    public class AudioListener : Behaviour { }
}
