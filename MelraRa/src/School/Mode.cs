/*
 * Modes Default, Homework and Lesson; Default is zero, the unset value.
 */
namespace School
{
    public enum Mode
    {
        Default,
        Homework,
        Lesson
    }
}
