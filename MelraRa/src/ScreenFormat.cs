/// <summary>
/// Screen shape that picks a camera place. Wide, the default, is kept by screens of 1.4:1 and wider.
/// </summary>
public enum ScreenFormat
{
    Wide,
    Square
}
