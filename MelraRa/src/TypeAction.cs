/// <summary>
/// What a lesson step asks for; LessonState reads it from the step title.
/// </summary>
public enum TypeAction
{
    None,
    Hands,
    Abacus,
    AbacusE,
    Mind,
    Audio,
    Control
}
