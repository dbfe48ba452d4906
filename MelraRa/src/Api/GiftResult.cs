namespace Api
{
    /// <summary>
    /// Outcome of a daily gift claim. NextAvailableAt is set only when the gift was already
    /// claimed.
    /// </summary>
    public class GiftResult
    {
        public bool Success;
        public bool AlreadyClaimed;
        public int Amount;
        public int CoinsInside;
        public string NextAvailableAt;
    }
}
