/*
 * Wraps a pluggable IWebsocket in WebSocketEx, which moves open, message, error and close events
 * from the socket's thread onto the main thread and drops them once Deleted is set. A close event
 * calls ForceReconnect while AutoReconnect is true. That starts at most one Reconnect coroutine,
 * which waits for the close to finish and then retries ConnectAsync on a ReconnectTimeout rhythm.
 * For a connected TorleLix it hands off to soroban.Connect after every third failure. WSApiBase<T>
 * pairs a WebSocketEx with a lazily created events object, and the static WsCounts numbers sockets
 * per target to build titles.
 */
using Utils;
using System;
using UnityEngine;
using WebSocketSharp;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Security.Authentication;
using Newtonsoft.Json.Linq;
using Api;
using Api.WebSocketHelpers;
using MelraRa.Telemetry;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;

namespace MelraRa.WebSocketApi {
    /// <summary>
    /// T needs a parameterless constructor so InitEvents can create it.
    /// </summary>
    public class WSApiBase<T> where T : IWebSocketEvents, new() {
        public T events;
        public WebSocketEx websocket; // this object for availability scopes reasons
        public WebSocketHelper.RequestHelper requestHelper;
        /// <summary>
        /// Creates events only on the first call; later calls return the same instance.
        /// </summary>
        public T InitEvents() {
            if (events == null) {
                events = new T();
            }
            return events;
        }
        public void CloseAsync() {
            // Does nothing while no socket is assigned.
            websocket?.CloseAsync();
        }
    }
}

namespace MelraRa.WebSocketApi {
    public class WebSocketEx {
        /// <summary>
        /// Shared by every instance. This class only adds and increments entries, so each
        /// construction raises its target's count by one.
        /// </summary>
        public static Dictionary<WsTarget, int> WsCounts = new Dictionary<WsTarget, int>();

        /// <summary>
        /// Set by the TorleLix constructor or SetTorleLix and null for other sockets; the timeout,
        /// logging and reconnect checks all read it through ?.
        /// </summary>
        public TorleLix soroban;
        /// <summary>
        /// OnCloseWS starts a reconnect when this is true, Reconnect loops only while it stays
        /// true, and ForceCloseAsync sets it to false.
        /// </summary>
        public bool AutoReconnect { get; set; } = true;
        public string Title;
        public IWebSocketEvents callbacks;
        public int Index { get; private set; }
        public int Generation { get; private set; }
        public int ReconnectCount { get; private set; }
        public bool deleted;
        /// <summary>
        /// Checked inside each main-thread callback when it runs. Once true, events are reported to
        /// EAnomalyMonitor instead of reaching callbacks, and Reconnect stops at its next loop.
        /// </summary>
        public bool Deleted { get => deleted; set { deleted = value; } }
        public bool IsReconnecting { get; private set; }

        /// <summary>
        /// Set on open and not cleared by this class; LogOutput, OnErrorWS, OnCloseWS and
        /// CloseAsync(code) use it to decide what to log.
        /// </summary>
        public bool IsOpened;

        internal bool IsConnected => ws.IsConnected;
        public bool IsClosed => ws.IsClosed;
        /// <summary>
        /// With soroban present and IsActive false the wait is 5 s. With soroban null, null ==
        /// false is false, so the wait is 2 s, the same as for an active soroban.
        /// </summary>
        float ReconnectTimeout => soroban?.IsActive == false ? 5 : 2; // try to reconnect after this time if no response

        public Uri Url => ws.Url;

        public TimeSpan WaitTime { get => ws.WaitTime; internal set => ws.WaitTime = value; }
        public TimeSpan TcpTimeout { get => ws.TcpTimeout; internal set => ws.TcpTimeout = value; }

        /// <summary>
        /// These four setters replace the whole delegate on ws, including the OnOpenWS,
        /// OnMessageWS, OnErrorWS and OnCloseWS handlers added by the constructor; use += to keep
        /// them.
        /// </summary>
        public Action OnOpen { get => ws.OnOpen; internal set => ws.OnOpen = value; }
        public Action<MessageData> OnMessage { get => ws.OnMessage; internal set => ws.OnMessage = value; }
        public Action<ErrorData> OnError { get => ws.OnError; internal set => ws.OnError = value; }
        public Action<CloseData> OnClose { get => ws.OnClose; internal set => ws.OnClose = value; }
        public SslProtocols EnabledSslProtocols { get => ws.EnabledSslProtocols; set => ws.EnabledSslProtocols = value; }

        internal string StringUrl;
        internal WsTarget Target;

