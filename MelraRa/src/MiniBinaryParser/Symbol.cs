namespace MiniBinaryParser
{
    /// <summary>
    /// One field of a binary sequence; reads itself from the reader and tells whether it matched.
    /// </summary>
    public abstract class Symbol
    {
        public abstract bool Parse(CustomEndianBinaryReader reader);
    }
}
