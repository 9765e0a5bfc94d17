// Stand-in for the Unity engine's Debug (Log to standard output; warnings and errors to standard error) and StackTraceUtility.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (s_Lock)
            {
                if (type == LogType.Log) Console.Out.WriteLine(text);
                else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + text);
            }
            Application.RaiseLog(text, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        /// <summary>
        /// The context is ignored here; Unity links the message to it.
        /// </summary>
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        /// <summary>
        /// Always runs here; Unity strips these calls without UNITY_ASSERTIONS.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
    }

    public static class StackTraceUtility
    {
        /// <summary>
        /// Gives .NET's stack trace text, not Unity's format.
        /// </summary>
        public static string ExtractStackTrace() => new StackTrace(1, true).ToString();
    }
}
