/*
 * Adapts the websocket-sharp WebSocket to IWebsocket. Init creates the inner socket for a url and
 * turns its EventHandler events into plain Action callbacks, wrapping the arguments in
 * MessageData, ErrorData and CloseData. Every other member delegates to the inner socket, so Init
 * must run before any of them. The retry-count members write straight into the WebSocket's own
 * retry fields.
 */
using System;
using System.Security.Authentication;
using WebSocketSharp;


namespace MelraRa.WebSocketApi {
    public class WebSocketSharpEx : IWebsocket {
        private WebSocket webSocket;

        public WebSocketSharpEx() {

        }
        public Uri Url => webSocket.Url;

        public SslProtocols EnabledSslProtocols {
            get { return webSocket.SslConfiguration.EnabledSslProtocols; }
            set { webSocket.SslConfiguration.EnabledSslProtocols = value; }
        }
        public LogLevel LogLevel { get => webSocket.Log.Level; set => webSocket.Log.Level = value; }
        public Action<LogData, string> LogOutput { get => webSocket.Log.Output; set => webSocket.Log.Output = value; }

        /// <summary>
        /// These are read when each event fires, so assignments made after Init still take effect;
        /// a null callback drops the event.
        /// </summary>
        public Action OnOpen { get; set; }
        public Action<MessageData> OnMessage { get; set; }
        public Action<ErrorData> OnError { get; set; }
        public Action<CloseData> OnClose { get; set; }

        /// <summary>
        /// A socket that is still connecting counts as neither connected nor closed.
        /// </summary>
        public bool IsConnected => webSocket.ReadyState == WebSocketState.Open;
        public bool IsClosed => webSocket.ReadyState == WebSocketState.Closing || webSocket.ReadyState == WebSocketState.Closed;

        public TimeSpan WaitTime { get => webSocket.WaitTime; set => webSocket.WaitTime = value; }

        public TimeSpan TcpTimeout { get => webSocket.TcpTimeout; set => webSocket.TcpTimeout = value; }

        /// <summary>
        /// Each call creates a new inner WebSocket and attaches fresh handlers to it; the Action
        /// properties are left as they are.
        /// </summary>
        public void Init(string url) {
            webSocket = new WebSocket(url);
            webSocket.OnOpen += (sender, e) => {
                OnOpen?.Invoke();
            };
            webSocket.OnMessage += (sender, e) => {
                MessageData messageData = new MessageData(e);
                OnMessage?.Invoke(messageData);
            };
            webSocket.OnError += (sender, e) => {
                OnError?.Invoke(new ErrorData(e));
            };
            webSocket.OnClose += (sender, e) => {
                OnClose?.Invoke(new CloseData(e));
            };
        }

        public void ConnectAsync() => webSocket.ConnectAsync();

        public void SendAsync(byte[] rawData, Action<bool> callback) =>
            webSocket.SendAsync(rawData, callback);

        public void SendAsync(string data, Action<bool> callback) =>
            webSocket.SendAsync(data, callback);

        public void Close(CloseStatusCode code) => webSocket.Close(code);
        public void CloseAsync() => webSocket.CloseAsync();
        public void CloseAsync(CloseStatusCode code) => webSocket.CloseAsync(code);

        public void SetMaxRetryCountForConnect(int count) => webSocket._maxRetryCountForConnect = count;
        /// <summary>
        /// Sets the inner retry counter back to 1 so the next connect gets its full retry
        /// allowance.
        /// </summary>
        public void ResetRetryCountForConnect() => webSocket._retryCountForConnect = 1;
    }
}
