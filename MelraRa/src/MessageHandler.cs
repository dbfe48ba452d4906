using System;
using System.Runtime.InteropServices;
using AOT;
using Utils;

/// Class used to bridge native iOS messages to Unity.
public static class MessageHandler
{
    // Delegate type that is used to receive messages from iOS.
    delegate void MonoPMessageDelegate(string message, string data);

    /// <summary>
    /// Required so ahead-of-time builds produce an entry point native code can call; the method
    /// must stay static.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(MonoPMessageDelegate))]
    static void OnMessage(string message, string data)
	{
        // Every native message is logged at error level.
        DebugEx.LogError(message + " " + data);
    }

    [DllImport ("__Internal")]
    static extern void RegisterMessageHandler(MonoPMessageDelegate messageDelegate);
}
