/*
 * Central sink for telemetry reports: callers pass frames, discrete events, FSM samples,
 * superseded callbacks and sweeps, each keyed by MAC. Every entry point returns at once unless
 * EAnomalyConfig.Enabled is set, and it swallows any exception. It then finds or creates the
 * device context, updates it and runs the matching detectors through the registry. Emit seals each
 * accepted record as its own gzipped NDJSON envelope in the spool, then feeds the fleet rate
 * counter and seals that counter's summary when one comes back. The number of device contexts is
 * capped, and the least recently seen one is evicted to make room.
 */
using System;
using System.Collections.Generic;

namespace MelraRa.Telemetry
{
    /// <summary>
    /// Report-level fields copied into every sealed envelope. UtcNowMs can be replaced to control
    /// the timestamps put on records and envelopes.
    /// </summary>
    public sealed class EnvelopeMeta
    {
        public string InstallId = "inst";
        public string SessionId = "sess";
        public int? UserId;
        public string AppVersion, BuildFlavor, Platform, UnityVersion;
        public string HashedMac;       // optional report-level tablet Wi-Fi identity
        public string TabletSsid;
        public bool FullCapture;
        public Func<long> UtcNowMs = DefaultNow;
        static long DefaultNow() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    }

    /// <summary>
    /// Anomaly monitor core: collects per-device frames, events and FSM transitions,
    /// runs the detectors and seals every accepted anomaly to the spool.
    /// </summary>
    public sealed class EAnomalyMonitor
    {
        readonly DetectorRegistry _reg;
        readonly AnomalySpool _spool;
        readonly byte[] _salt;
        readonly EnvelopeMeta _meta;
        /// <summary>
        /// Batch sequence that advances only when an envelope is actually written to the spool.
        /// </summary>
        int _seq;
        /// <summary>
        /// Single shared instance, set by BootDefault; nothing in this class clears it.
        /// </summary>
        public static EAnomalyMonitor I;

        /// <summary>Unity bootstrap: idempotent. Call from a MonoBehaviour.Awake.</summary>
        public static void BootDefault(string spoolDir, byte[] sealKey, EnvelopeMeta meta = null)
        {
            // A second call is ignored even when it passes a different directory, key or meta.
            if (I != null) return;
            I = new EAnomalyMonitor(new AnomalySpool(spoolDir, AnomalyLimits.SpoolTotalBytes),
                                    sealKey, meta);
        }

        public EAnomalyMonitor(AnomalySpool spool, byte[] salt, EnvelopeMeta meta)
        {
            // Spool and _spool hold the same object, so the upload driver pumps exactly the spool
            // this monitor seals into.
            _spool = spool; Spool = spool;
            _salt = salt ?? new byte[0];
            _meta = meta ?? new EnvelopeMeta();
            _reg = BuildRegistry();
        }

        public AnomalySpool Spool { get; }
        public int SealedCount { get; private set; }
        public int ObservedFrames { get; private set; }
        readonly FleetController _fleet = new FleetController();   // F2 rolling window

        readonly Dictionary<string, DeviceContext> _byMac = new Dictionary<string, DeviceContext>();

        public void OnFrameRecv(string mac, string ip, byte dataId, bool knownDataId,
                                byte[] frame, bool crcOk, long nowMono)
        {
            if (!EAnomalyConfig.Enabled) return;
            try
            {
                // The context is updated before the detectors run, so they see this frame in
                // LastFrameMono and in the recorder.
                var d = Ctx(mac);
                d.Ip = ip;
                d.LastFrameMono = nowMono;
                ObservedFrames++;
                // The raw-context flag passed to Summarise is true only when both the envelope's
                // FullCapture and the global AllowRawContext are set.
                var fs = Redactor.Summarise("recv", dataId, frame, crcOk,
                                            _meta.FullCapture && EAnomalyConfig.AllowRawContext, _salt);
                d.Recorder.PushFrame(fs);
                var ev = new EventCtx { Kind = "recv", NowMono = nowMono,
                                        DataOrCmd = dataId, KnownDataId = knownDataId, Frame = fs };
                Emit(_reg.RunEvent(ev, d, CurrentFleet()), nowMono);
            }
            catch { }
        }

