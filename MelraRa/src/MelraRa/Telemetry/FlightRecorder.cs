/*
 * Records a device connection's recent history for incident capture. SampleFsm stores a state
 * snapshot only when at least one compared field differs from the previous stored snapshot, and
 * tags it with a bit mask of what changed. PushFrame keeps the last few frame summaries, and Bump
 * counts named events. Both rings drop their oldest entry once they pass their depth. SealCapsule
 * copies the current rings and counters into a bundle and leaves the recorder as it was, so it can
 * be sealed again later.
 */
using System.Collections.Generic;
using MelraRa.Utils;

namespace MelraRa.Telemetry
{
    /// <summary>
    /// Per-device, per-connection flight recorder: an FSM ring, a frame ring and named counters.
    /// <see cref="SealCapsule"/> copies the rings and counters into an <see cref="IncidentBundle"/>.
    /// </summary>
    public sealed class FlightRecorder
    {
        /// <summary>
        /// Each flag stands for one field compared in Diff, and they combine into ChangedMask. For
        /// example, a change in Mode and ReconnectCount gives 1 | 512 = 513.
        /// </summary>
        public const int M_MODE = 1 << 0;
        public const int M_TICK = 1 << 1;
        public const int M_STATUS = 1 << 2;
        public const int M_TESTSTEP = 1 << 3;
        public const int M_ISCONN = 1 << 4;
        public const int M_TRANSPORT = 1 << 5;
        public const int M_NEEDASSIGN = 1 << 6;
        public const int M_ASSIGNING = 1 << 7;
        public const int M_SOCKDEL = 1 << 8;
        public const int M_RECONN = 1 << 9;
        public const int M_GEN = 1 << 10;
        /// <summary>
        /// This is eleven set bits (2047), which covers every flag above. SampleFsm uses it for the
        /// first sample.
        /// </summary>
        public const int M_ALL = (1 << 11) - 1;

        public readonly ConnectionIdentity Id;
        private readonly int _fsmDepth;
        private readonly int _frameDepth;

        /// <summary>
        /// This dictionary is public and mutable, and it is copied, not cleared, when a capsule is
        /// sealed.
        /// </summary>
        public readonly System.Collections.Generic.Dictionary<string, int> Counters
            = new System.Collections.Generic.Dictionary<string, int>();
        private readonly List<AnomalyFsmStep> _fsm = new List<AnomalyFsmStep>();
        private readonly List<FrameSummary> _frames = new List<FrameSummary>();
        /// <summary>
        /// This is a private copy of the last stored sample. A caller that later mutates the object
        /// it passed in changes the tape entry, but not the baseline for the next Diff.
        /// </summary>
        private AnomalyFsmStep _last;

        /// <summary>
        /// The default ring depths come from AnomalyLimits.
        /// </summary>
        public FlightRecorder(ConnectionIdentity id) : this(id, AnomalyLimits.FsmTapeDepth, AnomalyLimits.FrameSummaryRingDepth) { }

        public FlightRecorder(ConnectionIdentity id, int fsmDepth, int frameDepth)
        {
            Id = id;
            _fsmDepth = fsmDepth;
            _frameDepth = frameDepth;
        }

        public int FsmCount { get { return _fsm.Count; } }

        /// <summary>
        /// Persist an FSM sample when any compared field changed (the first sample always).
        /// Returns whether it was persisted.
        /// </summary>
        public bool SampleFsm(AnomalyFsmStep cur)
        {
            // A null _last means no sample has been stored yet, so all bits are marked changed. A
            // sample identical to the last stored one gives 0 and is dropped. Only the fields in
            // Diff count; MonoMs is not compared, so a later time alone never adds a step.
            int mask = _last == null ? M_ALL : Diff(_last, cur);
            if (mask == 0) return false;
            cur.ChangedMask = mask;
            // The tape works as a ring: after the add, any count past _fsmDepth removes the oldest
            // entry. With a depth of 0, nothing stays stored.
            _fsm.Add(cur); if (_fsm.Count > _fsmDepth) _fsm.RemoveAt(0);
            _last = Clone(cur);
            return true;
        }

        /// <summary>
        /// This uses the same drop-oldest rule as the FSM tape, bounded by _frameDepth.
        /// </summary>
        public void PushFrame(FrameSummary f) { _frames.Add(f); if (_frames.Count > _frameDepth) _frames.RemoveAt(0); }

        /// <summary>
        /// A missing counter reads as 0, so the first bump stores 1.
        /// </summary>
        public void Bump(string counter) { int v; Counters.TryGetValue(counter, out v); Counters[counter] = v + 1; }

        /// <summary>Snapshot of everything on the recorder right now. The rings and counters
        /// are copied into new collections and are not reset.</summary>
        public IncidentBundle SealCapsule(string triggerCode, string severity)
        {
            // The new lists and dictionary are separate, so later pushes don't change the bundle.
            // The step objects in the tape are still the same references.
            return new IncidentBundle
            {
                TriggerCode = triggerCode,
                Severity = severity,
                FsmTape = new List<AnomalyFsmStep>(_fsm),
                Frames = new List<FrameSummary>(_frames),
                Counters = new System.Collections.Generic.Dictionary<string, int>(Counters)
            };
        }

        /// <summary>
        /// Each field that differs between a and b sets its own flag, and the result is the OR of
        /// those flags.
        /// </summary>
        private static int Diff(AnomalyFsmStep a, AnomalyFsmStep b)
        {
            int m = 0;
            if (a.Mode != b.Mode) m |= M_MODE;
            if (a.TickFSM != b.TickFSM) m |= M_TICK;
            if (a.Status != b.Status) m |= M_STATUS;
            if (a.TestStepState != b.TestStepState) m |= M_TESTSTEP;
            if (a.IsConnected != b.IsConnected) m |= M_ISCONN;
            if (a.TransportConnected != b.TransportConnected) m |= M_TRANSPORT;
            if (a.NeedAssign != b.NeedAssign) m |= M_NEEDASSIGN;
            if (a.Assigning != b.Assigning) m |= M_ASSIGNING;
            if (a.SocketDeleted != b.SocketDeleted) m |= M_SOCKDEL;
            if (a.ReconnectCount != b.ReconnectCount) m |= M_RECONN;
            if (a.Generation != b.Generation) m |= M_GEN;
            return m;
        }

        /// <summary>
        /// This copies every field of the step, including MonoMs and ChangedMask, so _last is
        /// independent of the caller's object.
        /// </summary>
        private static AnomalyFsmStep Clone(AnomalyFsmStep s)
        {
            return new AnomalyFsmStep
            {
                MonoMs = s.MonoMs, ChangedMask = s.ChangedMask, Mode = s.Mode,
                TickFSM = s.TickFSM, Status = s.Status, TestStepState = s.TestStepState,
                IsConnected = s.IsConnected, TransportConnected = s.TransportConnected,
                NeedAssign = s.NeedAssign, Assigning = s.Assigning, SocketDeleted = s.SocketDeleted,
                ReconnectCount = s.ReconnectCount, Generation = s.Generation
            };
        }
    }
}
