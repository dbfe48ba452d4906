/// <summary>
/// Three camera speeds, ordered Slow, Normal and Fast as 0, 1, 2.
/// </summary>
public enum CameraSpeed
{
    Slow,
    Normal,
    Fast
}
