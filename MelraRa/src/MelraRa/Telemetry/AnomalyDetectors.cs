/*
 * Runs the registered anomaly detectors and passes their results through a dedupe window keyed by
 * code and MAC. RunEvent calls every event detector for one observed event, and RunSweep calls
 * every sweep detector for one periodic pass. Both go through the detectors in the order they were
 * added and treat an exception as no finding. Both return only the records that Accept lets
 * through. Accept keeps its two dictionaries across both paths, so an event record and a sweep
 * record with the same Code and Mac suppress each other. DetHelper builds a record stamped with
 * the device's MAC and IP.
 */
using System.Collections.Generic;

namespace MelraRa.Telemetry
{
    public sealed class ConnectionIdentity
    {
        public int TorlelixIndex;
        public int WsIndex;
        public int Generation;
        public string InitialIp;
    }

    public sealed class DetectorRegistry
    {
        readonly List<IEventDetector> _event = new List<IEventDetector>();
        readonly List<ISweepDetector> _sweep = new List<ISweepDetector>();

        public void AddEvent(IEventDetector d) { _event.Add(d); }
        public void AddSweep(ISweepDetector d) { _sweep.Add(d); }

        public IEnumerable<AnomalyRecord> RunEvent(EventCtx e, DeviceContext d, FleetContext f)
        {
            var outs = new List<AnomalyRecord>();
            for (int i = 0; i < _event.Count; i++)
            {
                AnomalyRecord r = null;
                // A detector that throws counts as returning null, so the detectors after it in
                // the list still run.
                try { r = _event[i].OnEvent(e, d, f); } catch { r = null; }
                if (r != null && Accept(r, e.NowMono)) outs.Add(r);
            }
            return outs;
        }

        public IEnumerable<AnomalyRecord> RunSweep(long nowMono, DeviceContext d, FleetContext f)
        {
            var outs = new List<AnomalyRecord>();
            for (int i = 0; i < _sweep.Count; i++)
            {
                AnomalyRecord r = null;
                try { r = _sweep[i].OnSweep(nowMono, d, f); } catch { r = null; }
                if (r != null && Accept(r, nowMono)) outs.Add(r);
            }
            return outs;
        }

        readonly Dictionary<string, long> _lastEmit = new Dictionary<string, long>();

        /// <summary>
        /// Per-(code|mac) coalescing window. Repeats inside the window are COUNTED rather
        /// than silently dropped.
        /// </summary>
        readonly Dictionary<string, int> _coalesced = new Dictionary<string, int>();

        /// <summary>
        /// Accepts when the key was never seen or its last accepted record is at least
        /// DedupeWindowMs old, and stores nowMono as the new emit time. Otherwise it bumps the
        /// coalesced counter and rejects. The window runs from the last accepted record, not the
        /// last repeat. With a 5000 ms window, for example: accept at 0, reject at 3000 and 4999,
        /// accept at 5000.
        /// </summary>
        bool Accept(AnomalyRecord r, long nowMono)
        {
            var key = r.Code + "|" + r.Mac;
            long last;
            if (_lastEmit.TryGetValue(key, out last) && nowMono - last < AnomalyLimits.DedupeWindowMs)
            {
                // For a new key TryGetValue leaves c at 0, so the first repeat stores 1.
                int c; _coalesced.TryGetValue(key, out c);
                _coalesced[key] = c + 1;
                return false;
            }
            _lastEmit[key] = nowMono;
            return true;
        }

        /// <summary>How many repeats of (code|mac) were coalesced.</summary>
        public int CoalescedCount(string code, string mac)
        {
            // Returns 0 for a pair that was never coalesced; nothing here ever resets the counts.
            int c; _coalesced.TryGetValue(code + "|" + mac, out c);
            return c;
        }
    }

    internal static class DetHelper
    {
        public static AnomalyRecord Make(string code, string sev, string cat, DeviceContext d,
            long mono, string msg, List<FrameSummary> frames = null, List<AnomalyFsmStep> tape = null)
        {
            return new AnomalyRecord
            {
                MonoMs = mono, Mac = d.Mac, Ip = d.Ip, Category = cat,
                Code = code, Severity = sev, Message = msg,
                Frames = frames, FsmTape = tape
            };
        }
    }
}
