/*
 * Results an upload attempt can end with; Delivered is value zero.
 */
using MelraRa.Utils;

namespace MelraRa.Telemetry
{
    public enum UploadOutcome
    {
        Delivered,
        Busy,
        Skipped,
        Empty,
        AuthPaused,
        Retry,
    }
}
