/*
 * Chooses which IWebsocket implementation backs new sockets. TorleLix targets and
 * GetDefaultWebsocket use a configurable default type, and every other target uses
 * WebSocketSharpEx. Instances are built through Activator.CreateInstance, so any chosen type needs
 * a public parameterless constructor.
 */
using System;
using Utils;

namespace MelraRa.WebSocketApi {
    internal static class WebsocketProvider {
        static Type DefaultWebsocketType = typeof(WebSocketSharpEx);
        private static bool? connectFromScannerSupported;

        internal static bool ConnectFromScannerSupported {
            get {
                // Computed on first read and cached, so a later SetDefaultWebsocketType does not
                // change the answer. It is true when the TorleLix type equals the Scanner type,
                // that is, when the default is WebSocketSharpEx.
                if (!connectFromScannerSupported.HasValue) {
                    connectFromScannerSupported = GetWebSocketType(Api.WsTarget.TorleLix) == GetWebSocketType(Api.WsTarget.Scanner);
                }
                return true == connectFromScannerSupported;
            }
        }

        /// <summary>
        /// No interface check is needed here because the generic constraint enforces it.
        /// </summary>
        internal static void SetDefaultWebsocketType<T>() where T : IWebsocket, new() {
            DebugEx.Log("[WebsocketProvider] Setting default websocket type to " + typeof(T).Name);
            DefaultWebsocketType = typeof(T);
        }

        internal static void SetDefaultWebsocketType(Type type) {
            // Runtime check standing in for the generic constraint; a type that does not implement
            // IWebsocket throws and leaves the default unchanged.
            if (!typeof(IWebsocket).IsAssignableFrom(type)) {
                throw new ArgumentException($"[WebsocketProvider] Type {type.Name} does not implement IWebsocket interface.", "type");
            }
            DebugEx.Log($"[WebsocketProvider] Setting default websocket type to {type.Name}");
            DefaultWebsocketType = type;
        }

        internal static IWebsocket GetDefaultWebsocket() {
            if (DefaultWebsocketType == null) {
                throw new InvalidOperationException("[WebsocketProvider] Default websocket type is not set.");
            }
            return (IWebsocket)Activator.CreateInstance(DefaultWebsocketType);
        }

        internal static IWebsocket GetWebSocket<T>() where T : IWebsocket, new() {
            return new T();
        }

        internal static IWebsocket GetWebSocket(Api.WsTarget target) {
            return (IWebsocket)Activator.CreateInstance(GetWebSocketType(target));
        }

        internal static Type GetWebSocketType(Api.WsTarget target) {
            // Only TorleLix sockets use the configurable type. Every other target always gets
            // WebSocketSharpEx.
            if (target == Api.WsTarget.TorleLix) {
                return DefaultWebsocketType;
            }
            return typeof(WebSocketSharpEx);
        }
    }
}
