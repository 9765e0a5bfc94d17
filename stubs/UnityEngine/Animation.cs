// Stand-in for the Unity engine's legacy Animation component, AnimationState and AnimationClip: clips play
// in time (speed, wrap mode, length) and stop when they end; no pose is applied.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    // An animation clip asset. A placeholder clip (no clip data here) lasts one second.
    public class AnimationClip : Object
    {
        internal AnimationClip(string name, float length) { this.name = name; this.length = length; }
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip, WrapMode wrapMode) { this.name = name; this.clip = clip; this.wrapMode = wrapMode; }
        public string name { get; set; }
        public AnimationClip clip { get; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
    }

    public class Animation : Behaviour, IEnumerable
    {
        AnimationClip m_Clip;
        List<AnimationClip> m_Clips = new List<AnimationClip>();
        List<string> m_ClipNames = new List<string>();
        [NonSerialized] List<AnimationState> m_States;   // built from the clips on first use (a copy of the object gets its own)

        public AnimationClip clip { get => m_Clip; set => m_Clip = value; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; } = WrapMode.Default;

        // The clips added by AddClip (under their names) plus the default clip.
        List<AnimationState> States
        {
            get
            {
                if (m_States != null) return m_States;
                m_States = new List<AnimationState>();
                for (int i = 0; i < m_Clips.Count; i++) m_States.Add(new AnimationState(m_ClipNames[i], m_Clips[i], Wrap(m_Clips[i])));
                if (m_Clip != null && Find(m_Clip.name) == null) m_States.Add(new AnimationState(m_Clip.name, m_Clip, Wrap(m_Clip)));
                return m_States;
            }
        }
        WrapMode Wrap(AnimationClip c) => c != null && c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode;
        AnimationState Find(string name) { foreach (var s in m_States) if (s.name == name) return s; return null; }

        public AnimationState this[string name] { get { var _ = States; return Find(name); } }
        public IEnumerator GetEnumerator() => States.ToArray().GetEnumerator();
        public AnimationClip GetClip(string name) => this[name]?.clip;

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) { Debug.LogError("AddClip: clip is null"); return; }
            var _ = States;
            RemoveClip(newName);
            m_Clips.Add(clip); m_ClipNames.Add(newName);
            m_States.Add(new AnimationState(newName, clip, Wrap(clip)));
        }
        public void RemoveClip(string clipName)
        {
            var _ = States;
            int i = m_ClipNames.IndexOf(clipName);
            if (i >= 0) { m_Clips.RemoveAt(i); m_ClipNames.RemoveAt(i); }
            m_States.RemoveAll(s => s.name == clipName);
        }

        // ---- playing ----
        public bool isPlaying { get { foreach (var s in States) if (s.enabled) return true; return false; } }

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => m_Clip != null && Play(m_Clip.name, mode);
        public bool Play(string animation, PlayMode mode)
        {
            var state = this[animation];
            if (state == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' to this animation."); return false; }
            foreach (var s in m_States)
                if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer)) { s.enabled = false; s.time = 0f; }
            if (!state.enabled) state.time = 0f;
            state.enabled = true;
            return true;
        }

        void OnEnable() { if (playAutomatically && m_Clip != null && !isPlaying) Play(); }

        // Advances the playing states; a clip that does not loop stops at its end (ClampForever holds its last frame).
        void Update()
        {
            foreach (var s in States.ToArray())
            {
                if (!s.enabled) continue;
                s.time += Time.deltaTime * s.speed;
                float len = s.length;
                switch (s.wrapMode)
                {
                    case WrapMode.Loop:
                    case WrapMode.PingPong:
                    case WrapMode.ClampForever:
                        break;
                    default:
                        if ((s.speed >= 0 && s.time >= len) || (s.speed < 0 && s.time <= 0)) { s.enabled = false; s.time = 0f; }
                        break;
                }
            }
        }
    }
}
