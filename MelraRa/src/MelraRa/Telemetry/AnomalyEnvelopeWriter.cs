/*
 * Turns an envelope into UTF-8 newline-delimited JSON, with the header first and then one line per
 * record, and gzips byte arrays in memory.
 */
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json.Serialization;
using System.Text;

namespace MelraRa.Telemetry
{
    public static class AnomalyEnvelopeWriter
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// An envelope with two records gives three lines, each ending in '\n'; null members are
        /// omitted through Settings.
        /// </summary>
        public static byte[] ToNdjson(AnomalyEnvelope env)
        {
            var sb = new StringBuilder();
            sb.Append(JsonConvert.SerializeObject(env, Settings));
            sb.Append('\n');
            if (env.Records != null)
            {
                foreach (var r in env.Records)
                {
                    sb.Append(JsonConvert.SerializeObject(r, Settings));
                    sb.Append('\n');
                }
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    }

    public static class AnomalyGzip
    {
        public static byte[] Compress(byte[] data)
        {
            using var ms = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the GZipStream is disposed, and that
            // dispose writes the gzip trailer before ToArray copies the bytes.
            using (var gz = new GZipStream(ms, System.IO.Compression.CompressionLevel.Fastest, leaveOpen: true))
                gz.Write(data, 0, data.Length);
            return ms.ToArray();
        }
    }
}