        /// <summary>
        /// Non-null while Reconnect is scheduled; ForceReconnect refuses to start another while it
        /// is set.
        /// </summary>
        Coroutine _reconnectCoroutine;
        /// <summary>
        /// Set on each open and cleared by the next message, so OnFirstMessage fires once per
        /// connection.
        /// </summary>
        bool _firstMsg;

        internal WebSocketEx(IWebsocket wsOverride, string url, bool enableSSL, IWebSocketEvents callbacks, WsTarget target) {
            Target = target;
            // ws.Init must run before the SSL setting and the handler subscriptions below, because
            // WebSocketSharpEx only creates its inner socket in Init.
            ws = wsOverride;
            ws.Init(url);
            // Without SSL the protocol setting is left at the library default.
            if (enableSSL) {
                EnabledSslProtocols = SslProtocols.Tls12;
            }

            this.callbacks = callbacks;
            if (Application.isEditor) {
                ws.LogLevel = LogLevel.Trace;
            }
            ws.LogOutput = LogOutput;
            ws.OnOpen += OnOpenWS;
            ws.OnMessage += OnMessageWS;
            ws.OnError += OnErrorWS;
            ws.OnClose += OnCloseWS;

            // Counts instances per target for the whole process, so the second TorleLix socket
            // gets Index 2 and the title "WS_TorleLix_2".
            if (!WsCounts.ContainsKey(target)) {
                WsCounts.Add(target, 1);
            } else {
                WsCounts[target]++;
            }
            Index = WsCounts[target];
            UpdateTitle();

            StringUrl = url;
        }

        /// <summary>
        /// The socket type comes from GetDefaultWebsocket, whatever default is set, not from the
        /// target.
        /// </summary>
        public WebSocketEx(string url, bool enableSSL, IWebSocketEvents callbacks, WsTarget target) : this(WebsocketProvider.GetDefaultWebsocket(), url, enableSSL, callbacks, target) {

        }

        /// <summary>
        /// The cast selects the IWebSocketEvents overload, so the TorleLix becomes the callbacks.
        /// soroban is only assigned after the chained constructor has finished.
        /// </summary>
        public WebSocketEx(string url, bool enableSSL, TorleLix soroban, WsTarget target) : this(url, enableSSL, (IWebSocketEvents)soroban, target) {
            this.soroban = soroban;
        }


        private IWebsocket ws;
        private float _openTime;
        private float _closeTime;

        /// <summary>
        /// Seconds since the latest open, from Environment.TickCount milliseconds; 0 before any
        /// open. Example: opened at 10000, now 12500 gives 2.5.
        /// </summary>
        public float TimeFromOpen => _openTime == 0 ? 0 : (Environment.TickCount - _openTime) / 1000f;

        private void LogOutput(LogData data, string path) {
            // Skips messages on the disabled list, and everything before the first open, unless
            // soroban is in Connected mode.
            if ((AppSettings.DisabledWebSocketLogs.Contains(data.Message) || !IsOpened) && soroban?.mode != ESMode.Connected) {
                return;
            }

            // Library log output arrives off the main thread, so the actual logging is posted
            // there.
            ThreadHelper.InvokeInMainThread(delegate {
                string msg = $"{GetWebSocketTitle()}: ";
                // Error and above become warnings, with the caller appended only in test mode;
                // Warn becomes a warning, and lower levels go to the normal log.
                if (data.Level >= LogLevel.Error) ESDebug.LogWarning(this, $"{msg}{data.Message}" + (DevConfig.IsTestMode ? $" | {data.Caller}" : string.Empty));
                else if (data.Level >= LogLevel.Warn) ESDebug.LogWarning(this, $"{msg}{data.Message}");
                else ESDebug.Log(this, $"[{data.Level}]{data.Message} {msg}", WSLogType.Normal, Application.isEditor);
            });
        }

        #region Event

        private void OnOpenWS() {
            // Flags are set on the socket thread before posting, so IsConnected checks and
            // Reconnect's wait for _closed see the new state at once; Generation counts opens.
            _firstMsg = true;
            IsOpened = true;
            _closed = false;
            _openTime = Environment.TickCount;
            Generation++;
            // The reconnect time is logged only after a recorded close, as seconds from that close
            // to this open.
            if (_closeTime > 0) ThreadHelper.InvokeInMainThread(delegate {
                DebugEx.Log(Url.Host + " " + GetWebSocketTitle() + ": Open");
                DebugEx.Log($"{StringEx.AddColorTag("Reconnected:", Colors.IndianRed)} {Url.Host} {GetWebSocketTitle()} Time: {(_openTime - _closeTime) / 1000f}s");
            });
            if (callbacks != null) ThreadHelper.InvokeInMainThread(delegate {
                // Deleted is read when the posted delegate runs, not when the event arrived.
                if (Deleted) { EAnomalyMonitor.I?.ReportSupersededCallback(soroban?.MAC, "open", Environment.TickCount); return; }
                callbacks?.OnOpen();
            });
        }