        public void OnEvent(string mac, string kind, long nowMono)
        {
            if (!EAnomalyConfig.Enabled) return;
            try
            {
                var d = Ctx(mac);
                // Counters change before the detectors run. "assign-designed" raises only
                // AssignCount, while plain "assign" raises both counters, which is why the
                // double-assign check fires at a count of 2.
                if (kind == "assign" || kind == "assign-designed") d.AssignCount++;
                if (kind == "assign") d.UndesignedAssigns++;
                // Power-off stamps the tombstone start that the power-off touch check measures
                // from. Disconnect times are added here and pruned later by the disconnect-storm
                // sweep.
                if (kind == "poweroff") d.PowerOffMono = nowMono;
                if (kind == "disconnect") d.DisconnectTimes.Add(nowMono);
                var ev = new EventCtx { Kind = kind, NowMono = nowMono, KnownDataId = true };
                Emit(_reg.RunEvent(ev, d, CurrentFleet()), nowMono);
            }
            catch { }
        }

        /// <summary>
        /// E/connection transitions: copies the sampled loop state into the device context
        /// and records it on the device's flight-recorder tape.
        /// </summary>
        public void OnFsm(string mac, AnomalyFsmStep step, long nowMono)
        {
            if (!EAnomalyConfig.Enabled) return;
            try
            {
                var d = Ctx(mac);
                // The previous tick state and connection flag are saved before the copy, so the
                // edges can be detected afterwards.
                var prevTick = d.TickFSM;
                var wasConnected = d.TransportConnected;
                d.Mode = step.Mode; d.TickFSM = step.TickFSM; d.Status = step.Status;
                d.TestStepState = step.TestStepState;
                d.IsConnected = step.IsConnected; d.TransportConnected = step.TransportConnected;
                d.NeedAssign = step.NeedAssign; d.Assigning = step.Assigning;
                d.SocketDeleted = step.SocketDeleted; d.ReconnectCount = step.ReconnectCount;
                // Generation change RESETS the per-generation assign count (multi-DC churn on
                // one MAC is normal, not a race). Ownership is likewise per-generation.
                if (d.Generation != step.Generation) { d.AssignCount = 0; d.UndesignedAssigns = 0; d.OwnershipKnown = false; }
                d.Generation = step.Generation;
                if (step.TransportConnected && !string.IsNullOrEmpty(step.Status))
                    d.OwnershipKnown = true;   // Status can only arrive from a reply
                // The entry time moves only when the tick state changes. Repeated samples in
                // Reconnect keep the first entry time, which is what the stuck check measures
                // from.
                if (prevTick != step.TickFSM) d.TickFsmEnteredMono = nowMono;
                // Set only when the transport goes from disconnected to connected; staying
                // connected keeps the first timestamp.
                if (!wasConnected && step.TransportConnected) d.ConnectedMono = nowMono;
                step.MonoMs = nowMono;
                // FSM samples run no detector; the new state is checked on the next Sweep.
                d.Recorder.SampleFsm(step);
            }
            catch { }
        }

        /// <summary>E4: reports a callback from a superseded/deleted socket.</summary>
        public void ReportSupersededCallback(string mac, string kind, long nowMono)
        {
            if (!EAnomalyConfig.Enabled) return;
            try
            {
                // A null MAC is tracked under "?", so all such callbacks share one context.
                var d = Ctx(mac ?? "?");
                var ev = new EventCtx { Kind = kind ?? "callback", NowMono = nowMono,
                                        KnownDataId = true, Superseded = true };
                Emit(_reg.RunEvent(ev, d, CurrentFleet()), nowMono);
            }
            catch { }
        }

        public void Sweep(long nowMono)
        {
            if (!EAnomalyConfig.Enabled) return;
            try
            {
                var f = CurrentFleet();
                // One FleetContext is computed up front and shared by every device in this pass.
                // The try wraps the whole loop, so an exception while sealing stops the remaining
                // devices for this pass.
                var ds = new List<DeviceContext>(_byMac.Values);
                for (int i = 0; i < ds.Count; i++)
                    Emit(_reg.RunSweep(nowMono, ds[i], f), nowMono);
            }
            catch { }
        }

        public string LastSealedCode { get; private set; }

