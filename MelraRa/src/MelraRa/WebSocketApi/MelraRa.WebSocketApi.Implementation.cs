/*
 * Connects to a server over WebSockets, asks it for a device's status by MAC and passes the parsed
 * reply to a caller. TorleLixWSApi lazily builds a WebSocketEx wired to an ESApiEventsHandler,
 * plus a RequestHelper bound to that socket. Incoming text flows from the handler into the
 * RequestHelper, which completes the request whose callback SendStatus built. CloseData, ErrorData
 * and MessageData give WebSocketSharp and NativeWebSocket events one shape. NativeWebsocketEx's
 * received messages only surface when MessageQueueDispatcher pumps them each Unity frame.
 */
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using NativeWebSocket;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using UnityEngine;
using Api;
using Api.WebSocketHelpers;
using Utils;
using WebSocketSharp;
using WebSocket = NativeWebSocket.WebSocket;
using WebSocketState = NativeWebSocket.WebSocketState;

namespace MelraRa.WebSocketApi {
    /// <summary>
    /// Turns IWebSocketEvents overrides into optional delegates; a null delegate makes its event a
    /// no-op, and the first-message event does nothing.
    /// </summary>
    internal class ApiWebSocketCallbacks : IWebSocketEvents {
        private Action open;
        private Action<MessageData> message;
        private Action<ErrorData> error;
        Action<CloseData> close;

        public ApiWebSocketCallbacks() { }
        public ApiWebSocketCallbacks(Action open, Action<MessageData> message, Action<ErrorData> error, Action<CloseData> close) {
            this.open = open;
            this.message = message;
            this.error = error;
            this.close = close;
        }

        public override void OnOpen() {
            open?.Invoke();
        }

        public override void OnFirstMessage() { }

        public override void OnMessage(MessageData data) {
            message?.Invoke(data);
        }

        public override void OnError(ErrorData data) {
            error?.Invoke(data);
        }

        public override void OnClose(CloseData data) {
            close?.Invoke(data);
        }
    }

    /// <summary>
    /// Routes socket events for TorleLixWSApi, so SetWsApi must run before any message or close
    /// arrives. Session.TestVar3 is cleared on open and on each message, while SendStatus sets it
    /// after a failed request, so it stays true only until the socket next shows activity.
    /// </summary>
    public class ESApiEventsHandler : IWebSocketEvents {
        private TorleLixWSApi wsApi;
        public void SetWsApi(TorleLixWSApi wsApi) {
            this.wsApi = wsApi;
        }

        public override void OnOpen() {
            Session.TestVar3 = false;
        }

        public override void OnMessage(MessageData data) {
            Session.TestVar3 = false;
            // Every incoming text frame goes to the RequestHelper under DataId.Any, the same id
            // SendStatus registers its request with.
            wsApi.requestHelper.WsMessage(DataId.Any, data.Data);
        }

        public override void OnFirstMessage() {
        }

        public override void OnError(ErrorData data) {
        }

        public override void OnClose(CloseData data) {
            wsApi.ClearRequests();
        }
    }

    public class TorleLixWSApi : WSApiBase<ESApiEventsHandler> {

        /// <summary>
        /// Makes Init run once per instance; later calls keep the existing socket and
        /// RequestHelper, and replacing a stale socket is left to GetIp.
        /// </summary>
        bool _init = false;
        internal void Init(string url) {
            if(_init) {
                return;
            }

            _init = true;
            CreateWebSocket(url);
            requestHelper = new RequestHelper(this.websocket);
        }

        /// <summary>
        /// InitEvents and SetWsApi run before Init so the handler can reach this instance before
        /// the socket raises any event; url only matters on the first call or when a stale socket
        /// is rebuilt.
        /// </summary>
        internal void GetIp(string url, string mac, Action<ServerStatusCommand> callback) {
            InitEvents();
            events.SetWsApi(this);
            Init(url);

            // A socket that exists but isn't connected, with TimeFromOpen above 15, is
            // force-closed and replaced along with its RequestHelper. For a null socket the
            // comparison is false, so TimeFromOpen is never read.
            if((websocket?.IsConnected == false) && (websocket.TimeFromOpen > 15)) {
                websocket.ForceCloseAsync();
                requestHelper.ClearRequests();
                CreateWebSocket(url);
                requestHelper = new RequestHelper(this.websocket);
            }

            var getTorleLixCmd = new ServerCommand(ServerCommandType.status, mac);
            string getTorleLixCmdStr = Newtonsoft.Json.JsonConvert.SerializeObject(getTorleLixCmd);
            SendStatus(mac, callback, getTorleLixCmdStr);
        }

