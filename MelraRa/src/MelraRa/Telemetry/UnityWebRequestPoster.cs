/*
 * Implements IAnomalyHttpPoster with UnityWebRequest. Post starts a coroutine on the supplied
 * MonoBehaviour and returns at once. The coroutine sends the gzipped body with content-type,
 * ingest-key and optional bearer headers, then reports the status, body and any error through the
 * callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace MelraRa.Telemetry
{
    /// <summary>
    /// Posts anomaly payloads with UnityWebRequest, run as a coroutine on the given host.
    /// </summary>
    public sealed class UnityWebRequestPoster : IAnomalyHttpPoster
    {
        private readonly MonoBehaviour _coroutineHost;

        public UnityWebRequestPoster(MonoBehaviour coroutineHost)
        {
            _coroutineHost = coroutineHost;
        }

        public void Post(AnomalyPostRequest request, System.Action<AnomalyPostResult> done)
        {
            // The callback runs later, from the coroutine, after the request finishes; Post itself
            // reports nothing.
            _coroutineHost.StartCoroutine(Send(request, done));
        }

        private IEnumerator Send(AnomalyPostRequest request, System.Action<AnomalyPostResult> done)
        {
            // The callback is invoked inside the using block, so the response text is read before
            // the request is disposed.
            using (var req = new UnityWebRequest(request.Url, "POST"))
            {
                // The body bytes go out unchanged; this class does no compression itself.
                req.uploadHandler = new UploadHandlerRaw(request.GzipBody);
                req.downloadHandler = new DownloadHandlerBuffer();
                req.SetRequestHeader("Content-Type", request.ContentType);
                req.SetRequestHeader("X-Ingest-Key", request.IngestKey);
                // The Authorization header is added only when a token is given. The ingest key
                // header is always set.
                if (!string.IsNullOrEmpty(request.JwtBearer))
                    req.SetRequestHeader("Authorization", "Bearer " + request.JwtBearer);
                // The coroutine suspends here until Unity completes the request.
                yield return req.SendWebRequest();
                int code = (int)req.responseCode;
                string err = null;
                // An HTTP error means a response with an error status code; a network error means
                // no usable response. Either one fills Error and logs the response body.
                if (req.isNetworkError || req.isHttpError)
                {
                    err = req.error;
                    Debug.LogError("[EAnomaly] UnityWebRequest error: " + req.error + " body=" + (req.downloadHandler != null ? req.downloadHandler.text : ""));
                }
                // Only 202 counts as accepted.
                done(new AnomalyPostResult
                {
                    Ok = code == 202,
                    StatusCode = code,
                    Body = req.downloadHandler != null ? req.downloadHandler.text : null,
                    Error = err
                });
            }
        }
    }
}
