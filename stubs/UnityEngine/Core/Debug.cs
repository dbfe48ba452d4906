// Stands in for Unity's UnityEngine.Debug and its log types: messages go to the console and to Application.logMessageReceived(Threaded).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum StackTraceLogType { None, ScriptOnly, Full }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public static class Debug
    {
        /// <summary>
        /// Unity reports true only in the editor and in development builds; this stub always
        /// reports true.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context argument is dropped; in Unity it ties the message to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception?.StackTrace);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }

        static readonly object Gate = new object();

        static void Write(LogType type, object message, string stackTrace = null)
        {
            string text = message is Exception e ? $"{e.GetType().Name}: {e.Message}" : message?.ToString() ?? "Null";
            stackTrace ??= type == LogType.Log || type == LogType.Warning ? "" : new StackTrace(2, true).ToString();
            lock (Gate)
            {
                var w = type == LogType.Log || type == LogType.Warning ? Console.Out : Console.Error;
                w.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
                if (type == LogType.Exception) w.WriteLine(stackTrace);
            }
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
