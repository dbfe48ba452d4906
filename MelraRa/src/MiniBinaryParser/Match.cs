namespace MiniBinaryParser
{
    /// <summary>
    /// Result of <see cref="ByteArrayExtensions.Parse"/>.
    /// </summary>
    public class Match
    {
        public int Start;
        public int End;
        public byte[] MatchedBytes;
        public byte[] UnmatchedBytes;
    }
}
