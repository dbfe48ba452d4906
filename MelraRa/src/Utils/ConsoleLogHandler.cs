/*
 * Unity ILogHandler that writes every log call to the process's standard streams instead of
 * Unity's own log. Each formatted line gets a severity prefix and a timestamp from
 * DebugEx.AddTime. Errors, exceptions and asserts go to standard error, and everything else goes
 * to standard output.
 */
using System;
using UnityEngine;

namespace Utils
{
    internal sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
        {
            string prefix;
            bool useStdErr;

            // Error and Exception share one prefix, so the text alone does not tell them apart.
            if (logType == LogType.Error || logType == LogType.Exception)
            {
                prefix = "[ERROR]";
                useStdErr = true;
            }
            else if (logType == LogType.Assert)
            {
                prefix = "[ASSERT]";
                useStdErr = true;
            }
            else if (logType == LogType.Warning)
            {
                prefix = "[WARN]";
                useStdErr = false;
            }
            else
            {
                // Plain Log messages get no prefix, so the line still starts with the joining
                // space, for example " [12:00:00.000] msg".
                prefix = "";
                useStdErr = false;
            }

            // string.Format runs only when arguments are given, so a message that contains literal
            // braces and has no arguments is printed as-is instead of throwing a FormatException.
            string msg = args.Length != 0 ? string.Format(format, args) : format;
            if (useStdErr)
                Console.Error.WriteLine(prefix + " " + DebugEx.AddTime(msg));
            else
                Console.WriteLine(prefix + " " + DebugEx.AddTime(msg));
        }

        public void LogException(Exception exception, UnityEngine.Object context)
        {
            // The context object is ignored, and the exception's ToString (type, message and stack
            // trace) is written without a timestamp.
            Console.Error.WriteLine("[EXCEPTION] {0}", exception);
        }
    }
}
