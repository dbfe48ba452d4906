/*
 * Message shape carrying only a sequence hash on top of WsApiBase.
 */
using Api;
using Newtonsoft.Json;
using UnityEngine;

namespace MelraRa.WebSocketApi.Types {
    internal class SequanceEvent : WsApiBase {
        public string hashSequence;
    }
}
