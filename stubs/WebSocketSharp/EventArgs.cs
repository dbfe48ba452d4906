// Stands in for websocket-sharp's event arguments and its Logger (WebSocketSharp).
using System;
using System.Diagnostics;
using System.Text;

namespace WebSocketSharp
{
    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(bool text, byte[] rawData)
        {
            RawData = rawData;
            // A binary message has no text.
            Data = text ? Encoding.UTF8.GetString(rawData) : null;
        }

        public string Data { get; }
        public byte[] RawData { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }
        public Exception Exception { get; }
    }

    /// <summary>
    /// There is no WasClean here. websocket-sharp's CloseEventArgs also reports whether the close
    /// handshake completed.
    /// </summary>
    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public ushort Code { get; }
        public string Reason { get; }
    }

    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public class LogData
    {
        internal LogData(LogLevel level, StackFrame caller, string message)
        {
            Level = level;
            Caller = caller;
            Message = message;
        }

        public LogLevel Level { get; }
        public StackFrame Caller { get; }
        public string Message { get; }

        /// <summary>
        /// The time is taken when ToString runs. websocket-sharp's LogData fixes its Date at
        /// creation and prints the caller as type.method:line.
        /// </summary>
        public override string ToString() => $"{DateTime.Now}|{Level,-5}|{Caller?.GetMethod()?.Name}|{Message}";
    }

    /// <summary>
    /// Hands each message at Level or above to Output (to the console until one is set).
    /// </summary>
    public class Logger
    {
        public LogLevel Level { get; set; } = LogLevel.Error;
        public Action<LogData, string> Output { get; set; } = (data, path) => Console.WriteLine(data);

        /// <summary>
        /// Internal here, and without Trace or Debug. websocket-sharp's Logger offers all six as
        /// public methods.
        /// </summary>
        internal void Info(string message) => output(LogLevel.Info, message);
        internal void Warn(string message) => output(LogLevel.Warn, message);
        internal void Error(string message) => output(LogLevel.Error, message);
        internal void Fatal(string message) => output(LogLevel.Fatal, message);

        private void output(LogLevel level, string message)
        {
            if (level < Level)
                return;
            try
            {
                Output?.Invoke(new LogData(level, new StackFrame(2, true), message), null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(new LogData(LogLevel.Fatal, new StackFrame(0, true), ex.ToString()));
            }
        }
    }
}
