/*
 * Defines the JSON shape of an anomaly upload: an AnomalyEnvelope header describing install,
 * session and build, followed by AnomalyRecord entries that may carry a scenario, a tape of FSM
 * steps, frame summaries and counters. The Newtonsoft attributes fix the wire names, and
 * NullValueHandling.Ignore drops optional members from the output when they are unset.
 * IncidentBundle groups the same tape, frame and counter lists with an incident id, trigger code
 * and severity, but it has no JSON attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelraRa.Telemetry
{
    /// <summary>
    /// The header line of a batch. Records is not serialized inside it; the writer emits each
    /// record as its own line, and RecordCount tells a reader how many lines follow.
    /// </summary>
    public sealed class AnomalyEnvelope
    {
        /// <summary>
        /// Type and Schema default to fixed strings, so every header carries them without being
        /// set.
        /// </summary>
        [JsonProperty("type")]       public string Type = "envelope";
        [JsonProperty("schema")]     public string Schema = "eabacus-anomaly/1";
        [JsonProperty("sentUtcMs")]  public long SentUtcMs;
        [JsonProperty("appVersion")] public string AppVersion;
        [JsonProperty("buildFlavor")]public string BuildFlavor;
        [JsonProperty("platform")]   public string Platform;
        [JsonProperty("unityVersion")]public string UnityVersion;
        [JsonProperty("installId")]  public string InstallId;
        [JsonProperty("userId", NullValueHandling = NullValueHandling.Ignore)]
                                     public int? UserId;     // только когда известен — НЕ 0
        [JsonProperty("hashedMac", NullValueHandling = NullValueHandling.Ignore)]
                                     public string HashedMac;
        [JsonProperty("tabletSsid", NullValueHandling = NullValueHandling.Ignore)]
                                     public string TabletSsid;
        [JsonProperty("sessionId")]  public string SessionId;
        [JsonProperty("batchSeq")]   public int BatchSeq;
        [JsonProperty("fullCapture")]public bool FullCapture;
        /// <summary>
        /// Records starts as an empty list; if it is set to null, RecordCount reports 0 and the
        /// writer outputs only the header line.
        /// </summary>
        [JsonIgnore] public List<AnomalyRecord> Records = new List<AnomalyRecord>();
        [JsonProperty("recordCount")] public int RecordCount => Records == null ? 0 : Records.Count;
    }

    /// <summary>
    /// One anomaly line. Device fields are nullable and are left out of the JSON when unknown, so a
    /// real 0 stays distinct from an absent value.
    /// </summary>
    public sealed class AnomalyRecord
    {
        [JsonProperty("utcMs")]    public long UtcMs;
        [JsonProperty("monoMs")]   public long MonoMs;
        [JsonProperty("mac", NullValueHandling = NullValueHandling.Ignore)]
                                   public string Mac;
        [JsonProperty("ip", NullValueHandling = NullValueHandling.Ignore)]
                                   public string Ip;
        [JsonProperty("deviceNumber", NullValueHandling = NullValueHandling.Ignore)]
                                   public int? DeviceNumber;
        [JsonProperty("fw", NullValueHandling = NullValueHandling.Ignore)]
                                   public int? Fw;
        [JsonProperty("fwSub", NullValueHandling = NullValueHandling.Ignore)]
                                   public int? FwSub;
        [JsonProperty("hw", NullValueHandling = NullValueHandling.Ignore)]
                                   public int? Hw;
        [JsonProperty("rssi", NullValueHandling = NullValueHandling.Ignore)]
                                   public int? Rssi;
        [JsonProperty("battery", NullValueHandling = NullValueHandling.Ignore)]
                                   public int? Battery;
        [JsonProperty("category")] public string Category;
        [JsonProperty("code")]     public string Code;
        [JsonProperty("severity")] public string Severity;
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
                                   public string Message;
        [JsonProperty("incidentId", NullValueHandling = NullValueHandling.Ignore)]
                                   public string IncidentId;
        /// <summary>
        /// Scenario, FsmTape, Frames and Counters are the optional payload of a record; each is
        /// omitted while null.
        /// </summary>
        [JsonProperty("scenario", NullValueHandling = NullValueHandling.Ignore)]
                                   public AnomalyScenario Scenario;
        [JsonProperty("fsmTape", NullValueHandling = NullValueHandling.Ignore)]
                                   public List<AnomalyFsmStep> FsmTape;
        [JsonProperty("frames", NullValueHandling = NullValueHandling.Ignore)]
                                   public List<FrameSummary> Frames;
        [JsonProperty("counters", NullValueHandling = NullValueHandling.Ignore)]
                                   public Dictionary<string, int> Counters;
    }

    /// <summary>
    /// Where in a game the anomaly happened: the mode and FSM phase as strings and the step as an
    /// int.
    /// </summary>
    public sealed class AnomalyScenario
    {
        [JsonProperty("gameMode")] public string GameMode;
        [JsonProperty("step")]     public int Step;
        [JsonProperty("fsmPhase")] public string FsmPhase;
    }

    /// <summary>
    /// One entry of an FSM tape. The four string fields are dropped when null, while the bools and
    /// ints are always written, so false and 0 appear explicitly.
    /// </summary>
    public sealed class AnomalyFsmStep
    {
        [JsonProperty("monoMs")]      public long MonoMs;
        [JsonProperty("changedMask")] public int ChangedMask;
        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
                                      public string Mode;
        [JsonProperty("tickFSM", NullValueHandling = NullValueHandling.Ignore)]
                                      public string TickFSM;
        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
                                      public string Status;
        [JsonProperty("testStepState", NullValueHandling = NullValueHandling.Ignore)]
                                      public string TestStepState;
        [JsonProperty("isConnected")] public bool IsConnected;
        [JsonProperty("transportConnected")] public bool TransportConnected;
        [JsonProperty("needAssign")] public bool NeedAssign;
        [JsonProperty("assigning")] public bool Assigning;
        [JsonProperty("socketDeleted")] public bool SocketDeleted;
        [JsonProperty("reconnectCount")] public int ReconnectCount;
        [JsonProperty("generation")]  public int Generation;
    }

    /// <summary>
    /// Summary of one frame. Len and Dir are always present; the data id, CRC result, digest,
    /// redaction tag and hex dump are optional.
    /// </summary>
    public sealed class FrameSummary
    {
        [JsonProperty("utcMs")]  public long UtcMs;
        [JsonProperty("dir")]    public string Dir;
        [JsonProperty("dataId", NullValueHandling = NullValueHandling.Ignore)]
                                  public string DataId;
        [JsonProperty("len")]    public int Len;
        [JsonProperty("crcResult", NullValueHandling = NullValueHandling.Ignore)]
                                  public string CrcResult;
        [JsonProperty("frameDigest", NullValueHandling = NullValueHandling.Ignore)]
                                  public string FrameDigest;
        [JsonProperty("redaction", NullValueHandling = NullValueHandling.Ignore)]
                                  public string Redaction;
        /// <summary>
        /// Because Hex is omitted when null, a summary can go out with only its length and digest.
        /// </summary>
        [JsonProperty("hex", NullValueHandling = NullValueHandling.Ignore)]
                                  public string Hex;
    }

    /// <summary>
    /// Plain container; if serialized with Newtonsoft, its fields would appear under their C#
    /// names.
    /// </summary>
    public sealed class IncidentBundle
    {
        public string IncidentId;
        public string TriggerCode;
        public string Severity;
        public List<AnomalyFsmStep> FsmTape;
        public List<FrameSummary> Frames;
        public Dictionary<string, int> Counters;
    }
}
