/*
 * Screenshot formats: Raw, the default zero value, or Png.
 */
namespace Unity.Screenshots
{
    public enum ScreenshotType
    {
        Raw,
        Png
    }
}
