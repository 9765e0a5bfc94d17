/*
 * Provides keyframed animation containers and their interpolation. SVGAnimation holds a list of
 * AnimNode tracks, each a list of AnimKey time/value pairs, together with a frame rate and a
 * global-to-local id remap. Interpolator<T> chooses a provider once per type; the provider blends
 * two key values by a weight and writes the blend into an AnimState. That state's result object is
 * allocated on first use and then reused. Only SVGAnimationFrame has a provider.
 */
using System;
using System.Linq;

namespace Jet.SVG
{
    /// <summary>
    ///     Interpolation provider interface
    /// </summary>
    internal abstract class InterpolatorProvider<T>
    {
        public abstract void Interpolate(T from, T to, float weight, ref AnimState<T> state);
    }

    internal class SVGAnimationFrameInterpolatorProvider : InterpolatorProvider<SVGAnimationFrame>
    {
        /// <summary>
        /// Linear blend from + weight * (to - from) for each component: weight 0 gives from, 1
        /// gives to, and 0.25 between positions 0 and 8 gives 2. Weights outside 0..1 extrapolate
        /// rather than clamp.
        /// </summary>
        public override void Interpolate(SVGAnimationFrame from, SVGAnimationFrame to, float weight,
            ref AnimState<SVGAnimationFrame> state)
        {
            // Allocating only when empty lets repeated calls with the same state reuse one frame
            // object.
            if (state.m_Result == null) state.m_Result = new SVGAnimationFrame();
            state.m_Result.m_Position[0] = from.m_Position[0] + weight * (to.m_Position[0] - from.m_Position[0]);
            state.m_Result.m_Position[1] = from.m_Position[1] + weight * (to.m_Position[1] - from.m_Position[1]);

            state.m_Result.m_Anchor[0] = from.m_Anchor[0] + weight * (to.m_Anchor[0] - from.m_Anchor[0]);
            state.m_Result.m_Anchor[1] = from.m_Anchor[1] + weight * (to.m_Anchor[1] - from.m_Anchor[1]);

            state.m_Result.m_Scale[0] = from.m_Scale[0] + weight * (to.m_Scale[0] - from.m_Scale[0]);
            state.m_Result.m_Scale[1] = from.m_Scale[1] + weight * (to.m_Scale[1] - from.m_Scale[1]);

            state.m_Result.m_Rotation = from.m_Rotation + weight * (to.m_Rotation - from.m_Rotation);

            // Only alpha is blended; the result's r, g and b are not written here.
            state.m_Result.m_Colour.a = from.m_Colour.a + weight * (to.m_Colour.a - from.m_Colour.a);
        }
    }

    internal class Interpolator<T>
    {
        private static InterpolatorProvider<T> _math;

        /// <summary>
        /// Runs once per closed type T. For any other T, the throw surfaces on first use as a
        /// TypeInitializationException, and that type stays unusable for the rest of the
        /// application domain.
        /// </summary>
        static Interpolator()
        {
            if (typeof(T) == typeof(SVGAnimationFrame))
                _math = new SVGAnimationFrameInterpolatorProvider() as InterpolatorProvider<T>;


            if (_math == null)
                throw new InvalidOperationException("Type " + typeof(T) + " is not supported by Interpolation.");
        }

        /// <summary>
        /// The state goes in by ref, so a provider could replace it; the frame provider only fills
        /// m_Result.
        /// </summary>
        public static void Interpolate(T from, T to, float weight, ref AnimState<T> state)
        {
            _math.Interpolate(from, to, weight, ref state);
        }
    }

    //---------------------------------------------------------------------------
    /// \brief Keyframe for animation values
    public class AnimKey<T>
    {
        /// \brief Time of key
        public float Time;

        /// \brief Data for key
        public T Data = default(T);

        public AnimKey() { }

        public AnimKey(float t, T d)
        {
            Time = t;
            Data = d;
        }
    }

    /// \brief Container for animation.
    public class AnimNode<T>
    {
        private int m_Binding;
        private string m_Name;

        /// <summary>
        /// Keys stay in insertion order; nothing here sorts them.
        /// </summary>
        private System.Collections.Generic.List<AnimKey<T>> m_KeyFrames =
            new System.Collections.Generic.List<AnimKey<T>>();

        //--------------------------------------------------------------------------
        public int GetBinding()
        {
            return m_Binding;
        }

        public void SetBinding(int binding)
        {
            m_Binding = binding;
        }

        //--------------------------------------------------------------------------
        public string GetName()
        {
            return m_Name;
        }

        public void SetName(string n)
        {
            m_Name = n;
        }

        //--------------------------------------------------------------------------
        public int NumKeys()
        {
            return m_KeyFrames.Count;
        }

        public AnimKey<T> GetKey(int key)
        {
            return m_KeyFrames[key];
        }

