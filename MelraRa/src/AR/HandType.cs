/*
 * Names a hand with two values: Left is 0, Right is 1.
 */
namespace AR
{
    public enum HandType
    {
        Left,
        Right
    }
}
