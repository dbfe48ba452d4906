/*
 * Abstract set of WebSocket handlers; a subclass must implement all five: open, first message,
 * message, error and close.
 */
using MelraRa.WebSocketApi;

namespace Api.WebSocketHelpers
{
    public abstract class IWebSocketEvents
    {
        public abstract void OnOpen();
        public abstract void OnFirstMessage();
        public abstract void OnMessage(MessageData data);
        public abstract void OnError(ErrorData data);
        public abstract void OnClose(CloseData data);
    }
}
