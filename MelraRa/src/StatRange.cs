/// <summary>
/// Statistics period; the lower-cased name is sent as the interval.
/// </summary>
public enum StatRange
{
    WEEK
}
