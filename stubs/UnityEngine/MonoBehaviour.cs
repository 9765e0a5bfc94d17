// Stand-in for the Unity engine's MonoBehaviour (Invoke, coroutines) and its yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;
        public static void print(object message) => Debug.Log(message);

        // ---- Invoke ----
        public void Invoke(string methodName, float time) => AddInvoke(methodName, time, 0f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => AddInvoke(methodName, time, Math.Max(repeatRate, 0.0001f));
        void AddInvoke(string methodName, float time, float rate)
        {
            var mi = Magic.Find(GetType(), methodName);
            if (mi == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called."); return; }
            Frame.s_Invokes.Add(new Frame.InvokeEntry { owner = this, method = mi, due = Time.time + Math.Max(0f, time), rate = rate });
        }
        public void CancelInvoke() { foreach (var e in Frame.s_Invokes) if (e.owner == (object)this) e.cancelled = true; }
        public void CancelInvoke(string methodName) { foreach (var e in Frame.s_Invokes) if (e.owner == (object)this && e.method.Name == methodName) e.cancelled = true; }
        public bool IsInvoking() => Frame.s_Invokes.Exists(e => e.owner == (object)this && !e.cancelled);
        public bool IsInvoking(string methodName) => Frame.s_Invokes.Exists(e => e.owner == (object)this && !e.cancelled && e.method.Name == methodName);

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
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var mi = Magic.Find(GetType(), methodName) ?? Magic.Find(GetType(), methodName, new[] { value?.GetType() ?? typeof(object) });
            if (mi == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = (IEnumerator)mi.Invoke(this, BindingFlags.DoNotWrapExceptions, null, mi.GetParameters().Length == 1 ? new[] { value } : null, null);
            var co = StartCoroutine(e);
            if (co != null) co.m_MethodName = methodName;
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && ReferenceEquals(routine.m_Owner, this)) routine.m_Done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Frame.s_Coroutines) if (ReferenceEquals(c.m_Owner, this) && c.m_Routine == routine) c.m_Done = true; }
        public void StopCoroutine(string methodName) { foreach (var c in Frame.s_Coroutines) if (ReferenceEquals(c.m_Owner, this) && c.m_MethodName == methodName) c.m_Done = true; }
        public void StopAllCoroutines() { foreach (var c in Frame.s_Coroutines) if (ReferenceEquals(c.m_Owner, this)) c.m_Done = true; }
    }

    public class YieldInstruction { }

    // Waits the given scaled time (Time.time).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    // A running coroutine: a stack of IEnumerators (a yielded IEnumerator runs nested), stepped once a frame after Update.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_WaitUntil;
        int m_LastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; m_Stack.Push(routine); }

        internal bool Ready
        {
            get
            {
                if (m_LastFrame == Time.frameCount) return false;
                switch (m_Wait)
                {
                    case null: return true;
                    case WaitForSeconds _: return Time.time >= m_WaitUntil;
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
                if (y is WaitForSeconds w) m_WaitUntil = Time.time + w.m_Seconds;
                return;
            }
            m_Done = true;
        }
    }
}