        private void CreateWebSocket(string url) {
            // A null url becomes an empty string, and connecting starts as soon as the socket is
            // built.
            websocket = new WebSocketEx(url ?? String.Empty, true, this.events, WsTarget.ServerWSApi) { AutoReconnect = true };
            websocket.ConnectAsync();
        }

        /// <summary>
        /// Queues one status request. On completion it logs the reply and sets Session.TestVar3 to
        /// the inverse of success. The callback gets null when there is no reply or deserialization
        /// throws. Otherwise it gets the parsed command even if its mac differs; a matching mac
        /// only updates the found scan time.
        /// </summary>
        private void SendStatus(string mac, Action<ServerStatusCommand> callback, string data) {
            RequestBuilder.Create("GetTorleLix " + mac)
                         .Add("Get status for " + mac, data, DataId.Any, false)
                         .OnComplete(async (TorleLixRequest result, bool success) => {
                             ESDebug.LogReceive(websocket, mac, string.Format("{0}: {1}", success, result?.rawResponse));
                             ESDebug.UpdateOnlineEndScanTime(mac);
                             ServerStatusCommand cmd = null;

                             Session.TestVar3 = !success;
                             if(result?.rawResponse != null) {
                                 try {
                                     cmd = await JsonAsyncHelper.DeserializeObjectAsync<ServerStatusCommand>(result.rawResponse);
                                     if(cmd != null && cmd.mac == mac) {
                                         ESDebug.UpdateOnlineFoundScanTime(mac);
                                     }
                                     if(ESDebug.VerifyLogChange(websocket, mac + " status", result.rawResponse)) {
                                         DebugEx.Log(result.rawResponse);
                                     }
                                 } catch(Exception e) {
                                     DebugEx.LogError(e.Message);
                                 }
                             }
                             callback?.Invoke(cmd);
                         })
                         .Send(this.requestHelper);
        }

        internal void ClearRequests() {
            requestHelper.ClearRequests();
        }
    }

    public class CloseData {
        public WebSocketCloseCode Code {get;}
        public object Reason {get;internal set;}
        public CloseData(WebSocketCloseCode code) {
            this.Code = code;
        }
        /// <summary>
        /// The WebSocketSharp close code is mapped onto WebSocketCloseCode through its decimal
        /// text, falling back to NotSet when parsing fails.
        /// </summary>
        public CloseData(WebSocketSharp.CloseEventArgs e) {
            if(Enum.TryParse(e.Code.ToString(), out WebSocketCloseCode result)) {
                this.Code = result;
            } else {
                this.Code = WebSocketCloseCode.NotSet;
            }
            this.Reason = e.Reason;
        }
    }

    public class ErrorData {
        public string Message {get;}
        public Exception Exception {get;}

        public ErrorData(Exception exception) {
            this.Message = exception.Message;
            this.Exception = exception;
        }

        public ErrorData(WebSocketSharp.ErrorEventArgs args) {
            this.Message = args.Message;
            this.Exception = args.Exception;
        }
    }

    public class MessageData {
        public string Data {get;}
        public byte[] RawData {get;}

        public MessageData(WebSocketSharp.MessageEventArgs e) {
            this.Data = e.Data;
            this.RawData = e.RawData;
        }

        /// <summary>
        /// Data is decoded as UTF-8 from the same bytes, with invalid sequences becoming
        /// replacement characters.
        /// </summary>
        public MessageData(byte[] bytes) {
            this.RawData = bytes;
            this.Data = Encoding.UTF8.GetString(bytes);
        }
    }

    /// <summary>
    /// Unity component that pumps NativeWebSocket messages from Update. Sockets register on open
    /// and leave on close, and each frame DispatchMessageQueue runs on every registered socket,
    /// which is where their OnMessage handlers fire.
    /// </summary>
    class MessageQueueDispatcher : Singleton<MessageQueueDispatcher> {
        public static List<WebSocket> webSockets { get; private set; } = new List<WebSocket>();
        private static readonly object webSocketsLock = new object();

