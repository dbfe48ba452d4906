// Stands in for NativeWebSocket: a WebSocket over System.Net.WebSockets.ClientWebSocket; received messages wait for DispatchMessageQueue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public enum WebSocketState
    {
        Connecting,
        Open,
        Closing,
        Closed
    }

    /// <summary>
    /// Only three codes are named here, while NativeWebSocket also names the other standard close
    /// codes, so any other close status arrives as an unnamed value.
    /// </summary>
    public enum WebSocketCloseCode
    {
        NotSet = 0,
        Normal = 1000,
        Abnormal = 1006
    }

    public class WebSocket
    {
        private readonly Uri uri;
        private readonly List<byte[]> received = new List<byte[]>();
        private readonly object sendLock = new object();
        private Task sending = Task.CompletedTask;
        private ClientWebSocket socket;

        public Action<ClientWebSocketOptions> ConfigureSocketOptions { get; set; }

        public event Action OnOpen;
        public event Action<byte[]> OnMessage;
        public event Action<string> OnError;
        public event Action<WebSocketCloseCode> OnClose;

        /// <summary>
        /// Any absolute URI is accepted here, while NativeWebSocket throws an ArgumentException for
        /// a scheme other than ws or wss.
        /// </summary>
        public WebSocket(string url) => uri = new Uri(url);

        public WebSocketState State
        {
            get
            {
                switch (socket?.State)
                {
                    case System.Net.WebSockets.WebSocketState.Connecting: return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open: return WebSocketState.Open;
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                    case System.Net.WebSockets.WebSocketState.CloseReceived: return WebSocketState.Closing;
                    default: return WebSocketState.Closed;
                }
            }
        }

        /// <summary>
        /// Connects, raises OnOpen, then receives until the socket closes and raises OnClose.
        /// </summary>
        public async Task Connect()
        {
            var code = WebSocketCloseCode.Abnormal;
            try
            {
                socket = new ClientWebSocket();
                ConfigureSocketOptions?.Invoke(socket.Options);
                await socket.ConnectAsync(uri, CancellationToken.None);
                OnOpen?.Invoke();

                var buffer = new byte[8192];
                var message = new MemoryStream();
                while (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        code = (WebSocketCloseCode)(int)result.CloseStatus.GetValueOrDefault();
                        if (socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        lock (received)
                            received.Add(message.ToArray());
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            OnClose?.Invoke(code);
        }

        public void DispatchMessageQueue()
        {
            byte[][] messages;
            lock (received)
            {
                messages = received.ToArray();
                received.Clear();
            }
            foreach (var message in messages)
                OnMessage?.Invoke(message);
        }

        /// <summary>
        /// Sends one binary message after those sent before it.
        /// </summary>
        public Task Send(byte[] bytes)
        {
            lock (sendLock)
                return sending = sending.ContinueWith(_ => socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, CancellationToken.None), TaskScheduler.Default).Unwrap();
        }

        public Task Close()
        {
            if (State == WebSocketState.Open)
                return socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            socket?.Abort();
            return Task.CompletedTask;
        }
    }
}
