/*
 * Logging front end: it timestamps and optionally tags messages, routes them to the console or to
 * Unity's Debug log, and forwards exceptions, errors and asserts to the ErrorReporting singleton
 * when one exists. Only Log checks UseConsoleLogHandler, while warnings and exceptions always go
 * through Debug. AddTime builds the shared line format, which ConsoleLogHandler also uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Api.Types;
using MelraRa.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Utils
{
    public static class DebugEx
    {
        /// <summary>
        /// When true, Log writes straight to standard output and returns before the editorOnly
        /// check, so editor-only messages are printed in players too.
        /// </summary>
        public static bool UseConsoleLogHandler
        {
            get;
            set;
        } = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsEditor()
        {
            return Application.isEditor;
        }

        public static void LogObject(object obj, bool editorOnly = false)
        {
            // The object is turned into log text by JsonHelper and logged with no tag.
            Log(JsonHelper.ToLogFormat(obj), "", editorOnly);
        }

        public static void Log(float value)
        {
            // The invariant culture keeps the decimal point, so 1.5 is logged as "1.5" under every
            // system locale.
            Log(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Declared as a string extension, so "text".Log() works as well as DebugEx.Log("text").
        /// </summary>
        public static void Log(this string message, string tag = "", bool editorOnly = false, Object target = null)
        {
            if (UseConsoleLogHandler)
            {
                Console.WriteLine(AddTime(message, tag));
                return;
            }

            // Messages marked editorOnly are dropped in players, but only when the console path
            // above is off.
            if (editorOnly && !IsEditor())
                return;

            Debug.Log(AddTime(message, tag), target);
        }

        public static void LogError(this string message)
        {
            // An error is wrapped in a new Exception and logged at exception severity, so it has
            // no timestamp, and it is also sent to ErrorReporting.
            LogException(message);
        }

        internal static void LogWarning(this string message, string tag = "")
        {
            Debug.LogWarning(AddTime(message, tag));
        }

        internal static void LogException(string message)
        {
            LogException(new Exception(message));
        }

        internal static void LogException(this Exception ex)
        {
            Debug.LogException(ex);
            // The null-conditional call skips reporting when no ErrorReporting instance exists,
            // but the local Debug log still happens first.
            Singleton<ErrorReporting>.I?.Report(ex);
        }

        internal static void Assert(bool condition, string message)
        {
            // Nothing is logged locally; without an ErrorReporting instance an assert has no
            // effect at all.
            Singleton<ErrorReporting>.I?.ReportAssert(condition, message);
        }

        internal static string AddTime(string message, string tag = "")
        {
            // Uses local time. For example, message "hi" with tag "Net" at 14:05:09.123 gives
            // "[14:05:09.123] [Net] hi", and with an empty tag gives "[14:05:09.123] hi".
            return
                $"[{DateTime.Now:HH:mm:ss.fff}]{(string.IsNullOrEmpty(tag) ? string.Empty : $" [{tag}]")} {message}";
        }

        private static string AddTag(string message, string tag = "")
        {
            // Gives the same tag and message part as AddTime without the time, and always starts
            // with a space, for example " [Net] hi".
            return (string.IsNullOrEmpty(tag) ? string.Empty : $" [{tag}]") + " " + message;
        }

        internal static void LogHomeworks(List<Homework> results)
        {
            // A null list logs nothing, and an empty list logs only the header line.
            if (results != null)
            {
                Log(StringEx.AddColorTag("Homework list:", Colors.DarkGreen, true));
                foreach (Homework homework in results)
                {
                    // One line per homework, in list order.
                    Log(
                        $"Homework id: {homework.id}; date: {homework.date} created: {homework.created} updated: {homework.updated} order: {homework.order}");
                }
            }
        }
    }
}