        public static void AddToQueue(WebSocket websocket) {
            // When the singleton check fails this throws InvalidOperationException, even for a
            // null socket. A null socket that passes the check is ignored, and a socket already
            // listed is not added twice.
            if(Singleton<MessageQueueDispatcher>.CheckInstance(true)) { 
                if(websocket == null) {
                    return;
                }
                lock(webSocketsLock) {
                    if(!webSockets.Contains(websocket)) {
                        webSockets.Add(websocket);
                    }
                }
            } else {
                throw new System.InvalidOperationException("[MessageQueueDispatcher] No instance of MessageQueueDispatcher found. Ensure that a MessageQueueDispatcher component is present in the scene.");
            }
        }
        internal static void Remove(WebSocket webSocket) {
            if(webSocket == null) {
                return;
            }

            lock(webSocketsLock) {
                webSockets.Remove(webSocket);
            }
        }

        void Update() {
            WebSocket[] sockets;
            // The list is copied under the lock and dispatched outside it, so handlers that open
            // or close sockets can change the list mid-frame. Exceptions from one socket are
            // swallowed so the rest are still pumped.
            lock(webSocketsLock) {
                sockets = webSockets.ToArray();
            }
            foreach(var websocket in sockets) {
                try {
                    websocket?.DispatchMessageQueue();
                } catch { }
            }
        }
    }

    /// <summary>
    /// Adapts a NativeWebSocket WebSocket to IWebsocket. Init must be called first, since it
    /// creates the socket that every other member dereferences.
    /// </summary>
    class NativeWebsocketEx : IWebsocket {
        WebSocket webSocket;
        public Uri Url { get; set; }

        public bool IsConnected => webSocket.State == WebSocketState.Open;

        public bool IsClosed {
            get {
                return webSocket.State == WebSocketState.Closed || webSocket.State == WebSocketState.Closing;
            }
        }

		public SslProtocols EnabledSslProtocols { get; set; }
        public LogLevel LogLevel { get; set; }
        public Action<LogData, string> LogOutput { get; set; }
        public Action OnOpen { get; set; }
        public Action<MessageData> OnMessage { get; set; }
        public Action<ErrorData> OnError { get; set; }
        public Action<CloseData> OnClose { get; set; }
        public TimeSpan WaitTime { get; set; }
        public TimeSpan TcpTimeout { get; set; }

        public void Init(string url) {
            Url = new Uri(url);
            webSocket = new WebSocket(url) {
                ConfigureSocketOptions = opts => {
                    opts.KeepAliveInterval = TimeSpan.Zero;
                }
            };
            // Registering with MessageQueueDispatcher is what lets messages reach OnMessage.
            // OnOpen is raised first, so it still runs if AddToQueue throws for lack of a
            // dispatcher.
            webSocket.OnOpen += () => {
                OnOpen?.Invoke();
                MessageQueueDispatcher.AddToQueue(webSocket);
            };
            webSocket.OnMessage += (byte[] bytes) => {
                var data = new MessageData(bytes);
                OnMessage?.Invoke(data);
            };
            webSocket.OnError += (string error) => {
                OnError?.Invoke(new ErrorData(new Exception(error)));
            };
            webSocket.OnClose += (WebSocketCloseCode code) => {
                MessageQueueDispatcher.Remove(webSocket);
                OnClose?.Invoke(new CloseData(code));
            };
        }

        public void ConnectAsync() {
            // Connect is not awaited, so this returns at once and the outcome only shows through
            // the OnOpen, OnError or OnClose delegates.
            webSocket.Connect();
        }

        public void SendAsync(byte[] rawData, Action<bool> callback) {
            webSocket.Send(rawData);
        }

        public void SendAsync(string data, Action<bool> callback) {
            SendAsync(Encoding.UTF8.GetBytes(data), callback);
        }

        public void Close(CloseStatusCode code) {
            webSocket.Close();
        }

        public void CloseAsync() {
            webSocket.Close();
        }
        public void CloseAsync(CloseStatusCode code) {
			webSocket.Close();
		}

        public void SetMaxRetryCountForConnect(int count) {
        }

        public void ResetRetryCountForConnect() {
        }
    }
}
