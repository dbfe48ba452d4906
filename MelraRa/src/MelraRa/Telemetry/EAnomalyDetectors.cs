/*
 * Connection-health checks that run on each sweep over one device's context. They read timestamps
 * that EAnomalyMonitor keeps there: disconnect times, when the transport connected and when the
 * last frame arrived. Each returns at most one record per call, or null when its condition does
 * not hold. Repeats across sweeps are thinned by the registry's dedupe window.
 */
namespace MelraRa.Telemetry
{
    // ==== Category C / H: connection detectors ====

    /// <summary>C1: 3+ disconnects per MAC in 2 min.</summary>
    public sealed class DisconnectStormDetector : ISweepDetector
    {
        public AnomalyRecord OnSweep(long nowMono, DeviceContext d, FleetContext f)
        {
            // Pruning happens here on each sweep, not when disconnects are added, so the count
            // covers only the last window. With a 120000 ms window, for example, disconnects at 0,
            // 40000 and 100000 seen by a sweep at 110000 make three and fire.
            while (d.DisconnectTimes.Count > 0 && nowMono - d.DisconnectTimes[0] > AnomalyLimits.DisconnectStormWindowMs)
                d.DisconnectTimes.RemoveAt(0);
            if (d.DisconnectTimes.Count <= 2) return null;
            return DetHelper.Make("C1_DISCONNECT_STORM", "Error", "connection", d, nowMono,
                d.DisconnectTimes.Count + " disconnects in " + 120000 + "ms");
        }
    }

    /// <summary>C3: TCP up but no first frame within 8s.</summary>
    public sealed class SilentSocketDetector : ISweepDetector
    {
        public AnomalyRecord OnSweep(long nowMono, DeviceContext d, FleetContext f)
        {
            // A negative ConnectedMono counts as no recorded connect. OnFsm sets it when
            // TransportConnected goes from false to true.
            if (!d.TransportConnected || d.ConnectedMono < 0) return null;
            if (d.LastFrameMono >= d.ConnectedMono) return null;   // a frame arrived since connect
            if (nowMono - d.ConnectedMono < AnomalyLimits.SilentSocketMs) return null;
            return DetHelper.Make("C3_SILENT_SOCKET", "Warning", "connection", d, nowMono,
                "connected but no first frame within " + 8000 + "ms");
        }
    }

    /// <summary>C7: ping interval elapsed with no traffic.</summary>
    public sealed class PingTimeoutDetector : ISweepDetector
    {
        public AnomalyRecord OnSweep(long nowMono, DeviceContext d, FleetContext f)
        {
            // Runs only once a frame has arrived since the current connect, leaving the
            // no-first-frame case to the silent-socket check. The two conditions exclude each
            // other for the same state.
            if (!d.TransportConnected || d.LastFrameMono < 0 || d.LastFrameMono < d.ConnectedMono) return null;
            if (nowMono - d.LastFrameMono < AnomalyLimits.PingTimeoutMs) return null;
            return DetHelper.Make("C7_PING_TIMEOUT", "Warning", "connection", d, nowMono,
                "no traffic for " + (nowMono - d.LastFrameMono) + "ms while connected");
        }
    }

    /// <summary>H3: known Mac not rediscovered within 30s and no reconnect attempts.</summary>
    public sealed class MacAbandonedDetector : ISweepDetector
    {
        public AnomalyRecord OnSweep(long nowMono, DeviceContext d, FleetContext f)
        {
            // Needs a device that was heard from at least once and is now not transport-connected.
            // The idle time is measured from its last frame.
            if (d.TransportConnected || d.Mac == null || d.LastFrameMono < 0) return null;
            if (nowMono - d.LastFrameMono < AnomalyLimits.MacAbandonMs) return null;
            // A non-zero reconnect count, as last copied from an FSM step, means reconnection is
            // under way, so nothing is reported.
            if (d.ReconnectCount != 0) return null;
            return DetHelper.Make("H3_MAC_ABANDONED", "Error", "connection", d, nowMono,
                "known MAC abandoned without rediscovery for " + (nowMono - d.LastFrameMono) + "ms");
        }
    }

}
