// Stand-in for the Unity engine's AudioSource and AudioListener: a source plays its clip in time (its length,
// pitch and loop) and then stops; no sound is made.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public class AudioSource : Behaviour
    {
        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_Time;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }

        public bool isPlaying => m_Playing && !m_Paused;
        public float time { get => m_Time; set => m_Time = value; }

        public void Play() { if (clip == null) return; m_Playing = true; m_Paused = false; m_Time = 0f; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void Stop() { m_Playing = false; m_Paused = false; m_Time = 0f; }
        public void Pause() { m_Paused = true; }
        public void UnPause() { m_Paused = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }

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

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
