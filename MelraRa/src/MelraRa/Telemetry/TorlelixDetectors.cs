using System.Collections.Generic;

namespace MelraRa.Telemetry
{
    // ==== Category B ====

    /// <summary>B1: ASSIGN was sent while OwnershipKnown is still false.</summary>
    public sealed class AssignBeforeOwnershipDetector : IEventDetector
    {
        public AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            // Both designed and undesigned ASSIGNs count here, unlike B5.
            if (e.Kind != "assign" && e.Kind != "assign-designed") return null;
            if (d.OwnershipKnown) return null;
            return DetHelper.Make("B1_ASSIGN_BEFORE_OWNERSHIP", "Error", "ownership", d, e.NowMono,
                "ASSIGN before ownership evidence (gen " + d.Generation + ")");
        }
    }

    /// <summary>B5: undesigned ASSIGN observed on a device that already counted one.</summary>
    public sealed class DoubleAssignDetector : IEventDetector
    {
        public AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            // The counter is incremented before detectors run, so this fires only when the count
            // is at least 2, i.e. from the second undesigned ASSIGN. Designed ASSIGNs never count.
            if (e.Kind != "assign" || d.UndesignedAssigns < 2) return null;
            return DetHelper.Make("B5_DOUBLE_ASSIGN", "Error", "ownership", d, e.NowMono,
                "second ASSIGN in generation " + d.Generation + " (LIVE-1)");
        }
    }

    /// <summary>B3: AssignFail observed but device not quarantined.</summary>
    public sealed class AssignFailNoQuarantineDetector : IEventDetector
    {
        public AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            if (e.Kind != "assignfail") return null;
            if (d.Quarantined) return null;
            return DetHelper.Make("B3_ASSIGNFAIL_NO_QUARANTINE", "Warning", "ownership", d, e.NowMono,
                "assign failed but device not quarantined");
        }
    }

    /// <summary>B6: Cross-generation event (socket thread firing into a superseded nonce).</summary>
    public sealed class MultiGenerationDetector : IEventDetector
    {
        public AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            // A negative generation means the event carries none; events from the current or a
            // newer generation are not reported.
            if (e.EventGeneration < 0 || e.EventGeneration >= d.Generation) return null;
            return DetHelper.Make("B6_STALE_GENERATION", "Warning", "ownership", d, e.NowMono,
                "callback from superseded generation " + e.EventGeneration + " (current " + d.Generation + ")");
        }
    }

    // ==== Category E ====

    /// <summary>E1: TorleLixOn.write attempted to disable (denied in Teacher Pro; should never fire).</summary>
    public sealed class GlobalDisableDetector : IEventDetector
    {
        public AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            if (e.Kind != "globaldisable") return null;
            return DetHelper.Make("E1_GLOBAL_DISABLE_ATTEMPT", "Error", "fsm", d, e.NowMono,
                "attempted global disable (TorleLixOn write=false; effective still true in Teacher Pro)");
        }
    }

    /// <summary>E4: Callback from a socket that was already deleted/superseded.</summary>
    public sealed class SupersededCallbackDetector : IEventDetector
    {
        public AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            if (!e.Superseded) return null;
            return DetHelper.Make("E4_SUPERSEDED_CALLBACK", "Warning", "fsm", d, e.NowMono,
                "callback from a superseded/deleted socket (" + e.Kind + ")");
        }
    }

    /// <summary>E6: Device connected but protocol assignment never completed within timeout.</summary>
    public sealed class AssignTimeoutDetector : ISweepDetector
    {
        public AnomalyRecord OnSweep(long nowMono, DeviceContext d, FleetContext f)
        {
            // Requires a recorded connect time (not -1) and a transport that is still up with
            // assignment pending.
            if (!d.TransportConnected || !d.NeedAssign || d.ConnectedMono < 0) return null;
            if (d.Status != "Unassigned") return null;
            // Fires from 10000 ms after the connect time and then on every sweep until the state
            // changes, subject to coalescing.
            if (nowMono - d.ConnectedMono < AnomalyLimits.AssignTimeoutMs) return null;
            return DetHelper.Make("E6_ASSIGN_TIMEOUT", "Warning", "fsm", d, nowMono,
                "assign never completed within " + 10000 + "ms of connect");
        }
    }

    // ==== Category A ====
    /// <summary>A4: device touched within 30s of power-off tombstone.</summary>
    public sealed class PowerOffTouchDetector : IEventDetector
    {
        public AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            // A negative value means no power-off has been recorded for this device.
            if (d.PowerOffMono < 0) return null;
            // Only events in the first 30000 ms after power-off count; an event at 29999 ms fires,
            // one at 30000 ms does not.
            if (e.NowMono - d.PowerOffMono >= AnomalyLimits.PowerOffTombstoneMs) return null;
            // Only these kinds are counted as touches; received frames and other events are
            // ignored.
            if (e.Kind != "send" && e.Kind != "reconnect" && e.Kind != "scan" && e.Kind != "open" && e.Kind != "ping") return null;
            return DetHelper.Make("A4_POWEROFF_TOUCH", "Error", "fsm", d, e.NowMono,
                "device touched (" + e.Kind + ") " + (e.NowMono - d.PowerOffMono) + "ms into power-off tombstone");
        }
    }

    /// <summary>A1: Unknown DataId received.</summary>
    public sealed class UnknownDataIdDetector : IEventDetector
    {
        public AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            // Only received frames can carry an unknown DataId; other event kinds set KnownDataId
            // to true.
            if (e.Kind != "recv" || e.KnownDataId) return null;
            return new AnomalyRecord
            {
                MonoMs = e.NowMono, Mac = d.Mac, Ip = d.Ip, Category = "protocol",
                Code = "A1_UNKNOWN_DATAID", Severity = "Warning",
                Message = "unknown DataId " + (e.Frame != null ? e.Frame.DataId : "?"),
                Frames = e.Frame != null ? new List<FrameSummary> { e.Frame } : null
            };
        }
    }
}
