/*
 * Opens a WebSocket to a fixed echo endpoint and only logs its open, message, error and close
 * events. The socket and handlers are built in Awake so they exist before Start begins the
 * non-blocking connect, and the connection is closed when the object is destroyed.
 */
using UnityEngine;
using WebSocketSharp;

public class SocketManager : MonoBehaviour
{
    private WebSocket ws;
    private string url = "ws://echo.websocket.org";

    private void Awake()
    {
        ws = new WebSocket(url);
        ws.OnOpen += OnOpenSoc;
        ws.OnMessage += OnMessageSoc;
        ws.OnError += OnErrorSoc;
        ws.OnClose += OnCloseSoc;

    }
    void Start()
    {
        ws.ConnectAsync();
    }

    void OnOpenSoc(object sender, System.EventArgs e)
    {
        Utils.DebugEx.Log("On Open called", "", false, null);
    }

    void OnMessageSoc(object sender, MessageEventArgs e)
    {
        Utils.DebugEx.Log("On Mess called", "", false, null);
    }

    void OnErrorSoc(object sender, ErrorEventArgs e)
    {
        Utils.DebugEx.Log("On Err called", "", false, null);
    }

    void OnCloseSoc(object sender, CloseEventArgs e)
    {
        Utils.DebugEx.Log("On Close called", "", false, null);
    }

    void OnDestroy()
    {
        ws.Close();
    }
}
