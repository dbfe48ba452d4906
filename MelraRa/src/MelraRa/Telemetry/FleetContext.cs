namespace MelraRa.Telemetry
{
    /// <summary>Cross-device (router/AP-level) triage inputs.</summary>
    public sealed class FleetContext
    {
        public int DeviceCount, UnhealthyCount;
        public int AnomaliesThisWindow;
        /// <summary>
        /// Set by FleetController and cleared when a new window opens.
        /// </summary>
        public bool BackPressure;   // F2: raised when the anomaly rate in the window spikes
    }
}
