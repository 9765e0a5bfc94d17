// Stand-in for the Unity engine's MonoBehaviour (coroutines) and the yield instructions a coroutine waits on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // ---- Invoke ----
        public void CancelInvoke() { }   // the game never calls Invoke, so nothing is pending

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.InScene || !m_GameObject.activeInHierarchy || m_Destroyed)
            { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
            var co = new Coroutine(this, routine);
            Frame.s_Coroutines.Add(co);
            co.Advance();
            return co;
        }
        public void StopAllCoroutines() { foreach (var c in Frame.s_Coroutines) if (ReferenceEquals(c.m_Owner, this)) c.m_Done = true; }
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    // A running coroutine: a stack of IEnumerators (a yielded IEnumerator runs nested), stepped once a frame after Update.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_LastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Stack.Push(routine); }

        internal bool Ready
        {
            get
            {
                if (m_LastFrame == Time.frameCount) return false;
                switch (m_Wait)
                {
                    case null: return true;
                    case Coroutine c: return c.m_Done;
                    case CustomYieldInstruction cy: return !cy.keepWaiting;
                    default: return true;
                }
            }
        }

        internal void Advance()
        {
            m_LastFrame = Time.frameCount;
            while (!m_Done && m_Stack.Count > 0)
            {
                var e = m_Stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, m_Owner); m_Done = true; return; }
                if (!more) { m_Stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { m_Stack.Push(nested); continue; }
                m_Wait = y;
                return;
            }
            m_Done = true;
        }
    }
}
