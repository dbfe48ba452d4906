/*
 * Holds a per-device time-sync rate check run on events, a fleet-wide health check run on sweeps,
 * and the window counter that EAnomalyMonitor calls after each accepted anomaly. The time-sync
 * check keeps its timestamps in the device context. The fleet checks read, and sometimes write,
 * the FleetContext they are given.
 */
namespace MelraRa.Telemetry
{
    /// <summary>D3: more than 3 time-sync requests within a minute.</summary>
    public sealed class TimeSyncRateDetector : IEventDetector
    {
        public AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            if (e.Kind != "timesync") return null;
            // The timestamp is added first; pruning then drops entries older than the window from
            // the front, which relies on times arriving in increasing order. If TimeSyncMax were
            // 3, the fourth sync inside the window would fire. Each later sync would fire again
            // while more than three remain, subject to the registry's dedupe.
            d.TimeSyncTimes.Add(e.NowMono);
            while (d.TimeSyncTimes.Count > 0 && e.NowMono - d.TimeSyncTimes[0] > AnomalyLimits.TimeSyncWindowMs) d.TimeSyncTimes.RemoveAt(0);
            if (d.TimeSyncTimes.Count <= AnomalyLimits.TimeSyncMax) return null;
            return DetHelper.Make("D3_TIME_SYNC_STORM", "Warning", "device", d, e.NowMono,
                $"{d.TimeSyncTimes.Count} time-sync reqs in {60000}ms");
        }
    }

    /// <summary>F1: >50% of the fleet unhealthy simultaneously = AP/router event.</summary>
    public sealed class FleetDegradationDetector : ISweepDetector
    {
        public AnomalyRecord OnSweep(long nowMono, DeviceContext d, FleetContext f)
        {
            if (f == null || f.DeviceCount <= 0) return null;
            // Integer division truncates. With a limit of 50: 6 of 10 gives 60 and fires, 51 of
            // 100 gives 51 and fires, 5 of 10 gives exactly 50 and does not.
            if (f.UnhealthyCount * 100 / f.DeviceCount <= AnomalyLimits.FleetUnhealthyPct) return null;
            // The record has no Mac, so the registry keys it as the code followed by "|" alone.
            // Because the sweep runs this detector once per device, the dedupe window collapses
            // those calls into one record per window.
            return new AnomalyRecord
            {
                MonoMs = nowMono, Category = "fleet", Code = "F1_FLEET_DEGRADATION",
                Severity = "Error",
                Message = $"{f.UnhealthyCount}/{f.DeviceCount} devices unhealthy (AP/router?)"
            };
        }
    }

    /// <summary>F2: anomaly count over a rolling 2-minute window; above 20, summarise once.</summary>
    public sealed class FleetController
    {
        long _windowStart = -1;
        int _count;
        bool _summarised;

        /// <summary>Called per anomaly; returns a summary record at most once per window.</summary>
        public AnomalyRecord OnAnomaly(FleetContext f, long nowMono)
        {
            // The window is fixed, not sliding. It starts at the first anomaly and resets once
            // 120000 ms have passed, clearing the count, the summary flag and BackPressure.
            if (_windowStart < 0 || nowMono - _windowStart >= 120000)
            {
                _windowStart = nowMono; _count = 0; _summarised = false;
                if (f != null) f.BackPressure = false;
            }
            _count++;
            // The count and BackPressure are written onto whatever FleetContext the caller passes.
            // A null context is tolerated, and then only the internal counters change.
            if (f != null) f.AnomaliesThisWindow = _count;

            // With a spike count of 20, the 21st anomaly in a window returns the summary. The 22nd
            // and later return null until the window resets.
            if (_count > AnomalyLimits.FleetSpikeCount && !_summarised)
            {
                _summarised = true;
                if (f != null) f.BackPressure = true;
                return new AnomalyRecord
                {
                    MonoMs = nowMono, Category = "fleet", Code = "F2_ANOMALY_RATE_SPIKE",
                    Severity = "Info", Message = _count + " anomalies/window - raising coalescing (back-pressure)"
                };
            }
            return null;
        }
    }
}
