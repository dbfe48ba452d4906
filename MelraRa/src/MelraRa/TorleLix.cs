/*
 * Keeps one device link over a WebSocket (or Bluetooth-typed) transport and runs its session state
 * machine. That covers connecting, assigning the device, keep-alive polling, sending test tasks
 * and collecting their results, and a two-phase unassign-then-power-off teardown. Inbound frames
 * pass from OnMessage into ProcessResponse, which gates them, updates shared flags such as
 * _assigning, _reclaimPending, needAssign and Status, and dispatches per DataId to handler events.
 * KeepAlive, run once per tick, reads the same flags plus tickFSM and tickCounter to decide
 * whether to assign, reclaim, send the pending TestClass1, poll status or recycle a silent link.
 * Test plans sit in a registry keyed by hash and activation id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Api;
using Cysharp.Threading.Tasks;
using MelraRa.TestGame;
using MelraRa.Utils;
using MelraRa.WebSocketApi;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TeacherPro.DB;
using UI;
using UnityEngine;
using Utils;
using WebSocketSharp;
using Debug = UnityEngine.Debug;

namespace MelraRa
{
    /// <summary>
    /// One instance per device link; the serializable fields carry its identity, status and
    /// keep-alive state, while sockets, timers and plan bookkeeping live in private fields.
    /// </summary>
    [Serializable]
    public class TorleLix : Api.WebSocketHelpers.IWebSocketEvents
    {
        /// <summary>
        /// Shared by every instance and only ever incremented: each constructor call bumps it and
        /// copies it into Index, so the first instance gets 1.
        /// </summary>
        internal static int TorleLixCount = 0;
        /// <summary>
        /// Captured at construction; LastActiveSeconds compares LastReceiveTime with it to tell a
        /// link that never delivered a frame apart from one that went silent.
        /// </summary>
        public readonly float createdTime;
        /// <summary>
        /// Per-instance sequence number taken from TorleLixCount; it appears in Title next to the
        /// socket's own index.
        /// </summary>
        public int Index;

        public MelraRa.WebSocketHelper.RequestHelper requestHelper;
        public MelraRa.TestGame.TestStepGame testStepGame;

        /// <summary>
        /// Last parsed MyState message, written only in the MyState branch of ProcessResponse
        /// together with _lastMsgState, which holds its AppMsg.
        /// </summary>
        public MelraRa.WebSocketHelper.Msg<MelraRa.WebSocketHelper.Types.MyState> lastStateResponse;
        /// <summary>
        /// Cleared by CloseAsync.
        /// </summary>
        public bool isReadSSIDWait = false;

        /// <summary>
        /// Hash of the last TestClass1Ack that passed the hash, activation and task-valid checks
        /// and reached the end of the ack branch.
        /// </summary>
        private uint currentTestAckHash;
        /// <summary>
        /// Set from the server IP lookup in Connect; first choice for ShortTitle.
        /// </summary>
        public string Number;
        public string SSID;
        /// <summary>
        /// Cast from the MonoBehaviour given to the constructor; the explicit cast throws if that
        /// component does not implement IESEvents.
        /// </summary>
        public IESEvents eventsHandler;

        public const int DEFAULT_TOKEN_VALUE = 17;

        /// <summary>
        /// -1 until the first Status or StatusStep frame supplies Digits; the current value is also
        /// copied into each TestClass1Summary before it is logged and published.
        /// </summary>
        public int digits = -1;
        /// <summary>
        /// Set by ConnectByIP, ConnectByUrl and by any frame reporting the device unassigned
        /// outside an assign exchange; KeepAlive clears it when it starts the assign exchange.
        /// </summary>
        public bool needAssign = true;
        /// <summary>
        /// State read by KeepAlive each tick; with None its switch matches no case, and
        /// ProcessResponse skips time-sync handling.
        /// </summary>
        public MelraRa.WebSocketHelper.TickFSMstate tickFSM = MelraRa.WebSocketHelper.TickFSMstate.None;
        /// <summary>
        /// Connected enables assign, reclaim and most status handling; Disabled makes KeepAlive
        /// return at once and IsActive report true.
        /// </summary>
        public MelraRa.WebSocketHelper.ESMode mode = MelraRa.WebSocketHelper.ESMode.Connected;
        private string _shortMac;
        public MelraRa.WebSocketHelper.EsConnectionType ConnectionType = MelraRa.WebSocketHelper.EsConnectionType.WebSocket;
        /// <summary>
        /// Volatile because delayed callbacks check it; once true ProcessResponse drops every frame
        /// and scheduled retries, probes and teardown steps return without acting.
        /// </summary>
        public volatile bool deleted = false;
        /// <summary>
        /// Starts at 0, so the constructor's assignment of createdTime through LastReceiveTime
        /// counts as a change and raises OnLastReceiveUpdated.
        /// </summary>
        private float lastReceiveTime = 0f;
        /// <summary>
        /// Re-armed to true in ConnectionChanged on each new connection; excluded from
        /// serialization.
        /// </summary>
        [NonSerialized] internal bool needConnectionError = true;

        /// <summary>
        /// Ticks since the last parsed frame or FSM transition; KeepAlive compares it with the
        /// idle-poll and status-reply thresholds.
        /// </summary>
        public int tickCounter = 0;
        /// <summary>
        /// Counts false-to-true connection changes that happen while the mode is not Disabled.
        /// </summary>
        public int connectedCount = 0;
        public string ip;
        private bool active;
        /// <summary>
        /// Previous parsed base frame. Its assigned flag detects assignment flips and its
        /// poweringOff flag silences error reporting in OnError; it is kept across reconnects.
        /// </summary>
        private MelraRa.WebSocketHelper.Types.TorleLixBaseResponse lastBase;
        /// <summary>
        /// The most recently accepted task; SendTestClass1 serializes it, and ack handling compares
        /// against its testHash.
        /// </summary>
        private MelraRa.WebSocketHelper.TestTaskOptions testTaskOptions;
        /// <summary>
        /// In seconds; KeepAlive divides it by TICK_INTERVAL to express it in ticks.
        /// </summary>
        private const int RESPONSE_GENERAL_TIMEOUT = 1;

        private const int DEFAULT_CONNECTION_TIMEOUT = 500;
        private const int ASSIGN_TIMEOUT = 1000;
        private const int GENERATE_SEQUENCE_TIMEOUT = 3000;
        private const int GENERATE_SEQUENCE_TIMEOUT_MAX = 6000;
        private const int REQUIRED_FIRMWARE_VERSION_MAJOR = 3;
        private const int REQUIRED_FIRMWARE_VERSION_MINOR = 32;
        private const int websocketTimeout = 5;
        private const float waitIpTimeout = 30f;

        /// <summary>
        /// While true, the idle poll sends TestStep1 instead of a plain status request, and
        /// KEEP_ALIVE_INTERVAL uses the game delay.
        /// </summary>
        internal bool gameStepActive = false;
        private string _macAddress = String.Empty;

        /// <summary>
        /// Cleared when KeepAlive sends a TestClass1 and on Reconnect.
        /// </summary>
        protected bool generateSequenceValid = false;
        protected bool testTaskValid = false;
        /// <summary>
        /// Non-zero only from an OK TestClass1Ack until GetNowUnixTime passes it; while non-zero
        /// KeepAlive holds the ip-reload timer at 0.
        /// </summary>
        double testTaskBlankTime = 0;
        /// <summary>
        /// Computed by SendTestTask and copied into testTaskBlankTime only on an OK ack, so a
        /// refused task never suppresses the silence escalation.
        /// </summary>
        private double _pendingBlankTime;
        // Monotonically increasing id assigned per SendTestTask activation. Ack
        // results are only forwarded when the acked hash matches the CURRENT
        // activation, preventing a stale ack from replaying a superseded hash
        // against the newly installed state machine.
        private int _activationSeq;
        // Volatile so the ack path never passes a stale guard while teardown clears it.
        private volatile int _currentActivationId;
        // Activation id whose TestClass1 was actually accepted by the transport.
        private volatile int _taskWireActivationId = -1;
        // Bounded resend of a TestClass1 that got no ack (datagram lost / device
        // busy): resend while the task is still active, then recycle the link.
        private const float TaskAckTimeoutSec = 8f;
        /// <summary>
        /// With the 8 s wait, resends go out after about 8, 16 and 24 s of healthy waiting; the
        /// fourth timeout, near 32 s, reconnects instead.
        /// </summary>
        private const int TaskAckRetryMax = 3;
        /// <summary>
        /// Reset by SendTestTask, by any ack that ends the handshake, and when the resends give up.
        /// </summary>
        private int _taskAckRetry;
        /// <summary>
        /// Accumulated only while the socket is healthy and no assign or reclaim runs; reset on
        /// every send and timeout.
        /// </summary>
        private float _taskAckWaitSec;
        /// <summary>
        /// Target of the next socket created by WebSocketInit; WebSocketConnect reuses it when no
        /// socket exists yet.
        /// </summary>
        protected string Url;

        /// <summary>
        /// Status-reply limit in ticks; the StatusRequestSent case sets it to 20 before comparing.
        /// </summary>
        float tickTimeout;
        /// <summary>
        /// Raw flag behind IsConnected; the getter also requires a live transport unless the
        /// connection type is Bluetooth.
        /// </summary>
        bool _isConnected;

        /// <summary>
        /// Device-reported status from the last frame that reached the status update in
        /// ProcessResponse; Disconnect sets Disconnected locally.
        /// </summary>
        public MelraRa.WebSocketHelper.ConnectionStatus Status =
            MelraRa.WebSocketHelper.ConnectionStatus.Unassigned;

        /// <summary>
        /// TestFlags from the last Status or StatusStep frame, null until one arrives; compared
        /// with GM_WAIT to decide whether OffMEA is sent.
        /// </summary>
        private TestFlags? statusMEA;
        // TestFlags last actually emitted — dedups OnTestFlagChanged.
        private TestFlags? _lastEmittedTestFlags;
        /// <summary>
        /// Last MyState payload; source of ProtocolID, the firmware update check and the
        /// packed-status decision.
        /// </summary>
        private MyState _lastMsgState;
        /// <summary>
        /// Updated from every parsed Status or StatusStep frame, together with wifiRSSI.
        /// </summary>
        public byte batteryLevel;
        public sbyte wifiRSSI;
        /// <summary>
        /// Unix time of the last frame that parsed as a base response.
        /// </summary>
        private ulong lastCommandReceived;
        /// <summary>
        /// True from ReAssign until its request completes, a success ack arrives or the socket
        /// closes; while set it blocks new assign and reclaim starts and the delayed retries.
        /// </summary>
        private bool _assigning;
        private bool assignedAndShouldPersist;

        /// <summary>
        /// One registered test plan. Superseded and SupersededAt drive the retention window for
        /// late results. ActivationId is the SendTestTask activation that last registered the hash,
        /// WireActivationId the activation whose TestClass1 the transport accepted; Delivered is
        /// set only while the two match.
        /// </summary>
        private sealed class PlanRecord {
            public uint Hash;
            public bool Superseded;
            public float SupersededAt;
            // True once a TestClass1Ack with ACK_OK has been observed for this
            // hash. A plan that was never acked is NOT attributable.
            public bool Delivered;
            public volatile int ActivationId;
            public volatile int WireActivationId;
        }

        /// <summary>
        /// Soft limit: above 8 entries RegisterPlan evicts the first superseded entry whose
        /// retention has lapsed, one entry per call.
        /// </summary>
        const int PlanRegistryCap = 8;
        // Hard ceiling: past this size the oldest entry of ANY kind is evicted,
        // even a superseded plan that is still retained for late attribution.
        const int PlanRegistryHardCap = PlanRegistryCap * 3;
        /// <summary>
        /// After supersession, results for a plan are still accepted as late for this many seconds,
        /// and the soft cap will not evict it before then.
        /// </summary>
        const float ResultRetentionSec = 120f;
        /// <summary>
        /// Per-hash depth of each signature list; SigRecord trims entries beyond it.
        /// </summary>
        const int ResultDedupDepth = 4;

        /// <summary>
        /// Reads the eight saved-network slots through one batched builder, each slot waiting up to
        /// 1 s for a ReadSSID reply. Returns null on cancellation, the collected names when every
        /// slot request succeeded, and an empty list if any slot failed, so a partial read is
        /// discarded as a whole.
        /// </summary>
        [CanBeNull]
        public async UniTask<List<ReadSSID>> GetAllSavedSSIDsAsync(CancellationToken cancellationToken)
        {
            var success = true;
            var ssidList = new List<ReadSSID>();
            var builder = RequestBuilder.Create("GetAllSavedSSid");
            const byte totalCount = 8;
            for (var nextSSID = (byte)0; nextSSID < totalCount; nextSSID++)
            {
                builder.Add(
                    RequestData.ModeAfterSSidData(nextSSID),
                    WebSocketHelper.Types.DataId.ReadSSID,
                    1f
                ).OnComplete((req, s) =>
                {
                    if (s)
                    {
                        if (req?.response != null)
                        {
                            // The cast assumes a ReadSSID response; slots with a null or empty
                            // name are skipped, so unused slots do not appear in the list.
                            var msg = (Msg<ReadSSID>) req.response;
                            if (!string.IsNullOrEmpty(msg?.AppMsg?.readSsid)) ssidList.Add(msg.AppMsg);
                        }
                    }

                    if (!s) success = false;
                });
            }

            // SuppressCancellationThrow turns a cancelled wait into a tuple with canceled set
            // instead of an exception, so cancellation is handled by the branch below.
            var (canceled, _) = await builder.SendAsync(this, cancellationToken).SuppressCancellationThrow();
            if (!canceled) // обработка нормального завершения
            {
                if (success)
                {
                    DebugEx.Log($"GetAllSavedSSIDAsync: Retrieved {ssidList.Count} SSIDs.");
                    DebugEx.LogObject(ssidList);
                }
            }
            else
            {
                DebugEx.LogWarning("GetAllSavedSSIDsAsync was canceled.");
                return null;
            }

            return success ? ssidList : new List<ReadSSID>();
        }

        /// <summary>
        /// Overwrites all eight slots by queuing eight record requests with an empty name and
        /// password; no reply id is awaited. Returns false on cancellation or when any of the eight
        /// requests reports failure, true otherwise.
        /// </summary>
        public async UniTask<bool> DeleteAllSavedNetworksAsync(CancellationToken cancellationToken)
        {
            var success = true;
            var builder = RequestBuilder.Create("DeleteAllSavedSSid");
            const byte totalCount = 8;
            for (var nextSSID = (byte)0; nextSSID < totalCount; nextSSID++)
            {
                builder.Add(
                    RequestData.RecordWiFiData(string.Empty, string.Empty),
                    WebSocketHelper.Types.DataId.None,
                    1f
                ).OnComplete((req, s) =>
                {
                    if (!s) success = false;
                });
            }

            var (canceled, _) = await builder.SendAsync(this, cancellationToken).SuppressCancellationThrow();
            if (canceled)
            {
                DebugEx.LogWarning("DeleteAllSavedNetworksAsync was canceled.");
                return false;
            }

            return success;
        }

        /// <summary>
        /// Current transport; WebSocketInit replaces it and marks the previous one Deleted. Socket
        /// identity plus Generation is how teardown, poisoning and retry callbacks recognise a
        /// stale link.
        /// </summary>
        public WebSocketEx webSocket { get; private set; }
        public bool IsAssigning => _assigning;

        /// <summary>
        /// Read-only views of the active and pending blank boundaries.
        /// </summary>
        internal double ActiveBlankBoundaryForTests => testTaskBlankTime;
        internal double PendingBlankBoundaryForTests => _pendingBlankTime;

        /// <summary>
        /// Milliseconds since startup, truncated: 12.3456 s gives 12345.6, cast to 12345.
        /// </summary>
        private static long TelemetryMonoMs()
        {
            return (long)(UnityEngine.Time.realtimeSinceStartup * 1000f);
        }

        /// <summary>
        /// Flattens the FSM, status and transport flags into one telemetry record; without a socket
        /// it reports not connected, generation 0 and not deleted.
        /// </summary>
        private MelraRa.Telemetry.AnomalyFsmStep TelemetrySnapshot()
        {
            return new MelraRa.Telemetry.AnomalyFsmStep
            {
                Mode = mode.ToString(),
                TickFSM = tickFSM.ToString(),
                Status = Status.ToString(),
                IsConnected = _isConnected,
                TransportConnected = webSocket?.IsConnected ?? false,
                NeedAssign = needAssign,
                Assigning = _assigning,
                Generation = webSocket?.Generation ?? 0,
                SocketDeleted = webSocket?.Deleted ?? false,
                ReconnectCount = connectErrorCount
            };
        }

        /// <summary>
        /// Marks the device as leaving the session. Clearing IsConnected fires
        /// ConnectionChanged(false) if it was connected; task state, the plan registry and result
        /// signatures are dropped; the watch socket is forgotten so SendUnassign can capture it
        /// afresh. The phase is not touched, so RejectIngressDuringTeardown filters nothing until
        /// BeginPowerOffTeardown moves it past None.
        /// </summary>
        internal void ArmTeardown()
        {
            TeardownArmed = true;
            // Surfaces bind to IsConnected, so clear it HERE, at arm time - not
            // only on transport-confirmed close.
            IsConnected = false;
            testTaskValid = false;
            _ambiguousStreak = 0;
            _planRegistry.Clear();
            ClearResultDedup();
            _teardownWs = null;
            _teardownGen = int.MinValue;
            if (webSocket != null)
            {
                // Teardown watch: no reconnect for a device leaving the session.
                webSocket.AutoReconnect = false;
            }
        }

        // Two-phase UI-driven power-off: unassign -> poll -> POWEROFF only after
        // an actual unassign confirmation; if the grace lapses the power-off is
        // withheld and the device is disconnected later.
        internal void BeginPowerOffTeardown()
        {
            // Runs at most once, since the phase never returns to None. Order: arm, enter
            // AwaitAck, send UNASSIGN (which records the watch socket), then start polling. After
            // LateAckGraceSec a phase still at AwaitAck becomes Unconfirmed and a notice is shown;
            // LateCompletionWindowSec later, if still Unconfirmed, the manager disconnects the
            // device. A confirmation in between moves the phase on, so both delayed checks fall
            // through.
            if (Teardown != TeardownPhase.None) return;
            ArmTeardown();
            Teardown = TeardownPhase.AwaitAck;
            SendUnassign();
            PollUnassignState();
            Api.ApiHelper.Invoke(() =>
            {
                if (deleted) return;
                if (Teardown != TeardownPhase.AwaitAck) return;
                Teardown = TeardownPhase.Unconfirmed;
                AnomalySeverity.Expected(MAC, "teardown-unconfirmed",
                    "unassign unconfirmed after grace - POWEROFF withheld (lease timeout will clear the device); power it off manually if needed");
                Singleton<ESManager>.I.abacusNotification.Show(MAC,
                    Session.GetLanguageString("PowerOffSkippedUnconfirmed"), UI.AbacusState.NotFound);
                Api.ApiHelper.Invoke(() =>
                {
                    if (deleted || Teardown != TeardownPhase.Unconfirmed) return;
                    Singleton<ESManager>.I.Disconnect(this);
                }, LateCompletionWindowSec);
            }, LateAckGraceSec);
        }

        /// <summary>
        /// Requests status every UnassignPollIntervalSec so an assigned=false frame can reach
        /// ConfirmTeardown. Rescheduling stops once teardown is confirmed or powered off, the
        /// device is deleted, or a current socket differs from the watch socket or its generation.
        /// If SendUnassign found no connected socket the watch stays null: nothing is sent, but
        /// polling keeps rescheduling.
        /// </summary>
        private void PollUnassignState()
        {
            if (deleted || Teardown == TeardownPhase.Confirmed || Teardown == TeardownPhase.PoweredOff) return;
            // Re-verify the socket identity at tick time (never trust a captured
            // reference): teardown polls only its own, unrotated generation.
            if (_teardownWs != null && webSocket != null &&
                (!ReferenceEquals(webSocket, _teardownWs) || webSocket.Generation != _teardownGen)) return;
            if (webSocket?.IsConnected == true && ReferenceEquals(webSocket, _teardownWs) &&
                webSocket.Generation == _teardownGen)
                SendEACommand(WebSocketHelper.WsCommands.SERVER_COMMAND_STATUS_REQUEST, WebSocketHelper.Types.DataId.Status, force: true);
            Api.ApiHelper.Invoke(PollUnassignState, UnassignPollIntervalSec);
        }

        /// <summary>
        /// A second call after Confirmed or PoweredOff does nothing. When the grace had already
        /// expired (Unconfirmed) the late completion is logged and shown first. The phase passes
        /// through Confirmed to PoweredOff around SendPowerOff, and a 30 s fallback disconnects the
        /// device even if the socket never closes.
        /// </summary>
        private void ConfirmTeardown(string how)
        {
            if (Teardown == TeardownPhase.Confirmed || Teardown == TeardownPhase.PoweredOff) return;
            bool late = Teardown == TeardownPhase.Unconfirmed;
            Teardown = TeardownPhase.Confirmed;
            if (late)
            {
                // The unconfirmed surface already fired - complete visibly so the
                // power-off is not permanently withheld.
                AnomalySeverity.Expected(MAC, "teardown-late-confirm",
                    "unassign confirmed " + how + " AFTER the unconfirmed surface - completing POWEROFF late");
                ESManager.I.abacusNotification.Show(MAC,
                    Session.GetLanguageString("PowerOffCompletedLate"), UI.AbacusState.NotFound);
            }
            SendPowerOff();
            Teardown = TeardownPhase.PoweredOff;
            // Hard ceiling: after POWEROFF the device is gone regardless.
            Api.ApiHelper.Invoke(() =>
            {
                if (!deleted) ESManager.I.Disconnect(this);
            }, 30f);
        }

        /// <summary>
        /// Transitions: None to AwaitAck in BeginPowerOffTeardown; AwaitAck to Unconfirmed after
        /// the grace; either to Confirmed and then PoweredOff in ConfirmTeardown; any active phase
        /// straight to PoweredOff on a poweringOff frame from the watch socket.
        /// </summary>
        internal enum TeardownPhase
        {
            None,
            AwaitAck,
            Confirmed,
            Unconfirmed, // grace elapsed without the actual unassign confirmation
            PoweredOff,
        }

        internal TeardownPhase Teardown { get; private set; } = TeardownPhase.None;

        // Single fence gate: a socket is a confirmation surface iff it is not
        // the teardown watch, or it is the watch at the confirmed generation.
        private bool RejectIngressDuringTeardown()
        {
            // Returns false outside an active teardown. Inside one, only the watch socket at its
            // recorded generation is accepted; with no recorded watch (SendUnassign found no
            // connected socket) every open, first-message and frame is rejected, PoweredOff
            // included.
            if (!TeardownArmed || Teardown == TeardownPhase.None) return false;
            if (_teardownWs != null && ReferenceEquals(webSocket, _teardownWs))
                return webSocket?.Generation != _teardownGen;
            return true;
        }

        /// <summary>
        /// The setter always clears IsConnecting, and for true marks the device active and restarts
        /// _connectedTime even when already connected; ConnectionChanged fires only on an actual
        /// change. The getter needs the flag plus a connected socket, or the Bluetooth type, so a
        /// dropped WebSocket reads as disconnected before the flag is cleared.
        /// </summary>
        public bool IsConnected
        {
            set
            {
                bool changed = _isConnected != value;
                IsConnecting = false;
                if (value)
                {
                    IsActive = true;
                    _connectedTime = Time.realtimeSinceStartup;
                }

                _isConnected = value;
                if (changed)
                {
                    ConnectionChanged(value);

                    DebugEx.Log($"{MAC} ConnectionChanged: {value}");
                }
            }
            get
            {
                if (_isConnected)
                    return webSocket?.IsConnected == true || ConnectionType == WebSocketHelper.EsConnectionType.Bluetooth;
                return _isConnected;
            }
        }

        /// <summary>
        /// A Disabled device always counts as active; otherwise the flag set on connection. Active
        /// devices idle-poll at 1.5 s or the game delay, inactive ones at 5 s.
        /// </summary>
        public bool IsActive
        {
            set => active = value;
            get => mode == ESMode.Disabled || active;
        }

        /// <summary>
        /// Falls back from Number to SSID to the MAC tail; _shortMac stays null until a MAC of at
        /// least 12 characters is set through the MAC setter.
        /// </summary>
        internal string ShortTitle => !string.IsNullOrEmpty(Number)
            ? Number
            : !string.IsNullOrEmpty(SSID)
                ? SSID
                : _shortMac;

        /// <summary>
        /// Looked up in the device DB by MAC on every read.
        /// </summary>
        internal string Sticker => TorleLixsDB.GetSticker(MAC);

        /// <summary>
        /// Combines the short title, this instance's Index and the socket's index, -1 when there is
        /// no socket.
        /// </summary>
        internal string Title => $"{ShortTitle}_{Index}_{webSocket?.Index ?? -1}";

        /// <summary>
        /// When set, the next MyState frame whose MAC does not conflict persists this instance once
        /// and clears the flag.
        /// </summary>
        public bool Save { get; internal set; }

        /// <summary>
        /// The handler runs before the field is written, so a handler reading LastReceiveTime still
        /// sees the previous value; assigning the same value raises nothing.
        /// </summary>
        public float LastReceiveTime
        {
            get => lastReceiveTime;
            set
            {
                if (lastReceiveTime != value)
                {
                    eventsHandler.OnLastReceiveUpdated?.Invoke(this, value);
                }

                lastReceiveTime = value;
            }
        }

        /// <summary>
        /// Chains to the main constructor first, so InitApi and StartStudentMEA run before MAC is
        /// set.
        /// </summary>
        public TorleLix(string mac, string url, MonoBehaviour helper) : this(url, helper)
        {
            MAC = mac;
        }

        /// <summary>
        /// Order matters: eventsHandler is assigned before LastReceiveTime because that setter
        /// raises OnLastReceiveUpdated (0 to createdTime is a change). isSetup skips creating
        /// testStepGame. StudentMEA starts enabled, which keeps ProcessResponse from sending
        /// OffMEA.
        /// </summary>
        public TorleLix(string url, MonoBehaviour helper, bool isSetup = false)
        {
            TorleLixCount++;
            Index = TorleLix.TorleLixCount;
            eventsHandler = (IESEvents) helper;
            createdTime = Time.realtimeSinceStartup;
            LastReceiveTime = createdTime;
            Url = url;
            InitApi(isSetup);
            StartStudentMEA();
        }

        /// <summary>
        /// Leaves the request helper, events handler and game unset.
        /// </summary>
        public TorleLix() // serializing
        {
        }
        
        /// <summary>
        /// -1 while LastReceiveTime still equals createdTime, i.e. no frame has updated it;
        /// otherwise seconds since the last received frame.
        /// </summary>
        public float LastActiveSeconds =>
            LastReceiveTime != createdTime ? Time.realtimeSinceStartup - LastReceiveTime : -1;

        /// <summary>
        /// Idle-poll period in seconds: active in a game step uses the configured game delay unless
        /// that delay is disabled, active otherwise 1.5, inactive 5. SendTestTask also uses it to
        /// pull the blank boundary forward.
        /// </summary>
        public float KEEP_ALIVE_INTERVAL =>
            IsActive
                ? gameStepActive && !global::DevHelpers.HiddenSetup.DisableGameDelay
                    ? global::DevHelpers.HiddenSetup.GameDelayValue
                    : 1.5f
                : 5f;

        /// <summary>
        /// The setter cuts _shortMac from index 12 onward, so a 17-character colon-separated value
        /// keeps its last five characters and a bare 12-character value gives an empty string.
        /// ProcessResponse writes _macAddress directly, which leaves _shortMac unchanged.
        /// </summary>
        public string MAC
        {
            get => _macAddress;

            private set
            {
                _macAddress = value;
                if (_macAddress.Length >= 12)
                    _shortMac = _macAddress.Substring(12);
            }
        }

        /// <summary>
        /// 0 until a MyState frame has been parsed.
        /// </summary>
        public byte ProtocolID => this._lastMsgState?.ProtocolID ?? 0;

        /// <summary>
        /// Builds one receive log entry. A supplied round-trip time is coloured dark green up to 1
        /// s, orange up to 2 s and red beyond, so 1.5 s shows orange. In the editor the raw bytes
        /// are also joined with commas. The final flag passed to LogReceive is false for Status and
        /// StatusStep and true for every other id.
        /// </summary>
        public static void Log<T>([CanBeNull] WebSocketEx webSocket, T response, [CanBeNull] byte[] data, [CanBeNull] string rawLog, bool hasTime = false,
            float time = 0f)
            where T : MelraRa.WebSocketHelper.Types.TorleLixBaseResponse
        {
            string addTimeStr = string.Empty;
            if (hasTime)
            {
                Color color = time switch
                {
                    <= 1f => Colors.DarkGreen,
                    <= 2f => Colors.Orange,
                    _ => Color.red
                };

                addTimeStr = $"({time:0.000}s)".AddColorTag(color);
            }

            var rawDataStr = Application.isEditor ? string.Join(",", data) : string.Empty;
            var dataStr = data != null ? $"Raw data:{JsonConvert.SerializeObject(data, Formatting.Indented)}\n{rawDataStr}" : String.Empty;
            var fromDeviceLog =
                $"{response.dataId} (0x{(int) response.dataId:X}) from torlelix({webSocket?.soroban?.Title}):  ({response.Status.ToString().AddColorTag(Colors.DarkGreen)}) {JsonHelper.ToLogFormat(response)}\n"
                + (data != null ? $"Raw data:{JsonHelper.ToLogFormat(data)}\n" : String.Empty) + dataStr + rawLog;
            ESDebug.LogReceive(webSocket, response.dataId.ToString(), addTimeStr + fromDeviceLog, fromDeviceLog,
                response.dataId != WebSocketHelper.Types.DataId.Status &&
                response.dataId != WebSocketHelper.Types.DataId.StatusStep);
        }

        /// <summary>
        /// Also clears isReadSSIDWait; for a Bluetooth connection type only the flag changes.
        /// </summary>
        public void CloseAsync()
        {
            this.isReadSSIDWait = false;
            if (ConnectionType == WebSocketHelper.EsConnectionType.WebSocket)
                webSocket?.CloseAsync();
        }

        /// <summary>
        /// No effect for the Bluetooth connection type.
        /// </summary>
        public void ForceCloseAsync()
        {
            if (ConnectionType == WebSocketHelper.EsConnectionType.WebSocket) webSocket?.ForceCloseAsync();
        }

        public int GetLastDigits() => this.digits;

        /// <summary>
        /// Creates a new request helper bound to this instance on every call; setup instances get
        /// no testStepGame, which UpdateTimer's null-conditional call tolerates.
        /// </summary>
        public void InitApi(bool isSetup = false)
        {
            ApiHelper.JsonInit();
            this.requestHelper = new MelraRa.WebSocketHelper.RequestHelper(this);
            if (isSetup) return;
            this.testStepGame = new MelraRa.TestGame.TestStepGame(this);
        }


        /// <summary>
        /// Debounced to once per second; _lastForceReconnectAt starts at negative infinity so the
        /// first call passes the debounce. Only WebSocket connections act: without a socket a new
        /// one is created and connected, otherwise the socket reconnects itself. A Bluetooth
        /// connection only records the timestamp.
        /// </summary>
        public void ForceReconnect()
        {
            // A powering-off or released device is never reconnected.
            if (_localPoweringOff || TeardownArmed) return;
            if (Time.realtimeSinceStartup - _lastForceReconnectAt < 1f) return;
            _lastForceReconnectAt = Time.realtimeSinceStartup;
            if (this.ConnectionType == WebSocketHelper.EsConnectionType.WebSocket)
            {
                if (webSocket == null)
                {
                    WebSocketConnect();
                    return;
                }

                webSocket.ForceReconnect();
            }
        }

        /// <summary>
        /// Marks the FSM IpUpdating, then asks the server for the device address. A null answer is
        /// reported and leaves the FSM at IpUpdating; a result updates Number and continues in
        /// ConnectByIP, which repeats the deleted and teardown checks because the callback runs
        /// later.
        /// </summary>
        public void Connect(string ip = "")
        {
            if (deleted || TeardownArmed) return;
            this.tickFSM = MelraRa.WebSocketHelper.TickFSMstate.IpUpdating;
            Api.UtilsApi.GetTorleLixIP(MAC, ip, true, (command) =>
            {
                if (command == null)
                {
                    AnomalySeverity.Expected(MAC, "transport-error", "ip update failed (device not discoverable right now)");
                    return;
                }

                Number = command.number;
                ConnectByIP(command.lIP, command.localScan);
            });
        }

        /// <summary>
        /// Picks the transport URL: the simulator URL with the MAC as a query when the simulator is
        /// configured, otherwise ws on port 8081 of the given address. needAssign is set so
        /// KeepAlive assigns once the new connection's first frame is parsed.
        /// </summary>
        public void ConnectByIP(string lIP, ScanResult scanResult = null)
        {
            if (deleted || TeardownArmed)
            {
                // Connecting to a device being torn down would emit OnConnected
                // past the teardown boundary - drop it (the scanner socket, if
                // carried, is closed to release the device immediately).
                if (scanResult != null) scanResult.websocket?.CloseAsync();
                return;
            }
            // The simulator branch skips the connected/connecting check here; ConnectByUrl
            // performs it.
            if (DevConfig.UseSimulator)
            {
                ConnectByUrl(DevConfig.SimulatorUrl + "?mac=" + MAC, null);
                return;
            }

            if (IsConnected || IsConnecting)
            {
                // Barcode assign and server IP update both land here in a race;
                // replacing the transport then would strand the device.
                if (scanResult != null) scanResult.websocket?.CloseAsync();
                DebugEx.LogWarning($"{Title}: connect skipped - already connected/connecting (scanner overlap)");
                return;
            }
            // ip keeps the raw address, not the built URL.
            ip = lIP;
            eventsHandler.OnIpConnecting?.Invoke(this, lIP);
            needAssign = true;
            WebSocketInit("ws://" + lIP + ":8081/", ESMode.Connected, scanResult);
        }

        /// <summary>
        /// Same as ConnectByIP for a full URL, without its own teardown check; WebSocketInit
        /// refuses to open a socket while teardown is armed, after OnIpConnecting has already
        /// fired.
        /// </summary>
        public void ConnectByUrl(string url, ScanResult scanResult = null)
        {
            if (deleted) return;
            if (IsConnected || IsConnecting)
            {
                DebugEx.Assert(scanResult?.websocket != null, "scanResult.websocket != null");
                DebugEx.Assert(webSocket != null, "webSocket != null");
                if (scanResult != null) scanResult.websocket?.CloseAsync();
                ESDebug.LogError(this, $"{Title}: Already connected");
                return;
            }

            ip = url;
            eventsHandler.OnIpConnecting?.Invoke(this, url);
            needAssign = true;
            WebSocketInit(url, ESMode.Connected, scanResult);
        }

        /// <summary>
        /// Re-enables ticking only; it does not reopen a closed socket.
        /// </summary>
        public void StartKeepAlive()
        {
            this._stopKeepAlive = false;
            // Never restore reconnect over a device that left the session.
            if (webSocket != null) webSocket.AutoReconnect = !TeardownArmed;
        }

        /// <summary>
        /// Sets the FSM to None, stops KeepAlive and force-closes the socket.
        /// </summary>
        public void StopKeepAlive()
        {
            tickFSM = WebSocketHelper.TickFSMstate.None;
            this._stopKeepAlive = true;
            ForceCloseAsync();
        }


        // KeepAlive is called from Update();
        public void KeepAlive()
        {
            // Each call is one tick, adding ESManager.TICK_INTERVAL to the timers. Priority:
            // assign handshake, reclaim, silence escalation, blank-time expiry, then the tickFSM
            // switch; the first three return, so a tick never both starts an assign and sends
            // other traffic.
            if (this._stopKeepAlive || TeardownArmed || this.mode == ESMode.Disabled || deleted) return;

            // Session-entry handshake: once the first frame of this connection is
            // parsed and the device reports it is not assigned, assign it.
            if (needAssign && !_assigning &&
                mode == ESMode.Connected && _frameParsedThisConnection && !_lastRawAssigned &&
                (webSocket?.IsConnected ?? false))
            {
                // needAssign is cleared before ReAssign; if the exchange fails, the next
                // unassigned frame sets it again.
                needAssign = false;
                ReAssign(true);
                return;
            }
            // Reclaim (bounded, once per generation, frame 1 parsed).
            if (_reclaimPending && !_assigning && mode == ESMode.Connected &&
                _frameParsedThisConnection && (webSocket?.IsConnected ?? false) &&
                _reclaimTriedGen != (webSocket?.Generation ?? int.MinValue))
            {
                // Recording the generation first limits reclaim to one attempt per socket
                // generation; _reclaimPending stays set until a success or give-up ack or the
                // socket closes.
                _reclaimTriedGen = webSocket?.Generation ?? int.MinValue;
                ReAssign(true);
                return;
            }

            tickCounter++;
            // While a test task is running, hold off the 30 s ip-reload
            // escalation so the device is not disconnected mid-test.
            if (testTaskBlankTime > 0)
                _ipReloadTimer = 0;
            else
            {
                // Every parsed frame and socket close resets this timer, so it measures 30 s of
                // accumulated tick time without a parsed frame.
                _ipReloadTimer += ESManager.TICK_INTERVAL;
                if (_ipReloadTimer >= 30f)
                {
                    _ipReloadTimer = 0;
                    connectErrorCount++;
                    eventsHandler.OnConnectingError?.Invoke(this, connectErrorCount);
                    // A socket that still reports connected but delivered nothing is recycled;
                    // otherwise the address is looked up again through Connect.
                    if (webSocket != null && webSocket.IsConnected)
                    {
                        ESDebug.Log(this, $"{Title}: Recycle silent link from KeepAlive".AddColorTag(Color.red));
                        ForceReconnect();
                    }
                    else
                    {
                        ESDebug.Log(this, $"{Title}: Connect from KeepAlive".AddColorTag(Color.red));
                        Connect();
                    }

                    return;
                }
            }

            // The blank window ends once the current Unix time passes the boundary; tickCounter
            // restarts so the next idle poll waits a full interval.
            if (testTaskBlankTime > 0 && ESUtils.GetNowUnixTime() > testTaskBlankTime)
            {
                testTaskBlankTime = 0;
                tickCounter = 0;
            }

            switch (tickFSM)
            {
                // No action while these states are in progress.
                case WebSocketHelper.TickFSMstate.TestClass1:
                case WebSocketHelper.TickFSMstate.DeassertTestModeSent:
                case WebSocketHelper.TickFSMstate.GenerateSequenceSent:
                    break;
                // tickTimeout is 20 ticks here. Any parsed frame resets tickCounter and a Status
                // frame returns the FSM to NOP, so a reconnect needs more than 20 ticks with no
                // parsed frame.
                case WebSocketHelper.TickFSMstate.StatusRequestSent:
                    tickTimeout = 20;
                    if (tickCounter > tickTimeout)
                    {
                        ESDebug.Log(this, $"Reconect from keepAlive: {Title}, {tickCounter * ESManager.TICK_INTERVAL}s");
                        Reconnect();
                    }

                    break;
                case WebSocketHelper.TickFSMstate.TestClass1sent:
                    // Bounded ack wait: resend while the task is still active and
                    // the socket is healthy, else recycle the link.
                    if (webSocket == null || !webSocket.IsConnected ||
                        _assigning || _reclaimPending || mode != ESMode.Connected)
                    {
                        // An unhealthy socket, a running assign or reclaim, or a non-Connected
                        // mode restarts the ack wait instead of counting it.
                        _taskAckWaitSec = 0f;
                        break;
                    }
                    _taskAckWaitSec += ESManager.TICK_INTERVAL;
                    if (_taskAckWaitSec >= TaskAckTimeoutSec)
                    {
                        _taskAckWaitSec = 0f;
                        // A task finished, refused or stopped during the wait needs no resend;
                        // idle polling resumes.
                        if (!testTaskValid)
                        {
                            tickFSM = WebSocketHelper.TickFSMstate.NOP;
                            break;
                        }
                        if (_taskAckRetry < TaskAckRetryMax)
                        {
                            _taskAckRetry++;
                            AnomalySeverity.Expected(MAC, "tc1-ack-timeout",
                                $"no TestClass1Ack in {TaskAckTimeoutSec}s - bounded resend {_taskAckRetry}/{TaskAckRetryMax}");
                            // Queued requests are dropped so the resend is not held behind them;
                            // SendTestClass1 restarts the wait and sets TestClass1sent again.
                            requestHelper.ClearRequests();
                            SendTestClass1();
                        }
                        else
                        {
                            _taskAckRetry = 0;
                            AnomalySeverity.Expected(MAC, "tc1-ack-timeout", $"no TestClass1Ack after {TaskAckRetryMax} resends - recycling the link");
                            tickFSM = WebSocketHelper.TickFSMstate.NOP;
                            Reconnect();
                        }
                    }
                    break;
                // Each tick in this state calls ForceReconnect, whose 1 s debounce limits the
                // rate; the next parsed frame moves the FSM to NOP.
                case MelraRa.WebSocketHelper.TickFSMstate.Reconnect:
                    ReconnectTry();
                    break;
                case MelraRa.WebSocketHelper.TickFSMstate.JustAssigned:
                case MelraRa.WebSocketHelper.TickFSMstate.TestStep:
                case WebSocketHelper.TickFSMstate.NOP:

                    // Send the TestClass1 the moment a task lands.
                    if (testTaskValid)
                    {
                        generateSequenceValid = false;
                        tickFSM = WebSocketHelper.TickFSMstate.TestClass1;
                        tickCounter = 0;
                        SendTestClass1();
                    }
                    else if (tickCounter > KEEP_ALIVE_INTERVAL / ESManager.TICK_INTERVAL)
                    {
                        // The idle poll fires once tickCounter exceeds KEEP_ALIVE_INTERVAL
                        // expressed in ticks. Either request below sets StatusRequestSent, whose
                        // 20-tick limit then governs the reply wait.
                        tickTimeout = RESPONSE_GENERAL_TIMEOUT / ESManager.TICK_INTERVAL;
                        tickCounter = 0;
                        // In a game step the poll is the next TestStep1 request; otherwise a plain
                        // status request with a 5 s timeout is queued.
                        if (gameStepActive)
                        {
                            tickFSM = WebSocketHelper.TickFSMstate.StatusRequestSent;
                            testStepGame.SendTestStep1();
                        }
                        else
                        {
                            tickFSM = WebSocketHelper.TickFSMstate.StatusRequestSent;
                            SendEACommand(WebSocketHelper.WsCommands.SERVER_COMMAND_STATUS_REQUEST,
                                WebSocketHelper.Types.DataId.Status, timeout: 5);
                        }
                    }

                    break;
            }
        }

        // Force a fresh assign exchange, sent ahead of the queued requests.
        internal void ReAssign(bool isFirst = false, bool designedLane = true)
        {
            // isFirst drops queued requests, and SendAsFirst puts the assign ahead of anything
            // queued later. _assigning is cleared when this request completes either way, by a
            // success ack, or by OnClose; while set it blocks other assign starts and the delayed
            // retries.
            if (isFirst)
                requestHelper.ClearRequests();

            _assigning = true;
            MelraRa.Telemetry.EAnomalyMonitor.I?.OnEvent(MAC, designedLane ? "assign-designed" : "assign", TelemetryMonoMs());
            var assignData = RequestData.AssignData(this, 0xFFFFFFu);
            RequestBuilder.Create(nameof(ReAssign))
                .Add(assignData, WebSocketHelper.Types.DataId.SetModeAck, timeout: 5f)
                .OnComplete((request, success) =>
                {
                    _assigning = false;
                })
                .SendAsFirst(this.requestHelper);
        }

        /// <summary>
        /// Repeating the hash already in flight is a no-op only while the task is still valid;
        /// after it finished or was refused the same hash starts a new activation. Each accepted
        /// call bumps the activation, registers the plan (superseding the others), resets any
        /// TestClass1 handshake and stores the options; KeepAlive sends them on its next tick
        /// because testTaskValid is set.
        /// </summary>
        public void SendTestTask(TestTaskOptions options)
        {
            // Clear existing pending test requests to avoid request queue pollution
            if (testTaskValid)
            {
                // The same plan is already in flight - nothing to replace.
                if (testTaskOptions != null && testTaskOptions.testHash == options.testHash)
                    return;
                AnomalySeverity.Expected(MAC, "task-superseded",
                    $"in-flight task superseded by replan (hash {testTaskOptions?.testHash ?? 0} -> {options.testHash})");
                requestHelper.ClearRequests();

                // Reset state to sync in-flight TestClass1 handling
                if (tickFSM == WebSocketHelper.TickFSMstate.TestClass1 ||
                    tickFSM == WebSocketHelper.TickFSMstate.TestClass1sent)
                {
                    tickFSM = WebSocketHelper.TickFSMstate.NOP;
                }
            }

            // The current activation changes before the new TestClass1 is sent, so until the
            // transport-accept stamp catches up any ack for this hash counts as coming from a
            // previous activation.
            _activationSeq++;
            _currentActivationId = _activationSeq;
            _taskAckRetry = 0;
            RegisterPlan(options.testHash, _currentActivationId);

            // Abort an in-flight TestClass1 handshake before adopting the new task.
            if (tickFSM == WebSocketHelper.TickFSMstate.TestClass1 ||
                tickFSM == WebSocketHelper.TickFSMstate.TestClass1sent)
            {
                tickFSM = WebSocketHelper.TickFSMstate.NOP;
            }

            testTaskOptions = options;

            // Test Time should end before keep alive starts so keep alive does not run while
            // tasks are running
            _pendingBlankTime = testTaskOptions.endTime - KEEP_ALIVE_INTERVAL * 1000 / 2d;

            // The pending boundary is endTime minus half the keep-alive interval times 1000, so
            // 1.5 s pulls it 750 earlier; the active boundary stays cleared until the device acks
            // OK.
            testTaskBlankTime = 0;
            testTaskValid = true;
        }


        /// <summary>
        /// Oldest first: new and re-registered plans go to the end, and the hard-cap eviction
        /// removes index 0. Each hash appears at most once.
        /// </summary>
        private readonly List<PlanRecord> _planRegistry = new List<PlanRecord>();

        // Content-signature dedup over the last few results PER HASH (bounded).
        // A device may resend the same payload byte-identical; an actual change
        // carries a different payload and must still flow.
        private readonly List<(uint hash, uint sig)> _summarySigs = new List<(uint, uint)>();
        /// <summary>
        /// Same scheme as _summarySigs, kept separately so a Summary and a Stats frame never
        /// suppress each other.
        /// </summary>
        private readonly List<(uint hash, uint sig)> _statsSigs = new List<(uint, uint)>();

        /// <summary>
        /// Linear search; each hash keeps at most ResultDedupDepth entries and loses them with its
        /// plan.
        /// </summary>
        static bool SigSeen(List<(uint hash, uint sig)> ring, uint hash, uint sig)
        {
            return ring.Contains((hash, sig));
        }

        // Records a signature and keeps at most ResultDedupDepth entries per hash.
        static void SigRecord(List<(uint hash, uint sig)> ring, uint hash, uint sig)
        {
            // Appends first, then walks newest to oldest counting this hash's entries and removing
            // any beyond the fourth: with four stored, the fifth append removes the oldest.
            // Walking backwards keeps the remaining indices valid after RemoveAt.
            ring.Add((hash, sig));
            int count = 0;
            for (int i = ring.Count - 1; i >= 0; i--)
                if (ring[i].hash == hash)
                {
                    count++;
                    if (count > ResultDedupDepth)
                        ring.RemoveAt(i);
                }
        }

        /// <summary>
        /// Called from ArmTeardown together with the registry clear.
        /// </summary>
        void ClearResultDedup()
        {
            _summarySigs.Clear();
            _statsSigs.Clear();
        }

        // FNV-1a over the raw payload bytes: no allocation beyond the signature.
        static uint FrameSig(byte[] d)
        {
            // Hashes the whole frame as received, checksum bytes included, so any changed byte
            // gives a different signature; a hash of 0 is remapped to 1.
            uint h = 2166136261u;
            for (int i = 0; i < d.Length; i++)
                h = (h ^ d[i]) * 16777619u;
            return h == 0 ? 1u : h; // 0 is the "no signature" sentinel
        }

        /// <summary>
        /// Marks every other live plan superseded; plans already superseded keep their original
        /// SupersededAt. A known hash is moved to the end and reset to live and undelivered under
        /// the new activation. A new hash is appended and at most one entry is evicted. In every
        /// path that hash's stored result signatures are dropped.
        /// </summary>
        void RegisterPlan(uint hash, int activationId)
        {
            foreach (var r in _planRegistry)
                if (!r.Superseded && r.Hash != hash)
                {
                    r.Superseded = true;
                    r.SupersededAt = Time.realtimeSinceStartup;
                }
            for (int i = 0; i < _planRegistry.Count; i++)
                if (_planRegistry[i].Hash == hash)
                {
                    // WireActivationId is kept. Example: A acked as activation 1, replan to B,
                    // then back to A as activation 3; A's wire id is still 1, so an ack arriving
                    // before the new send cannot mark it delivered.
                    var re = _planRegistry[i];
                    _planRegistry.RemoveAt(i);
                    re.Superseded = false;
                    re.Delivered = false; // fresh activation must be re-acked
                    re.ActivationId = activationId;
                    _planRegistry.Add(re);
                    SigForgetHash(_summarySigs, hash);
                    SigForgetHash(_statsSigs, hash);
                    return;
                }
            _planRegistry.Add(new PlanRecord { Hash = hash, ActivationId = activationId });
            // Above 8 entries the first superseded plan past its 120 s retention is evicted; if
            // none qualifies the list grows until it exceeds 24, and then the oldest entry goes
            // regardless.
            if (_planRegistry.Count > PlanRegistryCap)
            {
                int victim = -1;
                for (int i = 0; i < _planRegistry.Count; i++)
                {
                    var r = _planRegistry[i];
                    // Never evict a plan still retained for late-result attribution.
                    if (r.Superseded && Time.realtimeSinceStartup - r.SupersededAt >= ResultRetentionSec)
                    {
                        victim = i;
                        break;
                    }
                }
                if (victim >= 0)
                {
                    SigForgetHash(_summarySigs, _planRegistry[victim].Hash);
                    SigForgetHash(_statsSigs, _planRegistry[victim].Hash);
                    _planRegistry.RemoveAt(victim);
                }
                else if (_planRegistry.Count > PlanRegistryHardCap)
                {
                    // Nothing past retention: enforce the hard ceiling by evicting
                    // the oldest entry of ANY kind.
                    AnomalySeverity.Expected(MAC, "registry-evict-live",
                        $"plan registry hard cap: evicting a still-retained plan (hash {_planRegistry[0].Hash})");
                    SigForgetHash(_summarySigs, _planRegistry[0].Hash);
                    SigForgetHash(_statsSigs, _planRegistry[0].Hash);
                    _planRegistry.RemoveAt(0);
                }
            }
            // A fresh activation with this hash starts a fresh result stream.
            SigForgetHash(_summarySigs, hash);
            SigForgetHash(_statsSigs, hash);
        }

        // Drop retained signatures of a hash re-keyed by a new activation.
        static void SigForgetHash(List<(uint hash, uint sig)> ring, uint hash)
        {
            ring.RemoveAll(x => x.hash == hash);
        }

        /// <summary>
        /// Hashes are unique in the registry, so the first match is the only one; an unknown hash
        /// changes nothing.
        /// </summary>
        void MarkPlanDelivered(uint hash)
        {
            foreach (var r in _planRegistry)
                if (r.Hash == hash)
                {
                    // Only mark delivered when the registry entry for this hash
                    // belongs to the activation that actually went on the wire.
                    if (r.ActivationId == r.WireActivationId)
                        r.Delivered = true;
                    return;
                }
        }

        /// <summary>
        /// Stamps the current time on every live plan; superseded plans keep their earlier
        /// timestamp, and their results stay attributable as late for the retention window.
        /// </summary>
        void SupersedeCurrentPlan()
        {
            foreach (var r in _planRegistry)
                if (!r.Superseded)
                {
                    r.Superseded = true;
                    r.SupersededAt = Time.realtimeSinceStartup;
                }
        }

        // True if a result carrying this hash belongs to the active plan OR to a
        // plan superseded less than ResultRetentionSec ago; `late` marks the
        // latter. Undelivered plans and unknown hashes are never attributable.
        bool IsAttributableResultHash(uint hash, out bool late)
        {
            // Example: a plan superseded at 100 s accepts a result at 150 s as late and rejects
            // one at 220 s, since 120 s or more have passed.
            late = false;
            foreach (var r in _planRegistry)
                if (r.Hash == hash)
                {
                    if (!r.Delivered) return false; // never acked: never attributable
                    if (!r.Superseded) return true;
                    if (Time.realtimeSinceStartup - r.SupersededAt < ResultRetentionSec)
                    {
                        late = true;
                        return true;
                    }
                    return false;
                }
            return false;
        }

        public void StartMEA()
        {
            this.MEA = true;
        }

        public void StopMEA()
        {
            this.MEA = false;
        }

        public void StartStudentMEA()
        {
            this.StudentMEA = true;
        }

        public void StopStudentMEA()
        {
            this.StudentMEA = false;
        }

        public void SetStatusCheckTeacher(bool value)
        {
            this.statusCheckTeacher = value;
        }

        /// <summary>
        /// MEA and StudentMEA only gate OffMEA in ProcessResponse, which sends it on a parsed frame
        /// when both are false and the last flags are not GM_WAIT.
        /// </summary>
        bool MEA;
        int lastDigits;
        bool StudentMEA;
        bool statusCheckTeacher = false;

        public MyState GetLastMsgState()
        {
            return this._lastMsgState;
        }

        public byte GetBatteryLevel() => batteryLevel;

        /// <summary>
        /// Last colours given to SetColors, stored even while disconnected.
        /// </summary>
        ColorsEA colorsEA = null;

        /// <summary>
        /// Counts ERROR_DATA acks; the first three reconnect, the fourth drops the task and resets
        /// the count.
        /// </summary>
        private int retryCount = 0;

        /// <summary>
        /// Goes through ForceReconnect's teardown checks and 1 s debounce.
        /// </summary>
        public void ReconnectTry()
        {
            this.ForceReconnect();
        }

        /// <summary>
        /// Set by StopKeepAlive and SendPowerOff, cleared by StartKeepAlive; while set KeepAlive
        /// returns at once.
        /// </summary>
        private bool _stopKeepAlive;
        // Device is being powered off locally: suppress any further outbound
        // autonomous traffic until the socket closes.
        private bool _localPoweringOff;
        /// <summary>
        /// Cleared on open and close, set once a frame reaches the status update in
        /// ProcessResponse; KeepAlive waits for it before assigning or reclaiming, and it
        /// identifies the first frame for the reclaim check.
        /// </summary>
        private bool _frameParsedThisConnection;
        // This connection has delivered a parsed live status frame.
        private bool _liveStatusThisConnection;
        // Socket proven to carry the wrong MAC; its frames are dropped.
        private WebSocketEx _identityPoisonedWs;
        /// <summary>
        /// Paired with _identityPoisonedWs; WebSocketInit releases the socket reference when it
        /// replaces that socket.
        /// </summary>
        private int _identityPoisonedGen = int.MinValue;
        /// <summary>
        /// Generation of the socket on which a reclaim was last tried; reset to MinValue when
        /// WebSocketInit replaces the socket.
        /// </summary>
        private int _reclaimTriedGen = int.MinValue;
        private bool _reclaimPending;
        /// <summary>
        /// BUSY retries wait this long until the streak reaches BusyStreakMax, then 5 s.
        /// </summary>
        private const float BusyRetryDelaySec = 1f;
        /// <summary>
        /// At exactly 8 consecutive BUSY acks one notification is shown; retries continue at the
        /// slower rate.
        /// </summary>
        private const int BusyStreakMax = 8;
        // Reclaim-only cap: past this streak a reclaim gives up and surfaces as
        // foreign-held.
        private const int ReclaimBusyMax = 10;
        /// <summary>
        /// Reset by a successful assign, a socket close or replacement, and a reclaim give-up.
        /// </summary>
        private int _busyStreak;
        // Bounded retry for anomalous assign acks.
        private const int AmbiguousRetryMax = 3;
        /// <summary>
        /// Anomalous acks 1 and 2 schedule a retry after this delay; the third gives up and hands
        /// the MAC to the manager as cold stock.
        /// </summary>
        private const float AmbiguousRetryDelaySec = 1f;
        private int _ambiguousStreak;
        // Device-reported assigned state of the last parsed frame.
        private bool _lastRawAssigned;
        /// <summary>
        /// Set by ArmTeardown; while set no socket is created or reconnected, KeepAlive does
        /// nothing and SetModeAck codes are not interpreted.
        /// </summary>
        internal bool TeardownArmed;
        private int _teardownGen = int.MinValue;
        private const float LateAckGraceSec = 5f;           // wait for the unassign confirmation
        private const float LateCompletionWindowSec = 30f;  // disconnect after an unconfirmed unassign
        private const float UnassignPollIntervalSec = 0.6f; // between status polls during teardown

        /// <summary>
        /// Watch socket recorded by SendUnassign; stays null when no connected socket existed at
        /// that moment.
        /// </summary>
        private WebSocketEx _teardownWs;
        /// <summary>
        /// Time of the last ForceReconnect that passed its checks.
        /// </summary>
        private float _lastForceReconnectAt = float.NegativeInfinity;
        private bool _waitIP;
        /// <summary>
        /// Incremented on each 30 s silence escalation, reset when a connection comes up, and
        /// passed to OnConnectingError.
        /// </summary>
        private int connectErrorCount;
        private float _ipReloadTimer;

        // Counts every call that passes OnFirstMessage gating.
        internal static int OnFirstMessagePassedForTests;

        /// <summary>
        /// During teardown a socket that opens on any other socket or generation is closed at once.
        /// Otherwise the per-connection flags restart, so KeepAlive waits for this connection's
        /// first parsed frame before assigning.
        /// </summary>
        public override void OnOpen()
        {
            if (RejectIngressDuringTeardown())
            {
                // Containment: a new socket during teardown gets closed so it
                // cannot keep the session participant alive.
                DebugEx.LogWarning($"{Title}: socket opened during teardown on a non-teardown generation - closing (containment)");
                webSocket?.ForceCloseAsync();
                return;
            }
            _frameParsedThisConnection = false;
            _liveStatusThisConnection = false;
            requestHelper?.OnOpen();
        }

        /// <summary>
        /// Same teardown fence as OnOpen; passing calls are counted and forwarded to the request
        /// helper.
        /// </summary>
        public override void OnFirstMessage()
        {
            if (RejectIngressDuringTeardown())
            {
                DebugEx.LogWarning($"{Title}: OnFirstMessage on a NON-teardown generation during teardown - dropped");
                return;
            }
            OnFirstMessagePassedForTests++;
            requestHelper?.OnFirstMessage();
        }

        /// <summary>
        /// Every received frame goes through ProcessResponse with logging on.
        /// </summary>
        public override void OnMessage(MessageData data)
        {
            ProcessResponse(data.RawData);
        }

        /// <summary>
        /// The anomaly is always recorded; the error report is skipped when the last parsed frame
        /// announced a power-off.
        /// </summary>
        public override void OnError(ErrorData data)
        {
            AnomalySeverity.Expected(MAC, "transport-error", "transport error: " + data.Message);
            // A planned power-off is not reported.
            if (lastBase == null || !lastBase.poweringOff)
                Singleton<ErrorReporting>.I?.Report(ErrorCategory.Torlelix, LogType.Warning, this);
        }

        /// <summary>
        /// Clears per-connection state, including _assigning and _reclaimPending, so a
        /// half-finished assign or reclaim does not block the next connection. IsConnected is not
        /// set here; for a WebSocket its getter reads false once the socket is down.
        /// </summary>
        public override void OnClose(CloseData data)
        {
            AbacusLogDebugger.AddLogStatic($"E-soroban ws close.");
            _frameParsedThisConnection = false;
            _liveStatusThisConnection = false;
            _assigning = false;
            _reclaimPending = false;
            _busyStreak = 0;
            // Fresh negotiation window on the next connection (see ipReloadTimer).
            _ipReloadTimer = 0;
            requestHelper?.WsClose();
        }

        /// <summary>
        /// Mirrors the device's ntpTime flag, updated only from non-MyState frames.
        /// </summary>
        public bool TimeSynched;
        /// <summary>
        /// Restarted whenever IsConnected is assigned true; OnTimeSynched reports the seconds from
        /// it to the synced frame.
        /// </summary>
        private float _connectedTime;
        /// <summary>
        /// ConnectByIP and ConnectByUrl refuse a second connection while it is set; every
        /// assignment to IsConnected clears it.
        /// </summary>
        public bool IsConnecting;

        /// <summary>
        /// Handles one raw frame: gates (deleted, poisoned socket, teardown fence, CRC), identity
        /// checks on MyState, bookkeeping from the base header, a DataId-specific branch, then the
        /// request helper and the connected decision. Any exception is caught and logged, so a bad
        /// frame does not escape the socket callback. WebSocketInit passes needLog false when
        /// replaying the scanner's first frame.
        /// </summary>
        public void ProcessResponse(byte[] e, bool needLog = true)
        {
            try
            {
                if (deleted) return;
                // Identity belt: a socket proven to carry the wrong MAC never
                // processes frames.
                if (webSocket != null && ReferenceEquals(webSocket, _identityPoisonedWs) &&
                    webSocket.Generation == _identityPoisonedGen)
                    return;
                if (RejectIngressDuringTeardown())
                {
                    DebugEx.LogWarning($"{Title}: frame on a NON-teardown generation during teardown - dropped (teardown-wide gate)");
                    return;
                }
                var data = e;
                // The id is read before the CRC check so rejected frames can still be labelled in
                // logs and telemetry; the second byte is shown only when the frame has at least
                // two bytes.
                var dataId = WebSocketHelper.Types.TorleLixBaseResponse.GetDataId(data);
                var rawChecksumStr =
                    $"Raw: {dataId}(0x{(data.Length > 1 ? data[1] : 0):X}): {BitConverter.ToString(data)}\n" +
                    Convert.ToBase64String(data);

                var crcStatus = WebSocketHelper.Crc16.ComputeChecksum(data);
                // A checksum result of 0 marks a valid frame; telemetry sees every frame with its
                // CRC verdict before a bad one is dropped.
                bool crcOk = crcStatus == 0;
                MelraRa.Telemetry.EAnomalyMonitor.I?.OnFrameRecv(MAC, null, (byte)dataId,
                    System.Enum.IsDefined(typeof(WebSocketHelper.Types.DataId), dataId), data, crcOk: crcOk, TelemetryMonoMs());

                if (crcStatus != 0)
                {
                    AnomalySeverity.Expected(MAC, "wrong-crc", "wrong CRC\n" + rawChecksumStr);
                    return;
                }

                // MyState frames are parsed here first for identity and MAC adoption, and again in
                // the switch below.
                if (dataId == WebSocketHelper.Types.DataId.MyState)
                {
                    var msg =
                        WebSocketHelper.WsParser
                            .Parse<WebSocketHelper.Msg<WebSocketHelper.Types.MyState>>(data);
                    if (msg == null)
                        return;
                    if (msg != null)
                    {
                        // Identity belt: a socket answering with a DIFFERENT device
                        // MAC is poisoned for its generation. A missing MAC never
                        // poisons.
                        if (!string.IsNullOrEmpty(_macAddress) &&
                            !string.IsNullOrEmpty(msg.AppMsg.MAC) &&
                            msg.AppMsg.MAC != _macAddress)
                        {
                            // A mismatch needs both MACs non-empty; an instance without a MAC
                            // adopts the frame's MAC below instead.
                            AnomalySeverity.Expected(MAC, "identity-mismatch",
                                $"frame claims MAC {msg.AppMsg.MAC} on the socket of {MAC} - generation poisoned");
                            // Close this socket and probe on a short bound: while the
                            // poisoned socket stays open keep waiting, once it is
                            // gone re-resolve the device by MAC.
                            if (webSocket != null)
                            {
                                // Socket and generation are recorded before closing, so any frame
                                // still arriving on it is dropped at the top of ProcessResponse,
                                // and auto-reconnect is turned off so it cannot revive under this
                                // instance.
                                _identityPoisonedWs = webSocket;
                                _identityPoisonedGen = webSocket.Generation;
                                webSocket.AutoReconnect = false;
                                ESDebug.Log(this, $"{Title}: wrong device on this socket - closing and re-resolving by MAC".AddColorTag(Color.red));
                                CloseAsync();
                                var poisonedWs = webSocket;
                                // Probes run every 0.5 s. While the poisoned socket is still
                                // current and connected they wait, up to 20 probes (about 10 s);
                                // if another socket has replaced it they stop; once it is down or
                                // gone, Connect resolves the device by MAC. After the 20th wait
                                // they stop without reconnecting.
                                int probesLeft = 20;
                                Action probe = null;
                                probe = () =>
                                {
                                    if (deleted || _localPoweringOff || TeardownArmed) return;
                                    // A new socket was already handed to this device.
                                    if (webSocket != null && !ReferenceEquals(webSocket, poisonedWs))
                                        return;
                                    if (ReferenceEquals(webSocket, poisonedWs) && webSocket.IsConnected)
                                    {
                                        probesLeft--;
                                        if (probesLeft > 0)
                                            Api.ApiHelper.Invoke(probe, 0.5f);
                                        return;
                                    }
                                    Connect();
                                };
                                Api.ApiHelper.Invoke(probe, 0.5f);
                            }
                            return;
                        }
                        // Reached only when the MACs agree or one is empty, so the field is either
                        // adopted or rewritten with the same value.
                        if (!string.IsNullOrEmpty(msg.AppMsg.MAC))
                            _macAddress = msg.AppMsg.MAC;
                        // The first MyState frame that passes the identity check persists the
                        // instance and clears Save.
                        if (Save)
                        {
                            Save = false;
                            TorleLixsDB.Save(this);
                        }
                    }
                }

                // The returned flag and time only feed the Log calls below.
                bool lastRequestWasSame =
                    requestHelper.UpdateCurrentRequestTime(dataId, out var time);

                WebSocketHelper.Types.TorleLixBaseResponse response = null;

                var message =
                    WebSocketHelper.WsParser.Parse<WebSocketHelper.Types.TorleLixBaseResponse>(data);
                if (message == null)
                    return;

                // Every frame that parses as a base response counts as liveness: handlers see it
                // and the silence timer restarts, even if the frame is dropped by the power-off
                // checks below.
                eventsHandler.OnReceive?.Invoke(this, message);
                lastCommandReceived = ESUtils.GetNowUnixTime();
                _ipReloadTimer = 0;

                // Powering-off device: nothing else is processed for this frame.
                if (message.poweringOff)
                {
                    // Fence: a poweringOff on a NON-teardown generation may NOT
                    // terminalize this device.
                    bool teardownActive = TeardownArmed && Teardown != TeardownPhase.None && Teardown != TeardownPhase.PoweredOff;
                    // During an active teardown only the watch socket at its generation may end
                    // the device; outside teardown every poweringOff frame reaches PowerOffHandle.
                    // A power-off during teardown jumps the phase to PoweredOff.
                    bool isTeardownSocket = ReferenceEquals(webSocket, _teardownWs) && (webSocket?.Generation ?? int.MinValue) == _teardownGen;
                    if (teardownActive && !isTeardownSocket)
                    {
                        DebugEx.LogWarning($"{dataId}: poweringOff on a NON-teardown generation - ignored (fence)");
                        return;
                    }
                    if (Teardown != TeardownPhase.None && Teardown != TeardownPhase.PoweredOff)
                        Teardown = TeardownPhase.PoweredOff; // device-initiated power-off
                    ESManager.I.PowerOffHandle(this);
                    return;
                }
                // Ignore device status frames that may arrive after we initiated a
                // local power-off.
                if (_localPoweringOff) return;

                var status = message.Status;
                // Flips are reported only when a previous frame exists and the mode is Connected;
                // with the device feature off in config the device is also disconnected. lastBase
                // survives reconnects, so a new connection's first frame is compared with the old
                // connection's last.
                if (lastBase != null && lastBase.assigned != message.assigned &&
                    mode == ESMode.Connected)
                {
                    if (!ESConfig.TorleLixOn)
                        ESManager.I.DisconnectByMac(MAC);

                    ESManager.I.OnAssigned?.Invoke(this, message.assigned);
                }

                lastBase = message;
                LastReceiveTime = Time.realtimeSinceStartup;
                MelraRa.Telemetry.EAnomalyMonitor.I?.OnFsm(MAC, TelemetrySnapshot(), TelemetryMonoMs());
                // Skipped while tickFSM is None, which SendUnassign, SendPowerOff and
                // StopKeepAlive set.
                if (mode == ESMode.Connected && tickFSM != WebSocketHelper.TickFSMstate.None)
                {
                    // OnTimeSynched fires on each false-to-true change, with the seconds since the
                    // connection came up.
                    if (TimeSynched != message.ntpTime && dataId != WebSocketHelper.Types.DataId.MyState)
                    {
                        //Update flag
                        TimeSynched = message.ntpTime;
                        if (TimeSynched)
                        {
                            ESManager.I.OnTimeSynched?.Invoke(this, Time.realtimeSinceStartup - _connectedTime);
                        }
                    }

                    // Time is (re)synced only for an assigned master on a live status,
                    // never while assigning or reclaiming.
                    if (!message.ntpTime && message.assigned && message.isMaster && !_assigning && !_reclaimPending && _liveStatusThisConnection)
                    {
                        // Sent on every qualifying frame until the device reports ntpTime, so a
                        // lost time message is repeated with the next status.
                        SendTime();
                    }
                }

                // With both MEA modes off, OffMEA goes out on every parsed frame unless the device
                // last reported GM_WAIT; a null statusMEA also counts as not GM_WAIT.
                if (statusMEA != TestFlags.GM_WAIT && !StudentMEA && !MEA)
                {
                    OffMEA();
                }

                bool skipCurrentResponse = false;
                if (mode == ESMode.Connected)
                {
                    // The notification is shown once per MAC while the dictionary holds it; the
                    // device is disconnected and the frame does not update Status or the FSM.
                    if (message.Status == WebSocketHelper.ConnectionStatus.MotoHoursExpired)
                    {
                        //Do Alert
                        if (!ESManager.I.motoHoursExpiredTorleLixs.ContainsKey(MAC))
                            ESManager.I.abacusNotification.Show("MotoHoursExpired", Session.GetLanguageString("MotoHoursExpiredText"),
                                UI.AbacusState.NotFound, ESButton.ShowSettings);
                        ESManager.I.motoHoursExpiredTorleLixs[MAC] = true;
                        ESManager.I.DisconnectByMac(MAC);
                        skipCurrentResponse = true;
                    }

                    // A frame reporting motoHours clears the expired mark, so a later expiry
                    // notifies again.
                    if (message.motoHours && ESManager.I.motoHoursExpiredTorleLixs.ContainsKey(MAC))
                        ESManager.I.motoHoursExpiredTorleLixs.Remove(MAC);

                    // Reclaim: an assigned non-master, or a master on the first frame
                    // of this connection, is re-asserted with the class token - at
                    // most once per socket generation.
                    bool preAssignShell = mode == ESMode.Connected && message.assigned &&
                        !message.isMaster && message.motoHours && !message.poweringOff;
                    // _frameParsedThisConnection is set further down, so singleFrameClaim can only
                    // hold for a connection's first frame. Either case sets _reclaimPending, which
                    // KeepAlive turns into one ReAssign per socket generation and which holds back
                    // status publishing until it is resolved.
                    bool singleFrameClaim = !_frameParsedThisConnection && message.assigned && message.isMaster &&
                        message.motoHours && !message.poweringOff;
                    if ((preAssignShell || singleFrameClaim) &&
                        !_assigning && !_reclaimPending &&
                        _reclaimTriedGen != (webSocket?.Generation ?? int.MinValue))
                    {
                        DebugEx.LogWarning($"{dataId}: " +
                            $"{(singleFrameClaim ? "stale frame-1 master (unverified scanner cache)" : "owned-not-master")}" +
                            $" on this socket - reclaiming with class token");
                        _reclaimPending = true;
                    }

                    // Teardown gate: an assigned=false status frame on the CURRENT
                    // teardown generation confirms the requested unassign.
                    if (TeardownArmed && Teardown != TeardownPhase.PoweredOff && !message.assigned &&
                        !message.poweringOff &&
                        ReferenceEquals(webSocket, _teardownWs) &&
                        (webSocket?.Generation ?? int.MinValue) == _teardownGen)
                    {
                        // The only call to ConfirmTeardown: an unassigned, non-power-off frame on
                        // the watch socket's own generation.
                        ConfirmTeardown("device reports unassigned");
                    }
                    // The skipped frame is still logged, but Status, tickCounter, the
                    // per-connection flags and the request helper are left untouched.
                    if (skipCurrentResponse)
                    {
                        if (needLog)
                            Log(message, e, rawChecksumStr, lastRequestWasSame, time);
                        return;
                    }
                }

                Status = status;
                // Every frame reaching this point restarts tickCounter, which resets KeepAlive's
                // idle-poll and status-reply timing.
                tickCounter = 0;

                if (tickFSM == WebSocketHelper.TickFSMstate.Reconnect)
                    tickFSM = WebSocketHelper.TickFSMstate.NOP;

                _frameParsedThisConnection = true;

                // During an assign exchange the frame's assigned flag is ignored, so a pre-assign
                // frame does not request assignment again. assigned with WaitingTest clears
                // needAssign; other assigned statuses leave it as it was.
                if (mode == ESMode.Connected && !_assigning)
                {
                    _lastRawAssigned = message.assigned;
                    if (!message.assigned)
                    {
                        needAssign = true;
                    }
                    else if (status == WebSocketHelper.ConnectionStatus.WaitingTest)
                    {
                        needAssign = false;
                    }
                }

                switch (dataId)
                {
                    case WebSocketHelper.Types.DataId.MyState:
                    {
                        var myState =
                            WebSocketHelper.WsParser
                                .Parse<WebSocketHelper.Msg<WebSocketHelper.Types.MyState>>(data);
                        if (myState == null)
                            break;
                        response = myState;
                        if (needLog)
                            Log(myState, e, rawChecksumStr, lastRequestWasSame, time);
                        if (myState == null) break;
                        lastStateResponse = myState;
                        _lastMsgState = myState.AppMsg;
                        if (!string.IsNullOrEmpty(_lastMsgState.MAC))
                            _macAddress = _lastMsgState.MAC;
                        ESManager.I.OnMyState?.Invoke(this, myState);

                        // A firmware check in Connected mode or a forced developer setting
                        // disconnects the device; the notice is shown once per MAC until a
                        // compatible MyState removes the mark. This branch returns before the
                        // request helper sees the frame.
                        if ((mode == ESMode.Connected &&
                             AppSettings.IsNeedESUpdate(
                                 _lastMsgState.FirmwareVersion, _lastMsgState.FirmwareSubVersion)) ||
                            DevConfig.IsNeedUpdate)
                        {
                            if (!ESManager.I.noUpdatedTorleLixs.ContainsKey(MAC))
                                ESManager.I.abacusNotification.Show(Session.GetLanguageString("AbacusNeedUpdate"),
                                    $"{MAC}({Number})\n{Session.GetLanguageString("CurrentVersion")}: {_lastMsgState.FirmwareVersion}.{_lastMsgState.FirmwareSubVersion}",
                                    UI.AbacusState.NotFound, () => { ESButton.ShowSettings(); });
                            ESManager.I.noUpdatedTorleLixs[MAC] = false;
                            ESManager.I.DisconnectByMac(MAC);
                            return;
                        }
                        else
                        {
                            if (ESManager.I.noUpdatedTorleLixs.ContainsKey(MAC))
                                ESManager.I.noUpdatedTorleLixs.Remove(MAC);
                        }

                        AppSettings.SetCurrentVersion(_lastMsgState);
                        break;
                    }
                    case WebSocketHelper.Types.DataId.SetModeAck:
                    {
                        var setModeAck =
                            WebSocketHelper.WsParser
                                .Parse<WebSocketHelper.Msg<WebSocketHelper.Types.SetModeAck>>(data);
                        if (setModeAck == null)
                            break;

                        response = setModeAck;
                        if (needLog)
                            Log(setModeAck, e, rawChecksumStr, lastRequestWasSame, time);

                        var ackCode = setModeAck.AppMsg.cmdAck;

                        // During teardown the ack is neither interpreted nor published.
                        if (TeardownArmed)
                            break;

                        // These four codes count as success; BUSY, NOT_MATCHED and NOT_MASTER are
                        // handled separately below, and any other code is treated as anomalous.
                        bool isSuccess = new[]
                        {
                            WebSocketHelper.AssignStatus.WS_SETMODE_RESP_OK,
                            WebSocketHelper.AssignStatus.WS_SETMODE_RESP_ASSIGN_NEW,
                            WebSocketHelper.AssignStatus.WS_SETMODE_RESP_ASSIGN_AGAIN,
                            WebSocketHelper.AssignStatus.WS_SETMODE_RESP_ASSIGN_CHANGED,
                        }.Contains(assignStatus => assignStatus == ackCode);

                        // Ack codes drive the assign logic only while an assign is outstanding;
                        // otherwise the ack is only published.
                        if (_assigning)
                        {
                            if (isSuccess)
                            {
                                if (ackCode == WebSocketHelper.AssignStatus.WS_SETMODE_RESP_ASSIGN_CHANGED)
                                    DebugEx.LogWarning(MAC + " ASSIGN_CHANGED: device token replaced - verify firmware takeover semantics");
                                _reclaimPending = false;
                                _busyStreak = 0;
                                _ambiguousStreak = 0;
                                _assigning = false;
                                // JustAssigned lets the next KeepAlive tick send a pending task or
                                // start idle polling.
                                tickFSM = WebSocketHelper.TickFSMstate.JustAssigned;
                            }
                            else if (ackCode == WebSocketHelper.AssignStatus.WS_SETMODE_RESP_BUSY)
                            {
                                // Transient: retry on the SAME socket.
                                _busyStreak++;
                                // A BUSY ack proves the link is alive, so the silence timer
                                // restarts.
                                _ipReloadTimer = 0;
                                AnomalySeverity.Expected(MAC, "assign-busy", $"assign BUSY (streak {_busyStreak}) - retrying on the same socket");
                                if (_busyStreak == BusyStreakMax)
                                {
                                    DebugEx.LogWarning($"{MAC} DeviceBusy: {BusyStreakMax} BUSY acks - device still settling; slow retries continue");
                                    ESManager.I.abacusNotification.Show(MAC,
                                        Session.GetLanguageString("DeviceBusyKeepsRetrying"),
                                        UI.AbacusState.NotFound);
                                }
                                if (_reclaimPending && _busyStreak >= ReclaimBusyMax)
                                {
                                    // Reclaim-only give-up: the lease is held by another owner.
                                    DebugEx.LogWarning($"{MAC} BUSY x{_busyStreak} during reclaim - foreign-held lease; bounded cooldown");
                                    _reclaimPending = false;
                                    _busyStreak = 0;
                                    ESManager.I.AddToOwnerByOther(MAC, "OwnedByOtherError");
                                }
                                else
                                {
                                    // Retry after 1 s, slowing to 5 s once the streak
                                    // reaches BusyStreakMax.
                                    float busyDelay = _busyStreak < BusyStreakMax ? BusyRetryDelaySec : 5f;
                                    // The retry captures socket, generation and streak; it fires
                                    // only if that same socket generation is still connected, no
                                    // assign runs, no newer ack changed the streak, and the device
                                    // is not leaving. Example: streak 3 retries after 1 s, streak
                                    // 8 and above after 5 s.
                                    int _genAtBusy = webSocket?.Generation ?? int.MinValue;
                                    WebSocketEx _wsAtBusy = webSocket;
                                    int _streakAtArm = _busyStreak;
                                    Api.ApiHelper.Invoke(() =>
                                    {
                                        if (deleted || _assigning ||
                                            webSocket == null || !webSocket.IsConnected) return;
                                        if (!ReferenceEquals(webSocket, _wsAtBusy) ||
                                            webSocket.Generation != _genAtBusy) return;
                                        if (_busyStreak != _streakAtArm) return; // superseded/cleared
                                        if (_localPoweringOff || TeardownArmed) return;
                                        ReAssign(true);
                                    }, busyDelay);
                                }
                            }
                            else
                            {
                                // The description table supplies readable text; codes missing from
                                // it fall back to the enum name.
                                string humanMsg = WebSocketHelper.Constants.AssignStatusDescription.TryGetValue(ackCode, out var d) ? d : ackCode.ToString();
                                if (ackCode == WebSocketHelper.AssignStatus.WS_SETMODE_RESP_NOT_MATCHED ||
                                    ackCode == WebSocketHelper.AssignStatus.WS_SETMODE_RESP_NOT_MASTER)
                                {
                                    // Foreign-held: labelled "other owner".
                                    AnomalySeverity.Expected(MAC, ackCode == WebSocketHelper.AssignStatus.WS_SETMODE_RESP_NOT_MATCHED ? "assign-not-matched" : "assign-ambiguous",
                                        "assign refused: " + ackCode + " (foreign-owned; bounded cooldown)");
                                    // No retry is scheduled; the reclaim is dropped and the
                                    // manager records the MAC as owned by another.
                                    _reclaimPending = false;
                                    ESManager.I.AddToOwnerByOther(MAC, "OwnedByOtherError");
                                }
                                else
                                {
                                    // Anomalous ack: bounded retries.
                                    _ambiguousStreak++;
                                    AnomalySeverity.Expected(MAC, "assign-ambiguous", "assign abnormal, code=" + ackCode + ", message=" + humanMsg + " (streak " + _ambiguousStreak + "/" + AmbiguousRetryMax + ")");
                                    if (_ambiguousStreak >= AmbiguousRetryMax)
                                    {
                                        DebugEx.LogWarning($"{MAC} persistent abnormal acks ({AmbiguousRetryMax}) - cold stock (suspect on-device corruption; a restart re-runs the flash CRC check)");
                                        _reclaimPending = false;
                                        ESManager.I.AddToOwnerByOther(MAC, "DeviceAnomalyColdStock");
                                    }
                                    else
                                    {
                                        // Same staleness checks as the BUSY retry, keyed on the
                                        // ambiguous streak.
                                        int _genAtAmb = webSocket?.Generation ?? int.MinValue;
                                        WebSocketEx _wsAtAmb = webSocket;
                                        int _streakAtAmb = _ambiguousStreak;
                                        Api.ApiHelper.Invoke(() =>
                                        {
                                            if (deleted || _assigning ||
                                                webSocket == null || !webSocket.IsConnected) return;
                                            if (!ReferenceEquals(webSocket, _wsAtAmb) ||
                                                webSocket.Generation != _genAtAmb) return;
                                            if (_ambiguousStreak != _streakAtAmb) return;
                                            if (_localPoweringOff || TeardownArmed) return;
                                            ReAssign(true);
                                        }, AmbiguousRetryDelaySec);
                                    }
                                }
                            }
                        }

                        // Published for every SetModeAck outside teardown, whether or not an
                        // assign was pending.
                        ESManager.I.OnSetModeAck?.Invoke(this, setModeAck);
                        break;
                    }
                    case WebSocketHelper.Types.DataId.Status:
                    case WebSocketHelper.Types.DataId.StatusStep:
                    {
                        // With no MyState known yet the packed format is assumed; the global flag
                        // is recomputed on every status frame from the last known firmware.
                        AppSettings.ES_3_114_OR_NEWER =
                            _lastMsgState == null || AppSettings.UsesPackedStatusStep(
                                _lastMsgState.FirmwareVersion, _lastMsgState.FirmwareSubVersion);
                        var eStatus =
                            WebSocketHelper.WsParser
                                .Parse<WebSocketHelper.Msg<WebSocketHelper.Types.EStatus>>(data);
                        if (eStatus == null)
                            break;

                        _liveStatusThisConnection = true;

                        response = eStatus;
                        var previousDigits = digits;
                        var property = eStatus.AppMsg;
                        digits = property.Digits;
                        if (property.TestFlags != statusMEA)
                        {
                            statusMEA = property.TestFlags;
                        }

                        // OnTestFlagChanged fires only when the flags differ from the last emitted
                        // value and no reclaim is pending; a change seen mid-reclaim is emitted by
                        // the first status after it ends.
                        if (!_reclaimPending && statusMEA.HasValue && statusMEA != _lastEmittedTestFlags)
                        {
                            _lastEmittedTestFlags = statusMEA;
                            eventsHandler.OnTestFlagChanged?.Invoke(this, statusMEA.Value);
                        }

                        batteryLevel = property.BatteryLevel;
                        wifiRSSI = property.WiFi_RSSI;

                        // A status reply ends the StatusRequestSent wait so KeepAlive resumes idle
                        // polling.
                        if (tickFSM == WebSocketHelper.TickFSMstate.StatusRequestSent)
                        {
                            tickFSM = WebSocketHelper.TickFSMstate.NOP;
                        }

                        // previousDigits is -1 before the first status, so that status reports its
                        // digits as a change unless a reclaim is pending.
                        if (previousDigits != digits && !_reclaimPending)
                            eventsHandler.OnDigitsChanged?.Invoke(this, digits);

                        // Mid-reclaim the status is not published.
                        if (!_reclaimPending)
                            ESManager.I.OnGetBatteryAndWiFi?.Invoke(this, batteryLevel, wifiRSSI);

                        if (needLog)
                            Log(eStatus, e, rawChecksumStr, lastRequestWasSame, time);

                        if (dataId == WebSocketHelper.Types.DataId.Status)
                        {
                            // A stale status must not feed the UI while a reclaim
                            // probe is deciding.
                            if (_reclaimPending) break;
                            ESManager.I.OnStatus?.Invoke(this, eStatus);
                        }
                        else
                        {
                            // With the game delay disabled the next TestStep1 is requested at once
                            // instead of waiting for KeepAlive.
                            tickCounter = 0;
                            if (gameStepActive && global::DevHelpers.HiddenSetup.DisableGameDelay)
                            {
                                tickFSM = WebSocketHelper.TickFSMstate.StatusRequestSent;
                                testStepGame.SendTestStep1();
                            }

                            ESManager.I.OnStatusStep?.Invoke(this, eStatus);
                        }

                        break;
                    }
                    case WebSocketHelper.Types.DataId.ReadSSID:
                    {
                        var readSsid =
                            WebSocketHelper.WsParser
                                .Parse<WebSocketHelper.Msg<WebSocketHelper.Types.ReadSSID>>(data);
                        if (readSsid == null)
                            break;
                        response = readSsid;
                        if (needLog)
                            Log(readSsid, e, rawChecksumStr, lastRequestWasSame, time);
                        ESManager.I.OnReadSSID?.Invoke(this, readSsid);
                        break;
                    }
                    case WebSocketHelper.Types.DataId.TestClass1Ack:
                    {
                        var ack =
                            WebSocketHelper.WsParser
                                .Parse<WebSocketHelper.Msg<WebSocketHelper.TestClass1Ack>>(data);
                        if (ack == null)
                            break;

                        response = ack;

                        if (needLog)
                            Log(ack, e, rawChecksumStr, lastRequestWasSame, time);

                        // isCurrentActivation is true only after the current activation's
                        // TestClass1 was accepted by the transport.
                        var ackHash = ack.AppMsg.testHash;
                        bool isCurrentHash = testTaskOptions != null && ackHash == testTaskOptions.testHash;
                        bool isCurrentActivation = _taskWireActivationId == _currentActivationId;

                        // Mark the plan delivered on an ack-OK for a superseded hash,
                        // or for the current hash of the current activation.
                        if (ack.AppMsg.testAck == TestClassStatus.WS_ACK_TESTCLASS_OK
                            && (!isCurrentHash || isCurrentActivation))
                            MarkPlanDelivered(ackHash);

                        // Stale ack for a superseded hash: no change to the current
                        // plan's handshake state.
                        if (!isCurrentHash)
                        {
                            AnomalySeverity.Expected(MAC, "tc1-stale-ack",
                                $"stale TestClass1Ack ignored (hash {ackHash}, ack={ack.AppMsg.testAck}) - no reconnect, no state change");
                            break;
                        }
                        // Same-hash ack from an earlier activation.
                        if (!isCurrentActivation)
                        {
                            AnomalySeverity.Expected(MAC, "tc1-stale-ack",
                                "same-hash ack from a PREVIOUS activation (current not sent yet) - ignored");
                            break;
                        }
                        // An ack for a task already finished, refused or stopped is only
                        // published; the FSM and stored ack hash stay as they were.
                        if (!testTaskValid)
                        {
                            ESManager.I.OnTestClass1Ack?.Invoke(this, ack);
                            break;
                        }

                        // An unlisted testAck value matches no case but still resets the FSM and
                        // is published below.
                        switch (ack.AppMsg.testAck)
                        {
                            case TestClassStatus.WS_ACK_TESTCLASS_OK:
                            case TestClassStatus.WS_ACK_TESTCLASS_ERROR_BUSY:
                            case TestClassStatus.WS_ACK_TESTCLASS_ERROR_TIME:
                            case TestClassStatus.WS_ACK_TESTCLASS_ERROR_LENGTH:
                            case TestClassStatus.WS_ACK_TESTCLASS_ERROR_NO_TIME:
                            case TestClassStatus.WS_ACK_TESTCLASS_ERROR_CONFLICT:
                            case TestClassStatus.WS_ACK_TESTCLASS_ERROR_EXPIRED:
                            {
                                // Deterministic refusals: do NOT reconnect-retry. OK is
                                // the only path that arms the blank boundary.
                                if (ack.AppMsg.testAck != TestClassStatus.WS_ACK_TESTCLASS_OK)
                                    AnomalySeverity.Expected(MAC, "tc1-nack",
                                        "task not valid: " + ack.AppMsg.testAck);
                                else
                                {
                                    // Copying the pending boundary starts the blank window, which
                                    // holds off the silence escalation until the task's end.
                                    MarkPlanDelivered(ackHash);
                                    testTaskBlankTime = _pendingBlankTime;
                                }
                                _taskAckRetry = 0;
                                _taskAckWaitSec = 0f;
                                testTaskValid = false;
                                break;
                            }
                            case TestClassStatus.WS_ACK_TESTCLASS_ERROR_DATA:
                                // Corruption of our payload: bounded reconnect retry.
                                AnomalySeverity.Expected(MAC, "tc1-nack",
                                    "task not valid: " + ack.AppMsg.testAck);
                                // retryCount persists across tasks: DATA acks 1 to 3 reconnect,
                                // and testTaskValid stays set so KeepAlive resends after the link
                                // returns; the fourth clears the task and the count.
                                retryCount++;
                                if (retryCount > 3)
                                {
                                    retryCount = 0;
                                    testTaskValid = false;
                                }
                                else
                                    Reconnect();

                                break;
                        }

                        // Every ack reaching this point returns the FSM to idle and records its
                        // hash before publishing.
                        tickFSM = WebSocketHelper.TickFSMstate.NOP;
                        currentTestAckHash = ack.AppMsg.testHash;
                        ESManager.I.OnTestClass1Ack?.Invoke(this, ack);
                        break;
                    }
                    case WebSocketHelper.Types.DataId.TestClass1Summary:
                    {
                        var summaryMsg =
                            WebSocketHelper.WsParser
                                .Parse<WebSocketHelper.Msg<WebSocketHelper.Types.TestClass1Summary>>(data);
                        if (summaryMsg == null)
                            break;
                        // The latest status digits are written into the summary before it is
                        // logged and published.
                        summaryMsg.AppMsg.digits = this.digits;

                        if (needLog)
                            Log(summaryMsg, e, rawChecksumStr, lastRequestWasSame, time);

                        // Send receipt ACK back to prevent device infinite loop
                        SendSummaryReceived();

                        // The receipt goes out before dedup and attribution, so duplicates and
                        // stale results are acknowledged too; a signature is recorded only for
                        // results that are published.
                        uint summaryHash = summaryMsg.AppMsg.testHash;
                        uint summarySig = FrameSig(data);
                        if (SigSeen(_summarySigs, summaryHash, summarySig))
                        {
                            // Byte-identical resend: already reported, still acked.
                            AnomalySeverity.Expected(MAC, "tc1-duplicate-result", "byte-identical Summary resend acked + suppressed");
                            break;
                        }

                        bool summaryIsLate;
                        // Not attributable means an unknown hash, a plan never delivered, or one
                        // superseded 120 s or more ago.
                        if (!IsAttributableResultHash(summaryMsg.AppMsg.testHash, out summaryIsLate))
                        {
                            AnomalySeverity.Expected(MAC, "tc1-stale-result",
                                $"stale-hash Summary (hash {summaryMsg.AppMsg.testHash}) acked but EXCLUDED from results");
                            break;
                        }
                        if (summaryIsLate)
                        {
                            AnomalySeverity.Expected(MAC, "tc1-late-result", "Summary for a superseded plan attributed within retention");
                        }
                        SigRecord(_summarySigs, summaryHash, summarySig);
                        ESManager.I.OnGetSummary?.Invoke(this, summaryMsg);
                        break;
                    }
                    case WebSocketHelper.Types.DataId.TestClass1Stats:
                    {
                        var statsMsg =
                            WebSocketHelper.WsParser
                                .Parse<WebSocketHelper.Msg<WebSocketHelper.Types.TestClass1Stats>>(data);
                        if (statsMsg == null)
                            break;

                        response = statsMsg;

                        if (needLog)
                            Log(statsMsg, e, rawChecksumStr, lastRequestWasSame, time);

                        // Send receipt ACK back to prevent device infinite loop
                        SendStatisticsReceived();

                        // Same order as the Summary branch: receipt, dedup on the Stats list,
                        // attribution, then record and publish.
                        uint statsHash = statsMsg.AppMsg.testHash;
                        uint statsSig = FrameSig(data);
                        if (SigSeen(_statsSigs, statsHash, statsSig))
                        {
                            AnomalySeverity.Expected(MAC, "tc1-duplicate-result", "byte-identical Stats resend acked + suppressed");
                            break;
                        }

                        bool statsIsLate;
                        if (!IsAttributableResultHash(statsMsg.AppMsg.testHash, out statsIsLate))
                        {
                            AnomalySeverity.Expected(MAC, "tc1-stale-result",
                                $"stale-hash Stats (hash {statsMsg.AppMsg.testHash}) acked but EXCLUDED from results");
                            break;
                        }
                        if (statsIsLate)
                        {
                            AnomalySeverity.Expected(MAC, "tc1-late-result", "Stats for a superseded plan attributed within retention");
                        }
                        SigRecord(_statsSigs, statsHash, statsSig);
                        ESManager.I.OnGetStat?.Invoke(this, statsMsg);
                        break;
                    }
                    // Parsed only as a base response for the request helper; no state changes.
                    case WebSocketHelper.Types.DataId.GeneratedSeq:
                        response = WebSocketHelper.WsParser.Parse<WebSocketHelper.Types.TorleLixBaseResponse>(data);
                        break;
                    case WebSocketHelper.Types.DataId.None:
                        break;
                    default:
                    {
                        // Unknown DataIds are logged and dropped.
                        response = WebSocketHelper.WsParser.Parse<WebSocketHelper.Types.TorleLixBaseResponse>(data);
                        if (response != null)
                        {
                            Log(response, e, rawChecksumStr, lastRequestWasSame, time);
                            DebugEx.LogWarning($"Unhandled DataId {dataId} - frame ignored");
                        }
                        break;
                    }
                }

                // The helper gets whatever response a branch set; frames that returned earlier
                // never reach it.
                requestHelper?.WsMessage(dataId, response, !crcOk);

                // A frame marks the device connected only when it is not leaving, no assign, BUSY
                // or anomalous retry streak is active, and, in Connected mode, the status is past
                // Unassigned with no reclaim pending; other modes connect on the first processed
                // frame.
                if (!IsConnected && !deleted && !_localPoweringOff && !TeardownArmed && !_assigning
                    && _busyStreak == 0 && _ambiguousStreak == 0 &&
                    (mode != ESMode.Connected ||
                     (Status != WebSocketHelper.ConnectionStatus.Unassigned && !_reclaimPending)))
                    IsConnected = true;
            }
            catch (Exception exception)
            {
                // Any exception from the steps above ends here; the frame is dropped after
                // logging.
                DebugEx.Log($"RawData{e}");
                DebugEx.LogException(exception);
            }
        }

        /// <summary>
        /// No-op for setup instances, which have no testStepGame.
        /// </summary>
        internal void UpdateTimer(float deltaTime)
        {
            testStepGame?.UpdateTimer(deltaTime);
        }

        /// <summary>
        /// Handlers hear about the change first; a new connection then resets the error count,
        /// re-arms needConnectionError and raises OnConnected, and connectedCount grows unless the
        /// device is Disabled.
        /// </summary>
        void ConnectionChanged(bool value)
        {
            eventsHandler.OnConnectionChanged?.Invoke(this, value);
            if (value)
            {
                connectErrorCount = 0;
                // New connection window: re-arm the connection-error sentinel.
                needConnectionError = true;
                eventsHandler.OnConnected?.Invoke(this);
                if (mode != ESMode.Disabled)
                {
                    connectedCount++;
                }
            }
            else
            {
                eventsHandler.OnDisconnect?.Invoke(this);
            }
        }

        /// <summary>
        /// The FSM is set to Reconnect before Disconnect, so KeepAlive keeps calling ReconnectTry
        /// until a frame arrives.
        /// </summary>
        private void Reconnect()
        {
            tickCounter = 0;
            generateSequenceValid = false;
            tickFSM = WebSocketHelper.TickFSMstate.Reconnect;
            Disconnect();
        }

        /// <summary>
        /// Records a telemetry event, calls ForceReconnect (subject to its debounce and teardown
        /// checks) and marks Status Disconnected until the next frame updates it.
        /// </summary>
        private void Disconnect()
        {
            MelraRa.Telemetry.EAnomalyMonitor.I?.OnEvent(MAC, "disconnect", TelemetryMonoMs());
            this.ForceReconnect();
            Status = MelraRa.WebSocketHelper.ConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Uses the current socket for the log entry.
        /// </summary>
        private void Log<T>(T response, byte[] data, string rawLog, bool hasTime = false, float time = 0)
            where T : WebSocketHelper.Types.TorleLixBaseResponse =>
            Log(webSocket, response, data, rawLog, hasTime, time);

        /// <summary>
        /// Replaces the transport. The old socket is force-closed (a throwing close is only
        /// recorded), marked Deleted and released from the poisoned slot, and per-socket reclaim
        /// and BUSY state resets. A connected scanner socket is adopted with this instance's
        /// timeouts and retry limit, and its open, first-message and first frame are replayed
        /// without logging; otherwise a new socket is created and connected. Other exceptions are
        /// logged and rethrown.
        /// </summary>
        public void WebSocketInit(string url = "", ESMode mode = ESMode.Connected, ScanResult scanResult = null)
        {
            if (TeardownArmed)
            {
                // Never open a new socket for a device being released.
                DebugEx.LogWarning(Title + ": WebSocketInit skipped - teardown armed (no new socket for a leaving device)");
                return;
            }
            Url = url;
            this.mode = mode;
            AbacusLogDebugger.AddLogStatic(
                "Connecting to: " + url + " " +
                (scanResult?.websocket != null ? " from local scanner" : string.Empty));
            try
            {
                bool needConnect = true;
                if (webSocket != null)
                {
                    // A cleanup failure on the OLD socket must not abort the
                    // replacement.
                    try { ForceCloseAsync(); }
                    catch (Exception cex) { AnomalySeverity.Expected(MAC, "transport-error", "old-socket close threw " + cex.GetType().Name + " during replacement"); }
                    webSocket.Deleted = true;
                    if (ReferenceEquals(webSocket, _identityPoisonedWs)) _identityPoisonedWs = null;
                    _reclaimTriedGen = int.MinValue;
                    _busyStreak = 0;
                }

                if (scanResult?.websocket != null && scanResult.websocket.IsConnected)
                {
                    DebugEx.Log($"Use websocket from scanner: {scanResult.websocket.TimeFromOpen}s");
                    needConnect = false;
                    webSocket = scanResult.websocket;
                    webSocket.WaitTime = TimeSpan.FromSeconds(5);
                    webSocket.TcpTimeout = TimeSpan.FromSeconds(5);
                    // Auto-reconnect is on only in Connected mode.
                    webSocket.AutoReconnect = mode == ESMode.Connected;
                    webSocket.SetMaxRetryCountForConnect(10);
                    webSocket.SetTorleLix(this);
                    OnOpen();
                    OnFirstMessage();
                    ProcessResponse(scanResult.args.RawData, false);
                }
                else
                {
                    webSocket = new WebSocketEx(Url, false, this, Api.WsTarget.TorleLix)
                    {
                        WaitTime = TimeSpan.FromSeconds(5),
                        TcpTimeout = TimeSpan.FromSeconds(5),
                        AutoReconnect = mode == ESMode.Connected
                    };
                }

                if (needConnect)
                    WebSocketConnect();
            }
            catch (Exception exception)
            {
                ESDebug.LogError(this, exception.Message);
                throw;
            }
        }

        /// <summary>
        /// Refuses during teardown; without a socket it first builds one through WebSocketInit.
        /// Synchronous connect failures are recorded rather than thrown. In test-runner mode a
        /// configured emulated send error closes the socket right after connecting.
        /// </summary>
        public void WebSocketConnect()
        {
            if (TeardownArmed)
            {
                // No caller may open a transport for a device being released.
                DebugEx.LogWarning(Title + ": WebSocketConnect skipped - teardown armed");
                return;
            }
            if (webSocket == null)
                WebSocketInit(Url, this.mode);
            try
            {
                webSocket.ConnectAsync();
                if (DevConfig.IsTestRunnerMode)
                {
                    if (global::Utils.Tests.FakeData.EmulateWifiSendError)
                        CloseAsync();
                }

                ESDebug.Log(this, "Connecting: " + webSocket.GetWebSocketTitle() + "...");
            }
            catch (System.Exception exception)
            {
                AnomalySeverity.Expected(MAC, "transport-error", "connect rejected synchronously: " + exception.Message);
            }
        }

        /// <summary>
        /// Only records URL and mode for the next socket; nothing is opened or changed now.
        /// </summary>
        public void SetWebSocketMode(string url, ESMode torlelixMode)
        {
            Url = url;
            mode = torlelixMode;
        }

        /// <summary>
        /// Needs testTaskOptions to be set. The FSM moves to TestClass1sent and both the tick and
        /// ack-wait counters restart, so the 8 s ack wait counts from this send.
        /// </summary>
        public void SendTestClass1()
        {
            var testData = WebSocketHelper.RequestData.TestClass1Data(testTaskOptions);
            tickFSM = WebSocketHelper.TickFSMstate.TestClass1sent;
            tickCounter = 0;
            _taskAckWaitSec = 0f;

            // Stamp the activation id the CURRENT testTaskOptions.testHash belongs
            // to, so ack processing can safely ignore acks for a superseded hash.
            int _act = _currentActivationId;
            uint _taskHash = testTaskOptions.testHash;
            PlanRecord _rec = null;
            foreach (var r in _planRegistry)
                if (r.Hash == _taskHash && r.ActivationId == _act) { _rec = r; break; }

            RequestBuilder.Create(nameof(SendTestClass1))
                .AddRange(testData, WebSocketHelper.Types.DataId.None, timeout: 2)
                // Stamp on TRANSPORT ACCEPT only.
                .OnTransportAccept(ok =>
                {
                    if (!ok) return; // nothing hit the wire - leave the stamp unset
                    if (_rec != null && _rec.ActivationId == _act)
                        _rec.WireActivationId = _act;
                    if (_act == _currentActivationId && !deleted)
                        _taskWireActivationId = _act;
                })
                .Send(this);
        }


        /// <summary>
        /// Supersedes the current plan so only late results within retention are accepted, clears
        /// task, blank state and queued requests, leaves any TestClass1 handshake, then queues
        /// ABORT_TEST expecting a SetModeAck within 1 s.
        /// </summary>
        public void SendStopTestClass1()
        {
            // A stopped plan must no longer be attributable.
            SupersedeCurrentPlan();
            testTaskValid = false;
            testTaskBlankTime = 0;
            _pendingBlankTime = 0;
            requestHelper.ClearRequests();
            if (tickFSM == WebSocketHelper.TickFSMstate.TestClass1 ||
                tickFSM == WebSocketHelper.TickFSMstate.TestClass1sent)
            {
                tickFSM = WebSocketHelper.TickFSMstate.NOP;
            }

            SendEACommand(WebSocketHelper.WsCommands.WS_SETMODE_CMD_ABORT_TEST,
                WebSocketHelper.Types.DataId.SetModeAck, timeout: 1f);
        }


        public void SendColorsMEA(WebSocketHelper.ColorsEA colors)
        {
            RequestBuilder.CreateAndSend(nameof(SendColorsMEA), this.requestHelper,
                WebSocketHelper.RequestData.ColorsMEAData(this, colors));
        }

        /// <summary>
        /// Colours are stored even while disconnected; only a connected device gets the hint
        /// request, which also records the awaited digits in the request helper.
        /// </summary>
        public void SetColors(WebSocketHelper.ColorsEA colors)
        {
            this.colorsEA = colors;
            if (this.IsConnected)
            {
                this.requestHelper.lastWaitDigits = colors.digits;
                RequestBuilder.CreateAndSend("WaitDigitsHint", this.requestHelper,
                    WebSocketHelper.RequestData.ColorsSEACheckData(this, colors, 2, 2),
                    WebSocketHelper.Types.DataId.Status);
            }
        }

        /// <summary>
        /// -1 clears the awaited-digits hint; nothing is sent while disconnected.
        /// </summary>
        public void DisableHint()
        {
            if (this.IsConnected)
            {
                this.requestHelper.lastWaitDigits = -1;
                RequestBuilder.Create(nameof(DisableHint))
                    .Add(WebSocketHelper.RequestData.SeaOffData(this), WebSocketHelper.Types.DataId.Status, 1f)
                    .Send(this.requestHelper);
            }
        }

        /// <summary>
        /// _localPoweringOff is set first so later frames are dropped by ProcessResponse and
        /// ForceReconnect refuses. The command goes to the front of the queue; keep-alive stops,
        /// the FSM goes to None and auto-reconnect is turned off.
        /// </summary>
        public void SendPowerOff()
        {
            // Local power-off: stop all further autonomous outbound traffic so the
            // device can power down cleanly, then send POWEROFF once.
            _localPoweringOff = true;
            MelraRa.Telemetry.EAnomalyMonitor.I?.OnEvent(MAC, "poweroff", TelemetryMonoMs());
            SendEACommand(WebSocketHelper.WsCommands.SERVER_COMMAND_POWEROFF, force: true, timeout: 1);
            _stopKeepAlive = true;
            tickFSM = WebSocketHelper.TickFSMstate.None;
            if (webSocket != null) webSocket.AutoReconnect = false;
        }

        /// <summary>
        /// When connected, queued requests are dropped and UNASSIGN is sent, with the callback
        /// getting the request's success flag; when not, the manager disconnects the device and the
        /// callback is not invoked.
        /// </summary>
        public void UnAssign(System.Action<bool> callback = null)
        {
            if (this.IsConnected)
            {
                requestHelper.ClearRequests();
                // Just send the abstract command
                RequestBuilder.Create(nameof(UnAssign))
                    .Add(WebSocketHelper.RequestData.EACommandData(this, WebSocketHelper.WsCommands.SERVER_COMMAND_UNASSIGN),
                        WebSocketHelper.Types.DataId.SetModeAck, 1f)
                    .OnComplete((request, b) =>
                    {
                        callback?.Invoke(b);
                    })
                    .Send(this.requestHelper);
            }
            else
            {
                ESDebug.Log(this, "Disconnect torlelix");
                ESManager.I.Disconnect(this);
            }
        }

        /// <summary>
        /// The FSM goes to None before the connectivity check, so KeepAlive's switch idles even
        /// when nothing is sent. The watch socket and generation are recorded right before sending;
        /// without a connected socket the watch keeps its previous value, null after ArmTeardown.
        /// </summary>
        public void SendUnassign()
        {
            tickFSM = WebSocketHelper.TickFSMstate.None;
            if (webSocket == null || !webSocket.IsConnected) return;
            // The socket the unassign goes out on is the teardown watch.
            _teardownWs = webSocket;
            _teardownGen = webSocket.Generation;
            SendEACommand(WebSocketHelper.WsCommands.SERVER_COMMAND_UNASSIGN,
                WebSocketHelper.Types.DataId.SetModeAck,
                force: true,
                timeout: 1f);
        }

        /// <summary>
        /// Sent for every parsed TestClass1Summary, duplicates and stale results included.
        /// </summary>
        public void SendSummaryReceived()
        {
            SendEACommand(WebSocketHelper.WsCommands.SERVER_COMMAND_SUMMARY_RECEIVED);
        }

        /// <summary>
        /// Sent as the receipt for every parsed TestClass1Stats frame.
        /// </summary>
        public void SendStatisticsReceived()
        {
            SendEACommand(WebSocketHelper.WsCommands.SERVER_COMMAND_STOP_SENDING_STATISTICS);
        }

        public void SendColorSensorTest()
        {
            SendEACommand(WebSocketHelper.WsCommands.SERVER_COMMAND_COLORSENSORTEST);
        }

        /// <summary>
        /// Pushed ahead of queued requests.
        /// </summary>
        public void SendReset()
        {
            SendEACommand(WebSocketHelper.WsCommands.SERVER_COMMAND_RESET, force: true);
        }

        /// <summary>
        /// Wraps one command in a single-request builder; responseId None means no reply id is
        /// awaited, and the fourth Add argument is true for any command except the enum default.
        /// force uses SendAsFirst, as the teardown status poll, unassign, power-off and reset do.
        /// </summary>
        public void SendEACommand(WebSocketHelper.WsCommands command,
            WebSocketHelper.Types.DataId responseId = WebSocketHelper.Types.DataId.None,
            System.Action<MelraRa.WebSocketHelper.TorleLixRequest, bool> callback = null,
            bool force = false,
            float timeout = 1f)
        {
            var builder = RequestBuilder.Create("SendEACommand " + command);
            builder.Add(WebSocketHelper.RequestData.EACommandData(this, command), responseId, timeout, command != default(WebSocketHelper.WsCommands))
                .OnComplete(callback);
            if (force)
                builder.SendAsFirst(this.requestHelper);
            else
                builder.Send(this.requestHelper);
        }

        /// <summary>
        /// Triggered from ProcessResponse on parsed frames while both MEA modes are off.
        /// </summary>
        public void OffMEA()
        {
            RequestBuilder.Create(nameof(OffMEA))
                .Add(WebSocketHelper.RequestData.OffMEA(this))
                .Send(this.requestHelper);
        }

        public void SendTime()
        {
            RequestBuilder.CreateAndSend(nameof(SendTime),
                this.requestHelper,
                WebSocketHelper.RequestData.TimeData());
        }

        /// <summary>
        /// Uses the digits from the last status frame, -1 before any arrived.
        /// </summary>
        public void BackInputModeMEA()
        {
            RequestBuilder.CreateAndSend(nameof(BackInputModeMEA),
                this.requestHelper,
                WebSocketHelper.RequestData.BackInputModeMEA(this, digits));
        }

        private void SendColorsSEA(WebSocketHelper.ColorsEA colors)
        {
            RequestBuilder.CreateAndSend(nameof(SendColorsSEA), this.requestHelper,
                WebSocketHelper.RequestData.ColorsSEAData(this, colors));
        }

        private void SendColorsSEACheck(WebSocketHelper.ColorsEA colors)
        {
            RequestBuilder.CreateAndSend(nameof(SendColorsSEACheck), this.requestHelper,
                WebSocketHelper.RequestData.ColorsSEACheckData(this, colors, 10, 2));
        }
    }
}
