// Stands in for UnityEngine.Networking.UnityWebRequest: handed on to HttpClient on a Task, finished on the main thread via EngineHost.Post.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        long received, expected;
        string reason;
        Dictionary<string, string> responseHeaders;
        bool disposed;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => !isNetworkError && responseCode >= 400;
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        public float downloadProgress => isDone ? 1f : expected > 0 ? (float)downloadedBytes / expected : 0f;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");

        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, "PUT") { uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, "POST")
        {
            uploadHandler = new UploadHandlerRaw(form.data) { contentType = "application/x-www-form-urlencoded" },
            downloadHandler = new DownloadHandlerBuffer()
        };

        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public string GetRequestHeader(string name) => headers.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            if (timeout > 0)
                cts.CancelAfter(timeout * 1000);
            Task.Run(Fetch).ContinueWith(t => EngineHost.Post(() => Complete(t, op)));
            return op;
        }

        async Task<byte[]> Fetch()
        {
            var uri = new Uri(url);
            if (uri.IsFile)
                return File.ReadAllBytes(uri.LocalPath);
            using (var msg = new HttpRequestMessage(new HttpMethod(method), uri))
            {
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null && !headers.ContainsKey("Content-Type"))
                        msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in headers)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                        msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                {
                    responseCode = (long)resp.StatusCode;
                    reason = resp.ReasonPhrase;
                    responseHeaders = resp.Headers.Concat(resp.Content.Headers)
                        .ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
                    expected = resp.Content.Headers.ContentLength ?? 0;
                    var body = new MemoryStream();
                    using (var s = await resp.Content.ReadAsStreamAsync())
                    {
                        var buf = new byte[65536];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length, cts.Token)) > 0)
                        {
                            body.Write(buf, 0, n);
                            Interlocked.Add(ref received, n);
                        }
                    }
                    return body.ToArray();
                }
            }
        }

        void Complete(Task<byte[]> t, UnityWebRequestAsyncOperation op)
        {
            var ok = t.Status == TaskStatus.RanToCompletion;
            if (!ok)
            {
                _ = t.Exception;
                isNetworkError = true;
                error = t.IsCanceled ? (disposed ? "Request aborted" : "Request timeout") : "Cannot connect to destination host";
            }
            else if (responseCode >= 400)
                error = $"HTTP/1.1 {responseCode} {reason}";
            downloadHandler?.Feed(ok ? t.Result : new byte[0]);
            isDone = true;
            op.Finish();
        }

        public void Dispose()
        {
            disposed = true;
            cts.Cancel();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public static class UnityWebRequestAssetBundle
    {
        /// <summary>
        /// version and crc are ignored, so nothing is cached or checked, unlike Unity, which caches
        /// by version and checks the CRC.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAssetBundle(uri) };

        public static UnityWebRequest GetAssetBundle(Uri uri, uint version) => GetAssetBundle(uri.AbsoluteUri, version, 0);
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash) => GetAssetBundle(uri, 0, 0);
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// The request gets a plain buffer handler and audioType is ignored, unlike Unity, which
        /// attaches an audio clip handler that decodes the body.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => UnityWebRequest.Get(uri);
    }
}
