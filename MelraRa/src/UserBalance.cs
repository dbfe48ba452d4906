/// <summary>
/// User balance and chest flag.
/// </summary>
public class UserBalance
{
    public int user_id;
    public int balance;
    public bool chest;
}
