/// <summary>
/// Two plain integer fields, for coins earned and total coins.
/// </summary>
public class ChestOpenData
{
    public int earnedCoins;
    public int totalCoins;
}
