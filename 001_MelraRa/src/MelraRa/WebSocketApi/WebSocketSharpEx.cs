using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Authentication;
using System.Threading.Tasks;
using WebSocketSharp;


namespace MelraRa.WebSocketApi {
    public class WebSocketSharpEx : IWebsocket {
        private static readonly FieldInfo QueueField = typeof(WebSocket).GetField("_messageEventQueue", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo QueueLockField = typeof(WebSocket).GetField("_forMessageEventQueue", BindingFlags.Instance | BindingFlags.NonPublic);
        private WebSocket webSocket;

        public WebSocketSharpEx() {

        }
        public Uri Url => webSocket.Url;

        public SslProtocols EnabledSslProtocols {
            // websocket-sharp-netstandard throws on SslConfiguration for a ws:// address.
            get { return webSocket.IsSecure ? webSocket.SslConfiguration.EnabledSslProtocols : SslProtocols.None; }
            set { if (webSocket.IsSecure) webSocket.SslConfiguration.EnabledSslProtocols = value; }
        }
        public LogLevel LogLevel { get => webSocket.Log.Level; set => webSocket.Log.Level = value; }
        public Action<LogData, string> LogOutput { get => webSocket.Log.Output; set => webSocket.Log.Output = value; }

        public Action OnOpen { get; set; }
        public Action<MessageData> OnMessage { get; set; }
        public Action<ErrorData> OnError { get; set; }
        public Action<CloseData> OnClose { get; set; }

        public bool IsConnected => webSocket.ReadyState == WebSocketState.Open;
        public bool IsClosed => webSocket.ReadyState == WebSocketState.Closing || webSocket.ReadyState == WebSocketState.Closed;

        public TimeSpan WaitTime { get => webSocket.WaitTime; set => webSocket.WaitTime = value; }

        // websocket-sharp-netstandard has no TCP connect timeout: the value is kept without effect.
        public TimeSpan TcpTimeout { get; set; }

        /// <summary>
        /// Must run before any other member is used: every property forwards to the WebSocket
        /// created here and would throw a null reference before it.
        /// </summary>
        public void Init(string url) {
            webSocket = new WebSocket(url);
            webSocket.OnOpen += (sender, e) => {
                OnOpen?.Invoke();
                // The package's open() hands a frame that came in before OnOpen returned to
                // BeginInvoke, which .NET does not support (the frame is lost and no later one is
                // dispatched): such frames are handed on here, in order, before open() looks.
                var queue = (Queue<MessageEventArgs>)QueueField.GetValue(webSocket);
                while (true) {
                    MessageEventArgs queued;
                    lock (QueueLockField.GetValue(webSocket)) {
                        if (queue.Count == 0)
                            break;
                        queued = queue.Dequeue();
                    }
                    OnMessage?.Invoke(new MessageData(queued));
                }
            };
            // Each event is wrapped in a MessageData, ErrorData or CloseData so callers never
            // handle websocket-sharp event args directly.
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

        // The package's own ...Async methods use delegate BeginInvoke, which .NET does not support,
        // so the blocking calls run on the thread pool instead.
        public void ConnectAsync() => Task.Run(webSocket.Connect);

        public void SendAsync(byte[] rawData, Action<bool> callback) =>
            Task.Run(() => { webSocket.Send(rawData); callback?.Invoke(IsConnected); });

        public void SendAsync(string data, Action<bool> callback) =>
            Task.Run(() => { webSocket.Send(data); callback?.Invoke(IsConnected); });

        public void Close(CloseStatusCode code) => webSocket.Close(code);
        public void CloseAsync() => Task.Run(() => webSocket.Close());
        public void CloseAsync(CloseStatusCode code) => Task.Run(() => webSocket.Close(code));

        // The package keeps its retry limit private and fixed (10) and clears its counter itself
        // after a failed series, so these two are without effect.
        public void SetMaxRetryCountForConnect(int count) { }
        public void ResetRetryCountForConnect() { }
    }
}
