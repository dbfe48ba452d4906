// Stands in for the abacus's WebSocket server (ws://IP:8081/): one Conn per app socket, binary frames in and out in order.
using System.Net;
using System.Net.WebSockets;
using System.Threading.Channels;

namespace Device
{
    class Conn
    {
        static int count;
        public readonly int Id = Interlocked.Increment(ref count);
        public readonly WebSocket Ws;
        /// <summary>This socket presented the owner's class token (assign or reclaim).</summary>
        public bool IsMaster;
        readonly Channel<byte[]> outbox = Channel.CreateUnbounded<byte[]>();

        public Conn(WebSocket ws)
        {
            Ws = ws;
        }

        public void Send(byte[] frame) => outbox.Writer.TryWrite(frame);

        /// <summary>Frames already queued still go out; then the socket closes.</summary>
        public void Close() => outbox.Writer.TryComplete();

        public async Task Pump()
        {
            try
            {
                await foreach (var frame in outbox.Reader.ReadAllAsync())
                    await Ws.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None);
                await Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // the app went away
            }
        }
    }

    static class Link
    {
        public static async Task Listen(string ip, int port, Abacus abacus)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://{ip}:{port}/");
            listener.Start();
            Program.Log($"abacus {abacus.Mac} listening on ws://{ip}:{port}/");
            while (true)
            {
                var ctx = await listener.GetContextAsync();
                _ = Task.Run(() => Serve(ctx, abacus));
            }
        }

        static async Task Serve(HttpListenerContext ctx, Abacus abacus)
        {
            // A switched-off abacus answers nobody.
            if (!ctx.Request.IsWebSocketRequest || abacus.Off)
            {
                // A switched-off abacus gives no answer at all. Here the listener keeps running
                // and sends an HTTP 503, so the app meets a refused request instead of getting no
                // reply.
                ctx.Response.StatusCode = 503;
                ctx.Response.Close();
                return;
            }

            var conn = new Conn((await ctx.AcceptWebSocketAsync(null)).WebSocket);
            var pump = conn.Pump();
            abacus.Open(conn, ctx.Request.RemoteEndPoint?.ToString());
            var buffer = new byte[4096];
            using var frame = new MemoryStream();
            try
            {
                while (conn.Ws.State == WebSocketState.Open)
                {
                    var r = await conn.Ws.ReceiveAsync(buffer, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                        break;
                    frame.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage)
                        continue;
                    if (r.MessageType == WebSocketMessageType.Binary)
                        abacus.Receive(conn, frame.ToArray());
                    else
                        Program.Log($"#{conn.Id} text frame ignored");
                    frame.SetLength(0);
                }
            }
            catch (WebSocketException)
            {
                // dropped without a close
            }

            abacus.Closed(conn);
            conn.Close();
            await pump;
            conn.Ws.Dispose();
        }
    }
}
