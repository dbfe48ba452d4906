/// <summary>
/// Two process kinds: SchoolBoard is 0 and Lesson is 1.
/// </summary>
public enum ProcessType
{
    SchoolBoard,
    Lesson
}
