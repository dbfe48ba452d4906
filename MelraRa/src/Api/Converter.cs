namespace Api
{
    /// <summary>
    /// How a response is read; Group reads it with GroupItemConverter.
    /// </summary>
    public enum Converter
    {
        Default,
        Group
    }
}