        private void OnMessageWS(MessageData data) {
            if (callbacks == null) {
                return;
            }

            // The first-message flag is consumed here on the socket thread, so only one posted
            // delegate carries invokeFirst even if several are queued.
            bool invokeFirst = false;
            if (_firstMsg) {
                invokeFirst = true;
                _firstMsg = false;
            }

            ThreadHelper.InvokeInMainThread(delegate {
                if (Deleted) { EAnomalyMonitor.I?.ReportSupersededCallback(soroban?.MAC, "message", Environment.TickCount); return; }
                if (invokeFirst) {
                    callbacks?.OnFirstMessage();
                }

                callbacks?.OnMessage(data);
            });
        }

        private void OnErrorWS(ErrorData data) {
            // Same filter as LogOutput: errors before the first open or on the disabled list are
            // dropped unless soroban is in Connected mode.
            if ((AppSettings.DisabledWebSocketLogs.Contains(data.Message) || !IsOpened) && soroban?.mode != ESMode.Connected) {
                return;
            }

            if (callbacks == null) {
                return;
            }
            ThreadHelper.InvokeInMainThread(delegate {
                if (Deleted) { EAnomalyMonitor.I?.ReportSupersededCallback(soroban?.MAC, "error", Environment.TickCount); return; }
                callbacks?.OnError(data);
            });
        }

        bool _closed;

        /// <summary>
        /// Завершение соединения
        /// </summary>
        private void OnCloseWS(CloseData data) {
            // Only the first close after an open records _closeTime, so repeated close events keep
            // the earliest time; _closed is what Reconnect waits on.
            if (!_closed) {
                _closeTime = Environment.TickCount;
            }
            _closed = true;

            ThreadHelper.InvokeInMainThread(delegate {
                if (Deleted) { EAnomalyMonitor.I?.ReportSupersededCallback(soroban?.MAC, "close", Environment.TickCount); return; }
                ESDebug.ResetWebSocketLogs(Url);
                // Warns only for a socket that had opened and is not an Api target.
                if (IsOpened && Target != WsTarget.Api) {
                    ESDebug.LogWarning(soroban, $"E-soroban ws close. Code: {data.Code}. Reason: {data.Reason}. {Url.Host} {GetWebSocketTitle()}");
                }


                // Callbacks learn of the close before any reconnect is started.
                callbacks?.OnClose(data);

                // AutoReconnect is read when the delegate runs. When it is off, any reconnect
                // already running is stopped here.
                if (AutoReconnect) {
                    ForceReconnect();
                } else {
                    if (_reconnectCoroutine != null) {
                        IsReconnecting = false;
                        ApiHelper.StopCoroutine(_reconnectCoroutine);
                        _reconnectCoroutine = null;
                    }
                }
            });
        }

        #endregion
        public void ConnectAsync() => ws.ConnectAsync();

        internal void SendAsync(byte[] rawData, Action<bool> callback) =>
            ws.SendAsync(rawData, callback);

        internal void SendAsync(string data, Action<bool> callback) =>
            ws.SendAsync(data, callback);

        public void ForceReconnect() {
            // Only one reconnect coroutine may run at a time. _reconnectCoroutine is cleared
            // whenever Reconnect ends or is stopped.
            if (_reconnectCoroutine != null || soroban?.deleted == true) {
                // Also returns without starting when the TorleLix is marked deleted; otherwise
                // Reconnect runs through ApiHelper.
                return;
            }

            _reconnectCoroutine = ApiHelper.StartCoroutine(Reconnect());
        }

        /// <summary>
        /// Closing websocket connection
        /// </summary>
        public void ForceCloseAsync() {
            // Cleared before closing so the close event that follows does not start a reconnect in
            // OnCloseWS.
            AutoReconnect = false;
            if (_reconnectCoroutine != null) {
                IsReconnecting = false;
                ApiHelper.StopCoroutine(_reconnectCoroutine);
                _reconnectCoroutine = null;
            }

            CloseAsync(CloseStatusCode.Normal);
        }

        /// <summary>
        /// Synchronous close, without logging.
        /// </summary>
        public void Close(CloseStatusCode code) => ws.Close(code);

        public void CloseAsync() {
            DebugEx.Log($"Close from code: {GetWebSocketTitle()}");
            ws.CloseAsync();
        }
        public void CloseAsync(CloseStatusCode code) {
            // Unlike CloseAsync(), this logs only for a socket that has opened.
            if (IsOpened) {
                DebugEx.Log($"Close from code: {GetWebSocketTitle()}");
            }
            ws.CloseAsync(code);
        }

