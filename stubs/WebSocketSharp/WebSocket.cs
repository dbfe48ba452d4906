// Stands in for websocket-sharp (WebSocketSharp), the build the project's WebSocketSharpEx was written against: a client
// WebSocket over System.Net.WebSockets.ClientWebSocket. Its connects, sends and closes run one after another in the order
// they were called; received messages are raised in order on the receiving thread after OnOpen.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    public enum WebSocketState
    {
        Connecting,
        Open,
        Closing,
        Closed
    }

    public enum CloseStatusCode : ushort
    {
        Normal = 1000,
        NoStatus = 1005,
        Abnormal = 1006
    }

    public class ClientSslConfiguration
    {
        // Kept for a wss:// connect; ClientWebSocket negotiates the protocol with the system's defaults.
        public SslProtocols EnabledSslProtocols { get; set; }
    }

    public class WebSocket
    {
        // Open to the caller, as in the build the project was written against: _retryCountForConnect counts the failed
        // connects since the last one that succeeded (which sets it back to 1); once it is past _maxRetryCountForConnect,
        // connecting is refused.
        public int _maxRetryCountForConnect = 10;
        public int _retryCountForConnect;

        private readonly object _forQueue = new object();
        private Task _queue = Task.CompletedTask;
        private volatile WebSocketState _readyState = WebSocketState.Connecting;
        private ClientWebSocket _socket;
        private Task _receiving = Task.CompletedTask;
        private ClientSslConfiguration _sslConfig;

        public WebSocket(string url)
        {
            // Only the URI syntax is checked here. websocket-sharp's constructor also throws
            // ArgumentException for a scheme other than ws or wss. Here such a URL fails inside
            // connect, which counts a failed retry and raises OnClose with 1006.
            Url = new Uri(url);
        }

        public event EventHandler OnOpen;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<CloseEventArgs> OnClose;

        public Uri Url { get; }
        public WebSocketState ReadyState => _readyState;
        public Logger Log { get; } = new Logger();
        public ClientSslConfiguration SslConfiguration => _sslConfig ??= new ClientSslConfiguration();

        /// <summary>
        /// How long a close waits for the other side's answer.
        /// </summary>
        public TimeSpan WaitTime { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// How long a connect may take before it fails.
        /// </summary>
        public TimeSpan TcpTimeout { get; set; } = TimeSpan.FromSeconds(5);

        public void ConnectAsync()
        {
            if (_retryCountForConnect > _maxRetryCountForConnect)
                throw new InvalidOperationException("A series of reconnecting has failed.");
            Enqueue(connect);
        }

        /// <summary>
        /// A null array is not checked here. Its send fails in the queue, OnError is raised and
        /// completed gets false, where websocket-sharp throws ArgumentNullException at the call.
        /// </summary>
        public void SendAsync(byte[] data, Action<bool> completed) => sendAsync(WebSocketMessageType.Binary, data, completed);

        public void SendAsync(string data, Action<bool> completed) => sendAsync(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(data), completed);

        public void Close() => Enqueue(() => close((ushort)CloseStatusCode.NoStatus, string.Empty)).Wait();

        public void Close(CloseStatusCode code) => Enqueue(() => close((ushort)code, string.Empty)).Wait();

        public void CloseAsync() => Enqueue(() => close((ushort)CloseStatusCode.NoStatus, string.Empty));

        public void CloseAsync(CloseStatusCode code) => Enqueue(() => close((ushort)code, string.Empty));

        private Task Enqueue(Func<Task> step)
        {
            lock (_forQueue)
                return _queue = _queue.ContinueWith(_ => step(), TaskScheduler.Default).Unwrap();
        }

        private async Task connect()
        {
            if (_readyState == WebSocketState.Open)
            {
                Log.Warn("The connection has already been established.");
                return;
            }
            if (_retryCountForConnect > _maxRetryCountForConnect)
            {
                Log.Error("An opportunity for reconnecting has been lost.");
                error("An interruption has occurred while attempting to connect.", null);
                return;
            }

            _readyState = WebSocketState.Connecting;
            var socket = new ClientWebSocket();
            try
            {
                using (var timeout = new CancellationTokenSource(TcpTimeout))
                    await socket.ConnectAsync(Url, timeout.Token);
            }
            catch (Exception ex)
            {
                _retryCountForConnect++;
                Log.Fatal(ex.Message);
                socket.Dispose();
                await close((ushort)CloseStatusCode.Abnormal, "An exception has occurred while attempting to connect.");
                return;
            }

            _socket = socket;
            _retryCountForConnect = 1;
            _readyState = WebSocketState.Open;
            try
            {
                OnOpen?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                error("An error has occurred during the OnOpen event.", ex);
            }
            _receiving = Task.Run(() => receive(socket));
        }

        private async Task receive(ClientWebSocket socket)
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // Closed by the other side: answered after the sends already called.
                        if (_readyState == WebSocketState.Open)
                            Enqueue(() => close((ushort)(result.CloseStatus ?? WebSocketCloseStatus.Empty), result.CloseStatusDescription));
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;
                    var e = new MessageEventArgs(result.MessageType == WebSocketMessageType.Text, message.ToArray());
                    message.SetLength(0);
                    try
                    {
                        OnMessage?.Invoke(this, e);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                        error("An error has occurred during an OnMessage event.", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                if (socket != _socket || _readyState != WebSocketState.Open)
                    return;
                Log.Fatal(ex.Message);
                Enqueue(() => close((ushort)CloseStatusCode.Abnormal, "An exception has occurred while receiving."));
            }
        }

        private void sendAsync(WebSocketMessageType type, byte[] data, Action<bool> completed)
        {
            if (_readyState != WebSocketState.Open)
                throw new InvalidOperationException("The current state of the connection is not Open.");
            Enqueue(async () =>
            {
                var sent = false;
                if (_readyState != WebSocketState.Open)
                {
                    Log.Error("The connection is closing.");
                    error("A send has been interrupted.", null);
                }
                else
                {
                    try
                    {
                        await _socket.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None);
                        sent = true;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                        error("An error has occurred during a send.", ex);
                    }
                }
                try
                {
                    completed?.Invoke(sent);
                }
                catch (Exception ex)
                {
                    Log.Error(ex.ToString());
                    error("An exception has occurred during a send callback.", ex);
                }
            });
        }

        /// <summary>
        /// Sends the close frame (an empty one for 1005, none for 1006), waits up to WaitTime for the other side to end,
        /// then releases the socket and raises OnClose.
        /// </summary>
        private async Task close(ushort code, string reason)
        {
            if (_readyState == WebSocketState.Closing || _readyState == WebSocketState.Closed)
            {
                Log.Info("The connection has already been closed.");
                return;
            }

            var socket = _readyState == WebSocketState.Open ? _socket : null;
            _readyState = WebSocketState.Closing;
            if (socket != null && code != (ushort)CloseStatusCode.Abnormal)
            {
                try
                {
                    var status = code == (ushort)CloseStatusCode.NoStatus ? WebSocketCloseStatus.Empty : (WebSocketCloseStatus)code;
                    // WaitTime is not range-checked here as websocket-sharp's setter does. With
                    // zero, or a negative value below -1 ms, this line cancels or throws at once.
                    // The catch below then logs it, and the socket is aborted without the other
                    // side's answer.
                    using (var wait = new CancellationTokenSource(WaitTime))
                        await socket.CloseOutputAsync(status, status == WebSocketCloseStatus.Empty ? null : reason, wait.Token);
                    await Task.WhenAny(_receiving, Task.Delay(WaitTime));
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
            }
            if (socket != null)
            {
                socket.Abort();
                socket.Dispose();
            }
            _readyState = WebSocketState.Closed;
            try
            {
                OnClose?.Invoke(this, new CloseEventArgs(code, reason));
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                error("An error has occurred during the OnClose event.", ex);
            }
        }

        private void error(string message, Exception exception)
        {
            try
            {
                OnError?.Invoke(this, new ErrorEventArgs(message, exception));
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
    }
}
