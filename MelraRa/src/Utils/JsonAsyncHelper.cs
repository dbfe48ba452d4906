using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Utils
{
    public static class JsonAsyncHelper
    {
        /// <summary>
        /// Reads the JSON on a worker thread, so a large reply does not hold up the frame.
        /// </summary>
        public static Task<T> DeserializeObjectAsync<T>(string json)
        {
            return Task.Run(() => JsonConvert.DeserializeObject<T>(json));
        }
    }
}