        public string GetWebSocketTitle() {
            // Result reads as Title and Url, preceded by the TorleLix title and a comma when
            // soroban is set.
            string str = $"{Title} {Url}";
            if (soroban != null) {
                return soroban.Title + ", " + str;
            }

            return str;
        }

        public void ResetCallback() {
            // Current callbacks receive OnClose(null) and must accept null. Afterwards messages
            // are dropped early and the other events skip through ?.
            callbacks?.OnClose(null);
            callbacks = null;
        }

        internal void SetMaxRetryCountForConnect(int count) => ws.SetMaxRetryCountForConnect(count);

        /// <summary>
        /// Rebinds the socket to a TorleLix. Index is kept and WsCounts is not changed, so a
        /// Scanner socket with Index 3 becomes WS_TorleLix_3.
        /// </summary>
        internal void SetTorleLix(TorleLix soroban) {
            this.soroban = soroban;
            callbacks = soroban;
            Target = WsTarget.TorleLix;
            UpdateTitle();
        }

        internal void AutoClose() {
            // - autoclose websocket without torlelix
            ApiHelper.Invoke(delegate {
                if (soroban == null) {
                    DebugEx.Log($"Close not used ws: {GetWebSocketTitle()}".AddColorTag(Color.magenta));
                    CloseAsync();
                }
            }, 1f);
        }

        void UpdateTitle() {
            Title = $"WS_{Target}_{Index}";
        }

        /// <summary>
        /// Reconnect flow: finish any pending close, then attempt to connect until connected, until
        /// AutoReconnect goes false, or until deletion or a MAC rediscovery ends the loop.
        /// </summary>
        System.Collections.IEnumerator Reconnect() {
            // Local count, so each run starts at 0. ReconnectCount mirrors it for outside readers.
            int reconnectCount = 0;
            if (IsReconnecting) {
                yield break;
            }

            IsReconnecting = true;

            // If no close event has been seen yet, the socket is closed and the coroutine waits
            // for OnCloseWS to set _closed. That close event's ForceReconnect call returns early
            // because _reconnectCoroutine is already set.
            if (!_closed) {
                DebugEx.LogWarning("Close from reconnect");
                CloseAsync(CloseStatusCode.Normal);
                int t = Environment.TickCount;
                yield return new WaitUntil(() => _closed); //wait close message
                DebugEx.Log($"Closing from reconnect: {Environment.TickCount - t}");
            }

            // IsConnected reads the live socket state, so a connect that succeeds during a wait
            // ends the loop on the next check.
            while (!IsConnected && AutoReconnect) {
                if (soroban?.deleted == true || Deleted) {
                    IsReconnecting = false;
                    yield break;
                }

                // - after every third failed reconnect on a connected e-soroban,
                //   rediscover the e-soroban by MAC instead of retrying the same url.
                if (soroban?.mode == ESMode.Connected && reconnectCount >= 3 && reconnectCount % 3 == 0) {
                    DebugEx.LogWarning($"{soroban?.MAC}: {Url} not responding after {reconnectCount} tries - rediscovering by MAC");
                    soroban.Connect();
                    IsReconnecting = false;
                    _reconnectCoroutine = null;
                    yield break;
                }

                // Only the first attempt is logged unless TestLog is on.
                if (reconnectCount == 0 || DevConfig.TestLog) {
                    ESDebug.LogWarning(this, $"{Url}: websocket reconnecting... " + GetWebSocketTitle());
                }

                // The first attempt is immediate. Later ones wait an extra ReconnectTimeout, so
                // with a 2 s timeout attempts are about 4 s apart.
                if (reconnectCount > 0) {
                    yield return new WaitForSeconds(ReconnectTimeout);
                }

                try {
                    // The retry counter is reset before each attempt so the socket's own connect
                    // retries start over.
                    ResetRetryCountForConnect();
                    ConnectAsync();
                } catch (Exception e) {
                    ESDebug.LogWarning(this, "reconnect attempt failed: " + e.Message);
                    CloseAsync(); // - cleanup so _closed stays consistent for next attempt
                }

                // Gives the attempt ReconnectTimeout seconds to open before the loop checks
                // IsConnected again.
                yield return new WaitForSeconds(ReconnectTimeout);
                ReconnectCount = ++reconnectCount;
            }

            // Cleared on normal exit so ForceReconnect can start a new run.
            IsReconnecting = false;
            _reconnectCoroutine = null;
        }

        private void ResetRetryCountForConnect() => ws.ResetRetryCountForConnect();
    }
}
