/// <summary>
/// Pending work that a game waits for; ActiveCallbacks keeps one counter per value.
/// </summary>
public enum CallbackAction
{
    Start,
    Animation,
    DataSave,
    SubmitWait
}
