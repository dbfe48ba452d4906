/*
 * Builds outgoing command strings: the cmdCode prefix followed by a compact JSON array of the
 * event name and, in GetCommand, a payload.
 */
using Api;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace MelraRa.WebSocketApi.Types {
    internal class WSAPICommands {
        const int cmdCode = 42;

        /// <summary>
        /// Text is inserted unescaped, so it must contain no quotes or backslashes.
        /// </summary>
        public static string GetSimpleCommand(string text) => $"{cmdCode}[\"{text}\"]";

        public static string GetCommand<T>(string text, T command) {
            var cmd = new JArray(text);
            cmd.Add(JToken.FromObject(command));
            string c = cmd.ToString(Newtonsoft.Json.Formatting.None);
            // Example: GetCommand("x", 5) returns 42["x",5].
            return $"{cmdCode}{c}";
        }
    }
}
