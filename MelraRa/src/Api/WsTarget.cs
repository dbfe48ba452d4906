namespace Api
{
    /// <summary>
    /// What a WebSocket connects to: the backend, a device, the lesson socket or the LAN scanner.
    /// </summary>
    public enum WsTarget
    {
        Api,
        TorleLix,
        ServerWSApi,
        Scanner
    }
}
