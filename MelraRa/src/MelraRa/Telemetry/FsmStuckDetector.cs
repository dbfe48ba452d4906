/*
 * Reports a device whose tick FSM has stayed in Reconnect for at least FsmStuckMs since entering
 * it, and attaches the flight recorder's FSM tape.
 */
namespace MelraRa.Telemetry
{
    /// <summary>E2: tickFSM stuck &gt;10s (Reconnect with no progress).</summary>
    public sealed class FsmStuckDetector : ISweepDetector
    {
        public AnomalyRecord OnSweep(long nowMono, DeviceContext d, FleetContext f)
        {
            if (d.TickFSM != "Reconnect" || d.TickFsmEnteredMono < 0) return null;
            if (nowMono - d.TickFsmEnteredMono < AnomalyLimits.FsmStuckMs) return null;
            // A capsule is sealed on the recorder each time this fires, even when the registry's
            // dedupe then drops the record.
            return new AnomalyRecord
            {
                MonoMs = nowMono, Mac = d.Mac, Category = "fsm", Code = "E2_FSM_STUCK_RECONNECT",
                Severity = "Error",
                Message = "tickFSM stuck in Reconnect for " + (nowMono - d.TickFsmEnteredMono) + "ms",
                FsmTape = d.Recorder != null ? d.Recorder.SealCapsule("E2_FSM_STUCK_RECONNECT", "Error").FsmTape : null
            };
        }
    }
}
