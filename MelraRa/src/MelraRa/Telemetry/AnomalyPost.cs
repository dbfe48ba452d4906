namespace MelraRa.Telemetry
{
    /// <summary>An upload of a gzipped anomaly payload.</summary>
    public sealed class AnomalyPostRequest
    {
        public string Url;
        public byte[] GzipBody;
        /// <summary>
        /// Sent as the X-Ingest-Key header on every post, even when the JWT is empty.
        /// </summary>
        public string IngestKey;
        public string JwtBearer;
        /// <summary>
        /// The body is always gzip unless the caller overrides this.
        /// </summary>
        public string ContentType = "application/gzip";
    }

    /// <summary>Outcome of an <see cref="AnomalyPostRequest"/>.</summary>
    public sealed class AnomalyPostResult
    {
        public bool Ok;
        public int StatusCode;
        public string Body;
        public string Error;
    }
}
