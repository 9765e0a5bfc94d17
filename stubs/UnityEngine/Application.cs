// Stand-in for the Unity engine's Application, SystemInfo and QualitySettings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        /// <summary>Every Debug.Log* message (as in Unity).</summary>
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string message, LogType type) { var h = logMessageReceived; if (h != null) h(message, type == LogType.Log ? "" : StackTraceUtility.ExtractStackTrace(), type); }

        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);   // nothing is opened
        public static void Quit() { Debug.Log("Application.Quit"); Frame.Broadcast("OnApplicationQuit"); }
    }

    public static class SystemInfo
    {
        public static int graphicsMemorySize => 1024;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public static class QualitySettings
    {
        public static int masterTextureLimit { get; set; }
    }
}