        void Emit(IEnumerable<AnomalyRecord> recs, long nowMono)
        {
            foreach (var r in recs)
            {
                // Set before sealing, even in shadow mode. Fleet summaries sealed just below do
                // not update it.
                LastSealedCode = r.Code;
                SealOne(r);
                // F2: fleet back-pressure over the rolling window.
                var summary = _fleet.OnAnomaly(CurrentFleet(), nowMono);
                if (summary != null) SealOne(summary);
            }
        }

        void SealOne(AnomalyRecord r)
        {
            // Shadow mode counts the record as sealed but writes nothing and leaves the batch
            // sequence unchanged.
            if (EAnomalyConfig.ShadowMode) { SealedCount++; return; }
            _seq++;
            r.UtcMs = _meta.UtcNowMs();
            var env = new AnomalyEnvelope
            {
                SentUtcMs = _meta.UtcNowMs(),
                AppVersion = _meta.AppVersion, BuildFlavor = _meta.BuildFlavor,
                Platform = _meta.Platform, UnityVersion = _meta.UnityVersion,
                InstallId = _meta.InstallId, UserId = _meta.UserId,
                HashedMac = _meta.HashedMac, TabletSsid = _meta.TabletSsid,
                SessionId = _meta.SessionId, BatchSeq = _seq,
                FullCapture = _meta.FullCapture,
                Records = { r }
            };
            var bytes = AnomalyGzip.Compress(AnomalyEnvelopeWriter.ToNdjson(env));
            // One record per envelope and per spool file, keyed by install, session and sequence
            // number.
            _spool.SealIncident(bytes, AnomalySpool.BatchKey(_meta.InstallId, _meta.SessionId, _seq));
            SealedCount++;
        }

        DeviceContext Ctx(string mac)
        {
            DeviceContext d;
            if (!_byMac.TryGetValue(mac, out d))
            {
                // Eviction happens only when a new MAC arrives at the cap. A linear scan picks the
                // context with the smallest LastSeenMono.
                if (_byMac.Count >= AnomalyLimits.ContextLruCap)
                {
                    // Evict least-recently-seen.
                    string worst = null; long oldest = long.MaxValue;
                    foreach (var kv in _byMac)
                        if (kv.Value.LastSeenMono < oldest) { oldest = kv.Value.LastSeenMono; worst = kv.Key; }
                    if (worst != null) _byMac.Remove(worst);
                }
                d = new DeviceContext { Mac = mac, Recorder = new FlightRecorder(new ConnectionIdentity()) };
                _byMac[mac] = d;
            }
            // Stamped with wall-clock UTC ticks, not the caller's nowMono, on every lookup
            // including the first. Eviction compares these stamps only with one another.
            d.LastSeenMono = DateTime.UtcNow.Ticks; // used for least-recently-seen eviction
            return d;
        }

        FleetContext CurrentFleet()
        {
            int unhealthy = 0;
            foreach (var kv in _byMac)
                if (!kv.Value.TransportConnected || kv.Value.Quarantined) unhealthy++;
            return new FleetContext { DeviceCount = _byMac.Count, UnhealthyCount = unhealthy };
        }

        static DetectorRegistry BuildRegistry()
        {
            // RunEvent and RunSweep call the detectors in the order they are added here, and their
            // records are sealed in that order.
            var r = new DetectorRegistry();
            r.AddEvent(new UnknownDataIdDetector());
            r.AddEvent(new AssignBeforeOwnershipDetector());
            r.AddEvent(new DoubleAssignDetector());
            r.AddEvent(new AssignFailNoQuarantineDetector());
            r.AddEvent(new MultiGenerationDetector());
            r.AddEvent(new GlobalDisableDetector());
            r.AddEvent(new SupersededCallbackDetector());
            r.AddEvent(new PowerOffTouchDetector());
            // Category D
            r.AddEvent(new TimeSyncRateDetector());
            r.AddSweep(new FsmStuckDetector());
            r.AddSweep(new DisconnectStormDetector());
            r.AddSweep(new SilentSocketDetector());
            r.AddSweep(new PingTimeoutDetector());
            r.AddSweep(new MacAbandonedDetector());
            r.AddSweep(new AssignTimeoutDetector());
            r.AddSweep(new FleetDegradationDetector());
            return r;
        }
    }
}
