/*
 * Message shape holding a session id plus ping interval and timeout values.
 */
namespace MelraRa.WebSocketApi.Types {
    internal class StartWSApiEvent : WsApiBase {
        public string sid;
        public int pingInterval;
        public int pingTimeout;
    }
}
