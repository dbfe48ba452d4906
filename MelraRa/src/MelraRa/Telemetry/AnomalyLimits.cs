/*
 * Gathers the anomaly-telemetry limits as compile-time int constants. Names ending in Bytes are
 * byte caps for the spool, ready files and batches, and names ending in Ms are millisecond
 * timeouts, windows and intervals. The rest are counts such as tape depths, the context cache cap,
 * storm and time-sync limits, and fleet thresholds.
 */
namespace MelraRa.Telemetry
{
    public static class AnomalyLimits
    {
        public const int SpoolTotalBytes = 204800;
        public const int ReadyFileMaxBytes = 131072;
        public const int FsmTapeDepth = 16;
        public const int FsmTapeDepthDevCapture = 1;
        public const int FrameSummaryRingDepth = 24;
        public const int SweepIntervalMs = 1000;
        public const int DedupeWindowMs = 3000;
        public const int SilentSocketMs = 8000;
        public const int FsmStuckMs = 10000;
        public const int DisconnectStormN = 2;
        public const int DisconnectStormWindowMs = 120000;
        public const int UploadTimeoutMs = 15000;
        public const int PostWindowMs = 15000;
        public const int ContextLruCap = 64;
        public const int BatchRecords = 50;
        /// <summary>
        /// 98304 bytes is 96 KiB, which is below ReadyFileMaxBytes at 128 KiB.
        /// </summary>
        public const int BatchBytes = 98304;
        public const int BatchMs = 300000;
        /// <summary>
        /// 172800000 ms is 48 hours; it still fits in an int, whose maximum is 2147483647.
        /// </summary>
        public const int JwtExpiryGraceMs = 172800000;
        public const int PowerOffTombstoneMs = 30000;
        public const int MacAbandonMs = 30000;
        public const int AssignTimeoutMs = 10000;
        public const int PingTimeoutMs = 8000;
        public const int TimeSyncWindowMs = 60000;
        public const int TimeSyncMax = 3;
        public const int FleetUnhealthyPct = 50;
        public const int FleetSpikeCount = 20;
    }
}
