/*
 * Wraps one SVGAnimationPlayer with a queue of sequences, each with its own loop count, play rate,
 * start delay and hold flag, and plays them one at a time in the order they were queued. The list
 * keeps the entry being played at its end: QueueSequence inserts at index 0, while Animate reads
 * Last() and removes with RemoveAt(Count - 1). Animate must be called every frame; it starts the
 * current entry once its delay has run out, advances the player, then drops the entry once it
 * stops or reaches its loop count. PlaySequence replaces the whole queue, and Finished reports an
 * empty queue.
 */
using System.Linq;

namespace Jet.SVG
{
    /// <summary>
    /// Sub animation player is used by the SVGAnimationState to play actual animation
    /// since one animation state could be playing one of many animations this class
    /// allows a single state to playback multiple animations (but currently only one passible
    /// at the time.)
    /// 
    /// also the animation resources cant hold both an index and reference to sequences so this 
    /// should also resolve that..
    /// </summary>
    public class SVGSubAnimationPlayer
    {
        /// <summary>
        /// loopCount 0 plays once, a negative count loops until stopped, and a positive count stops
        /// after that many loops; a negative rate starts from the end; hold keeps the last entry
        /// alive after it stops.
        /// </summary>
        private class AnimationQueueInfo
        {
            public SVGAnimation<SVGAnimationFrame> anim;
            public int loopCount;
            public float rate;
            public float delay;
            public bool hold = false;
        }

        private SVGAnimationPlayer  m_AnimationPlayer = new SVGAnimationPlayer();
        /// <summary>
        /// The newest queued entry is at index 0 and the current one is Last(), so queueing A then
        /// B gives [B, A] and A plays first.
        /// </summary>
        private System.Collections.Generic.List<AnimationQueueInfo> m_AnimInfo = new System.Collections.Generic.List<AnimationQueueInfo>();

        public SVGSubAnimationPlayer(SVGAnimationResource Resource, SVGHierarchy Hierarchy)
        { 
            m_AnimationPlayer.SetAnimationResource(Resource);
            m_AnimationPlayer.SetHierarchy(Hierarchy);
        }
        public void Animate(float delta)
        { 
            AnimationQueueInfo  pinfo;
            // A new entry only starts when the player is idle, so the current one always runs to
            // its end first.
            if (!m_AnimationPlayer.IsPlaying() && m_AnimInfo.Count > 0)
            {
                pinfo = m_AnimInfo.Last();

                // The delay is reduced in place on each idle call; a delay of 0.5 with delta 0.2
                // reads 0.3, then 0.1, then -0.1, so playback starts on the third call.
                if ((pinfo.delay -= delta) <= 0.0f)
                {
                    m_AnimationPlayer.PlaySequence(pinfo.anim);
                    if (pinfo.rate < 0.0f)
                    {
                        // A negative rate plays backwards, so the time is moved to the end of the
                        // sequence first.
                        SetNormalizedAnimFrame(1.0f);
                    }
                    m_AnimationPlayer.Looping(pinfo.loopCount != 0 ? true : false);
                    m_AnimationPlayer.SetPlayRate(pinfo.rate);
                    
                }
            }

            // The player is advanced on every call, including the call that started it.
            m_AnimationPlayer.Animate(delta);
            
            if (m_AnimInfo.Count > 0)
            {
                pinfo = m_AnimInfo.Last();
            
                if (!m_AnimationPlayer.IsPlaying() && pinfo.delay <= 0.0f)
                {
                    // Holding only applies when nothing else is queued; the entry stays, so
                    // Finished stays false.
                    if (pinfo.hold && m_AnimInfo.Count == 1)
                    {
                        m_AnimationPlayer.Hold();
                    }
                    else
                    {
                        if (pinfo.loopCount == 0)
                        {
                            m_AnimInfo.RemoveAt(m_AnimInfo.Count - 1);
                        }
                    }
                }
                else
                {
                    // handle looping animations..
                    if (m_AnimationPlayer.Looped() && pinfo.loopCount > 0 && m_AnimationPlayer.LoopCount() >= pinfo.loopCount)
                    {
                        // Example: with loopCount 3 the entry is dropped once the player's
                        // LoopCount reaches 3; a negative count never passes the > 0 test, so it
                        // loops until StopLooping or Stop.
                        m_AnimationPlayer.Stop();
                        m_AnimInfo.RemoveAt(m_AnimInfo.Count - 1);
                    }
                }
            }
        }

        public void UpdateHierarchy()
        {
            m_AnimationPlayer.UpdateHierarchy();
        }
        public void Stop()
        {
            m_AnimationPlayer.Stop();
            m_AnimInfo.Clear();
        }

