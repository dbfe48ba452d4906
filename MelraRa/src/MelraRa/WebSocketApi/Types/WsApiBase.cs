/*
 * Base for parsed socket messages. It holds the JSON, a numeric id and an event key, and Get<T>
 * converts the JSON to a typed subclass that inherits these fields.
 */
using System;
using Api;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace MelraRa.WebSocketApi.Types {
    public class WsApiBase {
        public WsApiBase() { }

        public WsApiBase(int id) {
            this.id = id;
        }

        /// <summary>
        /// A failed parse leaves id at 0 and key at the enum default.
        /// </summary>
        public WsApiBase(string eventId, string key, JToken json) {
            int.TryParse(eventId, out id);
            Enum.TryParse(key, out this.key);
            this.json = json;
        }

        public JToken json;
        public int id;
        public WSApiEvent key;
        public string raw;

        public void Init(WsApiBase wsApiBase) {
            json = wsApiBase.json;
            id = wsApiBase.id;
            key = wsApiBase.key;
            raw = wsApiBase.raw;
        }

        internal void SetEventId(string eventId) => int.TryParse(eventId, out id);

        /// <summary>
        /// Returns null when json is null. Otherwise it converts json to T and copies json, id, key
        /// and raw from this instance onto the result.
        /// </summary>
        internal T Get<T>() where T : WsApiBase {
            var result = json?.ToObject<T>() as WsApiBase;
            if (result != null) {
                result.Init(this);
            }
            return result as T;
        }

        internal string GetString() {
            // json must be non-null here.
            return json.ToString();
        }

        internal int GetInt() {
            // Null json yields 0.
            return json?.ToObject<int>() ?? 0;
        }
    }
}
