/*
 * Holds the anomaly telemetry schema version as a single string constant.
 */
using System;

namespace MelraRa.Telemetry
{
    public static class TelemetrySchema
    {
        public const string Version = "melrefen-anomaly/1";
    }
}