        public bool IsSequenceInQueue(string name)
        {
            bool retVal = false;
            // The scan includes the entry currently playing as well as those waiting.
            for (int i = 0; i < m_AnimInfo.Count; i++)
            {
                if (m_AnimInfo[i].anim.GetName() == name)
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        public void PlaySequence(string Name, int loopCount = 0, float rate = 1.0f, bool hold = false, float delay = 0.0f)
        { 
            SVGAnimation<SVGAnimationFrame> Anim = m_AnimationPlayer.GetAnimationResource().FindSequence(Name);
            PlaySequence(Anim, loopCount, rate, hold, delay);
        }
        public void PlaySequence(int id, int loopCount = 0, float rate = 1.0f, bool hold = false, float delay = 0.0f)
        { 
            SVGAnimation<SVGAnimationFrame> Anim = m_AnimationPlayer.GetAnimationResource().GetSequence(id);
            PlaySequence(Anim, loopCount, rate, hold, delay);
        }
        
        public void PlaySequence(SVGAnimation<SVGAnimationFrame> anim, int loopCount = 0, float rate = 1.0f, bool hold = false, float delay = 0.0f)
        {
            // Stops the player and empties the queue, so the new sequence becomes the only entry
            // and starts on the next Animate once its delay has run out.
            m_AnimationPlayer.Stop();
            m_AnimInfo.Clear();

            QueueSequence(anim, loopCount, rate, hold, delay);
        }

        /// <summary>
        /// Keeps the current entry (Last()) and drops the queued ones after it.
        /// </summary>
        public void ClearSequenceQueue()
        { 
            // Example: [C, B, A] with A playing becomes [A]; an empty or one-entry queue is left
            // unchanged.
            while (m_AnimInfo.Count > 1)
            {
                m_AnimInfo.RemoveAt(0);
            }
        }

        public void QueueSequence(string Name, int loopCount = 0, float rate = 1.0f, bool hold = false, float delay = 0.0f)
        {
            SVGAnimation<SVGAnimationFrame> Anim = m_AnimationPlayer.GetAnimationResource().FindSequence(Name);
            QueueSequence(Anim, loopCount, rate, hold, delay);
        }
        public void QueueSequence(int id, int loopCount = 0, float rate = 1.0f, bool hold = false, float delay = 0.0f)
        {
            SVGAnimation<SVGAnimationFrame> Anim = m_AnimationPlayer.GetAnimationResource().GetSequence(id);
            QueueSequence(Anim, loopCount, rate, hold, delay);
        }
        
        
        public void QueueSequence(SVGAnimation<SVGAnimationFrame> Anim, int loopCount = 0, float rate = 1.0f, bool hold = false, float delay = 0.0f)
        {
            AnimationQueueInfo info = new AnimationQueueInfo();
            info.anim = Anim;
            info.loopCount = loopCount;
            info.rate = rate;
            info.hold = hold;
            info.delay = delay;
            // Inserting at the front leaves the current entry at the end undisturbed.
            m_AnimInfo.Insert(0, info);
        }

        public int GetQueueLength()
        {
            return m_AnimInfo.Count;
        }

        public SVGAnimation<SVGAnimationFrame> GetCurrentSequence()
        {
            return m_AnimationPlayer.GetCurrentSequence();
        }
        public float GetSequenceLength()
        {
            return m_AnimationPlayer.GetSequenceLength();
        }
        public float GetSequenceTime()
        {
            return m_AnimationPlayer.GetSequenceTime();
        }
        public void SetTime(float time)
        {
            float length = m_AnimationPlayer.GetSequenceLength();
            // Clamps to the sequence length; with a length of 2, a time of 3 becomes 2 and -1
            // becomes 0.
            if (time < 0.0f)
            {
                time = 0.0f;
            }
            else if (time > length)
            {
                time = length;
            }
            m_AnimationPlayer.SetSequenceTime(time);
        }
        
        public void SetNormalizedAnimFrame(float pos)
        {
            if (pos < 0.0f)
            {
                pos = 0.0f;
            }
            else if (pos > 1.0f)
            {
                pos = 1.0f;
            }

            float length = m_AnimationPlayer.GetSequenceLength();
            // Example: pos 0.25 with a length of 2 sets the time to 0.5.
            m_AnimationPlayer.SetSequenceTime(pos * length);
            
        }
        
        public float GetNormalizedAnimFrame()
        {
            // A zero-length sequence makes this float division give NaN or infinity rather than
            // throw.
            return m_AnimationPlayer.GetSequenceTime() / m_AnimationPlayer.GetSequenceLength();
        }

        public void SetPlayRate(float rate)
        {
            if (m_AnimInfo.Count > 0)
            {
                // The rate is also stored in the entry, so a start that is still waiting on its
                // delay uses the new rate.
                AnimationQueueInfo pinfo = m_AnimInfo.Last();
                pinfo.rate = rate;
            }
            m_AnimationPlayer.SetPlayRate(rate);
        }
        public float GetPlayRate()
        {
            return m_AnimationPlayer.GetPlayRate();
        }

        public void SetQuantized(bool quantized)
        {
            m_AnimationPlayer.SetQuantized(quantized);
        }
        public bool GetQuantized()
        {
            return m_AnimationPlayer.GetQuantized();
        }

        public bool Finished()
        {
            // True only when the queue is empty; a held entry is never removed, so this stays
            // false while holding.
            return m_AnimInfo.Count == 0;
        }

        public void StopLooping()
        {
            if (m_AnimInfo.Count > 0)
            {
                AnimationQueueInfo pinfo = m_AnimInfo.Last();
                // Setting loopCount to 0 makes Animate drop the entry once the player stops.
                pinfo.loopCount = 0;
            } 
            m_AnimationPlayer.Looping(false);
        }

        public bool IsLooping()
        {
            return m_AnimationPlayer.Looping();
        }
        public int LoopCount()
        {
            return m_AnimationPlayer.LoopCount();
        }

        public SVGAnimationPlayer GetSVGAnimationPlayer()
        { 
            return m_AnimationPlayer;
        }
    };
}

// End of Jet.SVG namespace
