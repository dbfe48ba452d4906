/*
 * Wraps a WebSocket client behind callbacks: Init takes a URL string and ConnectAsync starts
 * connecting. Opening, incoming messages, errors and closing are reported through settable Action
 * properties. Sends take an Action<bool> callback, Close and CloseAsync accept a CloseStatusCode,
 * and the connect retry count can be capped or reset. Properties set the SSL protocols, logging,
 * the wait time and the TCP timeout.
 */
using System;
using System.Security.Authentication;
using UnityEngine;
using WebSocketSharp;

namespace MelraRa.WebSocketApi
{
    public interface IWebsocket
    {
        Uri Url { get; }
        bool IsConnected { get; }
        bool IsClosed { get; }
        SslProtocols EnabledSslProtocols { get; set; }
        LogLevel LogLevel { get; set; }
        Action<WebSocketSharp.LogData, string> LogOutput { get; set; }
        Action OnOpen { get; set; }
        Action<MessageData> OnMessage { get; set; }
        Action<ErrorData> OnError { get; set; }
        Action<CloseData> OnClose { get; set; }
        TimeSpan WaitTime { get; set; }
        TimeSpan TcpTimeout { get; set; }
        void Init(string url);
        void ConnectAsync();
        void SendAsync(byte[] rawData, Action<bool> callback);
        void SendAsync(string data, Action<bool> callback);
        void Close(CloseStatusCode code);
        void CloseAsync();
        void CloseAsync(CloseStatusCode code);
        void SetMaxRetryCountForConnect(int count);
        void ResetRetryCountForConnect();
    }
}
