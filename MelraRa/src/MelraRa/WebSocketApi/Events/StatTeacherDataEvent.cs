/*
 * Message shapes for a teacher statistics event: a token, plus a payload of integer statistics and
 * a string sequence.
 */
using Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace MelraRa.WebSocketApi.Events {
    public class StatTeacherData {
        public int[] statisticsData;
        public string[] sequance;
    }
}

namespace MelraRa.WebSocketApi.Types {
    public class StatTeacherEvent : WsApiBase {
        public int token;
        public Events.StatTeacherData data;
    }
}
