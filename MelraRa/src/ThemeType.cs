/// <summary>
/// Topic group of a theme button. Simple to BroFriend are 1 to 4, since SorobanUtility reads the
/// "topicLevel" + number labels that Types.cs names for the S, B, F and FB topics.
/// </summary>
public enum ThemeType
{
    None = 0,
    Simple = 1,
    Bro = 2,
    Friend = 3,
    BroFriend = 4,
    Mult = 5
}
