namespace Api
{
    /// <summary>
    /// Scheme of the authorization header; the name is sent as the scheme, and BearerBank goes out
    /// as Bearer with the bank token.
    /// </summary>
    public enum AutorizationHeader
    {
        Basic,
        Bearer,
        BearerBank
    }
}
