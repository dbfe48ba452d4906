/// <summary>
/// Language keys with the text shown when a language lacks them.
/// </summary>
public static class Localize
{
    public const string key_Seconds = "Seconds";
    public const string value_Seconds = "sec";

    public const string key_leave_homework = "leave_homework";
    public const string value_leave_homework = "";
}
