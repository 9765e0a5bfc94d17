// Stand-in for the Unity engine's player loop (stand-in only: the host calls Frame.Step once per frame) and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Frame
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();   // live scene objects
        internal static readonly List<Component> s_Live = new List<Component>();         // scene components with Start/Update/LateUpdate/OnGUI
        internal static readonly List<(Object obj, float due)> s_PendingDestroy = new List<(Object, float)>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

        /// <summary>Steps one frame: advances Time, applies the input set for this frame, runs Start for new components,
        /// Update, coroutines, LateUpdate, OnGUI, then the deferred Destroys.</summary>
        public static void Step(float dt = 1f / 30f)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            RunStarts();
            // Unlike Unity's loop, no FixedUpdate pass runs before Update, so FixedUpdate methods
            // are never called.
            Run(m => m.Update, true);
            RunCoroutines();
            Run(m => m.LateUpdate, false);
            Run(m => m.OnGUI, false);
            RunDestroys();
            Compact();
        }

        /// <summary>Destroys every live object at once and resets Time, Input, Random, the Resources cache and the on-screen keyboard.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) Object.DestroyNow(go);
            foreach (var go in s_Objects.ToArray()) if (!go.m_Destroyed) Object.DestroyNow(go);
            s_Objects.Clear(); s_Live.Clear(); s_PendingDestroy.Clear(); s_Coroutines.Clear();
            Time.ResetTime();
            Input.ResetInput();
            Random.InitState(Random.DefaultSeed);
            Resources.ClearCache();
            TouchScreenKeyboard.ResetHost();
        }

        // Sends a message such as OnApplicationQuit to every behaviour of the live, active objects.
        internal static void Broadcast(string method)
        {
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.activeInHierarchy)
                    foreach (var c in go.m_Components.ToArray())
                        if (c is MonoBehaviour) Call(c, Magic.Find(c.GetType(), method));
        }

        internal static void Register(Component c) { if (Magic.Of(c.GetType()).PerFrame) s_Live.Add(c); }
        internal static void Forget(Component c) { }   // removed lazily by Compact (c.m_Destroyed is set)

        // Puts a freshly copied hierarchy into the scene and wakes it.
        internal static void AddToScene(GameObject root)
        {
            void Add(GameObject g)
            {
                g.m_IsAsset = false;
                s_Objects.Add(g);
                foreach (var c in g.m_Components) Register(c);
                foreach (var ch in g.transform.m_Children) Add(ch.gameObject);
            }
            Add(root);
            if (root.activeInHierarchy) GameObject.Propagate(root, true, true);
        }

        // Calls a magic method; an exception is logged (as Unity does) and the frame goes on.
        internal static object Call(object target, MethodInfo mi)
        {
            if (mi == null) return null;
            try { return mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e, target as Object); return null; }
        }

        static void StartOne(Component c)
        {
            c.m_Started = true;
            var r = Call(c, Magic.Of(c.GetType()).Start);
            if (r is IEnumerator e && c is MonoBehaviour mb && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (var c in s_Live.ToArray())
                    if (!c.m_Started && c.m_On && !c.m_Destroyed) { any = true; StartOne(c); }
                if (!any) break;
            }
        }

        static void Run(Func<Magic, MethodInfo> pick, bool startFirst)
        {
            foreach (var c in s_Live.ToArray())
            {
                if (c.m_Destroyed || !c.m_On) continue;
                if (!c.m_Started) { if (!startFirst) continue; StartOne(c); if (c.m_Destroyed || !c.m_On) continue; }
                var mi = pick(Magic.Of(c.GetType()));
                if (mi != null) Call(c, mi);
            }
        }

        static void RunCoroutines()
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
                if (!co.m_Owner.gameObject.activeInHierarchy || !co.Ready) continue;
                co.Advance();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static void RunDestroys()
        {
            for (int pass = 0; pass < 16 && s_PendingDestroy.Count > 0; pass++)
            {
                var due = s_PendingDestroy.FindAll(p => p.due <= Time.time);
                if (due.Count == 0) break;
                s_PendingDestroy.RemoveAll(p => p.due <= Time.time);
                foreach (var p in due) Object.DestroyNow(p.obj);
            }
        }

        static void Compact()
        {
            s_Live.RemoveAll(c => c.m_Destroyed);
            s_Objects.RemoveAll(g => g.m_Destroyed);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; } = 1f / 30f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            // dt is used whole here, however large; Unity caps deltaTime at Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            // Advances by the simulated step, not by wall-clock time as Unity's does, so it
            // matches unscaledTime.
            realtimeSinceStartup += dt;
            timeSinceLevelLoad += deltaTime;
            frameCount++;
        }
        internal static void ResetTime()
        {
            deltaTime = 1f / 30f;
            time = unscaledTime = realtimeSinceStartup = timeSinceLevelLoad = 0;
            frameCount = 0; timeScale = 1f;
        }
    }
}
