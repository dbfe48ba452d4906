/*
 * Holds one device's connection state as plain fields, with no logic of its own: its MAC and IP,
 * identity and flight recorder, and the same eleven FSM fields that FlightRecorder compares
 * between samples. It also keeps assignment and reconnect counters, monotonic timestamps, and
 * growing lists of disconnect and time-sync times.
 */
using System.Collections.Generic;

namespace MelraRa.Telemetry
{
    /// <summary>Per-device connection state tracked by the telemetry.</summary>
    public sealed class DeviceContext
    {
        public string Mac;
        public string Ip;
        public ConnectionIdentity Identity;
        public FlightRecorder Recorder;
        public string Mode;
        public string TickFSM;
        public string Status;
        public string TestStepState;
        public bool IsConnected;
        public bool TransportConnected;
        public bool NeedAssign;
        public bool Assigning;
        public bool SocketDeleted;
        public int ReconnectCount;
        public int Generation;
        public bool OwnershipKnown;
        public long LastSeenMono;
        public int UndesignedAssigns;
        public int AssignCount;
        public bool Quarantined;
        /// <summary>
        /// These four timestamps start at -1, while LastSeenMono starts at 0. A check for -1
        /// therefore only tells an untouched value apart for these four fields.
        /// </summary>
        public long LastFrameMono = -1L;
        public long TickFsmEnteredMono = -1L;
        public long ConnectedMono = -1L;
        public long PowerOffMono = -1L;
        /// <summary>
        /// Both lists are readonly references, but nothing here bounds their length; callers add
        /// and trim the entries themselves.
        /// </summary>
        public readonly List<long> DisconnectTimes = new List<long>();
        public readonly List<long> TimeSyncTimes = new List<long>();
    }
}
