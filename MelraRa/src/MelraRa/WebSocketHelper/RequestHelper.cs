/*
 * Runs a queue of request batches over a socket one batch at a time, and matches incoming
 * responses to the request waiting for them. SendAndWaitRequest queues a RequestBuilder, and
 * SendCurrentRequest starts SendAndWaitAsync. That method sends each TorleLixRequest in turn and
 * polls every Update until a response, a transport result, a timeout or cancellation; it then
 * calls NextRequest to move the queue on. The WsMessage overloads, called as frames arrive, write
 * the shared fields _waitDataId, _currentReq, _dataIdReceiving and _crcError that the polling loop
 * reads, so only one awaited response id is tracked at a time. SendOutcome settles the race
 * between a transport callback and the timeout for requests that expect no reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Api;
using Cysharp.Threading.Tasks;
using DevHelpers;
using MelraRa.Utils;
using MelraRa.WebSocketApi;
using MelraRa.WebSocketHelper.Types;
using UnityEngine;
using Utils;
using Utils.Tests;
using Debug = UnityEngine.Debug;

namespace MelraRa.WebSocketHelper
{
    public class RequestHelper
    {
        public RequestBuilder currentRequest;
        /// <summary>
        /// Chosen by the constructor: WsTarget.TorleLix when built from a TorleLix,
        /// WsTarget.ServerWSApi when built from a bare socket. It selects the reconnect and
        /// connection-wait branches in SendAndWaitAsync.
        /// </summary>
        private readonly WsTarget Target;
        [NonSerialized] public int lastWaitDigits;
        private TorleLixRequest _currentReq;
        private bool _crcError;
        private bool _dataIdReceiving;

        private ESManager _helper;
        private bool _init;

        private DataId _waitDataId = DataId.None;
        /// <summary>
        /// Set only by the socket constructor; when it is null, WebSocket falls back to
        /// torlelix.webSocket, read afresh on every access, so a replaced torlelix.webSocket is
        /// used from then on.
        /// </summary>
        private readonly WebSocketEx websocket;
        public List<RequestBuilder> requestList = new List<RequestBuilder>();
        private float _startTimer;
        /// <summary>
        /// Replaced on every SendCurrentRequest; it cancels the waits of the run it belongs to, and
        /// may become null once that run's source is disposed.
        /// </summary>
        private CancellationTokenSource cancellationToken = new CancellationTokenSource();
        public TorleLix torlelix;
        public EsConnectionType ConnectionType => torlelix?.ConnectionType ?? EsConnectionType.Network;
        public bool IsConnected => WebSocket?.IsConnected ?? false;
        private WebSocketEx WebSocket => websocket ?? torlelix.webSocket;

        public RequestHelper(TorleLix helper)
        {
            Target = WsTarget.TorleLix;
            torlelix = helper;
            Init();
        }

        public RequestHelper(WebSocketEx websocket)
        {
            Target = WsTarget.ServerWSApi;
            this.websocket = websocket;
            Init();
        }

        public void Close()
        {
            requestList.Clear();
            _helper.StopAllCoroutines();
            torlelix?.CloseAsync();
        }

        public void Init()
        {
            // The guard makes Init idempotent; both constructors call it, so later calls only
            // return.
            if (_init) return;
            _helper = ESManager.I;
            _init = true;
        }

        public void SendAndWaitRequest(RequestBuilder request, bool addToLast = true)
        {
            // Drops any queued batch with the same tag, so one tag has at most one pending entry;
            // the batch at index 0 is kept when it is the one in flight, because NextRequest
            // removes it later by reference. E.g. with queue [A(tag x, current), B(tag x)] and a
            // new C(tag x), B is removed, A stays and C is added.
            for (int i = requestList.Count - 1; i >= 0; i--)
                if (requestList[i].tag == request.tag)
                {
                    if (i != 0 || requestList[i] != currentRequest)
                        requestList.RemoveAt(i);
                }

            // With addToLast false the batch goes ahead of everything, even the in-flight one at
            // index 0; NextRequest still removes currentRequest by reference, not by position.
            if (addToLast) requestList.Add(request);
            else requestList.Insert(0, request);
            // Sending starts here only when idle; otherwise the running batch reaches the new
            // entry through NextRequest.
            if (currentRequest == null)
            {
                currentRequest = requestList[0];
                SendCurrentRequest();
            }
        }

        private void NextRequest()
        {
            // Removal is by reference, so the finished batch leaves the queue wherever it sits;
            // FirstOrDefault then yields null on an empty queue, which ends the chain.
            if (requestList.Count > 0 && currentRequest != null)
                requestList.Remove(currentRequest);
            currentRequest = requestList.FirstOrDefault();
            if (currentRequest != null)
                SendCurrentRequest();
        }

        /// <summary>
        /// Sends the sub-requests of currentRequest in order and stops at the first error, skipping
        /// the rest of the batch. Only when every sub-request succeeds does allDone reach the count
        /// and the queue advance at the end. Callbacks go through ThreadHelper.InvokeInMainThread
        /// with a success flag.
        /// </summary>
        private async UniTask SendAndWaitAsync()
        {
            var allDone = 0;
            for (var i = 0; i < currentRequest?.requests?.Count; i++)
            {
                var req = currentRequest.requests[i];
                req.torlelix = torlelix; // set TorleLix if you need
                var isError = false;
                var canceled = false;
                var isTimeoutError = false;
                var sTimeConnect = Time.realtimeSinceStartup;
                // A disconnected device is reconnected first; for Network and Bluetooth links the
                // loop then waits up to three seconds for a MyState frame before checking the
                // socket again.
                if (Target == WsTarget.TorleLix && !IsConnected)
                {
                    torlelix.ForceReconnect();
                    if (ConnectionType == EsConnectionType.Network || ConnectionType == EsConnectionType.Bluetooth)
                    {
                        await WaitResponseAsync(DataId.MyState, 3f);
                        // A disconnect (power-off) meanwhile unlinks the device: the request is dropped as canceled.
                        if (torlelix?.webSocket == null || !torlelix.webSocket.IsConnected)
                        {
                            isError = true;
                            // canceled is set only when the TorleLix reference itself is gone; a
                            // device that is still present but unconnected counts as an error and
                            // is reconnected below.
                            canceled = torlelix == null;
                        }
                    }
                }

                if (Target == WsTarget.ServerWSApi)
                {
                    // Wait until connected or timeout after 3 seconds
                    await UniTask.WaitUntil(() => WebSocket.IsConnected || Time.realtimeSinceStartup - sTimeConnect >= 3f,
                        PlayerLoopTiming.Update, cancellationToken.Token);

                    if (!WebSocket.IsConnected)
                    {
                        isError = true;
                    }
                }

                // A responseId other than DataId.None means success is a matching WsMessage; with
                // None, success is the transport reporting the message as accepted.
                var needWait = req.responseId != DataId.None;

                _crcError = false;
                // The wait state is reset before sending, so a matching frame that arrives while
                // the send is still in progress is counted.
                if (needWait)
                    SetWaitResponse(req.responseId, req);
                else
                    _dataIdReceiving = true;
                _startTimer = Time.realtimeSinceStartup;
                var outcome = new SendOutcome();

                if (!isError)
                {
                    try
                    {
                        ESDebug.LogSend(WebSocket, req, WSLogType.Send, "", false);
                        if (Target == WsTarget.TorleLix)
                            ESManager.I.OnSend?.Invoke(torlelix, req);
                        req.sendTime = Time.realtimeSinceStartup;

                        // WebSocket sends here only for a Network connection; the host is recorded
                        // on the request before the send.
                        if (ConnectionType == EsConnectionType.Network)
                        {
                            req.urlHost = WebSocket.Url.Host;
                            if (req.isRaw)
                                WebSocket.SendAsync(req.rawData, accepted => outcome.OnTransport(accepted, req));
                            else
                                WebSocket.SendAsync(req.data, accepted => outcome.OnTransport(accepted, req));
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from the send marks the request as failed, which leads to
                        // the reconnect and the error callback further down.
                        AnomalySeverity.Expected(torlelix?.MAC ?? "?", "transport-error",
                            $"send threw {e.GetType().Name} (closing socket)");
                        isError = true;
                    }

                    if (_waitDataId == DataId.Status)
                    {
                        // With FakeData.EmulateStatusError set, a Status wait gets a 0.01 s
                        // timeout and runs into the timeout path almost at once.
                        if (FakeData.EmulateStatusError)
                            req.timeout = 0.01f;
                    }

                    if (!isError)
                    {
                        await UniTask.WaitUntil(() =>
                            {
                                // The timeout is doubled in Setup mode, so a request with timeout
                                // 2 waits up to 4 seconds. It is recomputed on every poll, so a
                                // mode change during the wait takes effect.
                                var currentTimeout = torlelix?.mode == ESMode.Setup ? req.timeout * 2f : req.timeout;
                                if (Time.realtimeSinceStartup - _startTimer > currentTimeout)
                                {
                                    // For a request that expects a reply the deadline is final.
                                    // Without one, TryClaimTimeout succeeds only if the transport
                                    // has not reported yet, and the claim stops a later callback
                                    // from recording a result.
                                    if (needWait || outcome.TryClaimTimeout())
                                        isTimeoutError = true;
                                }
                                //timeout or not
                                if (Target == WsTarget.TorleLix && torlelix == null)
                                    canceled = true;
                                if (isTimeoutError)
                                    isError = true;

                                var res = false;
                                if (needWait)
                                    res = _dataIdReceiving;
                                else
                                    // Ответ не ожидается → ждём завершения отправки транспортом.
                                    res = outcome.Completed;

                                // Returning true ends the wait; a cancelled cancellationToken ends
                                // it through UniTask's cancellation instead of through this
                                // result.
                                return res || isTimeoutError || canceled;
                            }, PlayerLoopTiming.Update, cancellationToken.Token
                        );

                        // Without a timeout or cancellation, the wait ended because
                        // outcome.Completed became true, so Snapshot holds the transport's own
                        // result here.
                        if (!needWait && !isTimeoutError && !canceled)
                        {
                            outcome.Snapshot(out var completed, out var accepted);
                            // The transport finished but did not accept the message
                            if (completed && !accepted)
                                isError = true;
                        }
                    }
                }

                // On error the remaining sub-requests of the batch are not sent: the method
                // returns after moving the queue on. A canceled request gets no callback and
                // causes no reconnect.
                if (isError)
                {
                    if (!canceled)
                    {
                        if (Target == WsTarget.TorleLix)
                        {
                            ESDebug.LogSend(WebSocket, req, WSLogType.Send, $"{(isTimeoutError ? "Timeout reinit: " : "Error reinit: ")} {_waitDataId}".AddColorTag(Color.red, true), true);
                            torlelix?.ForceReconnect();
                        }

                        // The callback's flag is false here, since isError is true on this branch.
                        if (req.callback != null)
                            ThreadHelper.InvokeInMainThread(req.callback, req, !isError);
                    }

                    NextRequest();
                    return;
                }

                // Round-trip time is measured only for requests that waited for a reply.
                if (needWait)
                    UpdateRequestTime(req);
                // A response flagged with a CRC error still completes this step but is reported to
                // the callback as failed.
                if (req.callback != null)
                    ThreadHelper.InvokeInMainThread(req.callback, req, !isError && !_crcError);

                allDone++;
            }

            // allDone reaches the count only if every sub-request took the success path; an empty
            // requests list gives 0 == 0 and advances at once.
            if (allDone == currentRequest?.requests.Count)
                NextRequest();
        }

        private void SendCurrentRequest()
        {
            // Cancels the previous batch's run, if it is still waiting, before a new source is
            // created for this one.
            cancellationToken?.Cancel();
            cancellationToken?.Cancel();
            cancellationToken = new CancellationTokenSource();
            var ct = cancellationToken;
            // ct is captured so the continuation disposes this run's source even if a newer run
            // has replaced the field in the meantime.
            SendAndWaitAsync().ContinueWith(() => DisposeCancellationToken(ct)).Forget();
        }
         private void DisposeCancellationToken(CancellationTokenSource cts)
         {
             if (cts == null) return;
             cts.Dispose();
             // The field is cleared only if it still points at this source; a newer run's source
             // is left alone.
             if (cts == cancellationToken) cancellationToken = null;
         }

        /// <summary>
        /// Sets the awaited id and clears the flags, so only a fresh matching WsMessage can
        /// complete the wait; req is null when no request owns the wait.
        /// </summary>
        private void SetWaitResponse(DataId dataId, TorleLixRequest req)
        {
            _currentReq = req;
            _waitDataId = dataId;
            _crcError = false;
            _dataIdReceiving = false;
        }

        /// <summary>
        /// With timeoutSec 0 the wait ends only when the awaited frame arrives; a positive value
        /// also ends it after that many seconds, with no sign of which happened.
        /// </summary>
        private async UniTask WaitResponseAsync(DataId dataId, float timeoutSec = 0f)
        {
            SetWaitResponse(dataId, null);
            var start = Time.realtimeSinceStartup;
            await UniTask.WaitUntil(() => _dataIdReceiving || timeoutSec > 0f && Time.realtimeSinceStartup - start >= timeoutSec);
        }

        public void ClearRequests()
        {
            // currentRequest is cleared too, so the next SendAndWaitRequest starts a send at once.
            requestList.Clear();
            currentRequest = null;
        }

        public void OnOpen()
        {
            torlelix.IsConnecting = true;
        }

        public void OnFirstMessage()
        {
        }

        public void WsClose()
        {
            torlelix.IsConnected = false;
            torlelix.needAssign = true;
        }

        public void WsMessage(DataId dataId, TorleLixBaseResponse response, bool crcError = false)
        {
            // Frames for any other id are ignored. Clearing _waitDataId after the first match
            // turns repeated frames with the same id into no-ops until the next SetWaitResponse.
            if (_waitDataId == dataId)
            {
                // A response for a request that never reached the wire is ignored.
                if (_currentReq != null && !_currentReq.SentToWire) return;
                // When the wait has no request, as during the reconnect wait for MyState, only the
                // flags change.
                if (_currentReq != null)
                    _currentReq.response = response;
                _crcError = crcError;
                _dataIdReceiving = true;
                _waitDataId = DataId.None;
            }
        }

        /// <summary>
        /// Вычисляет время с момента отправки текущего запроса с указанным DataId и сохраняет его в requestTime (секунды).
        /// </summary>
        /// <param name="id">DataId запроса для обновления.</param>
        public bool UpdateCurrentRequestTime(DataId id, out float time)
        {
            // Проверяем, что текущий запрос существует и его responseId совпадает с id
            if (_currentReq != null && _currentReq.responseId != DataId.None && _currentReq.responseId == id)
            {
                // Measured from sendTime, which is set just before the send in SendAndWaitAsync;
                // e.g. sent at 10.0 s and answered at 10.35 s gives 0.35.
                time = Time.realtimeSinceStartup - _currentReq.sendTime;
                _currentReq.requestTime = time;
                return true;
            }
            time = 0f;
            return false;
        }

        /// <summary>
        /// Text counterpart of the binary overload: it stores the raw string, always reports no CRC
        /// error and does not check SentToWire.
        /// </summary>
        public void WsMessage(DataId dataId, string data)
        {
            if (_waitDataId == dataId)
            {
                if (_currentReq != null)
                    _currentReq.rawResponse = data;
                _crcError = false;
                _dataIdReceiving = true;
                _waitDataId = DataId.None;
            }
        }

        /// <summary>
        /// Records the round trip; for the TorleLix target it logs times over one second and passes
        /// every time to OnPingUpdated.
        /// </summary>
        private void UpdateRequestTime(TorleLixRequest req)
        {
            var time = Time.realtimeSinceStartup - req.sendTime;
            req.requestTime = time;
            if (Target == WsTarget.TorleLix && ESManager.CheckInstance(true))
            {
                if (time > 1f)
                    ESDebug.Log(torlelix, $"{req.responseId} time: {time:0.000}");
                ESManager.I.OnPingUpdated?.Invoke(torlelix, time);
            }
        }

        /// <summary>
        /// Shared between the socket's send callback and the polling loop, so the instance flags
        /// are read and written under _gate. The first event wins: a transport report sets
        /// _completed, a claimed timeout sets _decided, and neither is overwritten afterwards.
        /// </summary>
        internal sealed class SendOutcome
        {
            private readonly object _gate = new object();
            private bool _completed;
            private bool _accepted;
            private bool _decided;
            private bool _hookFired;
            internal static int SnapshotCallsForTests;

            public void OnTransport(bool accepted, TorleLixRequest req)
            {
                var fireHook = false;
                lock (_gate)
                {
                    // SentToWire is set on every accepted report, even one that arrives after a
                    // timeout was claimed.
                    if (accepted)
                        req.SentToWire = true;
                    // The accept hook runs at most once per outcome, and only after the lock is
                    // released.
                    if (accepted && !_hookFired)
                    {
                        _hookFired = true;
                        fireHook = true;
                    }
                    // Only the first report is kept, and none after a claimed timeout; e.g.
                    // accepted=false followed by accepted=true leaves _accepted false.
                    if (!_completed && !_decided)
                    {
                        _completed = true;
                        _accepted = accepted;
                    }
                }

                if (fireHook)
                    req.transportAcceptHook?.Invoke(true);
            }

            public bool TryClaimTimeout()
            {
                lock (_gate)
                {
                    // Fails once the transport has reported, so a send that finished in time is
                    // never turned into a timeout.
                    if (_completed || _decided)
                        return false;
                    _decided = true;
                    return true;
                }
            }

            public void Snapshot(out bool completed, out bool accepted)
            {
                SnapshotCallsForTests++;
                lock (_gate)
                {
                    // A claimed timeout reads as completed with accepted false.
                    completed = _completed || _decided;
                    accepted = _accepted;
                }
            }

            public bool Completed
            {
                get
                {
                    lock (_gate)
                    {
                        return _completed || _decided;
                    }
                }
            }
        }
    }

    public class ServerCommand
    {
        public string cmd;
        public string mac;

        public ServerCommand(ServerCommandType cmd, string mac)
        {
            // The command is stored as the enum member's name.
            this.cmd = cmd.ToString();
            this.mac = mac;
        }
    }

    public class ServerStatusCommand
    {
        public string studentId;
        public string mac;
        public string number;
        public ulong last_seen;
        public int wifi_level;
        public int battery_level;
        public string lIP;
        public string lGw;
        public string lNm;
        
        public string nameplate;
        public string sticker;

        /// <summary>
        /// Local scan result; never serialized.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        internal ScanResult localScan;
    }

    /// <summary>
    /// Immutable set of traffic timings; a new set becomes active only through Apply, which
    /// replaces the shared Current reference as a whole.
    /// </summary>
    public sealed class TrafficOptConfig
    {
        public readonly int ConfigVersion;
        public readonly TrafficOptMode Mode;
        public readonly float FastInterval;
        public readonly float IdleInterval;
        public readonly float InactiveInterval;
        public readonly float LinkSilenceActive;
        public readonly float LinkSilenceIdle;
        public readonly float SemanticResponse;
        public readonly float CriticalCommand;
        public readonly float QuarantineValiditySec;
        public readonly int ClassSessionIdleTimeoutMin;
        public readonly float TimeResendMs;

        public TrafficOptConfig(int version, TrafficOptMode mode, float fast, float idle, float inactive,
            float linkSilenceActive, float linkSilenceIdle, float semanticResponse, float criticalCommand,
            float quarantineSec, int sessionIdleMin, float timeResendMs)
        {
            ConfigVersion = version;
            Mode = mode;
            FastInterval = fast;
            IdleInterval = idle;
            InactiveInterval = inactive;
            LinkSilenceActive = linkSilenceActive;
            LinkSilenceIdle = linkSilenceIdle;
            SemanticResponse = semanticResponse;
            CriticalCommand = criticalCommand;
            QuarantineValiditySec = quarantineSec;
            ClassSessionIdleTimeoutMin = sessionIdleMin;
            TimeResendMs = timeResendMs;
        }

        public static TrafficOptConfig ShippingDefaults(TrafficOptMode mode)
        {
            // Version 1 with fixed timings, where the fast interval comes from
            // HiddenSetup.GameDelayValue; Apply would accept these defaults only if that value is
            // above 0 and below the 1.5 idle interval.
            return new TrafficOptConfig(1, mode, HiddenSetup.GameDelayValue, 1.5f, 5f, 2f, 20f, 5f, 5f, 120f, ClassSessionToken.ClassSessionIdleTimeoutMinutes, 5000f);
        }

        public static TrafficOptConfig Current => _current;

        /// <summary>
        /// Validates and applies the configuration. Returns null on success, otherwise the reason it was rejected.
        /// </summary>
        public static string Apply(TrafficOptConfig candidate)
        {
            if (candidate == null)
                return "null config";
            // The checks are written as !(a > b), so a NaN value, for which every comparison is
            // false, is rejected too. E.g. Fast 0.5 with Idle 1.5 passes, while Idle equal to Fast
            // fails.
            if (!(candidate.FastInterval > 0f) || !(candidate.IdleInterval > candidate.FastInterval))
                return "intervals: need 0 < FastInterval < IdleInterval";
            if (!(candidate.InactiveInterval >= candidate.IdleInterval))
                return "intervals: need InactiveInterval >= IdleInterval";
            if (!(candidate.LinkSilenceActive > 0f) || !(candidate.LinkSilenceIdle >= candidate.LinkSilenceActive))
                return "deadlines: need 0 < LinkSilenceActive <= LinkSilenceIdle";
            if (!(candidate.SemanticResponse > 0f) || !(candidate.CriticalCommand > 0f))
                return "deadlines: SemanticResponse/CriticalCommand must be > 0";
            if (!(candidate.QuarantineValiditySec > 0f) || candidate.ClassSessionIdleTimeoutMin <= 0)
                return "ownership: quarantine/session windows must be > 0";

            var applied = candidate;
            // The override builds a copy with Mode Disabled instead of rejecting the candidate,
            // and Apply still returns null for success.
            if (HiddenSetup.DisableGameDelay && candidate.Mode != TrafficOptMode.Disabled)
            {
                global::Utils.DebugEx.LogWarning($"[TrafficOptConfig] DisableGameDelay=true forces Mode=Disabled (was {candidate.Mode})", "");
                applied = new TrafficOptConfig(candidate.ConfigVersion, TrafficOptMode.Disabled, candidate.FastInterval,
                    candidate.IdleInterval, candidate.InactiveInterval, candidate.LinkSilenceActive,
                    candidate.LinkSilenceIdle, candidate.SemanticResponse, candidate.CriticalCommand,
                    candidate.QuarantineValiditySec, candidate.ClassSessionIdleTimeoutMin, candidate.TimeResendMs);
            }

            _current = applied;
            return null;
        }

        internal static void ResetForTests()
        {
            // Assigns directly, so neither the checks nor the DisableGameDelay override in Apply
            // run here; the field initializer does the same.
            _current = ShippingDefaults(TrafficOptMode.Disabled);
        }

        /// <summary>
        /// volatile, so readers of Current on other threads see the latest reference that Apply
        /// stored.
        /// </summary>
        private static volatile TrafficOptConfig _current = ShippingDefaults(TrafficOptMode.Disabled);
    }
}
