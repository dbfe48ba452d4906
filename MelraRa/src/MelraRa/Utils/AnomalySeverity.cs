/*
 * Keeps process-wide tallies of named anomaly kinds. Expected increments both a per-kind total and
 * a per-(MAC, kind) total, then logs a warning. CountOf reads either tally, and Conserved checks
 * that the per-device totals for a set of MACs add up to the kind's total. The state is static and
 * shared by all callers until ResetForTests clears it.
 */
using System.Collections.Generic;
using Utils;

namespace MelraRa.Utils
{
    /// <summary>
    /// Anomaly kinds plus aggregate and per-device counters. Every report increments both the
    /// aggregate and the per-MAC tally; no operation decrements either.
    /// </summary>
    public static class AnomalySeverity
    {
        public const string WrongCrc = "wrong-crc";
        public const string MalformedFrame = "malformed-frame";
        public const string AssignAmbiguous = "assign-ambiguous";
        public const string AssignNotMatched = "assign-not-matched";
        public const string AssignBusy = "assign-busy";
        public const string Tc1Nack = "tc1-nack";
        public const string Tc1AckTimeout = "tc1-ack-timeout";
        public const string Tc1StaleAck = "tc1-stale-ack";
        public const string Tc1StaleResult = "tc1-stale-result";
        public const string Tc1LateResult = "tc1-late-result";
        public const string Tc1DuplicateResult = "tc1-duplicate-result";
        public const string RegistryEvictLive = "registry-evict-live";
        public const string TaskSuperseded = "task-superseded";
        public const string TeardownUnconfirmed = "teardown-unconfirmed";
        public const string TeardownLateConfirm = "teardown-late-confirm";
        public const string IdentityMismatch = "identity-mismatch";
        public const string TransportError = "transport-error";

        /// <summary>
        /// This maps each kind to its total across all devices.
        /// </summary>
        private static readonly Dictionary<string, int> _counts = new Dictionary<string, int>();
        /// <summary>
        /// Keys have the form mac + "|" + kind, for example "AA|wrong-crc". A null MAC becomes the
        /// empty string, so all null-MAC reports share one key per kind.
        /// </summary>
        private static readonly Dictionary<string, int> _perMac = new Dictionary<string, int>();

        public static void Expected(string mac, string kind, string detail)
        {
            // An unseen kind reads as 0, so its first report stores 1.
            int v; _counts.TryGetValue(kind, out v); _counts[kind] = v + 1;
            string key = (mac ?? string.Empty) + "|" + kind;
            int pv; _perMac.TryGetValue(key, out pv); _perMac[key] = pv + 1;
            DebugEx.LogWarning("[anomaly:" + kind + "] " + mac + " " + detail);
        }

        public static int CountOf(string kind)
        {
            int v; _counts.TryGetValue(kind, out v); return v;
        }

        public static int CountOf(string mac, string kind)
        {
            // This builds the same key as Expected, so a null MAC reads the empty-string tally.
            int v; _perMac.TryGetValue((mac ?? string.Empty) + "|" + kind, out v); return v;
        }

        /// <summary>Whether the kind's aggregate equals the sum of the per-device tallies over
        /// the supplied macs.</summary>
        public static bool Conserved(string kind, params string[] macs)
        {
            // Example: wrong-crc reported twice for A and once for B gives a total of 3. Conserved
            // for A and B is true, but for A alone it is false. With no MACs given, the result is
            // true only when the total is 0.
            int s = 0;
            foreach (string m in macs) s += CountOf(m, kind);
            return s == CountOf(kind);
        }

        /// <summary>
        /// This clears both dictionaries together, so the two tallies stay consistent.
        /// </summary>
        public static void ResetForTests() { _counts.Clear(); _perMac.Clear(); }
    }
}
