namespace MelraRa.UI
{
    /// <summary>
    /// Display states of the connection banner.
    /// </summary>
    public enum SetupMode
    {
        Green,  // Has connection to selected source
        Red,    // No connection to selected source
        Blue,   // Loading state
        Manual  // Manual reconnect state
    }
}
