/// <summary>
/// Homework kinds; None is 0, so an unset value reads as None.
/// </summary>
public enum HomeworkType
{
    None,
    Manual,
    Auto
}
