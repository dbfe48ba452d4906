using System;

namespace Api.Types
{
    /// <summary>
    /// Owner of a request; with User the response is dropped when the user changed while it was sent.
    /// </summary>
    [Flags]
    public enum RequestTarget
    {
        None = 0,
        User = 1
    }
}
