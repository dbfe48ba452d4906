/*
 * Event kinds; ESMonitor.GetEventIcon matches each lowercased name to a sprite.
 */
namespace MelraRa.ObnoLio
{
    public enum MonitorEventType
    {
        Start,
        Alive,
        Ping,
        Send,
        Receive,
        normal,
        medium,
        warning
    }
}
