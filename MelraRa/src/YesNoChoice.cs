/// <summary>
/// Answer to the offer of another homework; Background means it is still being checked.
/// </summary>
public enum YesNoChoice
{
    Yes,
    No,
    Background
}
