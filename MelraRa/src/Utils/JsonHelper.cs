using System;
using Newtonsoft.Json;

namespace Utils
{
    public static class JsonHelper
    {
        private static readonly JsonSerializerSettings LogSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// JSON text of an object for the log; an object that cannot be written logs as ToString.
        /// </summary>
        public static string ToLogFormat(this object obj)
        {
            try
            {
                return JsonConvert.SerializeObject(obj, LogSettings);
            }
            catch (Exception)
            {
                return obj?.ToString();
            }
        }

        /// <summary>
        /// Reads a top-level JSON array.
        /// </summary>
        public static T[] FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T[]>(json);
        }
    }
}
