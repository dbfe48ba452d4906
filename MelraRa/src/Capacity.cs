/// <summary>
/// Number of digits; callers cast it to and from the digit count, so One is 1.
/// </summary>
public enum Capacity
{
    One = 1,
    Two = 2,
    Three = 3,
    Four = 4
}
