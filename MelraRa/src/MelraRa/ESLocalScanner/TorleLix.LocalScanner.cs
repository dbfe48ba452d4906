/*
 * Two scanner modes: Auto, which is value zero and the default, and Manual.
 */
namespace MelraRa.ESLocalScanner
{
    public enum ScannerType
    {
        Auto,
        Manual
    }
}