        /// <summary>
        /// Only reserves capacity and leaves the key count unchanged; a value below the current
        /// count throws ArgumentOutOfRangeException.
        /// </summary>
        public void NumKeys(int num)
        {
            m_KeyFrames.Capacity = num;
        }

        /// <summary>
        /// Time of the last added key, which is the track length only if keys were added in
        /// ascending time; 0 for an empty track.
        /// </summary>
        public float Length()
        {
            return NumKeys() <= 0 ? 0 : GetKey(NumKeys() - 1).Time;
        }

        public AnimKey<T> AddKey(AnimKey<T> key)
        {
            m_KeyFrames.Add(key);
            return key;
        }

        private void RemoveKey(int i)
        {
            m_KeyFrames.RemoveAt(i);
        }
    };

    public class SVGAnimation<T>
    {
        private System.Collections.Generic.List<AnimNode<T>> m_Nodes;
        private float m_FrameRate;
        private string m_Name;

        private System.Collections.Generic.List<int> m_Remap = new System.Collections.Generic.List<int>();

        /// <summary>
        /// Creates numNodes empty tracks, so GetNode works at once for indices 0..numNodes-1; the
        /// frame rate starts at 30.
        /// </summary>
        public SVGAnimation(int numNodes = 1)
        {
            m_Nodes = new System.Collections.Generic.List<AnimNode<T>>(numNodes);
            for (var i = 0; i < numNodes; ++i) m_Nodes.Add(new AnimNode<T>());
            m_FrameRate = 30.0f;
        }

        public string GetName()
        {
            return m_Name;
        }

        public void SetName(string n)
        {
            m_Name = n;
        }

        /// <summary>
        /// Changes capacity only, not the number of nodes.
        /// </summary>
        private void CreateNodes(int numNodes)
        {
            m_Nodes.Capacity = numNodes;
        }

        //--------------------------------------------------------------------------
        public int NumNodes()
        {
            return m_Nodes.Count;
        }

        public AnimNode<T> GetNode(int node)
        {
            return m_Nodes[node];
        }

        //--------------------------------------------------------------------------
        public float GetFrameRate()
        {
            return m_FrameRate;
        }

        public void SetFrameRate(float fps)
        {
            m_FrameRate = fps;
        }

        //--------------------------------------------------------------------------
        private float GetTrackLength(int node)
        {
            return m_Nodes[node].Length();
        }

        //--------------------------------------------------------------------------
        public float GetLength()
        {
            // The longest track wins: tracks of length 2 and 3.5 give 3.5, and no nodes or no keys
            // give 0.
            float l = 0;
            for (var i = 0; i < m_Nodes.Count; ++i)
                l = Math.Max(l, m_Nodes[i].Length());
            return l;
        }

        //--------------------------------------------------------------------------

        public void ClearRemap()
        {
            m_Remap.Clear();
        }

        public int NumRemaps()
        {
            return m_Remap.Count;
        }

        /// <summary>
        /// Grows the list with -1 entries up to globalid, so unset ids read back as -1; on an empty
        /// table, SetRemap(3, 7) yields [-1, -1, -1, 7]. A negative globalid skips the growth and
        /// throws from the indexer.
        /// </summary>
        public void SetRemap(int globalid, int localid)
        {
            if (globalid >= m_Remap.Count)
            {
                m_Remap.Capacity = globalid + 1;
                for (var i = m_Remap.Count; i < m_Remap.Capacity; ++i)
                    m_Remap.Add(-1);
            }
            m_Remap[globalid] = localid;
        }

        public int GetRemap(int globalid)
        {
            // Ids past the end return -1, the same marker SetRemap uses for gaps.
            if (globalid < m_Remap.Count)
                return m_Remap[globalid];
            return -1;
        }
    };

    /// \brief Interpolation state for evaluating an animation
    public class AnimState<T>
    {
        /// <summary>
        /// The frame interpolator creates this lazily and reuses it across calls, so a held
        /// reference changes on the next interpolation.
        /// </summary>
        public T m_Result;

        /// <summary>
        /// The key-frame indices and time delta are public fields; the getters below only return
        /// them, and no method here updates them.
        /// </summary>
        public int m_CurrentKeyFrame;

        public int m_NextKeyFrame;
        public int m_LastKeyFrame;
        public float m_CurrentTimeDelta;

        //-----------------------------------------
        public T Output()
        {
            return m_Result;
        }

        public void Output(T r)
        {
            m_Result = r;
        }

        //-----------------------------------------
        public int GetCurrentKeyFrame()
        {
            return m_CurrentKeyFrame;
        }

        public int GetNextKeyFrame()
        {
            return m_NextKeyFrame;
        }

        public int GetLastKeyFrame()
        {
            return m_LastKeyFrame;
        }

        //-----------------------------------------
        public float GetCurrentTimeDelta()
        {
            return m_CurrentTimeDelta;
        }
    };
}
