/*
 * Kinds of WebSocket log message; OnLogMessage passes one along with the message text.
 */
namespace MelraRa.Utils
{
    public enum WSLogType
    {
        Normal,
        Send,
        Received,
        Warning,
        Error
    }
}
