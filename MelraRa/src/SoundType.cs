/// <summary>
/// Three sound kinds: Good is 0, Bad is 1, Repit is 2.
/// </summary>
public enum SoundType
{
    Good,
    Bad,
    Repit
}
