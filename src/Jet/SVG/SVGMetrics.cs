/*
 * Collects global profiling statistics for the SVG code as static counters and as accumulated
 * times in seconds. Callers increment the public counters directly and bracket timed work with
 * matching Begin and End calls. Each timer has its own stopwatch, started when the class is first
 * used: Begin records the stopwatch's elapsed seconds, and End adds the difference to the public
 * total. Reset zeroes the per-pass counters and the render, animation and menu times.
 */
using UnityEngine;
using Jet.SVG;

namespace Jet.SVG
{
    public class SVGMetrics
    {
        public const bool ENABLED = true;
        public static int NodesTraversed = 0;
        public static int NodesRendered = 0;
        public static int QuadsRendered = 0;
        public static int NodesClipped = 0;
        public static int BoundsUpdated = 0;
        public static int NodesTouched = 0;
        public static int AnimationTraversals = 0;
        public static int FindCalls = 0;
        public static int FindTraversals = 0;
        public static double RenderTime = 0f;
        public static double AnimationTime = 0f;
        public static double MenuTime = 0f;
        public static double FindTime = 0f;
        public static double LoadTime = 0.0f;
        public static int WorldMatrixCalculated = 0;
        /// <summary>
        /// Each stopwatch runs from class initialisation and is never stopped or reset, so only the
        /// difference between two readings is meaningful.
        /// </summary>
        private static System.Diagnostics.Stopwatch m_FindTimer = System.Diagnostics.Stopwatch.StartNew();
        private static System.Diagnostics.Stopwatch m_LoadTimer = System.Diagnostics.Stopwatch.StartNew();

        private static System.Diagnostics.Stopwatch m_RenderTimer = System.Diagnostics.Stopwatch.StartNew();
        private static System.Diagnostics.Stopwatch m_AnimationTimer = System.Diagnostics.Stopwatch.StartNew();
        private static System.Diagnostics.Stopwatch m_MenuTimer = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// These hold the start readings for the matching Begin calls. Each timer keeps a single
        /// start value, so a second Begin before its End replaces the first and the earlier
        /// interval is lost.
        /// </summary>
        private static double m_FindStart = 0f;
        private static double m_LoadStart = 0.0f;
        private static double m_RenderStart = 0f;
        private static double m_AnimationStart = 0f;
        private static double m_MenuStart = 0f;

        /// <summary>
        /// Clears the counters and the render, animation and menu times; FindTime, LoadTime,
        /// FindCalls and FindTraversals keep their totals across calls.
        /// </summary>
        public static void Reset()
        {
            NodesTraversed = 0;
            NodesRendered = 0;
            QuadsRendered = 0;
            NodesClipped = 0;
            BoundsUpdated = 0;
            NodesTouched = 0;
            WorldMatrixCalculated = 0;
            RenderTime = 0f;
            AnimationTime = 0f;
            AnimationTraversals = 0;
            MenuTime = 0f;
        }
        public static void BeginFindTimer()
        {
            m_FindStart = m_FindTimer.Elapsed.TotalSeconds;
        }
        public static void EndFindTimer()
        {
            FindTime += (m_FindTimer.Elapsed.TotalSeconds - m_FindStart);
        }
        public static void BeginLoadTimer()
        {
            m_LoadStart = m_LoadTimer.Elapsed.TotalSeconds;
        }
        public static void EndLoadTimer()
        {
            double end = m_LoadTimer.Elapsed.TotalSeconds;
            LoadTime += (end - m_LoadStart);
        }
        public static void BeginRenderTimer()
        {
            m_RenderStart = m_RenderTimer.Elapsed.TotalSeconds;
        }
        /// <summary>
        /// Adds the time since the last BeginRenderTimer. For example, a begin at 2.50 s and an end
        /// at 2.53 s adds 0.03 to RenderTime. A second End with no Begin in between counts again
        /// from the same start.
        /// </summary>
        public static void EndRenderTimer()
        {
            double end = m_RenderTimer.Elapsed.TotalSeconds;
            RenderTime += (end - m_RenderStart);
        }
        public static void BeginAnimationTimer()
        {
            m_AnimationStart = m_AnimationTimer.Elapsed.TotalSeconds;
        }
        public static void EndAnimationTimer()
        {
            double end = m_AnimationTimer.Elapsed.TotalSeconds;
            AnimationTime += (end - m_AnimationStart);
        }
        public static void BeginMenuTimer()
        {
            m_MenuStart = m_MenuTimer.Elapsed.TotalSeconds;
        }
        public static void EndMenuTimer()
        {
            double end = m_MenuTimer.Elapsed.TotalSeconds;
            MenuTime += (end - m_MenuStart);
        }
    }
}
