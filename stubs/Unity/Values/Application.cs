// Stand-in for UnityEngine's Application: paths, version, frame rate, quit and the log event.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Settable here, unlike Unity, where these paths are read-only and chosen by the platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "userdata");
        public static string streamingAssetsPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "StreamingAssets");
        public static string version => "1.0";
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => StandInEngine.Quit();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
            => logMessageReceived?.Invoke(condition, stackTrace, type);
    }
}
