// Stand-in for UnityEngine's Debug: log lines go to standard output and Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        /// <summary>
        /// Ignores context, which Unity uses to link the message to an object.
        /// </summary>
        public static void LogError(object message, Object context) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);
        /// <summary>
        /// Draws nothing; Unity shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        static void Write(object message, LogType type)
        {
            string text = message is Exception ex ? ex.GetType().Name + ": " + ex.Message : message == null ? "Null" : message.ToString();
            string prefix = type switch
            {
                LogType.Warning => "[Warning] ",
                LogType.Error => "[Error] ",
                LogType.Exception => "[Exception] ",
                _ => ""
            };
            Console.Out.WriteLine(prefix + text);
            string stack = message is Exception e ? e.StackTrace ?? "" : "";
            Application.RaiseLog(text, stack, type);
        }
    }
}
